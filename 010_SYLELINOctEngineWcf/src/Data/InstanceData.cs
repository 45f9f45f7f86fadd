/*
 * Identifies one device instance on the wire by its type and integer id.
 */
using System.Runtime.Serialization;

namespace SYLELIN.OctEngine.Wcf.Data
{
    [DataContract]
    public class InstanceData
    {
        [DataMember]
        public int InstanceId { get; set; }


        [DataMember]
        public InstanceType InstanceType { get; set; }
    }
}
