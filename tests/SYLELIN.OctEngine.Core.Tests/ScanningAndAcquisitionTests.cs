/*
 * Drives scanning and acquisition on the engine and checks the data it produces. This covers frame
 * events and the raster, cube and high definition data, plus B-scans cut from the frames. It also
 * covers failure when the engine is not ready, image setting events, the autofocus and reference
 * arm operations, repeat scan settings, tracking data and the raw data file. Most tests call Start
 * before Acquire, because acquiring relies on a running scan. Results arrive as events, so each
 * test waits for the one that matters through the Wait helper.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading;
using SYLELIN.OctEngine.Core;
using SYLELIN.OctEngine.Core.Controllers;
using SYLELIN.OctEngine.Core.Devices;
using SYLELIN.OctEngine.Core.Operations;
using Xunit;

namespace SYLELIN.OctEngine.Core.Tests
{
    /// <summary>Scanning, acquisition, scan data, operations, tracking, raw data.</summary>
    public class ScanningAndAcquisitionTests : EngineTest
    {
        /// <summary>
        /// Blocks until AcquireComplete, or throws TimeoutException after the default 10 s.
        /// </summary>
        static AcquireCompleteEventArgs Acquire(IAcquisitionController engine)
        {
            return Wait<AcquireCompleteEventArgs>(h => engine.AcquireComplete += h, h => engine.AcquireComplete -= h, engine.Acquire);
        }

        [Fact]
        public void RasterAndCube_FramesOfThePatternSizeUntilStop()
        {
            var engine = CreateEngine();
            var frames = new ConcurrentQueue<AcquiredImageEventArgs>();
            // Frames are collected on the engine's event threads, hence the concurrent queue.
            engine.OctFrameComplete += (s, e) => frames.Enqueue(e);
            engine.SetScanType(PatternType.Raster);
            var fundus = Wait<AcquiredImageEventArgs>(h => engine.FundusFrameComplete += h, h => engine.FundusFrameComplete -= h, engine.Start);
            Assert.Equal(256, fundus.FrameData.Width);
            // Switching on LoReFo normal mode yields frames of 256 by 64.
            var loReFo = Wait<AcquiredImageEventArgs>(h => engine.LoReFoFrameComplete += h, h => engine.LoReFoFrameComplete -= h, () => engine.SetLoReFoMode(LoReFoScanType.Normal));
            Assert.Equal(new[] { 256, 64 }, new[] { loReFo.FrameData.Width, loReFo.FrameData.Height });
            Assert.True(Acquire(engine).Status == AcquireCompleteStatus.Success);
            var raster = engine.AcquisitionData.OctData.RasterScanData;
            // A raster acquisition holds one frame per configured acquisition raster line.
            Assert.Equal(engine.ScanPatternSettings.NumberOfAcquisitionRasterLines, raster.NumberOfFrames);
            // The scan type changes while scanning continues, and the next acquisition yields a
            // cube of 64 frames of 128 by 256.
            engine.SetScanType(PatternType.Cube);
            Assert.True(Acquire(engine).Status == AcquireCompleteStatus.Success);
            var cube = engine.AcquisitionData.OctData.CubeScanData;
            Assert.Equal(new[] { 64, 128, 256 }, new[] { cube.NumberOfFrames, cube.FrameWidth, cube.FrameHeight });
            Assert.Contains(frames, f => f.FrameData.Width == 128);   // cube frames arrived as OCT frames too
            // The handler is passed on through a wrapping lambda, so there is no handler to remove
            // and the unsubscribe step is empty.
            Wait<EventArgs>(h => engine.ScanningComplete += (s, e) => h(s, e), h => { }, () => engine.Stop());
            Assert.False(engine.IsScanning);
            // After the stop, the frame count must not change within 50 ms.
            int count = frames.Count;
            Thread.Sleep(50);
            Assert.Equal(count, frames.Count);
        }

        [Fact]
        public void Acquire_GivesBScansBuiltFromTheFrames()
        {
            var engine = CreateEngine();
            engine.SetScanType(PatternType.Raster);
            engine.Start();
            var done = Acquire(engine);
            Assert.Equal(AcquireCompleteStatus.Success, done.Status);
            var data = engine.AcquisitionData;
            var scan = data.OctData.RasterScanData;
            // A fast B-scan is simply the frame itself, so frame 3 and fast B-scan 3 hold the same
            // pixels.
            var fast = scan.GetFastBScan(3, null);
            var slow = scan.GetSlowBScan(17, null);
            Assert.Equal(scan.GetFrameData(3).PixelData, fast.PixelData);
            Assert.Equal(new[] { scan.NumberOfFrames, scan.FrameHeight }, new[] { slow.Width, slow.Height });
            // The slow B-scan for column 17 takes one column from every frame: its pixel at row
            // 40, column 5 is frame 5's pixel at row 40, column 17.
            Assert.Equal(scan.GetFrameData(5).PixelData[40 * scan.FrameWidth + 17], slow.PixelData[40 * slow.Width + 5]);
            // The fundus image has 248 times 256, that is 63488, bytes.
            Assert.Equal(248 * 256, data.FundusData.PixelData.Length);
            Assert.Equal(PatternType.Raster, data.PatternType);
            // The acquisition records the motor positions as they stood when it was taken.
            Assert.Equal(engine.Motors[MotorType.ReferenceArm].GetPosition(), data.MotorPositions[MotorType.ReferenceArm]);
        }

        [Fact]
        public void Acquire_FailsWhenNotReady()
        {
            var engine = CreateEngine(initialize: false);
            // An uninitialized engine throws synchronously, whereas an initialized engine that is
            // not scanning reports failure through AcquireComplete, carrying the exception.
            Assert.Throws<InvalidOperationException>(() => engine.Acquire());
            engine.Initialize();
            var done = Acquire(engine);   // initialized but not scanning
            Assert.Equal(AcquireCompleteStatus.Failed, done.Status);
            Assert.IsType<InvalidOperationException>(done.Exception);
            Assert.False(engine.IsAcquiring);
        }

        [Fact]
        public void HighDefinition_AveragesRepeatsAndCanBeCanceled()
        {
            var engine = CreateEngine();
            engine.SetScanType(PatternType.HighDefinition);
            engine.Start();
            // High definition acquisition ends in a separate processing event, so the test waits
            // for that event instead of AcquireComplete.
            var processed = Wait<ProcessingCompleteEventArgs>(h => engine.HighDefinitionProcessingComplete += h, h => engine.HighDefinitionProcessingComplete -= h, engine.Acquire);
            Assert.Equal(ProcessingCompleteStatus.Success, processed.Status);
            var octData = engine.AcquisitionData.OctData;
            Assert.Equal(ProcessingCompleteStatus.Success, octData.EnhancedRasterScanDataReady);
            var repeats = octData.OctScanData;
            var average = octData.HorizontalHighDefinitionScanData.GetFrameData(0).PixelData;
            // The pixel at row 100, column 7 is compared across the 8 repeated frames and the
            // averaged frame.
            int i = 100 * repeats.FrameWidth + 7;
            Assert.Equal((byte)Enumerable.Range(0, 8).Sum(r => repeats.GetFrameData(r).PixelData[i]) / 8, average[i]);
            // Cancelling straight after Acquire ends the processing with the Canceled status.
            var canceled = Wait<ProcessingCompleteEventArgs>(h => engine.HighDefinitionProcessingComplete += h, h => engine.HighDefinitionProcessingComplete -= h,
                () => { engine.Acquire(); engine.CancelHDProcessing(); });
            Assert.Equal(ProcessingCompleteStatus.Canceled, canceled.Status);
        }

        [Fact]
        public void ImageSettingsChange_RaisesOldAndNewValues()
        {
            var engine = CreateEngine();
            // The event reports the default brightness 0.0 as the old value and 0.25 as the new
            // value.
            var e = Wait<DataChangedEventArgs<double>>(h => engine.OctImageSettings.BrightnessMonoChanged += h, h => engine.OctImageSettings.BrightnessMonoChanged -= h,
                () => engine.SetOctBrightness(0.25));
            Assert.Equal(0.0, e.OldValue);
            Assert.Equal(0.25, e.NewValue);
            // A gamma of zero is rejected by the setter.
            Assert.Throws<ArgumentOutOfRangeException>(() => engine.OctImageSettings.Gamma = 0);
        }

        [Fact]
        public void AutoFocus_StartsAndCompletesAtTheBestFocus()
        {
            var engine = CreateEngine();
            var started = false;
            engine.AutoFocus.Started += (s, e) => started = true;
            engine.Motors[MotorType.ReferenceArm].SetPosition(23000);
            engine.Start();
            // Autofocus gets 30 s, three times the default wait.
            var done = Wait<OperationCompleteEventArgs>(h => engine.AutoFocus.Completed += h, h => engine.AutoFocus.Completed -= h, engine.AutoFocus.Start, 30000);
            Assert.True(started);
            Assert.Equal(OperationCompleteStatus.Success, done.Status);
            // The diopters are compared to one decimal place.
            Assert.Equal(5f, engine.OcularLensMotor.GetPositionDiopters(), 1);   // the simulated eye's focus
        }

        [Fact]
        public void Operation_FailsWhenNotScanning()
        {
            var engine = CreateEngine();
            // An operation started without scanning reports failure through Completed instead of
            // throwing.
            var done = Wait<OperationCompleteEventArgs>(h => engine.AutoReferenceArm.Completed += h, h => engine.AutoReferenceArm.Completed -= h, engine.AutoReferenceArm.Start);
            Assert.Equal(OperationCompleteStatus.Failed, done.Status);
            Assert.IsType<InvalidOperationException>(done.Exception);
        }

        [Fact]
        public void RepeatScan_IsAppliedAndCleared()
        {
            var engine = CreateEngine();
            var refArm = engine.Motors[MotorType.ReferenceArm];
            engine.SetScanType(PatternType.Cube);
            engine.SetScanPatternOffsets(0.5, -0.25);
            engine.Start();
            Acquire(engine);
            // The settings are read after the acquisition, so they capture the cube type, the
            // offsets and the reference arm position.
            var repeat = engine.GetRepeatScanSettings();
            // The type, offsets and arm position are changed away from the captured values, so
            // applying the repeat visibly restores them.
            engine.SetScanType(PatternType.Line);
            engine.SetScanPatternOffsets(0, 0);
            refArm.SetPosition(1000);
            refArm.WaitForMoveComplete(5000);
            // SetRepeatScan raises RepeatScanSettingsChanged and also moves the reference arm,
            // which is waited on next.
            Wait<EventArgs>(h => engine.RepeatScanSettingsChanged += h, h => engine.RepeatScanSettingsChanged -= h, () => engine.SetRepeatScan(repeat));
            Assert.True(refArm.WaitForMoveComplete(5000));
            Assert.Equal(repeat.ReferenceArmPosition, refArm.GetPosition());
            Assert.Equal(PatternType.Cube, engine.ScanType);
            Assert.Equal(0.5, engine.ScanPatternSettings.XOffsetMM);
            // The engine keeps the very instance that was passed in, not a copy of it.
            Assert.Same(repeat, engine.RepeatScanSettings);
            Wait<EventArgs>(h => engine.RepeatScanSettingsChanged += h, h => engine.RepeatScanSettingsChanged -= h, engine.ClearRepeatScan);
            Assert.Null(engine.RepeatScanSettings);
        }

        [Fact]
        public void TrackingAcquisition_FillsTrackingData()
        {
            var engine = CreateEngine();
            var tracking = OctManager.OctEngineTrackingController;
            engine.SetScanType(PatternType.Raster);
            engine.Start();
            // Tracking must be running and reporting before the acquisition for the tracking data
            // to be filled in.
            Wait<TrackingStatusEventArgs>(h => tracking.TrackingStatusReady += h, h => tracking.TrackingStatusReady -= h, tracking.StartAlignmentTracking);
            Assert.True(tracking.IsTracking);
            var done = Acquire(engine);
            Assert.Equal(AcquireCompleteStatus.Success, done.Status);
            var td = engine.AcquisitionData.TrackingData;
            Assert.True(td.ScanTracked);
            Assert.False(td.ScanAborted);
            // Each raster frame gets one timestamp and one fixation record.
            Assert.Equal(engine.AcquisitionData.OctData.RasterScanData.NumberOfFrames, td.TimeStamps.Length);
            Assert.Equal(td.TimeStamps.Length, td.FixationInformation.Length);
            Assert.NotNull(td.ReferencedImage);
            Assert.True(td.TrackingFundusQuality > 0);
        }

        [Fact]
        public void SaveRawData_WritesTheAcquisition()
        {
            var engine = CreateEngine();
            engine.SetScanType(PatternType.Line);
            engine.Start();
            Acquire(engine);
            // The raw file goes to a Workspace folder beside the configuration file.
            string file = new DataProcessorManager(Config).SaveRawData(engine.AcquisitionData);
            Assert.Equal(Path.Combine(Folder, "Workspace"), Path.GetDirectoryName(file));
            using (var reader = new BinaryReader(File.OpenRead(file)))
            {
                // BinaryReader reads length-prefixed strings: the format header, a second string
                // that is skipped, then the data type name.
                Assert.Equal("SYLELIN-OCT-RAW 1", reader.ReadString());
                reader.ReadString();
                Assert.Equal("OctScanData", reader.ReadString());
                // Four integers follow: the two frame dimensions, the frame count of 1 for a line
                // scan, and the byte count 512 times 256, that is 131072.
                Assert.Equal(new[] { 512, 256, 1, 512 * 256 }, new[] { reader.ReadInt32(), reader.ReadInt32(), reader.ReadInt32(), reader.ReadInt32() });
            }
            // An acquisition without data is refused.
            Assert.Throws<ArgumentException>(() => new DataProcessorManager(Config).SaveRawData(new AcquisitionData()));
        }
    }
}
