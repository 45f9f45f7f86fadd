/*
 * Wraps frame grabbers as the OCT camera, the fundus camera and the board that owns both. An OCT
 * run goes LoadTable, then Start (continuous alignment grabbing), then Acquire (stop, switch to
 * the acquisition table, snap a fixed number of frames). OnFrameGrabbed appends each frame to the
 * pending buffer. OnSnapComplete turns that buffer into OctPatternData, resumes alignment
 * scanning, raises PatternAcquireComplete and may queue repeat averaging on the thread pool. _lock
 * guards the acquisition buffer and the LoReFo image, which grabber callbacks and callers both
 * touch. The fundus camera only streams frames and remembers the last one.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using SYLELIN.OctEngine.Core.Managers;
using SYLELIN.SDOCT.CorecoBridge;

namespace SYLELIN.OctEngine.Core.Devices
{
    /// <summary>
    /// The OCT camera: runs the galvo tables on the frame grabber and delivers the reconstructed B-scans. Start scans the
    /// alignment table continuously (and builds LoReFo images in LoReFo mode); Acquire runs the acquisition table once,
    /// collects its frames into OctPatternData and raises PatternAcquireComplete.
    /// </summary>
    class OctCamera : IOctCamera
    {
        readonly FrameGrabber _grabber = new FrameGrabber("oct");
        readonly object _lock = new object();
        readonly Stopwatch _clock = Stopwatch.StartNew();
        /// <summary>
        /// Created by Acquire, filled by OnFrameGrabbed, then taken and set to null by
        /// OnSnapComplete; read and written only under _lock.
        /// </summary>
        OctScanData _acquired;
        /// <summary>
        /// One row of width bytes per alignment frame, placed at the frame's index; _loReFoLines
        /// counts frames added since the last finished image.
        /// </summary>
        byte[] _loReFo;
        int _loReFoLines;
        /// <summary>
        /// These flags are read from grabber callbacks and from the thread pool without the lock,
        /// hence volatile.
        /// </summary>
        volatile bool _acquiring, _scanning, _cancelHd;
        /// <summary>
        /// Only written by SetPatternOffsetMM and read back by GetPatternOffsetMM.
        /// </summary>
        double _xOffset, _yOffset;

        /// <summary>
        /// Handlers are attached before any grab can start. Scales begin at 1, and OctPatternData
        /// begins empty so it is never null before the first acquisition.
        /// </summary>
        public OctCamera()
        {
            _grabber.FrameGrabbed += OnFrameGrabbed;
            _grabber.SnapComplete += OnSnapComplete;
            Calibration = new CorecoCalibration();
            OpticalScaleX = OpticalScaleY = AxialScaleFactor = 1;
            OctPatternData = new OctPatternData();
        }

        internal CorecoCalibration Calibration { get; set; }
        internal ISld OctSld { get; set; }
        /// <summary>Signal gain 0..1 of the simulated eye at the current device positions.</summary>
        internal Func<double> SignalGain { get; set; }
        internal LoReFoScanType LoReFoMode { get; set; }
        internal GalvoTable AcquisitionTable { get; private set; }
        internal int FramesPerGroup { get; set; }
        internal bool IsScanning { get { return _scanning; } }

        public event EventHandler<EventArgs> Started;
        public event EventHandler<FrameReconstructedEventArgs> FrameReconstructed;
        public event EventHandler<AcquireCompleteEventArgs> PatternAcquireComplete;
        public event EventHandler<AcquiredImageEventArgs> LoReFoImageAcquired;
        public event EventHandler ScanningFinished;
        public event EventHandler<ProcessingCompleteEventArgs> HighDefinitionProcessingComplete;
        public event EventHandler<AcquisitionErrorEventArgs> AcquisitionError;
        public event EventHandler<AcquiredImageEventArgs> ImageAcquired;

        public bool IsAcquiring { get { return _acquiring; } }
        public bool IsEnabled { get { return true; } }
        public bool IsSupported { get { return true; } }
        public ISld Sld { get { return OctSld; } }
        public GalvoTableIndex CurrentGalvoTableIndex { get { return _grabber.ActiveTableIndex; } }
        public string CurrentGalvoTableName { get { var t = _grabber.ActiveTable; return t == null ? "" : t.Name; } }
        /// <summary>
        /// Returns the enhanced-depth calibration value only while ConfigureOctReconstruction has
        /// enabled enhanced depth.
        /// </summary>
        public double DispersionCoefficient1 { get { return UsingEnhancedDepth ? Calibration.DispersionCoefficient1EnhancedDepth : Calibration.DispersionCoefficient1; } }
        public double DispersionCoefficient1EnhancedDepth { get { return Calibration.DispersionCoefficient1EnhancedDepth; } }
        /// <summary>
        /// Enhanced depth adds the optical delta instead of switching values: a calibration value
        /// of 2.0 with a delta of 0.5 gives 2.5, and 2.0 without enhanced depth.
        /// </summary>
        public double DispersionCoefficient2 { get { return Calibration.DispersionCoefficient2 + (UsingEnhancedDepth ? DispersionCoefficient2OpticalDelta : 0); } }
        public double DispersionCoefficient2OpticalDelta { get; private set; }
        public double AxialScaleFactor { get; private set; }
        public double OpticalScaleX { get; private set; }
        public double OpticalScaleY { get; private set; }
        public FrameData LastLoReFoImage { get; private set; }
        public double LoReFoHeightMm { get; internal set; }
        public double LoReFoWidthMm { get; internal set; }
        public bool MirrorScanX { get; set; }
        public bool MirrorScanY { get; set; }
        public bool SwapXY { get; set; }
        /// <summary>
        /// False when no SLD is assigned, as well as when the assigned one is off.
        /// </summary>
        public bool SldReady { get { return OctSld != null && !OctSld.SldOff; } }
        public bool UsingEnhancedDepth { get; private set; }
        public PatternType CurrentAcquisitionType { get; internal set; }
        public AlignmentPatternType CurrentAlignmentType { get; internal set; }
        public OctPatternData OctPatternData { get; private set; }

        /// <summary>
        /// Remembers the acquisition table because Acquire refuses to run without one. If the
        /// grabber then reports this table as active at its active index, it is activated again so
        /// it runs with the current ScanPatternManager.Depth.
        /// </summary>
        internal void LoadTable(GalvoTableIndex index, GalvoTable table)
        {
            _grabber.LoadTable(index, table);
            if (index == GalvoTableIndex.Acquisition) AcquisitionTable = table;
            if (index == CurrentGalvoTableIndex && _grabber.ActiveTable == table) _grabber.ActivateTable(index, ScanPatternManager.Depth);
        }

        public void ActivateTable(GalvoTableIndex galvoTable)
        {
            _grabber.ActivateTable(galvoTable, ScanPatternManager.Depth);
            // Switching to alignment throws away any partly built LoReFo image, so the next image
            // starts again from row count 0.
            if (galvoTable == GalvoTableIndex.Alignment) { _loReFo = null; _loReFoLines = 0; }
        }

        /// <summary>Starts scanning the alignment table.</summary>
        public void Start()
        {
            // Turns the SLD on if it is off. The alignment table is activated before _scanning is
            // set and Grab starts, so the first frames come from that table.
            if (OctSld != null && OctSld.SldOff) OctSld.On();
            ActivateTable(GalvoTableIndex.Alignment);
            _scanning = true;
            _grabber.Grab();
            var h = Started; if (h != null) h(this, EventArgs.Empty);
        }

        /// <summary>
        /// The explicit ICamera.Stop goes through StopScanning, so both paths report cancellation
        /// and raise ScanningFinished the same way.
        /// </summary>
        bool ICamera.Stop() { return StopScanning(); }

        /// <summary>
        /// Returns whether scanning or an acquisition was running. _scanning is cleared first so a
        /// late OnSnapComplete does not restart alignment grabbing. A pending acquisition is
        /// reported Canceled, and the grabber is left on a one-point ScanProcessing table.
        /// ScanningFinished is raised only when something was actually running.
        /// </summary>
        internal bool StopScanning()
        {
            bool was = _scanning || _acquiring;
            _scanning = false;
            _grabber.Stop();
            if (_acquiring)
            {
                _acquiring = false;
                RaisePatternComplete(new AcquireCompleteEventArgs(AcquireCompleteStatus.Canceled, null));
            }
            _grabber.LoadTable(GalvoTableIndex.ScanProcessing, new GalvoTable("Scan processing", 1, 1, new double[1], new double[1]));
            ActivateTable(GalvoTableIndex.ScanProcessing);
            if (was) { var h = ScanningFinished; if (h != null) h(this, EventArgs.Empty); }
            return was;
        }

        /// <summary>
        /// Runs the acquisition table once. While the camera does not scan the acquisition fails: PatternAcquireComplete
        /// comes with Failed and an InvalidOperationException.
        /// </summary>
        public void Acquire()
        {
            // Fails, without touching the grabber, if the camera is not scanning or no acquisition
            // table is loaded. The exception message says which of the two applies.
            if (!_scanning || AcquisitionTable == null)
            {
                RaisePatternComplete(new AcquireCompleteEventArgs(AcquireCompleteStatus.Failed,
                    new InvalidOperationException(AcquisitionTable == null ? "No acquisition pattern is loaded." : "The OCT camera is not scanning; call Start before Acquire.")));
                return;
            }
            // Alignment grabbing stops and the acquisition table becomes active before the buffer
            // is set up and Snap begins.
            _grabber.Stop();
            ActivateTable(GalvoTableIndex.Acquisition);
            lock (_lock)
            {
                // The capacity covers the whole volume: for example 512 A-scans × depth 1024 × 128
                // frames = 67,108,864 bytes. FramesPerGroup below 1 counts as 1. _acquiring is set
                // only after the buffer exists.
                _acquired = new OctScanData(AcquisitionTable.AScansPerFrame * ScanPatternManager.Depth * AcquisitionTable.FramesPerVolume);
                _acquired.FrameWidth = AcquisitionTable.AScansPerFrame;
                _acquired.FrameHeight = ScanPatternManager.Depth;
                _acquired.FramesPerGroup = Math.Max(1, FramesPerGroup);
                _acquiring = true;
            }
            // Snap grabs FramesPerVolume frames; the end of the run arrives through
            // OnSnapComplete.
            _grabber.Snap(AcquisitionTable.FramesPerVolume);
        }

        /// <summary>
        /// Only clears the high definition cancel flag; both arguments are ignored.
        /// </summary>
        public void PrepareForAcquisition(bool isTracking, bool dumpRawDataToFile) { _cancelHd = false; }

        /// <summary>
        /// Called for every grabbed frame. A gain below 1 scales the pixels in place, so 0.5 turns
        /// 200 into 100. A missing SignalGain counts as 1, and a gain of 1 or more leaves the
        /// pixels as they are. The same array object then goes to the acquisition buffer, both
        /// events and the LoReFo step.
        /// </summary>
        void OnFrameGrabbed(object sender, GrabbedFrameEventArgs e)
        {
            var pixels = e.Pixels;
            double gain = SignalGain == null ? 1 : SignalGain();
            if (gain < 1) for (int i = 0; i < pixels.Length; i++) pixels[i] = (byte)(pixels[i] * gain);
            // _acquiring is read once so that every step for this frame sees the same answer.
            bool acquiring = _acquiring;
            if (acquiring) lock (_lock) if (_acquired != null) _acquired.AppendFrameData(pixels, 0, pixels.Length);
            var fr = FrameReconstructed;
            // The last argument is 1 for a frame grabbed during acquisition and 0 otherwise.
            if (fr != null) fr(this, new FrameReconstructedEventArgs(e.Width, e.Height, e.Index, pixels, e.TimeStamp, acquiring ? 1 : 0));
            var ia = ImageAcquired;
            if (ia != null) ia(this, new AcquiredImageEventArgs(new FrameData(e.Width, e.Height, e.Index, pixels), (uint)e.TimeStamp) { TableIndex = (int)CurrentGalvoTableIndex });
            // LoReFo rows come only from frames grabbed outside acquisition, and only when a
            // LoReFo mode is set; the grabbing FrameGrabber supplies the number of lines per
            // image.
            if (!acquiring && LoReFoMode != LoReFoScanType.None) AddLoReFoLine(pixels, e.Width, e.Height, e.Index, sender as FrameGrabber);
        }

        /// <summary>Each alignment frame gives one LoReFo line (the mean of each A-scan over depth).</summary>
        void AddLoReFoLine(byte[] pixels, int width, int height, int index, FrameGrabber grabber)
        {
            // The buffer is replaced, and the count reset, whenever its size no longer equals
            // width × lines. Each column value is the integer mean over depth: with height 2 and
            // values 10 and 21 the row gets 31 / 2 = 15. The frame index must be below lines.
            int lines = grabber.FramesPerVolume;
            FrameData image = null;
            lock (_lock)
            {
                if (_loReFo == null || _loReFo.Length != width * lines) { _loReFo = new byte[width * lines]; _loReFoLines = 0; }
                for (int x = 0; x < width; x++)
                {
                    int sum = 0;
                    for (int y = 0; y < height; y++) sum += pixels[y * width + x];
                    _loReFo[index * width + x] = (byte)(sum / height);
                }
                // The counter counts frames, not distinct rows. When it reaches lines, a cloned
                // copy is published, so later rows cannot change the image already handed out.
                if (++_loReFoLines >= lines)
                {
                    image = new FrameData(width, lines, 0, (byte[])_loReFo.Clone());
                    LastLoReFoImage = image;
                    _loReFoLines = 0;
                }
            }
            // Raised outside the lock, with a time stamp from this camera's own stopwatch rather
            // than the grabber's.
            var h = LoReFoImageAcquired; if (image != null && h != null) h(this, new AcquiredImageEventArgs(image, (uint)_clock.ElapsedMilliseconds));
        }

        void OnSnapComplete(object sender, EventArgs e)
        {
            OctScanData data;
            // The buffer is taken and cleared under the lock so no later frame can append to it.
            lock (_lock) { data = _acquired; _acquired = null; }
            // If StopScanning cancelled the run (_acquiring false) or there is no buffer, the snap
            // is dropped without a second report.
            if (!_acquiring || data == null) return;
            _acquiring = false;
            var pattern = new OctPatternData { PatternType = CurrentAcquisitionType, OctScanData = data, CorrectionVector = new int[0], CorrectionVector2 = new int[0] };
            pattern.SignalStrength = SignalStrength(data.PixelData);
            OctPatternData = pattern;
            // back to alignment scanning before the listeners run (a listener may acquire again or stop)
            if (_scanning) { ActivateTable(GalvoTableIndex.Alignment); _grabber.Grab(); }
            RaisePatternComplete(new AcquireCompleteEventArgs(AcquireCompleteStatus.Success, null));
            // Averaging runs only when lines were grabbed in repeats. It starts after Success is
            // raised, so listeners first get the raw data and receive
            // HighDefinitionProcessingComplete later.
            if (data.FramesPerGroup > 1) ThreadPool.QueueUserWorkItem(state => AverageRepeats(pattern, data));
        }

        /// <summary>Signal strength 0..10 from the mean brightness of the data.</summary>
        internal static double SignalStrength(byte[] pixels)
        {
            // Empty data gives 0. A mean of 64 gives 64 / 12.8 = 5.0, and a mean of 128 or more is
            // capped at 10; the result is rounded to one decimal. The sum is a long so large
            // volumes cannot overflow it.
            if (pixels.Length == 0) return 0;
            long sum = 0; foreach (var b in pixels) sum += b;
            return Math.Round(Math.Min(10, sum / (double)pixels.Length / 12.8), 1);
        }

        /// <summary>High definition processing: averages each line's repeats into one frame.</summary>
        void AverageRepeats(OctPatternData pattern, OctScanData data)
        {
            var status = ProcessingCompleteStatus.Success;
            Exception error = null;
            try
            {
                // Line L's repeats are frames L × group to L × group + group − 1. Integer division
                // drops trailing frames that do not fill a group: 10 frames in groups of 3 give 3
                // lines, and frame 9 is ignored.
                int group = data.FramesPerGroup, lines = data.NumberOfFrames / group, size = data.FrameWidth * data.FrameHeight;
                var pixels = data.PixelData;
                var averaged = new byte[lines * size];
                for (int line = 0; line < lines && status == ProcessingCompleteStatus.Success; line++)
                {
                    // Cancellation is checked once per line. A cancelled run stores nothing on the
                    // pattern.
                    if (_cancelHd) { status = ProcessingCompleteStatus.Canceled; break; }
                    for (int i = 0; i < size; i++)
                    {
                        int sum = 0;
                        for (int r = 0; r < group; r++) sum += pixels[(line * group + r) * size + i];
                        // The mean is truncated: repeats 100, 101 and 103 give 304 / 3 = 101.
                        averaged[line * size + i] = (byte)(sum / group);
                    }
                }
                if (status == ProcessingCompleteStatus.Success)
                {
                    // HighDefinition patterns get horizontal high definition data; any other type
                    // gets enhanced raster data. Either is stored on the same pattern object that
                    // listeners already hold.
                    ScanData target = pattern.PatternType == PatternType.HighDefinition
                        ? (ScanData)(pattern.HorizontalHighDefinitionScanData = new HorizontalHighDefinitionScanData(averaged.Length))
                        : pattern.EnhancedRasterScanData = new EnhancedRasterScanData(averaged.Length);
                    target.SetMemberVariables(data);
                    target.FramesPerGroup = 1;
                    target.SetFrames(averaged, lines);
                }
            }
            catch (Exception ex) { status = ProcessingCompleteStatus.Failed; error = ex; }
            // The status is recorded even after a cancel or a failure, and the cancel flag is
            // cleared so the next averaging run starts fresh.
            pattern.EnhancedRasterScanDataReady = status;
            _cancelHd = false;
            var h = HighDefinitionProcessingComplete; if (h != null) h(this, new ProcessingCompleteEventArgs(status, error, 1));
        }

        public void CancelHDAveraging() { _cancelHd = true; }
        public void ClearLastLoReFo() { lock (_lock) { LastLoReFoImage = null; _loReFo = null; _loReFoLines = 0; } }
        /// <summary>
        /// Stops first, so a pending acquisition is reported Canceled, then discards the LoReFo
        /// image.
        /// </summary>
        public void Reset() { StopScanning(); ClearLastLoReFo(); }

        public void GetPatternOffsetMM(out double xMm, out double yMm) { xMm = _xOffset; yMm = _yOffset; }
        public void SetPatternOffsetMM(double xOffsetMm, double yOffsetMm) { _xOffset = xOffsetMm; _yOffset = yOffsetMm; }
        public void ConfigureOctOpticalScales(double scaleX, double scaleY) { OpticalScaleX = scaleX; OpticalScaleY = scaleY; }

        public void ConfigureOctReconstruction(bool enhancedDepth, double dispersionCoefficient2OpticalDelta, double axialScaleFactor)
        {
            UsingEnhancedDepth = enhancedDepth; DispersionCoefficient2OpticalDelta = dispersionCoefficient2OpticalDelta; AxialScaleFactor = axialScaleFactor;
        }

        /// <summary>
        /// The handler is copied to a local first so an unsubscribe between the null check and the
        /// call cannot leave a null delegate.
        /// </summary>
        void RaisePatternComplete(AcquireCompleteEventArgs e) { var h = PatternAcquireComplete; if (h != null) h(this, e); }

        internal void RaiseAcquisitionError(AcquisitionErrorEventArgs e) { var h = AcquisitionError; if (h != null) h(this, e); }

        /// <summary>
        /// Only releases the grabber; no stop or cancel events are raised.
        /// </summary>
        public void Dispose() { _grabber.Dispose(); }
    }

    /// <summary>The fundus (LSO) camera: streams fundus frames while started and keeps the last one.</summary>
    class FundusCamera : IFundusCamera
    {
        /// <summary>
        /// Set to a 20 ms frame period and configured as 256 × 248 pixels with one frame per
        /// volume.
        /// </summary>
        readonly FrameGrabber _grabber = new FrameGrabber("lso") { FramePeriodMs = 20 };
        FrameData _last;
        int _block;

        public FundusCamera()
        {
            _grabber.Configure(256, 248, 1);
            _grabber.FrameGrabbed += OnFrameGrabbed;
            // With 0.29 mm per degree the 36° × 30° scan measures 10.44 mm × 8.7 mm.
            MillimetersPerDegree = 0.29;
        }

        internal ISld FundusSld { get; set; }
        internal double MillimetersPerDegree { get; set; }

        public event EventHandler<AcquisitionErrorEventArgs> AcquisitionError;
        public event EventHandler<AcquiredImageEventArgs> ImageAcquired;

        public int FrameWidth { get { return _grabber.FrameWidth; } }
        public int FrameHeight { get { return _grabber.FrameHeight; } }
        public double ScanWidthDegrees { get { return 36; } }
        public double ScanHeightDegrees { get { return 30; } }
        public double ScanWidthMm { get { return ScanWidthDegrees * MillimetersPerDegree; } }
        public double ScanHeightMm { get { return ScanHeightDegrees * MillimetersPerDegree; } }
        public bool IsAcquiring { get { return _grabber.IsGrabbing; } }
        public bool IsEnabled { get { return true; } }
        public bool IsSupported { get { return true; } }
        public ISld Sld { get { return FundusSld; } }

        public FrameData LastAcquiredFundusImage() { return _last; }

        /// <summary>
        /// Turns on the SLD if it is off and starts grabbing only if not already grabbing, so
        /// repeated calls do not restart the stream.
        /// </summary>
        public void Start()
        {
            if (FundusSld != null && FundusSld.SldOff) FundusSld.On();
            if (!_grabber.IsGrabbing) _grabber.Grab();
        }

        /// <summary>
        /// Acquiring is the same as starting: frames simply keep streaming.
        /// </summary>
        public void Acquire() { Start(); }
        /// <summary>
        /// Returns whether the grabber was running before the stop.
        /// </summary>
        public bool Stop() { bool was = _grabber.IsGrabbing; _grabber.Stop(); return was; }
        public void Reset() { Stop(); _last = null; }

        void OnFrameGrabbed(object sender, GrabbedFrameEventArgs e)
        {
            // Wraps the grabber's array without copying, and replaces _last on every frame.
            var frame = new FrameData(e.Width, e.Height, e.Index, e.Pixels);
            _last = frame;
            var h = ImageAcquired;
            // BlockIndex increases only when a listener is attached, and Reset never sets it back
            // to 0.
            if (h != null) h(this, new AcquiredImageEventArgs(frame, (uint)e.TimeStamp) { BlockIndex = _block++, TableIndex = 0, Trash = false });
        }

        public void Dispose() { _grabber.Dispose(); }
    }

    /// <summary>The frame grabber board with its two cameras.</summary>
    class CameraController : Controllers.ICameraController
    {
        readonly FrameGrabber _board = new FrameGrabber("board");

        public CameraController(IOctCamera octCamera, IFundusCamera fundusCamera)
        {
            OctCamera = octCamera; FundusCamera = fundusCamera;
            // The nested initializer sets EnableZTracking on the OCT object that SystemParameters
            // already holds; it does not create a new one.
            SystemParameters = new CorecoBoardParameters { OCT = { EnableZTracking = true } };
            CalibrationValues = new CorecoCalibration();
            DisplayEveryNthFrame = 1;
        }

        public CorecoCalibration CalibrationValues { get; private set; }
        public CorecoBoardParameters SystemParameters { get; private set; }
        public IOctCamera OctCamera { get; private set; }
        public IFundusCamera FundusCamera { get; private set; }
        public string CameraDriverVersion { get { return _board.DriverVersion; } }
        public string CameraFpgaVersion { get { return _board.FpgaVersion; } }
        public string CameraSerialNumber { get { return _board.SerialNumber; } }
        public string CameraApiVersion { get { return _board.ApiVersion; } }
        public string SaperaVersion { get { return _board.SaperaVersion; } }
        public int DisplayEveryNthFrame { get; set; }

        /// <summary>
        /// Disposes both cameras passed to the constructor and then the board, so the controller
        /// owns them.
        /// </summary>
        public void Dispose() { OctCamera.Dispose(); FundusCamera.Dispose(); _board.Dispose(); }
    }
}
