/*
 * Transfers one z-tracking status snapshot and rebuilds a ZTrackingStatus from it. The snapshot
 * holds nine values: the centroid, the top and bottom bounds, the adjustment window and its
 * target, and three flags.
 */
using System.Runtime.Serialization;
using SYLELIN.OctEngine.Core.Controllers;

namespace SYLELIN.OctEngine.Wcf.Data
{
    [DataContract]
    public class ZTrackingStatusEventData
    {
        public ZTrackingStatusEventData(ZTrackingStatus args)
        {
            Good = args.Good;
            Centroid = args.Centroid;
            Top = args.Top;
            Bottom = args.Bottom;
            AdjustmentWindowTop = args.AdjustmentWindowTop;
            AdjustmentWindowBottom = args.AdjustmentWindowBottom;
            TargetCentroid = args.TargetCentroid;
            CentroidInAdjustmentWindow = args.CentroidInAdjustmentWindow;
            AdjustmentThresholdExceeded = args.AdjustmentThresholdExceeded;
        }

        [DataMember]
        public bool Good { get; set; }

        [DataMember]
        public int Centroid { get; set; }

        [DataMember]
        public int Top { get; set; }

        [DataMember]
        public int Bottom { get; set; }

        [DataMember]
        public int AdjustmentWindowTop{ get; set; }

        [DataMember]
        public int AdjustmentWindowBottom { get; set; }

        [DataMember]
        public double TargetCentroid { get; set; }

        [DataMember]
        public bool CentroidInAdjustmentWindow { get; set; }

        [DataMember]
        public bool AdjustmentThresholdExceeded { get; set; }

        public ZTrackingStatus ToZTrackingStatus()
        {
            // The nine values go to the ZTrackingStatus constructor by position. Several share a
            // type, such as the five ints or the three bools, so a misordered argument compiles
            // and silently swaps meanings. Keep this list in the constructor's parameter order.
            return new ZTrackingStatus(Good,
                                       Centroid,
                                       Top,
                                       Bottom,
                                       AdjustmentWindowTop,
                                       AdjustmentWindowBottom,
                                       TargetCentroid,
                                       CentroidInAdjustmentWindow,
                                       AdjustmentThresholdExceeded);
        }
    }
}
