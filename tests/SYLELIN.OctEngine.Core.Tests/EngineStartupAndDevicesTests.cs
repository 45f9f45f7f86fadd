/*
 * Checks that the engine starts up, refuses bad configurations and drives its devices. The devices
 * covered are the motors, chinrest, fixation, SLDs, iris illumination, lenses, the firmware values
 * and Z tracking. Each test builds its own engine through the EngineTest base class and observes
 * asynchronous results through Wait or by polling with SpinWait.SpinUntil. Range checks throw
 * ArgumentOutOfRangeException, while locks and disabled states give InvalidOperationException or
 * leave the setting unchanged.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using SYLELIN.OctEngine.Core;
using SYLELIN.OctEngine.Core.Controllers;
using SYLELIN.OctEngine.Core.Devices;
using Xunit;

namespace SYLELIN.OctEngine.Core.Tests
{
    /// <summary>Start-up and device control.</summary>
    public class EngineStartupAndDevicesTests : EngineTest
    {
        [Fact]
        public void CreateAndInitialize_ReturnsPassingTestResults()
        {
            // Initialize returns the self-test results, and each result's ToString serves as the
            // failure message when a test did not pass.
            var results = CreateEngine(initialize: false).Initialize();
            Assert.True(results.Count > 10);
            Assert.All(results, r => Assert.True(r.PassedTest, r.ToString()));
            Assert.Equal(OctControllerType.ZOptics, OctManager.ControllerType);
            Assert.NotNull(OctManager.OctEngineTrackingController);
        }

        [Fact]
        public void Create_RefusesBadConfigurations()
        {
            // A missing file is rejected with FileNotFoundException before its contents are read.
            Assert.Throws<FileNotFoundException>(() => OctManager.Create(OctControllerType.ZOptics, Path.Combine(Folder, "none.xml")));
            // With SimulatedMode switched off, Create refuses the configuration unless the third
            // argument forces simulation, as the next call does.
            File.WriteAllText(Config, File.ReadAllText(Config).Replace("<SimulatedMode>true</SimulatedMode>", "<SimulatedMode>false</SimulatedMode>"));
            Assert.Throws<NotSupportedException>(() => OctManager.Create(OctControllerType.ZOptics, Config));
            OctManager.Create(OctControllerType.ZOptics, Config, true);   // forced simulation
            // An unknown element and a value that does not parse as a boolean both give
            // InvalidDataException.
            File.WriteAllText(Config, "<OctEngineConfiguration><NoSuchSetting>1</NoSuchSetting></OctEngineConfiguration>");
            Assert.Throws<InvalidDataException>(() => OctManager.Create(OctControllerType.ZOptics, Config));
            File.WriteAllText(Config, "<OctEngineConfiguration><SimulatedMode>maybe</SimulatedMode></OctEngineConfiguration>");
            Assert.Throws<InvalidDataException>(() => OctManager.Create(OctControllerType.ZOptics, Config));
        }

        [Fact]
        public void Motor_MovesJogsAndHomesWithEvents()
        {
            var motor = CreateEngine().Motors[MotorType.ReferenceArm];
            int lastReported = -1;
            // The handler is attached before the move, so the last position report of the move is
            // the one checked after MoveComplete.
            motor.PositionChanged += (s, e) => lastReported = e.Position;
            var done = Wait<MotorMoveCompleteEventArgs>(h => motor.MoveComplete += h, h => motor.MoveComplete -= h, () => motor.SetPosition(30000));
            Assert.Equal(MotorMoveCompleteStatus.Success, done.Status);
            Assert.Equal(30000, done.ActualPosition);
            Assert.Equal(30000, lastReported);
            motor.JogMinus();
            // A jog runs until Stop, so the test polls for up to 5 s until the motor is more than
            // 1000 steps below 30000.
            Assert.True(SpinWait.SpinUntil(() => motor.GetPosition() < 29000, 5000));
            motor.Stop();
            Assert.False(motor.IsMoving);
            Assert.True(motor.GetPosition() > motor.GetMinimum());
            // FindHome signals completion through the same MoveComplete event, and homing ends
            // exactly at the minimum.
            Wait<MotorMoveCompleteEventArgs>(h => motor.MoveComplete += h, h => motor.MoveComplete -= h, motor.FindHome);
            Assert.True(motor.IsHome);
            Assert.Equal(motor.GetMinimum(), motor.GetPosition());
        }

        [Fact]
        public void Motors_RefusePositionsOutOfRange()
        {
            var engine = CreateEngine();
            var motor = engine.Motors[MotorType.Polarization1];
            // Absolute moves one step past either end throw, whereas relative increments further
            // down are clipped.
            Assert.Throws<ArgumentOutOfRangeException>(() => motor.SetPosition(motor.GetMaximum() + 1));
            Assert.Throws<ArgumentOutOfRangeException>(() => motor.SetPosition(motor.GetMinimum() - 1));
            var lens = engine.OcularLensMotor;
            Assert.Throws<ArgumentOutOfRangeException>(() => lens.SetPositionDiopters(lens.MaximumDiopters + 0.5f));
            // While the lens is locked, it refuses even a move to 0 diopters.
            lens.LockEnable = true;
            Assert.Throws<InvalidOperationException>(() => lens.SetPositionDiopters(0));
            motor.IncrementPlus(100000);   // increments clip to the range instead
            // The position is read only after the move completes, when it has reached the clipped
            // maximum.
            Assert.True(motor.WaitForMoveComplete(5000));
            Assert.Equal(motor.GetMaximum(), motor.GetPosition());
        }

        [Fact]
        public void Devices_ChinrestFixationSldIrisAndLenses()
        {
            var engine = CreateEngine();
            var chin = engine.Chinrest;
            // Moving the chinrest to X 17000 raises an eye sensor change that reports LeftEye, and
            // the handler is attached before the move starts.
            var eye = Wait<DataChangedEventArgs<EyeSensor>>(h => chin.EyeSensorStatusChanged += h, h => chin.EyeSensorStatusChanged -= h, () => chin.MoveTo(17000, 9000, 8000, false));
            Assert.Equal(EyeSensor.LeftEye, eye.NewValue);
            Assert.True(chin.YMotor.WaitForMoveComplete(5000));
            // Jogging up raises Y above the 9000 that MoveTo set.
            chin.Jog(ChinrestDirection.Up);
            Assert.True(SpinWait.SpinUntil(() => chin.YMotor.GetPosition() > 9000, 5000));
            chin.Stop();
            Assert.False(chin.IsMoving);
            // A single HomeComplete event covers all three axes.
            var home = Wait<MotorMoveCompleteEventArgs>(h => chin.HomeComplete += h, h => chin.HomeComplete -= h, chin.FindHome);
            Assert.True(chin.XMotor.IsHome && chin.YMotor.IsHome && chin.ZMotor.IsHome);

            var fixation = engine.Fixation;
            // The offset event carries the new location as a System.Windows.Point.
            var moved = Wait<LocationEventArgs>(h => fixation.FixationOffsetChanged += h, h => fixation.FixationOffsetChanged -= h, () => fixation.SlewToLocation(25, 75, true));
            Assert.Equal(new System.Windows.Point(25, 75), moved.Location);
            // On is signalled through FixationEnableChanged, while Off is checked at once without
            // waiting.
            Wait<EventArgs>(h => fixation.FixationEnableChanged += h, h => fixation.FixationEnableChanged -= h, fixation.On);
            Assert.True(fixation.IsOn);
            fixation.Off();
            Assert.False(fixation.IsOn);

            // The SLDs are reached through the diagnostics side of the controller, hence the cast.
            var sld = ((IDiagnosticsController)engine).FirmwareController.OctSld;
            sld.SetCurrent(100);
            sld.On();
            // The actual current follows the setpoint while the SLD is on and drops to 0 after
            // Off.
            Assert.Equal(100, sld.CurrentActual);
            Assert.True(sld.Power > 0);
            sld.Off();
            Assert.True(sld.SldOff);
            Assert.Equal(0, sld.CurrentActual);

            // The new intensity can be read back at once, without waiting.
            engine.IrisIllumination.SetIntensity(42);
            Assert.Equal(42, engine.IrisIllumination.CurrentIntensity);

            engine.OcularLensMotor.SetPositionDiopters(2.5f);
            Assert.True(engine.OcularLensMotor.WaitForMoveComplete(5000));
            // The precision argument 2 compares the diopters to two decimal places.
            Assert.Equal(2.5f, engine.OcularLensMotor.GetPositionDiopters(), 2);
            engine.CornealLensMotor.SetPosition(LensPosition.In);
            Assert.True(engine.CornealLensMotor.WaitForMoveComplete(5000));
            Assert.Equal(LensPosition.In, engine.CornealLensMotor.LensPosition);
        }

        [Fact]
        public void Devices_RefuseInvalidSettings()
        {
            var engine = CreateEngine();
            var sld = ((IDiagnosticsController)engine).FirmwareController.FundusSld;
            // Both 1000 and -1 lie outside the accepted current range.
            Assert.Throws<ArgumentOutOfRangeException>(() => sld.SetCurrent(1000));
            Assert.Throws<ArgumentOutOfRangeException>(() => sld.SetCurrent(-1));
            sld.Enable = false;
            Assert.Throws<InvalidOperationException>(() => sld.On());
            Assert.Throws<ArgumentOutOfRangeException>(() => engine.IrisIllumination.SetIntensity(engine.IrisIllumination.MaximumIntensity + 1));
            Assert.Throws<ArgumentOutOfRangeException>(() => engine.Fixation.SlewToLocation(101, 50, false));
            // A locked fixation ignores moves instead of throwing, so the setpoint stays at its
            // 50, 50 default.
            engine.Fixation.LockEnable = true;
            engine.Fixation.SlewToLocation(10, 10, false);   // ignored while locked
            Assert.Equal(new System.Windows.Point(50, 50), engine.Fixation.LocationSetpoint);
        }

        [Fact]
        public void VersionsAndFirmwareValues()
        {
            CreateEngine();
            var firmware = OctManager.FirmwareController;
            // The static Versions values mirror those of the firmware controller.
            Assert.Equal(firmware.FirmwareVersion, Versions.Firmware);
            Assert.Equal(firmware.FpgaVersion, Versions.Fpga);
            Assert.False(string.IsNullOrEmpty(Versions.CameraDriver));
            Assert.False(string.IsNullOrEmpty(Versions.OctEngine));
            Assert.Equal(2000, firmware.CalibrationValues.RefArmMotor.LogicalHomeOffset);
            // With a logical home offset of 2000, the reference arm stands at its configured
            // default plus 2000; a default of 10000, for example, would put it at 12000.
            Assert.Equal(firmware.SystemParameters.RefArmMotor.Default + 2000, firmware.Motors[MotorType.ReferenceArm].GetPosition());
            Assert.InRange(firmware.XGalvo.Temperature, 25, 40);
        }

        [Fact]
        public void ZTracking_StartsReportsStatusAndStops()
        {
            var z = CreateEngine().ZTrackingController;
            var events = new System.Collections.Concurrent.ConcurrentQueue<string>();
            z.ZTrackingStarted += (s, e) => events.Enqueue("started");
            z.ZTrackingStopped += (s, e) => events.Enqueue("stopped");
            // The first ZStatusReady after the start is used, and its centroid must lie between
            // the top and bottom it reports.
            var status = Wait<ZTrackingStatus>(h => z.ZStatusReady += h, h => z.ZStatusReady -= h, z.StartAlignmentTracking);
            Assert.True(z.IsTracking);
            Assert.InRange(status.Centroid, status.Top, status.Bottom);
            z.StopAlignmentTracking();
            Assert.False(z.IsTracking);
            // Started and stopped must each arrive exactly once and in that order; the queue is
            // concurrent because the handlers may run on engine threads.
            Assert.Equal(new[] { "started", "stopped" }, events.ToArray());
        }
    }
}
