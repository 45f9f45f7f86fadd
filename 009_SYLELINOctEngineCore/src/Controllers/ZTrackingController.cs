/*
 * Wraps one ZTracker and exposes its settings and commands through IZTrackingController,
 * forwarding each property and call straight to it. The constructor subscribes to the tracker's
 * five events. Each handler turns the tracker's event data into this layer's own types and raises
 * the matching public event, with the controller as sender. Dispose removes those subscriptions,
 * stops and disposes the tracker, then clears the field, so the tracker is owned here for the
 * controller's whole life.
 */
using System;
using System.Collections.Generic;
using SYLELIN.SDOCT.ZTracking;

namespace SYLELIN.OctEngine.Core.Controllers
{
    public class ZTrackingController : IZTrackingController
    {
        #region Private data members

        /// <summary>
        /// Created with the controller and the only tracker it talks to; set to null once Dispose
        /// has run.
        /// </summary>
        ZTracker _zTracker = new ZTracker();

        #endregion

        #region IZTrackingController Members

        public ZTrackingController()
        {
            // These subscriptions hold the tracker's references back to this controller until
            // Dispose removes them.
            _zTracker.ZStatusReady += new EventHandler<ZStatus>(ZTrackerZStatusReady);
            _zTracker.ZDiagnosticsReady += new EventHandler<ZTrackerDiagnostics>(ZTrackerZDiagnosticsReady);
            _zTracker.ZTrackingStarted += new EventHandler(ZTrackerZTrackingStarted);
            _zTracker.ZTrackingStopped += new EventHandler(ZTrackerZTrackingStopped);
            // The argument type is fully qualified because the unqualified ZTrackerTrace name in
            // this class means the controller layer's own type, not the tracker's.
            _zTracker.ZTrackingTrace += new EventHandler<SYLELIN.SDOCT.ZTracking.ZTrackerTrace>(ZTrackerZTrackingTrace);
        }

        public void Dispose()
        {
            // Do not make changes to this method.  Put cleanup code in Dispose(bool disposing) below.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        void Dispose(bool disposing)
        {
            // When called from the finalizer, disposing is false and nothing is touched. The null
            // check makes a second Dispose call do nothing. Removal with new delegate instances
            // works because delegates compare equal by target and method.
            if (disposing && _zTracker != null)
            {
                // perform cleanup
                _zTracker.ZStatusReady -= new EventHandler<ZStatus>(ZTrackerZStatusReady);
                _zTracker.ZDiagnosticsReady -= new EventHandler<ZTrackerDiagnostics>(ZTrackerZDiagnosticsReady);
                _zTracker.ZTrackingStarted -= new EventHandler(ZTrackerZTrackingStarted);
                _zTracker.ZTrackingStopped -= new EventHandler(ZTrackerZTrackingStopped);
                _zTracker.ZTrackingTrace -= new EventHandler<SYLELIN.SDOCT.ZTracking.ZTrackerTrace>(ZTrackerZTrackingTrace);

                // Handlers are removed before Stop, so any ZTrackingStopped that Stop raises is
                // not forwarded to this controller's subscribers.
                _zTracker.Stop();
                _zTracker.Dispose();
                _zTracker = null;
            }
        }

        // Run whenever the object is destructed
        ~ZTrackingController()
        {
            Dispose(false);
        }

        /// <summary>
        /// Checks for null so it returns false after Dispose rather than reading the cleared field.
        /// </summary>
        public bool IsTracking { get { return _zTracker != null && _zTracker.IsTracking; } }

        public int ZArmSpeedMsPerStep
        {
            get { return _zTracker.ZArmSpeedMsPerStep; }
            set { _zTracker.ZArmSpeedMsPerStep = value; }
        }

        public float ZArmCountsPerMicron
        {
            get { return _zTracker.ZArmCountsPerMicron; }
            set { _zTracker.ZArmCountsPerMicron = value; }
        }

        public float SensitivityFactor { get { return _zTracker.SensitivityFactor; } }

        public int AdjustmentThreshold
        {
            get { return _zTracker.AdjustmentThreshold; }
            set { _zTracker.AdjustmentThreshold = value; }
        }

        public int AdjustmentWindowTop
        {
            get { return _zTracker.AdjustmentWindowTop; }
            set { _zTracker.AdjustmentWindowTop = value; }
        }

        public int AdjustmentWindowBottom
        {
            get { return _zTracker.AdjustmentWindowBottom; }
            set { _zTracker.AdjustmentWindowBottom = value; }
        }

        public string AlgorithmVersion { get { return _zTracker.AlgorithmVersion; } }

        public bool IgnoreZMovement
        {
            get { return _zTracker.IgnoreZMovement; }
            set { _zTracker.IgnoreZMovement = value; }
        }

        public event EventHandler<ZTrackingStatus> ZStatusReady;
        void ZTrackerZStatusReady(object sender, ZStatus e)
        {
            // Raised only when someone has subscribed, and every field of the tracker's status is
            // copied one to one into ZTrackingStatus.
            if (ZStatusReady != null)
            {
                ZStatusReady(this, new ZTrackingStatus(e.Good, e.Centroid, e.Top, e.Bottom, 
                    e.AdjustmentWindowTop,
                    e.AdjustmentWindowBottom,
                    e.TargetCentroid,
                    e.CentroidInAdjustmentWindow,
                    e.AdjustmentThresholdExceeded));
            }
        }

        public event EventHandler<ZTrackingDiagnostics> ZDiagnosticsReady;
        void ZTrackerZDiagnosticsReady(object sender, ZTrackerDiagnostics e)
        {
            if (ZDiagnosticsReady != null)
            {
                ZDiagnosticsReady(this, new ZTrackingDiagnostics(e.PerformZTrackingTime, e.MaxPerformZTrackingTime, e.AlgorithmTime, e.MaxAlgorithmTime, e.DroppedFrameCount));
            }
        }

        /// <summary>
        /// The unqualified type name resolves to the ZTrackerTrace in this class's own namespace,
        /// because enclosing namespaces take precedence over using directives.
        /// </summary>
        public event EventHandler<ZTrackerTrace> ZTrackingTrace;
        void ZTrackerZTrackingTrace(object sender, SYLELIN.SDOCT.ZTracking.ZTrackerTrace e)
        {
            if (ZTrackingTrace != null)
            {
                ZTrackingTrace(this, new ZTrackerTrace(e.TimeStamp, e.Message));
            }
        }

        public event EventHandler ZTrackingStarted;
        void ZTrackerZTrackingStarted(object sender, EventArgs e)
        {
            if (ZTrackingStarted != null)
            {
                ZTrackingStarted(this, e);
            }
        }

        public event EventHandler ZTrackingStopped;
        void ZTrackerZTrackingStopped(object sender, EventArgs e)
        {
            if (ZTrackingStopped != null)
            {
                ZTrackingStopped(this, e);
            }
        }

        public void StartAlignmentTracking()
        {
            _zTracker.Start();
        }

        public void StopAlignmentTracking()
        {
            _zTracker.Stop();
        }

        /// <summary>
        /// The tracker keeps running and IsTracking stays true; only its Z movement is switched off
        /// until Resume.
        /// </summary>
        public void Pause()
        {
            // the simplest way to temporarily stop tracking is to ignore the z movement
            _zTracker.IgnoreZMovement = true;
        }

        /// <summary>
        /// When asked, the target is updated before IgnoreZMovement is cleared, so movement resumes
        /// only after the new target is in place.
        /// </summary>
        public void Resume(bool updateTarget = false)
        {
            if (updateTarget)
            {
                _zTracker.UpdateTargetZPosition();
            }
            _zTracker.IgnoreZMovement = false;
        }

        public void SetTrackingFramesToUse(List<int> framesToUseForTracking)
        {
            _zTracker.FramesToTrack = framesToUseForTracking;
        }

        /// <summary>
        /// Wraps the single frame in a one-element list, so passing 3 sets FramesToTrack to {3}.
        /// </summary>
        public void SetTrackingFramesToUse(int frameToUseForTracking)
        {
            _zTracker.FramesToTrack = new List<int> { frameToUseForTracking };
        }

        public void UpdateTarget()
        {
            _zTracker.UpdateTargetZPosition();
        }

        public void ToggleAlgorithm()
        {
            _zTracker.ToggleAlgorithm();
        }

        public void SetSensitivityFactor(float sensitivityFactor)
        {
            _zTracker.SetSensitivityFactor(sensitivityFactor);
        }

        public void ResetDiagnostics()
        {
            _zTracker.ResetDiagnostics();
        }

        #endregion

    }
}
