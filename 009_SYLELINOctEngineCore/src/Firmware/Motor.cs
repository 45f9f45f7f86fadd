/*
 * Drives one board motor in counts, keeping a setpoint and a wait handle in step with the board's
 * callbacks. Every move passes through Move, which records the target and resets the handle; the
 * board's MoveDone callback raises MoveComplete and then releases any waiters. OcularLensMotor
 * maps diopters to counts around the middle of the range, and CornealLensMotor maps In and Out to
 * two fixed positions.
 */
using System;
using System.Threading;
using SYLELIN.OctEngine.Core.Devices;
using SYLELIN.SDOCT.FirmwareBridge;
using SYLELIN.SDOCT.FirmwareBridge.FirmwareClasses;

namespace SYLELIN.OctEngine.Core.Firmware
{
    /// <summary>A motor of the firmware board. Positions are motor counts within [GetMinimum, GetMaximum].</summary>
    class Motor : IMotor
    {
        protected readonly BoardMotor _board;
        readonly int _default;
        /// <summary>
        /// Signaled while the motor is idle; it starts signaled, so a wait before any move returns
        /// true at once.
        /// </summary>
        readonly ManualResetEvent _idle = new ManualResetEvent(true);
        /// <summary>
        /// The last commanded target rather than the measured position; increments build on it.
        /// </summary>
        int _setpoint;

        public Motor(MotorType motorType, BoardMotor board, int defaultPosition)
        {
            MotorType = motorType;
            _board = board;
            _default = defaultPosition;
            // The setpoint starts at the board position, so the first increment is relative to
            // where the motor stands.
            _setpoint = board.Position;
            _board.PositionReported += (s, position) => OnPositionChanged(position);
            _board.MoveDone += (s, position) => OnMoveDone(position);
        }

        public MotorType MotorType { get; private set; }
        public bool IsHome { get { return _board.IsHome; } }
        public bool IsMoving { get { return _board.IsMoving; } }
        public bool IsMoveComplete { get { return !_board.IsMoving; } }

        public event EventHandler<MotorMoveCompleteEventArgs> MoveComplete;
        public event EventHandler<MotorPositionEventArgs> PositionChanged;

        public int GetDefault() { return _default; }
        public int GetMaximum() { return _board.Maximum; }
        public int GetMinimum() { return _board.Minimum; }
        public int GetPosition() { return _board.Position; }
        public int GetPositionSetpoint() { return _setpoint; }

        /// <summary>Moves to pos; a position outside [GetMinimum, GetMaximum] is refused with ArgumentOutOfRangeException.</summary>
        public virtual void SetPosition(int pos)
        {
            if (pos < GetMinimum() || pos > GetMaximum())
                throw new ArgumentOutOfRangeException("pos", pos, MotorType + " motor position must be within " + GetMinimum() + " and " + GetMaximum() + ".");
            Move(pos);
        }

        /// <summary>Moves by step counts; the target is clipped to the motor's range.</summary>
        public void IncrementPlus(int step) { Move(Math.Min(GetMaximum(), _setpoint + Math.Abs(step))); }
        /// <summary>
        /// Increments take the absolute step, so its sign is ignored, and build on the setpoint.
        /// For example, setpoint 980 with maximum 1000 and IncrementPlus(50) targets 1000.
        /// Increments clip to the range instead of throwing, unlike SetPosition.
        /// </summary>
        public void IncrementMinus(int step) { Move(Math.Max(GetMinimum(), _setpoint - Math.Abs(step))); }

        /// <summary>Moves toward the end of the range until Stop.</summary>
        public void JogPlus() { Move(GetMaximum()); }
        /// <summary>
        /// Jogging targets the end of the range, so the motor stops there unless Stop comes first.
        /// </summary>
        public void JogMinus() { Move(GetMinimum()); }

        public virtual void FindHome()
        {
            // The setpoint becomes the home position first, so the MoveDone status is judged
            // against home.
            _setpoint = _board.HomePosition;
            _idle.Reset();
            _board.FindHome();
            // If the board is already idle when FindHome returns, the handle is set again so
            // waiters are not held until their timeout.
            if (!_board.IsMoving) _idle.Set();
        }

        /// <summary>
        /// After a stop the setpoint takes the current position, so later increments start from
        /// where the motor stopped.
        /// </summary>
        public void Stop() { _board.Stop(); _setpoint = _board.Position; }

        /// <summary>
        /// Returns true if the motor became idle within the timeout and false otherwise.
        /// </summary>
        public bool WaitForMoveComplete(int timeoutms) { return _idle.WaitOne(timeoutms); }

        protected void Move(int target)
        {
            _setpoint = target;
            // A move to the spot where an idle motor already stands never reaches the board:
            // MoveComplete is raised at once with Success, and the handle stays signaled.
            if (target == _board.Position && !_board.IsMoving)
            {
                OnMoveDone(target);
                return;
            }
            // The handle is reset before the board command, so a MoveDone that arrives immediately
            // afterwards still sets it.
            _idle.Reset();
            _board.MoveTo(target);
        }

        protected virtual void OnPositionChanged(int position)
        {
            var h = PositionChanged; if (h != null) h(this, new MotorPositionEventArgs(position, MotorType));
        }

        /// <summary>MoveComplete comes before the waiters are released, so a new move started by a waiter gets only its own event.</summary>
        protected virtual void OnMoveDone(int position)
        {
            int setpoint = _setpoint;
            // For example, with setpoint 400 a report of 400 gives Success and a report of 380
            // gives Stopped.
            var status = position == setpoint ? MotorMoveCompleteStatus.Success : MotorMoveCompleteStatus.Stopped;
            var h = MoveComplete; if (h != null) h(this, new MotorMoveCompleteEventArgs(status, null, position, setpoint));
            // The handle is released only when the board reports no further motion.
            if (!_board.IsMoving) _idle.Set();
        }

        public void Dispose() { _board.Stop(); }
    }

    /// <summary>The ocular lens motor: positions in diopters, CountsPerDiopter counts per diopter around the middle of the range.</summary>
    class OcularLensMotor : Motor, IOcularLensMotor
    {
        readonly SDOCT.FirmwareBridge.FirmwareClasses.OcularLensMotor _parameters;

        public OcularLensMotor(BoardMotor board, SDOCT.FirmwareBridge.FirmwareClasses.OcularLensMotor parameters)
            : base(MotorType.OcularLens, board, parameters.Default) { _parameters = parameters; }

        public float MaximumDiopters { get { return _parameters.MaximumDiopters; } }
        public float MinimumDiopters { get { return _parameters.MinimumDiopters; } }

        /// <summary>While locked the lens refuses every move.</summary>
        public bool LockEnable { get; set; }

        /// <summary>
        /// Uses a float midpoint, so a range of 0..1001 gives 500.5 rather than a truncated value.
        /// </summary>
        float ZeroCounts { get { return (GetMinimum() + GetMaximum()) / 2f; } }

        public float GetPositionDiopters() { return (GetPosition() - ZeroCounts) / _parameters.CountsPerDiopter; }
        public float GetPositionDioptersSetpoint() { return (GetPositionSetpoint() - ZeroCounts) / _parameters.CountsPerDiopter; }

        /// <summary>Moves to diopters; outside [MinimumDiopters, MaximumDiopters] is refused with ArgumentOutOfRangeException.</summary>
        public void SetPositionDiopters(float diopters)
        {
            if (diopters < MinimumDiopters || diopters > MaximumDiopters)
                throw new ArgumentOutOfRangeException("diopters", diopters, "Ocular lens must be within " + MinimumDiopters + " and " + MaximumDiopters + " D.");
            // For example, with a range of 0..1000 (zero at 500) and 40 counts per diopter, −2.5 D
            // gives 500 − 100 = 400 counts. The value then passes the lock and range checks in
            // SetPosition.
            SetPosition((int)Math.Round(ZeroCounts + diopters * _parameters.CountsPerDiopter));
        }

        public override void SetPosition(int pos)
        {
            // The lock is checked in this override, so it covers SetPositionDiopters and the final
            // move of DoHomingSequence. Increments, jogs and FindHome call Move directly and
            // bypass it.
            if (LockEnable) throw new InvalidOperationException("The ocular lens is locked.");
            base.SetPosition(pos);
        }

        /// <summary>Homes, waits for it, then moves offsetPositionAfterHome counts from home.</summary>
        public void DoHomingSequence(int offsetPositionAfterHome)
        {
            FindHome();
            WaitForMoveComplete(30000);
            // The target is GetMinimum() plus the offset; for example, minimum 0 with offset 300
            // gives 300. It goes through the lock and range checks.
            SetPosition(GetMinimum() + offsetPositionAfterHome);
        }
    }

    /// <summary>The corneal (anterior) lens, moved in or out of the beam.</summary>
    class CornealLensMotor : Motor, ICornealLens
    {
        readonly CRMotor _parameters;

        public CornealLensMotor(BoardMotor board, CRMotor parameters) : base(MotorType.CornealLens, board, parameters.Default) { _parameters = parameters; }

        public event EventHandler<EventArgs> HomeFailStateDetected;

        public int PositionInSetpoint { get { return _parameters.PositionIn; } }
        public int PositionOutSetpoint { get { return _parameters.PositionOut; } }

        public LensPosition LensPosition
        {
            get
            {
                if (IsMoving) return LensPosition.Moving;
                // Any resting position other than exactly the In setpoint is reported as Out.
                return GetPosition() == PositionInSetpoint ? LensPosition.In : LensPosition.Out;
            }
        }

        public void SetPosition(LensPosition pos)
        {
            // Moving is not a target, so it is rejected with ArgumentException.
            if (pos == LensPosition.Moving) throw new ArgumentException("The lens can only be moved In or Out.", "pos");
            SetPosition(pos == LensPosition.In ? PositionInSetpoint : PositionOutSetpoint);
        }

        public override void FindHome()
        {
            base.FindHome();
            // Blocks for up to 30 s. HomeFailStateDetected is raised when the wait times out or
            // the board does not report home.
            if (!WaitForMoveComplete(30000) || !IsHome) { var h = HomeFailStateDetected; if (h != null) h(this, EventArgs.Empty); }
        }
    }
}
