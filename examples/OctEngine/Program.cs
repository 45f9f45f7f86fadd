/*
 * Runs the OCT engine in this process and walks through it in numbered stages. Each event-driven
 * step goes through Wait, which subscribes to the event, starts the action and blocks until the
 * event arrives. Later stages rely on earlier ones: the reference arm and chinrest are moved and
 * homed, then tracking is checked, then the engine is started for the auto operations, scans and
 * acquisitions. The last acquisition's data is written to disk, and then the engine is stopped and
 * disposed. Main has no overall try/catch, so a timeout or device exception after the first stage
 * ends the program.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using SYLELIN.OctEngine.Core;
using SYLELIN.OctEngine.Core.Controllers;
using SYLELIN.OctEngine.Core.Devices;
using SYLELIN.OctEngine.Core.Operations;

// Runs the OCT engine in process on the simulated hardware: start-up, devices, scanning, acquisition, operations,
// repeat scan, tracking and raw data. Usage: mono OctEngineExample.exe [path/to/OctEngine.xml]
class Program
{
    /// <summary>
    /// Subscribes before running start, so an event raised synchronously inside start is still
    /// caught. Waits timeoutMs (default 10000 ms) and throws TimeoutException naming T if nothing
    /// arrives. The finally always unsubscribes. The handler overwrites result on every raise, so
    /// the value returned comes from the latest event before unsubscribing.
    /// </summary>
    static T Wait<T>(Action<EventHandler<T>> subscribe, Action<EventHandler<T>> unsubscribe, Action start, int timeoutMs = 10000) where T : EventArgs
    {
        T result = null;
        var done = new ManualResetEvent(false);
        EventHandler<T> handler = (s, e) => { result = e; done.Set(); };
        subscribe(handler);
        try { start(); if (!done.WaitOne(timeoutMs)) throw new TimeoutException(typeof(T).Name + " did not arrive."); }
        finally { unsubscribe(handler); }
        return result;
    }

    static int Main(string[] args)
    {
        // The configuration defaults to OctEngine.xml beside the executable when no argument is
        // given.
        string config = args.Length > 0 ? args[0] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "OctEngine.xml");
        // A path under a "missing" temp folder produces a FileNotFoundException. Only that type is
        // caught; any other exception ends the program here.
        try { OctManager.Create(OctControllerType.ZOptics, Path.Combine(Path.GetTempPath(), "missing", "OctEngine.xml")); }
        catch (FileNotFoundException e) { Console.WriteLine("1. missing configuration: " + e.Message); }

        OctManager.Create(OctControllerType.ZOptics, config);
        var engine = OctManager.OctEngineController;
        // This cast throws InvalidCastException unless the controller also implements
        // IDiagnosticsController.
        var diagnostics = (IDiagnosticsController)engine;
        var results = engine.Initialize();
        Console.WriteLine("1. Initialize: " + results.Count + " test results, " + results.Count(r => r.PassedTest) + " passed");

        var refArm = engine.Motors[MotorType.ReferenceArm];
        int positions = 0;
        // This handler is never removed, so positions keeps counting through later moves; the
        // print shows its value at that moment.
        refArm.PositionChanged += (s, e) => positions++;
        var moved = Wait<MotorMoveCompleteEventArgs>(h => refArm.MoveComplete += h, h => refArm.MoveComplete -= h, () => refArm.SetPosition(25000));
        Console.WriteLine("2. reference arm moved to " + moved.ActualPosition + " (" + moved.Status + "), " + positions + " position reports");
        // GetMaximum() + 1 is expected to raise ArgumentOutOfRangeException; if no exception is
        // thrown, nothing is printed.
        try { refArm.SetPosition(refArm.GetMaximum() + 1); } catch (ArgumentOutOfRangeException) { Console.WriteLine("2. position beyond " + refArm.GetMaximum() + " refused"); }
        // The jog lasts roughly 50 ms before Stop, so the reported position depends on timing.
        refArm.JogPlus(); Thread.Sleep(50); refArm.Stop();
        Console.WriteLine("2. jogged to " + refArm.GetPosition());
        // FindHome is passed directly as the start action; homing ends with the same MoveComplete
        // event that SetPosition raises.
        Wait<MotorMoveCompleteEventArgs>(h => refArm.MoveComplete += h, h => refArm.MoveComplete -= h, refArm.FindHome);
        Console.WriteLine("2. homed: " + refArm.IsHome + " at " + refArm.GetPosition());

        var chin = engine.Chinrest;
        // The chinrest move is started inside Wait, so the first eye-sensor change it causes is
        // captured with its old and new values.
        var eye = Wait<DataChangedEventArgs<EyeSensor>>(h => chin.EyeSensorStatusChanged += h, h => chin.EyeSensorStatusChanged -= h,
            () => chin.MoveTo(4000, 10000, 10000, false));
        Console.WriteLine("3. chinrest eye sensor " + eye.OldValue + " -> " + eye.NewValue);
        // An incremental move raises no awaited event here, so the code blocks on the Y motor for
        // up to 5000 ms instead.
        chin.MoveIncremental(ChinrestDirection.Up, 500); chin.YMotor.WaitForMoveComplete(5000);
        Wait<MotorMoveCompleteEventArgs>(h => chin.HomeComplete += h, h => chin.HomeComplete -= h, chin.FindHome);
        Console.WriteLine("3. chinrest homed at " + chin.XMotor.GetPosition() + "," + chin.YMotor.GetPosition() + "," + chin.ZMotor.GetPosition());
        engine.Fixation.On();
        engine.Fixation.SlewToLocation(30, 70, true);
        Console.WriteLine("3. fixation on=" + engine.Fixation.IsOn + " at " + engine.Fixation.LocationActual);
        var sld = diagnostics.FirmwareController.OctSld;
        sld.SetCurrent(150); sld.On();
        Console.WriteLine("3. OCT SLD " + sld.CurrentActual + " mA, " + sld.Power.ToString("0.0") + " mW, " + sld.Temperature.ToString("0.0") + " C");
        engine.IrisIllumination.SetIntensity(200);
        Console.WriteLine("3. iris illumination " + engine.IrisIllumination.CurrentIntensity);
        engine.OcularLensMotor.SetPositionDiopters(-3.5f); engine.OcularLensMotor.WaitForMoveComplete(5000);
        Console.WriteLine("3. ocular lens " + engine.OcularLensMotor.GetPositionDiopters() + " D");
        engine.CornealLensMotor.SetPosition(LensPosition.In); engine.CornealLensMotor.WaitForMoveComplete(5000);
        Console.WriteLine("3. corneal lens " + engine.CornealLensMotor.LensPosition);
        Console.WriteLine("4. versions: firmware " + Versions.Firmware + ", FPGA " + Versions.Fpga + ", camera " + Versions.CameraDriver
            + ", ref arm home offset " + diagnostics.FirmwareController.CalibrationValues.RefArmMotor.LogicalHomeOffset);

        var z = engine.ZTrackingController;
        // Tracking is started only long enough to receive one status and is stopped right after,
        // so IsTracking is printed after the stop.
        var status = Wait<ZTrackingStatus>(h => z.ZStatusReady += h, h => z.ZStatusReady -= h, z.StartAlignmentTracking);
        z.StopAlignmentTracking();
        Console.WriteLine("5. Z tracking status: centroid " + status.Centroid + ", good " + status.Good + ", tracking now " + z.IsTracking);

        // These Started handlers are attached before engine.Start and stay attached for the rest
        // of the run.
        engine.AutoReferenceArm.Started += (s, e) => Console.WriteLine("7.4 AutoReferenceArm started");
        engine.AutoFocus.Started += (s, e) => Console.WriteLine("7.4 AutoFocus started");
        engine.Start();
        // The auto operations get a 30000 ms timeout instead of the 10000 ms default.
        var arm = Wait<OperationCompleteEventArgs>(h => engine.AutoReferenceArm.Completed += h, h => engine.AutoReferenceArm.Completed -= h, engine.AutoReferenceArm.Start, 30000);
        Console.WriteLine("7.4 AutoReferenceArm " + arm.Status + " at " + refArm.GetPosition());
        var focus = Wait<OperationCompleteEventArgs>(h => engine.AutoFocus.Completed += h, h => engine.AutoFocus.Completed -= h, engine.AutoFocus.Start, 30000);
        Console.WriteLine("7.4 AutoFocus " + focus.Status + " at " + engine.OcularLensMotor.GetPositionDiopters() + " D");

        engine.SetScanType(PatternType.Raster);
        // The start action is empty: frames already flow from engine.Start, so Wait only listens
        // for the next raster frame.
        var frame = Wait<AcquiredImageEventArgs>(h => engine.OctFrameComplete += h, h => engine.OctFrameComplete -= h, () => { });
        Console.WriteLine("7.1 raster alignment frame " + frame.FrameData.Width + " x " + frame.FrameData.Height);
        var acquired = Wait<AcquireCompleteEventArgs>(h => engine.AcquireComplete += h, h => engine.AcquireComplete -= h, engine.Acquire);
        var scan = engine.AcquisitionData.OctData.RasterScanData;
        // Both slow B-scan dimensions call GetSlowBScan(10, null) separately.
        Console.WriteLine("7.2 acquired " + acquired.Status + ": " + scan.NumberOfFrames + " B-scans of " + scan.FrameWidth + " x " + scan.FrameHeight
            + ", slow B-scan " + scan.GetSlowBScan(10, null).Width + " x " + scan.GetSlowBScan(10, null).Height
            + ", signal strength " + engine.AcquisitionData.OctData.SignalStrength);
        var loReFo = Wait<AcquiredImageEventArgs>(h => engine.LoReFoFrameComplete += h, h => engine.LoReFoFrameComplete -= h, () => engine.SetLoReFoMode(LoReFoScanType.Normal));
        Console.WriteLine("7.1 LoReFo image " + loReFo.FrameData.Width + " x " + loReFo.FrameData.Height);
        engine.SetLoReFoMode(LoReFoScanType.None);
        engine.SetScanType(PatternType.Cube);
        acquired = Wait<AcquireCompleteEventArgs>(h => engine.AcquireComplete += h, h => engine.AcquireComplete -= h, engine.Acquire);
        Console.WriteLine("7.1 cube: " + engine.AcquisitionData.OctData.CubeScanData.NumberOfFrames + " frames of " + engine.AcquisitionData.OctData.CubeScanData.FrameWidth);
        engine.SetScanType(PatternType.HighDefinition);
        // High definition waits for HighDefinitionProcessingComplete rather than AcquireComplete,
        // so the averaged data is read only after processing finishes.
        var hd = Wait<ProcessingCompleteEventArgs>(h => engine.HighDefinitionProcessingComplete += h, h => engine.HighDefinitionProcessingComplete -= h, engine.Acquire);
        Console.WriteLine("7.2 high definition processing " + hd.Status + ": " + engine.AcquisitionData.OctData.HorizontalHighDefinitionScanData.NumberOfFrames + " averaged line");

        // Subscribing first makes the contrast change report both the old value and the new value
        // of 1.5.
        var change = Wait<DataChangedEventArgs<double>>(h => engine.OctImageSettings.ContrastMonoChanged += h, h => engine.OctImageSettings.ContrastMonoChanged -= h,
            () => engine.SetOctContrast(1.5));
        Console.WriteLine("7.3 contrast " + change.OldValue + " -> " + change.NewValue);

        // The repeat settings are captured before the arm is moved to 5000. SetRepeatScan is then
        // expected to move the arm back, which is why it is followed by another wait for the move.
        var repeat = engine.GetRepeatScanSettings();
        engine.SetScanType(PatternType.Raster);
        refArm.SetPosition(5000); refArm.WaitForMoveComplete(5000);
        engine.SetRepeatScan(repeat); refArm.WaitForMoveComplete(5000);
        Console.WriteLine("7.5 repeat scan applied: " + engine.ScanType + ", reference arm back at " + refArm.GetPosition() + " (was " + repeat.ReferenceArmPosition + ")");
        engine.ClearRepeatScan();
        // This prints True when ClearRepeatScan leaves RepeatScanSettings null.
        Console.WriteLine("7.5 repeat cleared: " + (engine.RepeatScanSettings == null));

        var tracking = OctManager.OctEngineTrackingController;
        tracking.StartAlignmentTracking();
        // The 300 ms pause gives tracking time to run before the tracked acquisition starts.
        Thread.Sleep(300);
        acquired = Wait<AcquireCompleteEventArgs>(h => engine.AcquireComplete += h, h => engine.AcquireComplete -= h, engine.Acquire);
        var td = engine.AcquisitionData.TrackingData;
        // A null TimeStamps array is reported as 0 time stamps instead of throwing.
        Console.WriteLine("7.6 tracked acquisition " + acquired.Status + ": tracked " + td.ScanTracked + ", " + (td.TimeStamps == null ? 0 : td.TimeStamps.Length)
            + " time stamps, fundus quality " + td.TrackingFundusQuality);

        // SaveRawData returns the written file's path, which FileInfo then uses to report the size
        // in bytes.
        string file = new DataProcessorManager(config).SaveRawData(engine.AcquisitionData);
        Console.WriteLine("7.7 raw data: " + file + " (" + new FileInfo(file).Length + " bytes)");
        // The engine is stopped before it is disposed.
        engine.Stop();
        engine.Dispose();
        return 0;
    }
}
