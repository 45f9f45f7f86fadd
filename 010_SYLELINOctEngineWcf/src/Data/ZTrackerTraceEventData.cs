/*
 * Sends one z-tracker trace entry, a timestamp and a message, across the service, and rebuilds a
 * ZTrackerTrace from those two values on the other side.
 */
using System.Runtime.Serialization;
using SYLELIN.OctEngine.Core.Controllers;

namespace SYLELIN.OctEngine.Wcf.Data
{
    [DataContract]
    public class ZTrackerTraceEventData
    {
        public ZTrackerTraceEventData(ZTrackerTrace args)
        {
            TimeStamp = args.TimeStamp;
            Message = args.Message;
        }

        [DataMember]
        public double TimeStamp { get; set; }

        [DataMember]
        public string Message { get; set; }

        public ZTrackerTrace ToZTrackerTrace()
        {
            var eventArgs = new ZTrackerTrace(TimeStamp, Message);

            return eventArgs;
        }
    }
}
