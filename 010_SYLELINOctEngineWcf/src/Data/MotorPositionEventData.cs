/*
 * Reports a motor position, optionally tagged with a MotorType, as a plain record with no
 * conversion methods; callers read Position and MotorType directly.
 */
using System.Runtime.Serialization;
using SYLELIN.OctEngine.Core.Devices;

namespace SYLELIN.OctEngine.Wcf.Data
{
    [DataContract]
    public class MotorPositionEventData
    {
        /// <summary>
        /// Without a motor type, MotorType falls back to None.
        /// </summary>
        public MotorPositionEventData()
        {
            Position = 0;
            MotorType = MotorType.None;
        }

        public MotorPositionEventData(int position)
        {
            Position = position;
            MotorType = MotorType.None;
        }

        public MotorPositionEventData(int position, MotorType motorType)
        {
            Position = position;
            MotorType = motorType;
        }

        [DataMember]
        public int Position { set; get; }

        [DataMember]
        public MotorType MotorType { get; set; }
    }
}
