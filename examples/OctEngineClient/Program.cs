/*
 * Exercises the OCT engine through the connection manager as a list of named steps. The first
 * argument chooses the binding and event mode. Every step runs through Step, which prints either
 * the result or the base exception's message and counts failures in a shared static counter, so
 * later steps still run after an earlier one fails. Steps that wait for engine events signal a
 * ManualResetEvent from the handler and block in Wait. The number of failures decides the exit
 * code.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using SYLELIN.OctEngine.ConnectionManager;
using SYLELIN.OctEngine.Core;
using SYLELIN.OctEngine.Core.Controllers;
using SYLELIN.OctEngine.Core.Devices;
using SYLELIN.OctEngine.Wcf.Utility;
using OctManager = SYLELIN.OctEngine.ConnectionManager.OctManager;
using Versions = SYLELIN.OctEngine.ConnectionManager.Versions;

namespace OctEngineClient
{
    /// <summary>
    /// OctEngineClient [tcp|poll|none]: runs the scanner through the OCT engine client. "tcp" (default) starts the
    /// service host and receives events by duplex callback, "poll" the same with polled events, "none" the engine
    /// in this process.
    /// </summary>
    internal static class Program
    {
        /// <summary>
        /// Only Step increments this counter. Main returns 1 when it is non-zero.
        /// </summary>
        private static int _failures;

        /// <summary>
        /// The name is left-aligned in 28 columns. GetBaseException shows the innermost exception's
        /// message, so a wrapped service fault reports its root cause.
        /// </summary>
        private static void Step(string name, Func<string> action)
        {
            try
            {
                Console.WriteLine("{0,-28} {1}", name, action());
            }
            catch (Exception exception)
            {
                _failures++;
                Console.WriteLine("{0,-28} FAILED: {1}", name, exception.GetBaseException().Message);
            }
        }

        /// <summary>
        /// Throws after 30000 ms without a signal; on success it returns the label so a step can
        /// use it in its output.
        /// </summary>
        private static string Wait(ManualResetEvent done, string what)
        {
            if (!done.WaitOne(30000)) throw new TimeoutException("no " + what);
            return what;
        }

        private static int Main(string[] args)
        {
            // Any mode other than "none" uses the Tcp binding, including unknown strings. For
            // example, "poll" gives Tcp with the third StartSession argument false, while "tcp"
            // gives true.
            string mode = args.Length > 0 ? args[0] : "tcp";
            BindingCode binding = mode == "none" ? BindingCode.None : BindingCode.Tcp;
            string configuration = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "OctEngine.xml");

            Step("StartSession " + binding, () => { OctManager.StartSession(binding, true, mode != "poll"); return "host running: " + WcfServiceHostManager.IsServiceHostRunning("SYLELIN.OctEngine.Wcf.Host.exe"); });
            Step("Create", () => { OctManager.Create(OctControllerType.OctExotics, configuration); return OctManager.OctEngineController.GetType().Name; });
            // engine is read once here and reused. Only the reboot step reads
            // OctManager.OctEngineController again.
            IAcquisitionController engine = OctManager.OctEngineController;
            Step("Initialize", () => engine.Initialize().Count(result => result.PassedTest) + " tests passed");
            Step("Versions", () => "engine " + Versions.OctEngine + ", firmware " + Versions.Firmware + ", FPGA " + Versions.Fpga);
            // The Delay round trip needs the service, so it is skipped for the in-process binding.
            if (binding != BindingCode.None)
            {
                Step("Delay (round trip)", () => "returned " + OctManager.Delay(5));
            }

            Step("Motor move + events", () =>
            {
                IMotor motor = engine.Motors[MotorType.ReferenceArm];
                var moved = new ManualResetEvent(false);
                int positionEvents = 0;
                // Interlocked keeps the count correct if position events arrive on another thread.
                motor.PositionChanged += (sender, e) => Interlocked.Increment(ref positionEvents);
                motor.MoveComplete += (sender, e) => moved.Set();
                // For example, at position 20000 with minimum 0 the target is 20000 / 2 + 1 =
                // 10001.
                int target = (motor.GetPosition() + motor.GetMinimum()) / 2 + 1;
                motor.SetPosition(target);
                Wait(moved, "MoveComplete");
                return "reference arm at " + motor.GetPosition() + " (target " + target + "), " + positionEvents + " position events";
            });
            Step("Chinrest", () => { engine.Chinrest.MoveIncremental(ChinrestDirection.Up, 100); return "eye sensor " + engine.Chinrest.EyeSensorStatus + ", moving " + engine.Chinrest.IsMoving; });
            Step("Fixation", () => { engine.Fixation.On(); engine.Fixation.SlewToLocation(40, 60, false); return "on " + engine.Fixation.IsOn + ", setpoint " + engine.Fixation.LocationSetpoint; });
            Step("SLD", () =>
            {
                ISld sld = ((IDiagnosticsController)engine).CameraController.OctCamera.Sld;
                // The SLD current is re-applied at its own current setpoint before switching the
                // SLD on.
                sld.SetCurrent(sld.CurrentSetPoint);
                sld.On();
                return "current " + sld.CurrentActual + ", off " + sld.SldOff;
            });
            Step("Iris illumination", () => { engine.IrisIllumination.SetIntensity(engine.IrisIllumination.MaximumIntensity / 2); return "intensity " + engine.IrisIllumination.IntensitySetpoint + " of " + engine.IrisIllumination.MaximumIntensity; });

            Step("Scanning", () =>
            {
                // A line scan is selected and scanning started here, before the later Acquire
                // step.
                engine.SetScanType(PatternType.Line);
                engine.Start();
                return "scanning " + engine.IsScanning + ", scan type " + engine.ScanType;
            });
            Step("Acquire", () =>
            {
                var complete = new ManualResetEvent(false);
                AcquireCompleteStatus status = AcquireCompleteStatus.Failed;
                engine.AcquireComplete += (sender, e) => { status = e.Status; complete.Set(); };
                engine.Acquire();
                Wait(complete, "AcquireComplete");
                ScanData scan = engine.AcquisitionData.OctData.RasterScanData;
                FrameData first = scan.GetFrameData(0);
                // Take limits the sum to Width * Height values, and the long projection keeps the
                // total from overflowing int. A 1024 x 512 frame sums 524288 pixels.
                return status + ": " + scan.NumberOfFrames + " frames of " + first.Width + "x" + first.Height + ", first frame sum " + first.PixelData.Take(first.Width * first.Height).Sum(value => (long)value);
            });
            Step("AutoFocus", () =>
            {
                var completed = new ManualResetEvent(false);
                string result = "";
                // Started assigns the text and Completed appends the status. If Started never
                // fires, only the status is returned.
                engine.AutoFocus.Started += (sender, e) => result = "started, ";
                engine.AutoFocus.Completed += (sender, e) => { result += e.Status; completed.Set(); };
                engine.AutoFocus.Start();
                Wait(completed, "AutoFocus completion");
                return result;
            });
            Step("Image settings", () =>
            {
                engine.OctImageSettings.BrightnessMono = 0.4;
                engine.OctImageSettings.Gamma = 1.2;
                return "brightness " + engine.OctImageSettings.BrightnessMono + ", gamma " + engine.OctImageSettings.Gamma;
            });
            if (binding != BindingCode.None)
            {
                // This step exists only with a service binding. After the reboot it reads settings
                // through OctManager again to show the state the restarted service reports.
                Step("RebootWcfService", () =>
                {
                    OctManager.RebootWcfService();
                    return "restarted; brightness " + OctManager.OctEngineController.OctImageSettings.BrightnessMono + ", scan type " + OctManager.OctEngineController.ScanType;
                });
            }
            // After closing, the host-running check should report whether the service process is
            // gone.
            Step("CloseSession", () => { OctManager.CloseSession(); return "host running: " + WcfServiceHostManager.IsServiceHostRunning("SYLELIN.OctEngine.Wcf.Host.exe"); });
            Console.WriteLine(_failures == 0 ? "All steps succeeded." : _failures + " step(s) failed.");
            return _failures == 0 ? 0 : 1;
        }
    }
}
