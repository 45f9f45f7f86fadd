/*
 * Sweeps motors on a background thread to find where a measured OCT signal is highest. Start
 * creates a thread that runs Run. Run checks support and readiness, saves every motor's position,
 * then calls Optimize for each motor in sequence order. Stop sets a volatile flag that Optimize
 * checks before each step, and Reset uses the saved positions to undo a run. The motor map,
 * readiness test and measurement are all delegates, so every use reads them afresh.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using SYLELIN.OctEngine.Core.Devices;

namespace SYLELIN.OctEngine.Core.Operations
{
    /// <summary>
    /// An automatic adjustment: for each motor it names, in turn, it steps the motor across its range (or the range
    /// given to Start), measures the OCT signal at each step and leaves the motor where the signal was best.
    /// It runs on its own thread; Started comes first, Completed last (Success, Stopped or Failed).
    /// </summary>
    class Operation : IOperation
    {
        /// <summary>
        /// This delegate is called on every use, so support checks and the motors that are moved
        /// follow the current device set.
        /// </summary>
        readonly Func<Dictionary<MotorType, IMotor>> _motors;
        readonly MotorType[] _sequence;
        readonly Func<int, double> _measure;      // signal after the motor settled; argument: timeout ms
        readonly Func<bool> _ready;
        /// <summary>
        /// The number of evenly spaced positions tried for each motor.
        /// </summary>
        readonly int _steps;
        /// <summary>
        /// Stop writes this from any thread and the worker reads it between steps, which is why it
        /// is volatile.
        /// </summary>
        volatile bool _stop;
        Thread _thread;
        /// <summary>
        /// Holds the positions read at the start of the last run, which Reset restores. It stays
        /// null until a run gets past its support and readiness checks.
        /// </summary>
        Dictionary<MotorType, int> _startPositions;

        public Operation(string name, Func<Dictionary<MotorType, IMotor>> motors, Func<bool> ready, Func<int, double> measure, int steps, params MotorType[] sequence)
        {
            Name = name; _motors = motors; _ready = ready; _measure = measure; _steps = steps; _sequence = sequence;
            DoPostOperationSetup = true;
        }

        public string Name { get; private set; }
        public event EventHandler<OperationStartEventArgs> Started;
        public event EventHandler<OperationCompleteEventArgs> Completed;

        /// <summary>
        /// An operation is supported only when a motor map exists and contains every motor in the
        /// sequence.
        /// </summary>
        public bool IsSupported { get { var m = _motors(); return m != null && _sequence.All(m.ContainsKey); } }
        public bool IsEnabled { get { return IsSupported && !IsRunning; } }
        /// <summary>
        /// The field is read once into a local so that a concurrent Start cannot change it between
        /// the null test and the IsAlive check.
        /// </summary>
        public bool IsRunning { get { var t = _thread; return t != null && t.IsAlive; } }
        public bool DoPostOperationSetup { get; set; }

        /// <summary>
        /// Passes the full int range, so Optimize is bounded only by each motor's own limits.
        /// </summary>
        public void Start() { Start(int.MinValue, int.MaxValue); }

        public void Start(int minimumMotorPosition, int maximumMotorPosition)
        {
            if (IsRunning) throw new InvalidOperationException(Name + " is already running.");
            if (minimumMotorPosition > maximumMotorPosition) throw new ArgumentException("The minimum position is above the maximum.");
            _stop = false;
            _thread = new Thread(() => Run(minimumMotorPosition, maximumMotorPosition)) { IsBackground = true, Name = Name };
            _thread.Start();
        }

        public void Stop()
        {
            _stop = true;
            var t = _thread;
            // Waits at most 10 s for the worker. The current-thread test skips the join when Stop
            // is called from a Started or Completed handler, because those handlers run on the
            // worker itself.
            if (t != null && t != Thread.CurrentThread) t.Join(10000);
        }

        /// <summary>Stops and puts the motors back where they were before the last start.</summary>
        public void Reset()
        {
            Stop();
            var start = _startPositions;
            if (start == null) return;
            foreach (var p in start) _motors()[p.Key].SetPosition(p.Value);
        }

        void Run(int minimum, int maximum)
        {
            // Started is raised on the worker thread with frame index 0, before any check. A
            // handler therefore sees it even for runs that end NotSupported or Failed.
            var h = Started; if (h != null) h(this, new OperationStartEventArgs(0));
            var status = OperationCompleteStatus.Success;
            Exception error = null;
            try
            {
                if (!IsSupported) throw new NotSupportedException(Name + " needs the motors " + string.Join(", ", _sequence) + ".");
                if (!_ready()) throw new InvalidOperationException(Name + " needs the engine scanning; call Start first.");
                var motors = _motors();
                // The positions are saved before the first move, so Reset can return every motor,
                // including motors not yet optimized.
                _startPositions = _sequence.ToDictionary(t => t, t => motors[t].GetPosition());
                foreach (var type in _sequence)
                {
                    // A false result ends the run as Stopped. It comes either from the stop flag
                    // or from the final move not completing within 10 s.
                    if (!Optimize(motors[type], minimum, maximum)) { status = OperationCompleteStatus.Stopped; break; }
                }
            }
            catch (NotSupportedException ex) { status = OperationCompleteStatus.NotSupported; error = ex; }
            catch (Exception ex) { status = OperationCompleteStatus.Failed; error = ex; }
            // Completed is raised after every path, carrying the status left by the try block or
            // the catch that ran.
            var c = Completed; if (c != null) c(this, new OperationCompleteEventArgs(status, error));
        }

        bool Optimize(IMotor motor, int minimum, int maximum)
        {
            int low = Math.Max(motor.GetMinimum(), minimum), high = Math.Min(motor.GetMaximum(), maximum);
            // If no step runs (steps 0), the motor is simply sent back to where it already is.
            int best = motor.GetPosition(); double bestSignal = double.MinValue;
            for (int i = 0; i < _steps; i++)
            {
                if (_stop) return false;
                // Steps run evenly from low to high inclusive: low 0, high 1000 and 5 steps give
                // 0, 250, 500, 750 and 1000. With one step only low is tried. The long product
                // keeps (high - low) * i from overflowing int.
                int position = low + (int)((long)(high - low) * i / Math.Max(1, _steps - 1));
                motor.SetPosition(position);
                // A move that times out throws, and Run reports it as Failed.
                if (!motor.WaitForMoveComplete(10000)) throw new TimeoutException(motor.MotorType + " did not reach " + position + ".");
                double signal = _measure(1000);
                // The comparison is strictly greater, so on ties the earliest position wins.
                if (signal > bestSignal) { bestSignal = signal; best = position; }
            }
            if (_stop) return false;
            motor.SetPosition(best);
            return motor.WaitForMoveComplete(10000);
        }
    }
}
