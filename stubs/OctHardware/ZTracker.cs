// Stand-in for SYLELIN.SDOCT.ZTracking, the native Z tracker that finds the retina's reflector depth in the OCT
// frames and keeps it inside an adjustment window by moving the sample arm. This simulated tracker runs on a
// timer: the reflector drifts, the tracker pulls its centroid toward the target and reports status, diagnostics
// and trace events.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace SYLELIN.SDOCT.ZTracking
{
    public class ZStatus : EventArgs
    {
        public bool Good; public int Centroid; public int Top; public int Bottom;
        public int AdjustmentWindowTop; public int AdjustmentWindowBottom; public double TargetCentroid;
        public bool CentroidInAdjustmentWindow; public bool AdjustmentThresholdExceeded;
    }

    public class ZTrackerDiagnostics : EventArgs
    {
        public double PerformZTrackingTime; public double MaxPerformZTrackingTime;
        public double AlgorithmTime; public double MaxAlgorithmTime; public int DroppedFrameCount;
    }

    public class ZTrackerTrace : EventArgs
    {
        public ZTrackerTrace(double timeStamp, string message) { TimeStamp = timeStamp; Message = message; }
        public double TimeStamp { get; private set; }
        public string Message { get; private set; }
    }

    public class ZTracker : IDisposable
    {
        readonly object _lock = new object();
        readonly Stopwatch _clock = Stopwatch.StartNew();
        Timer _timer;
        double _centroid = 900, _target = 1000, _maxPerform, _maxAlgorithm;
        bool _updateTarget;
        int _tick;

        public ZTracker()
        {
            ZArmSpeedMsPerStep = 25; ZArmCountsPerMicron = 0.026771653f; SensitivityFactor = 3.5f;
            AdjustmentThreshold = 300; AdjustmentWindowTop = 400; AdjustmentWindowBottom = 1700;
            FramesToTrack = new List<int> { 0 };
        }

        public event EventHandler<ZStatus> ZStatusReady;
        public event EventHandler<ZTrackerDiagnostics> ZDiagnosticsReady;
        public event EventHandler ZTrackingStarted;
        public event EventHandler ZTrackingStopped;
        public event EventHandler<ZTrackerTrace> ZTrackingTrace;

        public bool IsTracking { get; private set; }
        public int ZArmSpeedMsPerStep { get; set; }
        public float ZArmCountsPerMicron { get; set; }
        public float SensitivityFactor { get; private set; }
        public int AdjustmentThreshold { get; set; }
        public int AdjustmentWindowTop { get; set; }
        public int AdjustmentWindowBottom { get; set; }
        public string AlgorithmVersion { get { return _alternate ? "SIM-Z 1.1b" : "SIM-Z 1.1"; } }
        public bool IgnoreZMovement { get; set; }
        public List<int> FramesToTrack { get; set; }
        bool _alternate;

        public void Start()
        {
            lock (_lock)
            {
                if (IsTracking) return;
                IsTracking = true;
                _timer = new Timer(Analyse, null, 0, 20);
            }
            Raise(ZTrackingStarted, EventArgs.Empty);
            Trace("Z tracking started");
        }

        public void Stop()
        {
            lock (_lock)
            {
                if (!IsTracking) return;
                IsTracking = false;
                if (_timer != null) { _timer.Dispose(); _timer = null; }
            }
            Raise(ZTrackingStopped, EventArgs.Empty);
            Trace("Z tracking stopped");
        }

        public void UpdateTargetZPosition() { lock (_lock) _updateTarget = true; }
        public void ToggleAlgorithm() { _alternate = !_alternate; }
        public void SetSensitivityFactor(float sensitivityFactor) { SensitivityFactor = sensitivityFactor; }
        public void ResetDiagnostics() { lock (_lock) { _maxPerform = 0; _maxAlgorithm = 0; } }

        void Analyse(object state)
        {
            var started = _clock.Elapsed.TotalMilliseconds;
            ZStatus status;
            ZTrackerDiagnostics diagnostics = null;
            lock (_lock)
            {
                if (!IsTracking) return;
                _tick++;
                _centroid += 15 * Math.Sin(_tick * 0.3);               // eye movement
                if (_updateTarget) { _target = _centroid; _updateTarget = false; }
                double error = _target - _centroid;
                bool exceeded = Math.Abs(error) > AdjustmentThreshold;
                if (!IgnoreZMovement) _centroid += error * Math.Min(1.0, SensitivityFactor / 10.0); // arm follows
                int c = (int)Math.Round(_centroid);
                status = new ZStatus
                {
                    Good = c >= AdjustmentWindowTop && c <= AdjustmentWindowBottom, Centroid = c, Top = c - 150, Bottom = c + 150,
                    AdjustmentWindowTop = AdjustmentWindowTop, AdjustmentWindowBottom = AdjustmentWindowBottom, TargetCentroid = _target,
                    CentroidInAdjustmentWindow = c >= AdjustmentWindowTop && c <= AdjustmentWindowBottom, AdjustmentThresholdExceeded = exceeded,
                };
                double algorithm = _clock.Elapsed.TotalMilliseconds - started, perform = algorithm + 0.01;
                _maxAlgorithm = Math.Max(_maxAlgorithm, algorithm); _maxPerform = Math.Max(_maxPerform, perform);
                if (_tick % 10 == 0)
                    diagnostics = new ZTrackerDiagnostics { AlgorithmTime = algorithm, MaxAlgorithmTime = _maxAlgorithm, PerformZTrackingTime = perform, MaxPerformZTrackingTime = _maxPerform };
            }
            Raise(ZStatusReady, status);
            if (diagnostics != null) Raise(ZDiagnosticsReady, diagnostics);
        }

        void Trace(string message) { Raise(ZTrackingTrace, new ZTrackerTrace(_clock.Elapsed.TotalMilliseconds, message)); }

        void Raise<T>(EventHandler<T> handler, T e) { if (handler != null) handler(this, e); }
        void Raise(EventHandler handler, EventArgs e) { if (handler != null) handler(this, e); }

        public void Dispose() { Stop(); }
    }
}
