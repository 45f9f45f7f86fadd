// Stand-in for SYLELIN.SDOCT.FirmwareBridge, the library that talks to the OCT scanner's firmware board
// (motors, SLDs, galvos, fixation display, chinrest eye sensor, iris LEDs). This simulated board keeps every
// device in memory: motors move toward their target over time and report their position, SLDs report current,
// power and temperature. Used by SYLELIN.OctEngine.Core in simulated mode.
using System;
using System.Collections.Generic;
using System.Threading;

namespace SYLELIN.SDOCT.FirmwareBridge
{
    /// <summary>Simulated firmware board.</summary>
    public class FirmwareBoard : IDisposable
    {
        readonly Dictionary<string, BoardMotor> _motors = new Dictionary<string, BoardMotor>();
        readonly Dictionary<string, BoardSld> _slds = new Dictionary<string, BoardSld>();
        readonly Random _random = new Random(1);

        public FirmwareBoard()
        {
            FirmwareVersion = "SIM-FW 2.4.1";
            FpgaVersion = "SIM-FPGA 1.7";
            Calibration = new FirmwareCalibration();
            Diagnostic = new FirmwareDiagnostic();
            Fixation = new BoardFixation();
            IrisLeds = new BoardIrisLeds();
        }

        public string FirmwareVersion { get; private set; }
        public string FpgaVersion { get; private set; }
        public FirmwareCalibration Calibration { get; private set; }
        public FirmwareDiagnostic Diagnostic { get; private set; }
        public BoardFixation Fixation { get; private set; }
        public BoardIrisLeds IrisLeds { get; private set; }
        public bool IsConnected { get; private set; }

        /// <summary>Opens the link to the board; the simulated board always answers.</summary>
        public bool Connect() { IsConnected = true; return true; }

        /// <summary>A ping succeeds while the board is connected.</summary>
        public bool Ping() { return IsConnected; }

        public BoardMotor AddMotor(string name, int minimum, int maximum, int home, int countsPerTick)
        {
            var motor = new BoardMotor(name, minimum, maximum, home, countsPerTick);
            _motors[name] = motor;
            return motor;
        }

        public BoardMotor GetMotor(string name) { BoardMotor m; _motors.TryGetValue(name, out m); return m; }

        public BoardSld AddSld(string name, double maximumCurrent)
        {
            var sld = new BoardSld(name, maximumCurrent);
            _slds[name] = sld;
            return sld;
        }

        /// <summary>Galvo temperature in degrees Celsius: 31 degrees plus a little noise.</summary>
        public double ReadGalvoTemperature(char axis)
        {
            lock (_random) { return 31.0 + (axis - 'L') * 0.1 + _random.NextDouble() * 0.4; }
        }

        public void Dispose()
        {
            foreach (var m in _motors.Values) m.Dispose();
            IsConnected = false;
        }
    }

    /// <summary>A stepper motor on the board. It moves toward its target by CountsPerTick every 5 ms.</summary>
    public class BoardMotor : IDisposable
    {
        readonly object _lock = new object();
        Timer _timer;
        int _target;

        public BoardMotor(string name, int minimum, int maximum, int home, int countsPerTick)
        {
            Name = name; Minimum = minimum; Maximum = maximum; HomePosition = home; CountsPerTick = countsPerTick;
            Position = home; _target = home; IsHome = false;
        }

        public string Name { get; private set; }
        public int Minimum { get; private set; }
        public int Maximum { get; private set; }
        public int HomePosition { get; private set; }
        public int CountsPerTick { get; set; }
        public int Position { get; private set; }
        public int Target { get { return _target; } }
        public bool IsMoving { get; private set; }
        public bool IsHome { get; private set; }

        /// <summary>Raised on every step with the new position.</summary>
        public event EventHandler<int> PositionReported;
        /// <summary>Raised when the motor stops (target reached or stopped), with the final position.</summary>
        public event EventHandler<int> MoveDone;

        public void MoveTo(int target)
        {
            lock (_lock)
            {
                _target = Math.Max(Minimum, Math.Min(Maximum, target));
                IsHome = false;
                _homing = false;
                StartMotion();
            }
        }

        /// <summary>Moves without limit toward the end stop in the given direction (+1 or -1) until Stop.</summary>
        public void Jog(int direction) { MoveTo(direction > 0 ? Maximum : Minimum); }

        public void FindHome()
        {
            lock (_lock)
            {
                _target = HomePosition;
                IsHome = false;
                _homing = true;
                StartMotion();
            }
        }
        bool _homing;

        public void Stop()
        {
            bool wasMoving;
            lock (_lock)
            {
                wasMoving = IsMoving;
                _target = Position;
                IsMoving = false;
                _homing = false;
                if (_timer != null) { _timer.Dispose(); _timer = null; }
            }
            if (wasMoving) { var h = MoveDone; if (h != null) h(this, Position); }
        }

        void StartMotion()
        {
            IsMoving = true;
            if (_timer == null) _timer = new Timer(Step, null, 5, 5);
        }

        void Step(object state)
        {
            int position; bool done = false;
            lock (_lock)
            {
                if (!IsMoving) return;
                int delta = _target - Position;
                int step = Math.Sign(delta) * Math.Min(Math.Abs(delta), CountsPerTick);
                Position += step;
                position = Position;
                if (Position == _target)
                {
                    IsMoving = false;
                    done = true;
                    if (_homing) { IsHome = true; _homing = false; }
                    if (_timer != null) { _timer.Dispose(); _timer = null; }
                }
            }
            var p = PositionReported; if (p != null) p(this, position);
            if (done) { var h = MoveDone; if (h != null) h(this, position); }
        }

        public void Dispose() { lock (_lock) { if (_timer != null) { _timer.Dispose(); _timer = null; } IsMoving = false; } }
    }

    /// <summary>A super-luminescent diode channel.</summary>
    public class BoardSld
    {
        public BoardSld(string name, double maximumCurrent) { Name = name; MaximumCurrent = maximumCurrent; Enabled = true; }
        public string Name { get; private set; }
        public double MaximumCurrent { get; private set; }
        public bool Enabled { get; set; }
        public bool IsOn { get; private set; }
        public double CurrentSetpoint { get; private set; }
        /// <summary>The driver delivers the setpoint while on and nothing while off.</summary>
        public double CurrentActual { get { return IsOn && Enabled ? CurrentSetpoint : 0; } }
        /// <summary>Optical power in mW: 0.06 mW per mA above a 20 mA threshold.</summary>
        public double Power { get { return Math.Max(0, CurrentActual - 20) * 0.06; } }
        /// <summary>Temperature in degrees Celsius, held at 25 by the TEC plus self heating.</summary>
        public double Temperature { get { return 25.0 + CurrentActual * 0.01; } }
        public bool SafetyJumperRemoved { get { return false; } }
        public void On() { if (Enabled) IsOn = true; }
        public void Off() { IsOn = false; }
        public void SetCurrent(double current) { CurrentSetpoint = Math.Max(0, Math.Min(MaximumCurrent, current)); }
    }

    /// <summary>The fixation target display (an LED matrix with backlight).</summary>
    public class BoardFixation
    {
        public int WidthPixels { get { return 320; } }
        public int HeightPixels { get { return 240; } }
        public bool IsOn { get; set; }
        public bool BacklightOn { get; set; }
        public int X { get; private set; }
        public int Y { get; private set; }
        public void SetTarget(int x, int y)
        {
            X = Math.Max(0, Math.Min(WidthPixels - 1, x));
            Y = Math.Max(0, Math.Min(HeightPixels - 1, y));
        }
    }

    /// <summary>Iris illumination LEDs, intensity 0..255.</summary>
    public class BoardIrisLeds
    {
        public int Minimum { get { return 0; } }
        public int Maximum { get { return 255; } }
        public int Setpoint { get; private set; }
        public bool Enabled { get { return true; } }
        public int Actual { get { return Setpoint; } }
        public void SetIntensity(int value) { Setpoint = Math.Max(Minimum, Math.Min(Maximum, value)); }
    }

    /// <summary>Per-instrument calibration values stored on the board.</summary>
    public class FirmwareCalibration
    {
        public FirmwareCalibration()
        {
            ChinXMotor = new MotorCalibration { LogicalHomeOffset = 0 };
            ChinYMotor = new MotorCalibration { LogicalHomeOffset = 0 };
            ChinZMotor = new MotorCalibration { LogicalHomeOffset = 0 };
            CRMotor = new MotorCalibration { LogicalHomeOffset = 0 };
            OcularLensMotor = new MotorCalibration { LogicalHomeOffset = 120 };
            RefArmMotor = new MotorCalibration { LogicalHomeOffset = 2000 };
            PMotor = new PolarizationMotorCalibration { LogicalHomeOffset = 0, InitialOperatingPosition = 90 };
            Fixation = new FixationCalibration { OffsetX = 0, OffsetY = 0 };
            LsloSld = new SldCalibration { Current = 80f };
            OctSld = new SldCalibration { Current = 120f };
        }
        public MotorCalibration ChinXMotor { get; set; }
        public MotorCalibration ChinYMotor { get; set; }
        public MotorCalibration ChinZMotor { get; set; }
        public MotorCalibration CRMotor { get; set; }
        public MotorCalibration OcularLensMotor { get; set; }
        public MotorCalibration RefArmMotor { get; set; }
        public PolarizationMotorCalibration PMotor { get; set; }
        public FixationCalibration Fixation { get; set; }
        public SldCalibration LsloSld { get; set; }
        public SldCalibration OctSld { get; set; }
    }

    public class MotorCalibration { public int? LogicalHomeOffset { get; set; } }
    public class PolarizationMotorCalibration : MotorCalibration { public int? InitialOperatingPosition { get; set; } }
    public class FixationCalibration { public int? OffsetX { get; set; } public int? OffsetY { get; set; } }
    public class SldCalibration { public float? Current { get; set; } }

    /// <summary>Diagnostic limits of the board.</summary>
    public class FirmwareDiagnostic
    {
        public double MinimumGalvoTemperature { get { return 10; } }
        public double MaximumGalvoTemperature { get { return 50; } }
    }
}
