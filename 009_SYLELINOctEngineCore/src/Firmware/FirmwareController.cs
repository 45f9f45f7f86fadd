/*
 * Brings up the firmware board and the devices the configuration enables, then exposes them to the
 * rest of the engine. Initialize must run first: it loads parameters, connects, builds the motors,
 * lenses, chinrest, fixation, iris LEDs, galvos and SLDs, then homes and positions every motor and
 * collects a TestResult for each check. The motor dictionary filled there is what Dispose later
 * stops, and every motor's events are re-raised through this class. A ping timer, started
 * separately, watches the connection until StopPing or Dispose.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using SYLELIN.OctEngine.Core.Controllers;
using SYLELIN.OctEngine.Core.Devices;
using SYLELIN.OctEngine.Core.Diagnostics;
using SYLELIN.OctEngine.Core.Lasers;
using SYLELIN.SDOCT.FirmwareBridge;
using SYLELIN.SDOCT.FirmwareBridge.FirmwareClasses;

namespace SYLELIN.OctEngine.Core.Firmware
{
    /// <summary>
    /// The firmware board and its devices. Initialize connects to the board, creates the devices the configuration
    /// names, homes the motors and moves them to their start positions, and reports the checks as TestResults.
    /// </summary>
    class FirmwareController : IFirmwareController
    {
        /// <summary>
        /// Used both as the delay before the first ping and as the interval between pings, in
        /// milliseconds.
        /// </summary>
        const int PingPeriodMs = 1000;
        readonly OctEngineConfiguration _configuration;
        FirmwareBoard _board;
        Timer _pingTimer;
        /// <summary>
        /// Keyed by MotorType, so each type holds at most one motor; entries are added only by
        /// AddMotor during Initialize.
        /// </summary>
        readonly Dictionary<MotorType, IMotor> _motors = new Dictionary<MotorType, IMotor>();

        public FirmwareController(OctEngineConfiguration configuration)
        {
            _configuration = configuration;
            SystemParameters = new FirmwareParameters();
        }

        public event EventHandler<EventArgs> CommunicationInactive;
        public event EventHandler<EventArgs> PingFailure;
        public event EventHandler<MotorMoveCompleteEventArgs> MotorMoveComplete;
        public event EventHandler<MotorPositionEventArgs> MotorPositionChanged;

        /// <summary>
        /// The board-backed properties return null until Initialize has created the board.
        /// </summary>
        public FirmwareCalibration CalibrationValues { get { return _board == null ? null : _board.Calibration; } }
        public FirmwareParameters SystemParameters { get; private set; }
        public string FirmwareVersion { get { return _board == null ? null : _board.FirmwareVersion; } }
        public string FpgaVersion { get { return _board == null ? null : _board.FpgaVersion; } }
        public bool IsInitialized { get; private set; }
        public string FirmwareSelfTestError { get; private set; }
        public string FirmwareSelfTestWarning { get; private set; }
        public float? FixationFOVScaleX { get { return SystemParameters.Fixation.FixationFOVScaleX; } }
        public float? FixationFOVScaleY { get { return SystemParameters.Fixation.FixationFOVScaleY; } }
        public Dictionary<MotorType, IMotor> Motors { get { return _motors; } }
        public IOcularLensMotor OcularLensMotor { get; private set; }
        public ICornealLens CornealLensMotor { get; private set; }
        public IChinrest Chinrest { get; private set; }
        public IFixationDevice FixationDevice { get; private set; }
        public IIrisIllumination IrisIllumination { get; private set; }
        public IGalvo XGalvo { get; private set; }
        public IGalvo YGalvo { get; private set; }
        public IGalvo LGalvo { get; private set; }
        public ISld OctSld { get; private set; }
        public ISld FundusSld { get; private set; }

        public List<TestResult> Initialize()
        {
            var results = new List<TestResult>();
            // Parameters are loaded before connecting, so limits and defaults are available even
            // when the board does not answer and only the communication result comes back.
            SystemParameters.Load(_configuration.FileFirmwareParameters);
            _board = new FirmwareBoard();
            bool connected = _board.Connect();
            results.Add(new TestResult(TestItem.FirmwareCommunication, connected, "Firmware board connection", connected ? "connected" : "no answer", "", ""));
            if (!connected) return results;
            // Passes when the board reports any non-empty firmware version; the FPGA version
            // appears only in the actual value.
            results.Add(new TestResult(TestItem.FirmwareVersion, !string.IsNullOrEmpty(FirmwareVersion), "Firmware version", FirmwareVersion + " / " + FpgaVersion, "", ""));

            var p = SystemParameters; var cal = _board.Calibration;
            // The reference arm starts at its parameter default shifted by the calibrated logical
            // home offset; for example, default 5000 with offset -120 gives 4880, and with no
            // offset the default is used unchanged. Both polarization motors share the PMotor
            // parameters and prefer the calibrated operating position over the default.
            AddMotor(new Motor(MotorType.ReferenceArm, BoardMotor("RefArm", p.RefArmMotor), p.RefArmMotor.Default + (cal.RefArmMotor.LogicalHomeOffset ?? 0)));
            AddMotor(new Motor(MotorType.Polarization1, BoardMotor("P1", p.PMotor), cal.PMotor.InitialOperatingPosition ?? p.PMotor.Default));
            AddMotor(new Motor(MotorType.Polarization2, BoardMotor("P2", p.PMotor), cal.PMotor.InitialOperatingPosition ?? p.PMotor.Default));
            if (_configuration.IsOcularLensSupported)
            {
                var lens = new OcularLensMotor(BoardMotor("OcularLens", p.OcularLensMotor), p.OcularLensMotor);
                OcularLensMotor = lens; AddMotor(lens);
            }
            if (_configuration.IsCornealLensSupported)
            {
                var cr = new CornealLensMotor(BoardMotor("CornealLens", p.CRMotor), p.CRMotor);
                CornealLensMotor = cr; AddMotor(cr);
            }
            if (_configuration.IsChinrestSupported)
            {
                var x = new Motor(MotorType.CHINREST_X, BoardMotor("ChinX", p.ChinXMotor), p.ChinXMotor.Default);
                var y = new Motor(MotorType.CHINREST_Y, BoardMotor("ChinY", p.ChinYMotor), p.ChinYMotor.Default);
                var z = new Motor(MotorType.CHINREST_Z, BoardMotor("ChinZ", p.ChinZMotor), p.ChinZMotor.Default);
                AddMotor(x); AddMotor(y); AddMotor(z);
                Chinrest = new Chinrest(x, y, z);
            }
            if (_configuration.IsFixationSupported) FixationDevice = new FixationDevice(_board.Fixation, p.Fixation);
            if (_configuration.IsIrisIlliminationSupported) IrisIllumination = new IrisIllumination(_board.IrisLeds);
            XGalvo = new Galvo(_board, 'X'); YGalvo = new Galvo(_board, 'Y'); LGalvo = new Galvo(_board, 'L');
            OctSld = new Sld(_board.AddSld("OctSld", p.OctSld.MaximumCurrent));
            FundusSld = new Sld(_board.AddSld("LsloSld", p.LsloSld.MaximumCurrent));
            // A calibrated SLD current takes precedence over the parameter default when one is
            // present.
            OctSld.SetCurrent((double?)cal.OctSld.Current ?? p.OctSld.DefaultCurrent);
            FundusSld.SetCurrent((double?)cal.LsloSld.Current ?? p.LsloSld.DefaultCurrent);

            // home every motor, then move each to its start position
            foreach (var motor in _motors.Values) motor.FindHome();
            // All homing moves were started in the loop above before any wait, so the motors home
            // together and each one waits at most 10 s here. The corneal lens motor's FindHome
            // already blocks until it is home. A motor passes only if its wait ended in time and
            // the board reports it at home.
            foreach (var motor in _motors.Values)
            {
                bool home = motor.WaitForMoveComplete(10000) && motor.IsHome;
                results.Add(new TestResult(TestItem.MotorHome, home, motor.MotorType + " motor home", motor.GetPosition().ToString(CultureInfo.InvariantCulture), "", ""));
            }
            // Each default goes through SetPosition, so a default outside its motor's range throws
            // ArgumentOutOfRangeException out of Initialize. The waits that follow add no results.
            foreach (var motor in _motors.Values) motor.SetPosition(motor.GetDefault());
            foreach (var motor in _motors.Values) motor.WaitForMoveComplete(10000);

            foreach (var galvo in new[] { Tuple.Create("X", XGalvo), Tuple.Create("Y", YGalvo), Tuple.Create("L", LGalvo) })
            {
                // Galvo temperature limits come from the board's diagnostic data and are inclusive
                // at both ends.
                double t = galvo.Item2.Temperature, min = _board.Diagnostic.MinimumGalvoTemperature, max = _board.Diagnostic.MaximumGalvoTemperature;
                results.Add(new TestResult(TestItem.GalvoTemperature, t >= min && t <= max, galvo.Item1 + " galvo temperature", F(t), F(max), F(min)));
            }
            foreach (var sld in new[] { Tuple.Create("OCT", OctSld, p.OctSld), Tuple.Create("LSO", FundusSld, p.LsloSld) })
            {
                double c = sld.Item2.CurrentSetPoint;
                // The current setpoint must be above zero and no more than the SLD's maximum
                // current. The temperature check uses fixed bounds of 15 to 35, inclusive.
                results.Add(new TestResult(TestItem.SldCurrent, c > 0 && c <= sld.Item3.MaximumCurrent, sld.Item1 + " SLD current setpoint", F(c), F(sld.Item3.MaximumCurrent), "0"));
                results.Add(new TestResult(TestItem.SldTemperature, sld.Item2.Temperature >= 15 && sld.Item2.Temperature <= 35, sld.Item1 + " SLD temperature", F(sld.Item2.Temperature), "35", "15"));
            }
            // Joins the descriptions of all failed checks with "; "; for example, two failing
            // galvos give "X galvo temperature; Y galvo temperature". The value stays null when
            // every check passed.
            foreach (var r in results) if (!r.PassedTest) FirmwareSelfTestError = (FirmwareSelfTestError == null ? "" : FirmwareSelfTestError + "; ") + r.Description;
            IsInitialized = true;
            return results;
        }

        /// <summary>
        /// Formats with at most two decimals in invariant culture: 23.456 gives "23.46" and 25
        /// gives "25".
        /// </summary>
        static string F(double v) { return v.ToString("0.##", CultureInfo.InvariantCulture); }

        /// <summary>
        /// Registers the motor on the board with its parameter range, passing the minimum again as
        /// the third argument. Counts per tick are forced to at least 1, so a value of 0 or below
        /// becomes 1.
        /// </summary>
        BoardMotor BoardMotor(string name, MotorParameters p) { return _board.AddMotor(name, p.Minimum, p.Maximum, p.Minimum, Math.Max(1, p.CountsPerTick)); }

        /// <summary>
        /// The forwarders read the controller's events at raise time, so handlers subscribed after
        /// Initialize still receive motor events, with the motor as sender.
        /// </summary>
        void AddMotor(Motor motor)
        {
            _motors[motor.MotorType] = motor;
            motor.PositionChanged += (s, e) => { var h = MotorPositionChanged; if (h != null) h(s, e); };
            motor.MoveComplete += (s, e) => { var h = MotorMoveComplete; if (h != null) h(s, e); };
        }

        /// <summary>Enables or disables the SLDs (the board's light sources).</summary>
        public void Enable(bool enable)
        {
            if (OctSld != null) OctSld.Enable = enable;
            if (FundusSld != null) FundusSld.Enable = enable;
        }

        /// <summary>Pings the board once a second; a failed ping raises PingFailure and CommunicationInactive.</summary>
        public void StartPing()
        {
            StopPing();
            // The callback runs on a thread-pool thread, and a missing board counts as a failed
            // ping. Each failure raises PingFailure and then CommunicationInactive, once per
            // period for as long as pings keep failing.
            _pingTimer = new Timer(state =>
            {
                if (_board != null && _board.Ping()) return;
                var f = PingFailure; if (f != null) f(this, EventArgs.Empty);
                var i = CommunicationInactive; if (i != null) i(this, EventArgs.Empty);
            }, null, PingPeriodMs, PingPeriodMs);
        }

        public void StopPing() { StopPingingOnly(); }

        public void StopPingingOnly()
        {
            // The field is cleared before the timer is disposed, so a repeated call, including the
            // one from StartPing, finds no timer and does nothing.
            var t = _pingTimer; _pingTimer = null;
            if (t != null) t.Dispose();
        }

        public void Dispose()
        {
            // Pinging stops first; the motors are then stopped and both SLDs switched off before
            // the board itself is disposed.
            StopPing();
            foreach (var m in _motors.Values) m.Stop();
            if (OctSld != null) OctSld.Off();
            if (FundusSld != null) FundusSld.Off();
            if (_board != null) _board.Dispose();
        }
    }
}
