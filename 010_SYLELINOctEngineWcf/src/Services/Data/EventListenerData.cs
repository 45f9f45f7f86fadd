/*
 * Identifies one event subscription by instance id, instance type and event type id, using public
 * data member fields rather than properties.
 */
using System.Runtime.Serialization;
using SYLELIN.OctEngine.Wcf.Data;

namespace SYLELIN.OctEngine.Wcf.Services.Data
{
    [DataContract]
    public class EventListenerData
    {
        [DataMember]
        public int InstanceId;

        [DataMember]
        public InstanceType InstanceType;

        [DataMember]
        public int EventTypeId;

    }
}
