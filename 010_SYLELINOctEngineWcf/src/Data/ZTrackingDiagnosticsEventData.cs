/*
 * Transfers z-tracking timing figures and rebuilds a ZTrackingDiagnostics from them. The figures
 * are the latest and maximum tracking and algorithm times plus the dropped frame count.
 */
using System.Runtime.Serialization;
using SYLELIN.OctEngine.Core.Controllers;

namespace SYLELIN.OctEngine.Wcf.Data
{
    [DataContract]
    public class ZTrackingDiagnosticsEventData
    {
        public ZTrackingDiagnosticsEventData(ZTrackingDiagnostics args)
        {
            PerformZTrackingTime = args.PerformZTrackingTime;
            MaxPerformZTrackingTime = args.MaxPerformZTrackingTime;
            AlgorithmTime = args.AlgorithmTime;
            MaxAlgorithmTime = args.MaxAlgorithmTime;
            DroppedFrameCount = args.DroppedFrameCount;
        }

        [DataMember]
        public double PerformZTrackingTime { get; set; }

        [DataMember]
        public double MaxPerformZTrackingTime { get; set; }

        [DataMember]
        public double AlgorithmTime { get; set; }

        [DataMember]
        public double MaxAlgorithmTime { get; set; }

        [DataMember]
        public int DroppedFrameCount { get; set; }

        public ZTrackingDiagnostics ToZTrackingDiagnostics()
        {
            // The ZTrackingDiagnostics constructor takes its values by position, and all four
            // times are double, so swapping two of them still compiles. Keep this order matching
            // the constructor's parameters.
            return new ZTrackingDiagnostics(PerformZTrackingTime,
                                            MaxPerformZTrackingTime,
                                            AlgorithmTime,
                                            MaxAlgorithmTime,
                                            DroppedFrameCount);
        }
    }
}
