/*
 * A serializable pair of a motor type and its integer position, set through the constructor and
 * still settable afterwards through the public properties.
 */
using System.Runtime.Serialization;

using SYLELIN.OctEngine.Core.Devices;

namespace SYLELIN.OctEngine.Wcf.Data
{
    [DataContract]
    public class MotorPositionData
    {
        public MotorPositionData(MotorType motorType, int motorPosition)
        {
            this.MotorType = motorType;
            this.MotorPosition = motorPosition;
        }

        [DataMember]
        public MotorType MotorType { get; set; }

        [DataMember]
        public int MotorPosition { get; set; }
    }
}
