/*
 * Wraps board hardware in the device interfaces the engine uses: the chinrest's three motors, the
 * fixation target, the iris LEDs and the galvo temperatures. Chinrest listens to its motors'
 * events to track which eye is in front and when homing ends. FixationDevice converts percent
 * locations to board pixels and back. IrisIllumination and Galvo pass values straight through to
 * the board, with a range check on intensity.
 */
using System;
using System.Threading;
using System.Windows;
using SYLELIN.OctEngine.Core.Devices;
using SYLELIN.SDOCT.FirmwareBridge;
using SYLELIN.SDOCT.FirmwareBridge.FirmwareClasses;

namespace SYLELIN.OctEngine.Core.Firmware
{
    /// <summary>
    /// The chinrest: three motors (X left/right, Y up/down, Z toward the instrument) and the eye sensor, which tells
    /// from the X position which eye is in front of the objective (left of center: right eye, OD; right of center: OS).
    /// </summary>
    class Chinrest : IChinrest
    {
        /// <summary>
        /// _homing counts the motor completions still expected while homing; _eye caches the last
        /// eye reading so the change event fires only on an actual change.
        /// </summary>
        readonly Motor _x, _y, _z;
        int _homing;
        EyeSensor _eye;

        public Chinrest(Motor x, Motor y, Motor z)
        {
            _x = x; _y = y; _z = z;
            // The initial eye state is read from the X position before subscribing; after that,
            // every X position report re-evaluates it.
            _eye = ReadEyeSensor();
            _x.PositionChanged += (s, e) => UpdateEyeSensor();
            foreach (var m in new[] { _x, _y, _z }) m.MoveComplete += OnMotorMoveComplete;
        }

        public event EventHandler<DataChangedEventArgs<EyeSensor>> EyeSensorStatusChanged;
        public event EventHandler<MotorMoveCompleteEventArgs> HomeComplete;

        public EyeSensor EyeSensorStatus { get { return _eye; } }
        public bool IsHoming { get { return _homing > 0; } }
        public bool IsMoving { get { return _x.IsMoving || _y.IsMoving || _z.IsMoving; } }
        public IMotor XMotor { get { return _x; } }
        public IMotor YMotor { get { return _y; } }
        public IMotor ZMotor { get { return _z; } }

        /// <summary>Homes the three motors; HomeComplete comes when the last one is home.</summary>
        public void FindHome()
        {
            // The counter is set to 3 before any motor starts, so completions that arrive early
            // still count down from the full number.
            Interlocked.Exchange(ref _homing, 3);
            _x.FindHome(); _y.FindHome(); _z.FindHome();
        }

        public void Jog(ChinrestDirection direction)
        {
            switch (direction)
            {
                case ChinrestDirection.Left: _x.JogMinus(); break;
                case ChinrestDirection.Right: _x.JogPlus(); break;
                case ChinrestDirection.Down: _y.JogMinus(); break;
                case ChinrestDirection.Up: _y.JogPlus(); break;
                case ChinrestDirection.Back: _z.JogMinus(); break;
                // Any direction other than the five named ones, Forward included, moves Z toward
                // its maximum.
                default: _z.JogPlus(); break;
            }
        }

        public void MoveIncremental(ChinrestDirection direction, int counts)
        {
            switch (direction)
            {
                case ChinrestDirection.Left: _x.IncrementMinus(counts); break;
                case ChinrestDirection.Right: _x.IncrementPlus(counts); break;
                case ChinrestDirection.Down: _y.IncrementMinus(counts); break;
                case ChinrestDirection.Up: _y.IncrementPlus(counts); break;
                case ChinrestDirection.Back: _z.IncrementMinus(counts); break;
                default: _z.IncrementPlus(counts); break;
            }
        }

        /// <summary>Moves to absolute motor positions; with wait the call returns when all motors stopped.</summary>
        public void MoveTo(float x, float y, float z, bool wait)
        {
            // Targets are rounded to whole counts and commanded in X, Y, Z order, each
            // range-checked by Motor.SetPosition. The waits run one after another, so a waiting
            // call can take up to 90 s.
            _x.SetPosition((int)Math.Round(x)); _y.SetPosition((int)Math.Round(y)); _z.SetPosition((int)Math.Round(z));
            if (wait) { _x.WaitForMoveComplete(30000); _y.WaitForMoveComplete(30000); _z.WaitForMoveComplete(30000); }
        }

        /// <summary>
        /// Z is held at its last commanded setpoint, not its measured position.
        /// </summary>
        public void MoveTo(float x, float y, bool wait) { MoveTo(x, y, _z.GetPositionSetpoint(), wait); }

        public void Stop() { _x.Stop(); _y.Stop(); _z.Stop(); }

        EyeSensor ReadEyeSensor()
        {
            // Uses a dead band of one twentieth of the X range around the center, with integer
            // division. For example, a range of 0..2000 gives center 1000 and band 100, so 850
            // reads RightEye, 1050 Unknown and 1150 LeftEye.
            int center = (_x.GetMinimum() + _x.GetMaximum()) / 2, position = _x.GetPosition(), band = (_x.GetMaximum() - _x.GetMinimum()) / 20;
            if (position < center - band) return EyeSensor.RightEye;
            if (position > center + band) return EyeSensor.LeftEye;
            return EyeSensor.Unknown;
        }

        void UpdateEyeSensor()
        {
            var now = ReadEyeSensor();
            var old = _eye;
            if (now == old) return;
            _eye = now;
            var h = EyeSensorStatusChanged; if (h != null) h(this, new DataChangedEventArgs<EyeSensor>(old, now));
        }

        void OnMotorMoveComplete(object sender, MotorMoveCompleteEventArgs e)
        {
            // Only completions that arrive during homing count, from any of the three motors.
            // Interlocked.Decrement makes the countdown atomic, so exactly one completion reaches
            // zero and raises HomeComplete with that motor's event args.
            if (_homing > 0 && Interlocked.Decrement(ref _homing) == 0)
            {
                var h = HomeComplete; if (h != null) h(this, e);
            }
        }

        public void Dispose() { Stop(); }
    }

    /// <summary>
    /// The fixation target. Locations are in percent of the display (0..100 in X and Y), slewed to the display's pixels.
    /// </summary>
    class FixationDevice : IFixationDevice
    {
        readonly BoardFixation _board;
        readonly SDOCT.FirmwareBridge.FirmwareClasses.Fixation _parameters;
        /// <summary>
        /// Holds the last accepted location in percent, not pixels.
        /// </summary>
        Point _setpoint = new Point(50, 50);

        public FixationDevice(BoardFixation board, SDOCT.FirmwareBridge.FirmwareClasses.Fixation parameters)
        {
            _board = board; _parameters = parameters;
            // The target is centered at 50 %, 50 % without raising an event; LockEnable is still
            // false here, so this move always happens.
            SlewToLocation(50, 50, false);
        }

        public event EventHandler<EventArgs> FixationEnableChanged;
        public event EventHandler<LocationEventArgs> FixationOffsetChanged;

        public bool IsOn { get { return _board.IsOn; } }
        public bool LockEnable { get; set; }
        public Point LocationSetpoint { get { return _setpoint; } }
        public Point LocationActual
        {
            // Converts board pixels back to percent over WidthPixels-1 and HeightPixels-1, so the
            // last pixel maps to 100 %.
            get { return new Point(_board.X * 100.0 / (_board.WidthPixels - 1), _board.Y * 100.0 / (_board.HeightPixels - 1)); }
        }

        public void BacklightOn() { _board.BacklightOn = true; }
        public void BacklightOff() { _board.BacklightOn = false; }

        public void On() { if (!_board.IsOn) { _board.IsOn = true; RaiseEnable(); } }
        public void Off() { Off(false); }
        /// <summary>
        /// With suppressChangeEvent the target switches off without raising FixationEnableChanged.
        /// On and Off do nothing and raise nothing when the target is already in that state.
        /// </summary>
        public void Off(bool suppressChangeEvent) { if (_board.IsOn) { _board.IsOn = false; if (!suppressChangeEvent) RaiseEnable(); } }

        /// <summary>Moves the target; percentages outside 0..100 are refused. Ignored while LockEnable is set.</summary>
        public void SlewToLocation(double xPercent, double yPercent, bool sendChangeEvent)
        {
            // The range is checked before LockEnable, so out-of-range values throw even while the
            // target is locked.
            if (xPercent < 0 || xPercent > 100 || yPercent < 0 || yPercent > 100)
                throw new ArgumentOutOfRangeException("xPercent", "Fixation location must be within 0..100 percent.");
            if (LockEnable) return;
            _setpoint = new Point(xPercent, yPercent);
            // For example, on a display 640 pixels wide, 50 % gives 0.5 × 639 = 319.5, which
            // Math.Round rounds to the even value 320.
            _board.SetTarget((int)Math.Round(xPercent / 100 * (_board.WidthPixels - 1)), (int)Math.Round(yPercent / 100 * (_board.HeightPixels - 1)));
            // The event is raised only when sendChangeEvent is set and a handler exists; it
            // carries the percent setpoint.
            var h = FixationOffsetChanged; if (sendChangeEvent && h != null) h(this, new LocationEventArgs(_setpoint));
        }

        /// <summary>
        /// Places the target so that a feature at featurePositionPercent of the image comes to the image center: the
        /// target moves opposite to the feature's offset, scaled by the display's field-of-view factors.
        /// </summary>
        public Point SetLocationRelativeToFeaturePosition(Point featurePositionPercent)
        {
            // A missing scale counts as 1. For example, setpoint X 50 with the feature at 60 % and
            // scale 1.5 gives 50 − 15 = 35. Results are clamped to 0..100, so SlewToLocation never
            // throws from here, and while the target is locked the unchanged setpoint is returned.
            double sx = _parameters.FixationFOVScaleX ?? 1, sy = _parameters.FixationFOVScaleY ?? 1;
            double x = Math.Max(0, Math.Min(100, _setpoint.X - (featurePositionPercent.X - 50) * sx));
            double y = Math.Max(0, Math.Min(100, _setpoint.Y - (featurePositionPercent.Y - 50) * sy));
            SlewToLocation(x, y, true);
            return _setpoint;
        }

        void RaiseEnable() { var h = FixationEnableChanged; if (h != null) h(this, EventArgs.Empty); }
    }

    class IrisIllumination : IIrisIllumination
    {
        readonly BoardIrisLeds _board;
        public IrisIllumination(BoardIrisLeds board) { _board = board; }
        public int CurrentIntensity { get { return _board.Actual; } }
        public int IntensitySetpoint { get { return _board.Setpoint; } }
        public bool IsEnabled { get { return _board.Enabled; } }
        public int MaximumIntensity { get { return _board.Maximum; } }
        public int MinimumIntensity { get { return _board.Minimum; } }

        /// <summary>Sets the LED intensity; values outside Minimum..MaximumIntensity are refused.</summary>
        public void SetIntensity(int value)
        {
            // The bounds are inclusive and read from the board on every call.
            if (value < MinimumIntensity || value > MaximumIntensity)
                throw new ArgumentOutOfRangeException("value", value, "Iris illumination must be within " + MinimumIntensity + " and " + MaximumIntensity + ".");
            _board.SetIntensity(value);
        }
    }

    class Galvo : IGalvo
    {
        readonly FirmwareBoard _board; readonly char _axis;
        public Galvo(FirmwareBoard board, char axis) { _board = board; _axis = axis; }
        /// <summary>
        /// Each read queries the board; nothing is cached.
        /// </summary>
        public double Temperature { get { return _board.ReadGalvoTemperature(_axis); } }
    }
}
