using System;
using System.Collections.Generic;

namespace SYLELIN.OctEngine.Core.Controllers
{
    /// <summary>
    ///  Status of the Z-Tracker's analysis of an OCT frame
    /// </summary>
    public class ZTrackingStatus : EventArgs
    {
        /// <summary>
        /// Every field is set once in the constructor and never changes afterwards, so a handler
        /// can keep the instance after the event returns.
        /// </summary>
        public bool Good { get; private set; }
        /// <summary>
        /// Centroid, Top and Bottom are integer positions in the frame, while TargetCentroid is a
        /// double, so comparisons between them mix integer and fractional values.
        /// </summary>
        public int Centroid { get; private set; }
        public int Top { get; private set; }
        public int Bottom { get; private set; }
        /// <summary>
        /// These are copies of the window bounds taken when the frame was analysed. If the
        /// controller's window is changed later, these values do not follow it.
        /// </summary>
        public int AdjustmentWindowTop { get; private set; }
        public int AdjustmentWindowBottom { get; private set; }
        public double TargetCentroid { get; private set; }
        /// <summary>
        /// This flag and AdjustmentThresholdExceeded are passed in by the caller. Nothing here
        /// derives them from Centroid or the window bounds, so they can disagree with the numbers
        /// next to them.
        /// </summary>
        public bool CentroidInAdjustmentWindow { get; private set; }
        public bool AdjustmentThresholdExceeded { get; private set; }

        public ZTrackingStatus(bool good, int centroid, int top, int bottom, int adjustmentWindowTop, int adjustmentWindowBottom, double targetCentroid, bool centroidInAdjustmentWindow, bool adjustmentThresholdExceeded)
        {
            Good = good;
            Centroid = centroid;
            Top = top;
            Bottom = bottom;
            AdjustmentWindowTop  = adjustmentWindowTop;
            AdjustmentWindowBottom = adjustmentWindowBottom;
            TargetCentroid = targetCentroid;
            CentroidInAdjustmentWindow = centroidInAdjustmentWindow;
            AdjustmentThresholdExceeded = adjustmentThresholdExceeded;
        }
    }

    /// <summary>
    ///  EventArgs for diagnostic data returned
    /// </summary>
    public class ZTrackingDiagnostics : EventArgs
    {
        /// <summary>
        /// The time values are doubles with no unit given here. Each Max field is kept beside its
        /// current value, so one report gives both the latest and the worst case.
        /// </summary>
        public double PerformZTrackingTime { get; private set; }
        public double MaxPerformZTrackingTime { get; private set; }
        public double AlgorithmTime { get; private set; }
        public double MaxAlgorithmTime { get; private set; }
        /// <summary>
        /// This count covers the period since diagnostics were last reset through ResetDiagnostics.
        /// </summary>
        public int DroppedFrameCount { get; private set; }

        public ZTrackingDiagnostics(double performZTrackingTime, double maxPerformZTrackingTime, double algorithmTime,
            double maxAlgorithmTime, int droppedFrameCount)
        {
            this.PerformZTrackingTime = performZTrackingTime;
            this.MaxPerformZTrackingTime = maxPerformZTrackingTime;
            this.AlgorithmTime = algorithmTime;
            this.MaxAlgorithmTime = maxAlgorithmTime;
            this.DroppedFrameCount = droppedFrameCount;
        }
    }

    /// <summary>
    /// Trace information from the Z-Tracker.
    /// </summary>
    public class ZTrackerTrace : EventArgs
    {
        /// <summary>
        /// TimeStamp is a double rather than a DateTime, so the clock it is measured against is set
        /// by the code that raises the event.
        /// </summary>
        public double TimeStamp { get; private set; }
        public string Message { get; private set; }

        public ZTrackerTrace(double timeStamp, string message)
        {
            TimeStamp = timeStamp;
            Message = message;
        }
    }
 
    /// <summary>
    ///  Public instance provided by Core enabling a client to
    ///  turn ZTracking on and off
    /// </summary>
    public interface IZTrackingController : IDisposable
    {

        /// <summary>
        ///  ZStatusReady - the event signaled containing the results of the Z-Tracker's analyzing the OCT and determining the tissue
        ///  reflector location.
        /// </summary>
        event EventHandler<ZTrackingStatus> ZStatusReady;

        /// <summary>
        ///  Started/Stopped events - Signaled on a change of the state of the Z-Tracker running.
        /// </summary>
        event EventHandler ZTrackingStarted;
        /// <summary>
        /// Stopped comes paired with Started, so a handler that holds resources from Started can
        /// release them here.
        /// </summary>
        event EventHandler ZTrackingStopped;

        /// <summary>
        ///  ZTrackingTrace - Signaled with trace information from the Z-Tracker.
        /// </summary>
        event EventHandler<ZTrackerTrace> ZTrackingTrace;

        /// <summary>
        ///  IsTracking - Reflects whether or not the Z-Tracker is running and validating the incoming OCT frames
        /// </summary>
        bool IsTracking { get; }

        /// <summary>
        ///  ZArmSpeedMsPerStep - The speed of the z-arm, aka sample arm, in ms taken to move one step.
        /// </summary>
        int ZArmSpeedMsPerStep { get; set; }

        /// <summary>
        ///  AdjustmentThreshold - the movement required to capture the reflector above which the adjustment threshold
        ///  is considered exceeded.
        /// </summary>
        int AdjustmentThreshold { get; set; }

        /// <summary>
        ///  Top and bottom with respect to top of the image of the window in which decisions are made whether to adjust the optical path to
        ///  capture the reflector.
        /// </summary>
        int AdjustmentWindowTop { get; set; }
        /// <summary>
        /// Both bounds are measured from the top of the image, so Top is expected to be the smaller
        /// value. The setters themselves enforce no ordering between them.
        /// </summary>
        int AdjustmentWindowBottom { get; set; }

        /// <summary>
        ///  AlgorithmVersion - the version number of the Z-tracking algorithm.  Needed for tuning guidance.
        /// </summary>
        string AlgorithmVersion { get; }

        /// <summary>
        /// Property representing the conversion from arm counts (z-tracking) to microns.
        /// </summary>
        float ZArmCountsPerMicron { get; set; }

        /// <summary>
        ///  SensitivityFactor - the current sensitivity factor.
        /// </summary>
        float SensitivityFactor { get; }

        /// <summary>
        ///  IgnoreZMovement - Allows the Client to indicate whether we doing ZTracking (false) or not (true) at the current time.
        /// </summary>
        bool IgnoreZMovement { get; set; }

        /// <summary>
        ///  StartAlignmentTracking - Start z-tracking.
        /// </summary>
        void StartAlignmentTracking();

        /// <summary>
        ///  StopAlignmentTracking() - Stop z-tracking.
        /// </summary>
        void StopAlignmentTracking();

        /// <summary>
        ///  Pause() - pauses z-tracking.
        /// </summary>
        void Pause();

        /// <summary>
        ///  Resume() - Resume z-tracking after a pause, optionally updating the target.
        /// </summary>
        /// <param name="updateTarget"></param>
        void Resume(bool updateTarget = false);

        /// <summary>
        ///  SetTrackingFramesToUse() - one or more frames to use for tracking
        /// </summary>
        /// <param name="framesToUseForTracking">The indices of the frames to use in the alignment algorithm</param>
        void SetTrackingFramesToUse(List<int> framesToUseForTracking);
        /// <summary>
        /// This overload takes a single frame index, in the same index space as the list overload
        /// above it.
        /// </summary>
        void SetTrackingFramesToUse(int frameToUseForTracking);

        /// <summary>
        ///  UpdateTarget() - forces the Z-tracking algorithm to update the target location with the next z-tracking
        ///  frame captured and processed.
        /// </summary>
        void UpdateTarget();

        /// <summary>
        ///  Allows the client to set a new sensitivity factor.
        /// </summary>
        /// <param name="sensitivityFactor"></param>
        void SetSensitivityFactor(float sensitivityFactor);

        /// <summary>
        ///  Signaled with diagnostic data
        /// </summary>
        event EventHandler<ZTrackingDiagnostics> ZDiagnosticsReady;

        /// <summary>
        ///  Reset diagnostics
        /// </summary>
        void ResetDiagnostics();
    }
}
