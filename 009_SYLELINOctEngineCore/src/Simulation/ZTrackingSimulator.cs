/*
 * Stands in for the real Z tracking controller with fixed settings and no hardware. Property
 * getters return constants and their setters discard the value. Only IsTracking and
 * IgnoreZMovement hold state, and most commands do nothing.
 */
using System;
using System.Collections.Generic;
using SYLELIN.OctEngine.Core.Controllers;

namespace SYLELIN.OctEngine.Core.Simulation
{
    class ZTrackingSimulator : IZTrackingController
    {
        #region IZTrackingController Members

        public event EventHandler<ZTrackingStatus> ZStatusReady;

        public event EventHandler<ZTrackingDiagnostics> ZDiagnosticsReady;

        public event EventHandler ZTrackingStarted;

        public event EventHandler ZTrackingStopped;

        public event EventHandler<ZTrackerTrace> ZTrackingTrace;

        /// <summary>
        /// Raises each event once, only if it has subscribers, with zero, true or empty arguments.
        /// Started and Stopped are both raised without changing IsTracking.
        /// </summary>
        public void FireUnusedEvents()
        {
            if (ZStatusReady != null) ZStatusReady(this, new ZTrackingStatus(true, 0, 0, 0, 0, 0, 0.0, true, true));
            if (ZDiagnosticsReady != null) ZDiagnosticsReady(this, new ZTrackingDiagnostics(0.0, 0.0, 0.0, 0.0, 0));
            if (ZTrackingStarted != null) ZTrackingStarted(this, new EventArgs());
            if (ZTrackingStopped != null) ZTrackingStopped(this, new EventArgs());
            if (ZTrackingTrace != null) ZTrackingTrace(this, new ZTrackerTrace(0, string.Empty));
        }

        /// <summary>
        /// The only state the commands change: StartAlignmentTracking sets it and
        /// StopAlignmentTracking clears it.
        /// </summary>
        public bool IsTracking { get; private set; }

        /// <summary>
        /// Writes are accepted and ignored, so a read after a set still returns the constant.
        /// </summary>
        public int ZArmSpeedMsPerStep { get { return 25; } set { } }

        public float ZArmCountsPerMicron { get { return 0.026771653f; } set { } }

        public int AdjustmentThreshold { get { return 300; } set { } }

        public int AdjustmentWindowTop { get { return 400; } set { } }

        public int AdjustmentWindowBottom { get { return 1700; } set { } }

        public string AlgorithmVersion { get { return "Simulation"; } }

        public float SensitivityFactor { get { return 3.5f; } }
        
        /// <summary>
        /// Stores whatever is assigned, but no shown member reads it; Pause and Resume leave it
        /// unchanged.
        /// </summary>
        public bool IgnoreZMovement { get; set; }

        public void Dispose()
        {
            Dispose(true);
            // Skips the finalizer, which would only call the empty Dispose(bool) anyway.
            GC.SuppressFinalize(this);
        }

        void Dispose(bool disposing)
        {
        }

        // Run whenever the object is destructed
        ~ZTrackingSimulator()
        {
            Dispose(false);
        }

        public void Initialize()
        {
        }

        public void StartAlignmentTracking()
        {
            IsTracking = true;
        }

        public void StopAlignmentTracking()
        {
            IsTracking = false;
        }

        public void Pause()
        {
        }

        public void Resume(bool updateTarget = false)
        {
        }

        public void SetTrackingFramesToUse(List<int> framesToUseForTracking)
        {
        }

        public void SetTrackingFramesToUse(int frameToUseForTracking)
        {
        }

        public void UpdateTarget()
        {
        }

        public void SetSensitivityFactor(float sensitivityFactor)
        {
        }

        public void ResetDiagnostics()
        {
        }
        #endregion
    }
}
