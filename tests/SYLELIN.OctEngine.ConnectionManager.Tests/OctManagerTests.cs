/*
 * Runs the static OctManager against a live engine, either through a host process over TCP or in
 * this process with BindingCode.None. WithEngine holds the TcpListener from HostProcess.TakeLock
 * for the whole test. It starts a session, creates the OctExotics controller from OctEngine.xml
 * beside the test binaries, initializes it and hands it to the job. It then closes the session in
 * finally. The jobs move motors, set devices, stream and acquire frames, run auto focus and reboot
 * the host. Several of them block on events that arrive by callback or by polling, and they fail
 * when a wait times out.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading;
using SYLELIN.OctEngine.ConnectionManager;
using SYLELIN.OctEngine.Core;
using SYLELIN.OctEngine.Core.Controllers;
using SYLELIN.OctEngine.Core.Devices;
using SYLELIN.OctEngine.Core.Operations;
using SYLELIN.OctEngine.Wcf.Tests;
using Xunit;
using OctManager = SYLELIN.OctEngine.ConnectionManager.OctManager;
using Versions = SYLELIN.OctEngine.ConnectionManager.Versions;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SYLELIN.OctEngine.ConnectionManager.Tests
{
    /// <summary>
    /// The jobs of the engine client: each test starts a session (and with it the service host, or the engine in
    /// process) and closes it again. OctManager is static, so the tests run one after another.
    /// </summary>
    public class OctManagerTests
    {
        /// <summary>
        /// Read from the test output folder, so OctEngine.xml has to be copied next to the test
        /// assembly.
        /// </summary>
        private static readonly string Configuration = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "OctEngine.xml");

        /// <summary>
        /// Wraps one job in a full session. StartSession, Create and Initialize run in that order
        /// before the job sees the controller. CloseSession runs in finally even when an assertion
        /// in the job throws, so the next test starts without a session left open.
        /// </summary>
        private static void WithEngine(BindingCode binding, bool useCallbacks, Action<IAcquisitionController> job)
        {
            // WCF callbacks must not wait for the test framework's synchronization context
            SynchronizationContext.SetSynchronizationContext(null);
            // The listener returned here is kept until the session is closed and is only stopped
            // after CloseSession.
            System.Net.Sockets.TcpListener hostLock = HostProcess.TakeLock();
            try
            {
                OctManager.StartSession(binding, true, useCallbacks);
                OctManager.Create(OctControllerType.OctExotics, Configuration);
                OctManager.OctEngineController.Initialize();
                job(OctManager.OctEngineController);
            }
            finally
            {
                OctManager.CloseSession();
                hostLock.Stop();
            }
        }

        /// <summary>
        /// WaitOne returns false after 30000 ms, about 30 seconds, so a lost event fails the test
        /// instead of hanging it.
        /// </summary>
        private static void Wait(WaitHandle done)
        {
            Assert.True(done.WaitOne(30000));
        }

        [Fact]
        public void SessionStartsTheHostAndClosingStopsIt()
        {
            // This test manages its own session instead of using WithEngine, because it checks the
            // host process before and after CloseSession.
            System.Net.Sockets.TcpListener hostLock = HostProcess.TakeLock();
            try
            {
                OctManager.StartSession(BindingCode.Tcp);
                Assert.True(HostProcess.IsRunning);
                // The controller from StartSession is kept so the next checks can show that Create
                // replaces it with a new OctEngineControllerClient object.
                IAcquisitionController earlier = OctManager.OctEngineController;
                OctManager.Create(OctControllerType.OctExotics, Configuration, false);
                Assert.IsType<OctEngineControllerClient>(OctManager.OctEngineController);
                Assert.NotSame(earlier, OctManager.OctEngineController);
                OctManager.CloseSession();
                Assert.False(HostProcess.IsRunning);
            }
            finally
            {
                hostLock.Stop();
            }
        }

        [Fact]
        public void MotorEventsArriveByCallback()
        {
            MotorEventsArrive(true);
        }

        [Fact]
        public void MotorEventsArriveByPolling()
        {
            MotorEventsArrive(false);
        }

        /// <summary>
        /// Shared by the callback and polling tests; useCallbacks picks how the engine's events
        /// reach the handlers.
        /// </summary>
        private static void MotorEventsArrive(bool useCallbacks)
        {
            WithEngine(BindingCode.Tcp, useCallbacks, engine =>
            {
                IMotor motor = engine.Motors[MotorType.ReferenceArm];
                var moved = new AutoResetEvent(false);
                var completed = new ConcurrentQueue<int>();
                var positions = new ConcurrentQueue<int>();
                motor.MoveComplete += (sender, e) => { completed.Enqueue(e.ActualPosition); moved.Set(); };
                motor.PositionChanged += (sender, e) => positions.Enqueue(e.Position);
                // Both targets lie between the current position and the minimum. With position
                // 1000 and minimum 0, integer division gives first = 501, and second = (501 + 0) /
                // 2 + 1 = 251.
                int first = (motor.GetPosition() + motor.GetMinimum()) / 2 + 1;
                int second = (first + motor.GetMinimum()) / 2 + 1;
                foreach (int target in new[] { first, second })
                {
                    motor.SetPosition(target);
                    // The AutoResetEvent clears itself when a wait succeeds, so each move waits
                    // for its own MoveComplete.
                    Wait(moved);
                    Assert.Equal(target, motor.GetPosition());
                }
                // Gives late or repeated events a second to arrive before the queues are counted,
                // so a duplicate would still show up.
                Thread.Sleep(1000);
                // one MoveComplete per move, and every position once, with its own value
                Assert.Equal(new[] { first, second }, completed);
                // Fails if any position value was reported more than once.
                Assert.Equal(positions.Count, positions.Distinct().Count());
                Assert.Contains(first, positions);
                Assert.Contains(second, positions);
            });
        }

        [Fact]
        public void RefusedCallShowsTheEnginesReason()
        {
            WithEngine(BindingCode.Tcp, true, engine =>
            {
                IMotor motor = engine.Motors[MotorType.ReferenceArm];
                // One step above GetMaximum is out of range. Record.Exception returns null if
                // nothing is thrown, and refused.Message would then throw and fail the test.
                Exception refused = Record.Exception(() => motor.SetPosition(motor.GetMaximum() + 1));
                Assert.Contains("motor position must be within", refused.Message);
            });
        }

        [Fact]
        public void DevicesAnswerThroughTheClientClasses()
        {
            WithEngine(BindingCode.Tcp, true, engine =>
            {
                Assert.False(string.IsNullOrEmpty(Versions.OctEngine));
                Assert.False(string.IsNullOrEmpty(Versions.Firmware));
                // Delay is expected to hand back the value it was given.
                Assert.Equal(1, OctManager.Delay(1));

                engine.Chinrest.MoveIncremental(ChinrestDirection.Up, 100);
                engine.Fixation.On();
                engine.Fixation.SlewToLocation(40, 60, false);
                Assert.True(engine.Fixation.IsOn);
                Assert.Equal(new System.Windows.Point(40, 60), engine.Fixation.LocationSetpoint);

                // The same controller object is also cast to IDiagnosticsController to reach the
                // camera's Sld.
                ISld sld = ((IDiagnosticsController)engine).CameraController.OctCamera.Sld;
                sld.SetCurrent(100);
                Assert.Equal(100, sld.CurrentSetPoint);

                IIrisIllumination iris = engine.IrisIllumination;
                iris.SetIntensity(iris.MaximumIntensity / 2);
                Assert.Equal(iris.MaximumIntensity / 2, iris.IntensitySetpoint);

                // Passing the current AxialScaleFactor back unchanged means only the dispersion
                // coefficient is set.
                engine.ConfigureOctReconstruction(false, 0.25, engine.AxialScaleFactor);
                Assert.Equal(0.25, engine.DispersionCoefficient2OpticalDelta);
            });
        }

        [Fact]
        public void LiveFramesAndAcquiredScanArriveByCallback()
        {
            FramesArrive(true);
        }

        [Fact]
        public void LiveFramesAndAcquiredScanArriveByPolling()
        {
            FramesArrive(false);
        }

        /// <summary>
        /// Shared by the callback and polling tests. It waits for live frames with real pixels,
        /// then acquires and checks the stored scan.
        /// </summary>
        private static void FramesArrive(bool useCallbacks)
        {
            WithEngine(BindingCode.Tcp, useCallbacks, engine =>
            {
                var complete = new ManualResetEvent(false);
                var framesWithPixels = new ManualResetEvent(false);
                int frames = 0;
                // Starts as Failed, so the Success check below only passes if AcquireComplete
                // really set it.
                AcquireCompleteStatus status = AcquireCompleteStatus.Failed;
                engine.AcquireComplete += (sender, e) => { status = e.Status; complete.Set(); };
                engine.OctFrameComplete += (sender, e) =>
                {
                    // Counts only frames whose first Width × Height bytes hold a nonzero value.
                    // The event is set when the count reaches exactly 3, and since it is a
                    // ManualResetEvent it stays set after that.
                    if (e.FrameData.PixelData != null && e.FrameData.PixelData.Take(e.FrameData.Width * e.FrameData.Height).Any(value => value != 0) && Interlocked.Increment(ref frames) == 3)
                        framesWithPixels.Set();
                };
                engine.SetScanType(PatternType.Line);
                engine.Start();
                // Acquire is only called once live frames with image content are flowing.
                Wait(framesWithPixels);
                engine.Acquire();
                Wait(complete);
                Assert.Equal(AcquireCompleteStatus.Success, status);

                ScanData scan = engine.AcquisitionData.OctData.RasterScanData;
                int frameLength = scan.FrameWidth * scan.FrameHeight;
                byte[] pixels = scan.PixelData;
                // the client hands out its reserved large-data block (1100000 bytes or more), filled from the start
                Assert.True(pixels.Length >= scan.NumberOfFrames * frameLength);
                FrameData last = scan.GetFrameData(scan.NumberOfFrames - 1);
                // Frame k starts at k × frameLength in the block. With 4 frames of 1000 bytes, the
                // last frame is bytes 3000 to 3999, which must equal what GetFrameData returns for
                // index 3.
                Assert.Equal(pixels.Skip((scan.NumberOfFrames - 1) * frameLength).Take(frameLength), last.PixelData.Take(frameLength));
                Assert.Contains(last.PixelData.Take(frameLength), value => value != 0);

                // the settings of the acquisition come back as the engine's own values
                Assert.Equal(PatternType.Line, engine.GetScanPatternPropertiesAcquisition().PatternType);
                Assert.Equal(scan.FrameWidth, engine.GetScanSettingsAcquisition().AScansPerBScan);
                Assert.True(engine.GetScannerSettings().XScale > 0);
            });
        }

        [Fact]
        public void AutoFocusReportsItsEventsAndImageSettingsRoundTrip()
        {
            WithEngine(BindingCode.Tcp, true, engine =>
            {
                var completed = new ManualResetEvent(false);
                bool started = false;
                OperationCompleteStatus status = OperationCompleteStatus.Failed;
                engine.AutoFocus.Started += (sender, e) => started = true;
                engine.AutoFocus.Completed += (sender, e) => { status = e.Status; completed.Set(); };
                engine.SetScanType(PatternType.Line);
                engine.Start();
                engine.AutoFocus.Start();
                Wait(completed);
                Assert.True(started);
                Assert.Equal(OperationCompleteStatus.Success, status);

                engine.OctImageSettings.BrightnessMono = 0.4;
                engine.OctImageSettings.Gamma = 1.2;
                // The third argument compares to 6 decimal places, which allows for rounding in
                // the round trip.
                Assert.Equal(0.4, engine.OctImageSettings.BrightnessMono, 6);
                Assert.Equal(1.2, engine.OctImageSettings.Gamma, 6);
            });
        }

        [Fact]
        public void RebootRestartsTheHostAndRestoresTheState()
        {
            // polling: the new host's clock starts again, below the ticks of the old host's last events
            WithEngine(BindingCode.Tcp, false, engine =>
            {
                engine.SetScanType(PatternType.Line);
                engine.OctImageSettings.BrightnessMono = 0.35;
                IMotor motor = engine.Motors[MotorType.ReferenceArm];
                // TryTake on the BlockingCollection below returns one MoveComplete per move and
                // fails after 30000 ms.
                var completed = new BlockingCollection<int>();
                var positions = new ConcurrentQueue<int>();
                motor.MoveComplete += (sender, e) => completed.Add(e.ActualPosition);
                motor.PositionChanged += (sender, e) => positions.Enqueue(e.Position);
                // The motor and its handlers are taken before the loop, so both passes check that
                // they keep working across RebootWcfService.
                for (int reboot = 0; reboot < 2; reboot++)
                {
                    OctManager.RebootWcfService();
                    Assert.True(HostProcess.IsRunning);
                    // Read through OctManager.OctEngineController rather than the captured engine,
                    // to check the state restored on the controller in use after the reboot.
                    Assert.Equal(0.35, OctManager.OctEngineController.OctImageSettings.BrightnessMono, 6);
                    Assert.Equal(PatternType.Line, OctManager.OctEngineController.ScanType);

                    int target = (motor.GetPosition() + motor.GetMinimum()) / 2 + 1;
                    motor.SetPosition(target);
                    Assert.True(completed.TryTake(out int actual, 30000));
                    Assert.Equal(target, actual);
                    // PositionChanged may come after MoveComplete, so the target is awaited for up
                    // to 5 seconds instead of being checked once.
                    Assert.True(SpinWait.SpinUntil(() => positions.Contains(target), 5000));
                }
            });
        }

        [Fact]
        public void NotImplementedCallsFailWithoutWpf()
        {
            // no WPF application (none exists under Mono): the message goes to the error output, then the call fails
            Assert.Throws<NotImplementedException>(() => Helpers.NotImplemented("OctEngineControllerClient", "Initialize"));
        }

        [Fact]
        public void WithoutBindingTheEngineRunsInProcess()
        {
            // With BindingCode.None, no host process runs and the controller is not the WCF client
            // class, yet the motor events still arrive.
            WithEngine(BindingCode.None, true, engine =>
            {
                Assert.False(HostProcess.IsRunning);
                Assert.IsNotType<OctEngineControllerClient>(engine);
                IMotor motor = engine.Motors[MotorType.ReferenceArm];
                var moved = new ManualResetEvent(false);
                motor.MoveComplete += (sender, e) => moved.Set();
                motor.SetPosition(motor.GetMinimum() + 5);
                Wait(moved);
                Assert.Equal(motor.GetMinimum() + 5, motor.GetPosition());
            });
        }
    }
}
