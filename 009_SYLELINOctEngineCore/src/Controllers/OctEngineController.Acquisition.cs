/*
 * Acquisition and scan-setup part of OctEngineController. It starts and stops the cameras, runs an
 * acquisition and turns the result into AcquisitionData, and keeps the camera's alignment and
 * acquisition galvo tables in step with scan type, pattern size, scale, angle and offsets. The
 * setters first update the engine's fields, reload the tables only once the engine is initialized,
 * and then raise the matching change event, so listeners read settled state. Acquire marks the
 * engine as acquiring; the camera's completion returns through OnPatternAcquireComplete, which
 * gathers the data and raises AcquireComplete. Further methods derive image brightness and
 * contrast, and restore or capture the settings of an earlier acquisition.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using SYLELIN.OctEngine.Core.Devices;
using SYLELIN.OctEngine.Core.Internal;
using SYLELIN.OctEngine.Core.Managers;
using SYLELIN.OctEngine.Core.OctSystem;
using SYLELIN.OctEngine.Core.Operations;
using SYLELIN.SDOCT.CorecoBridge;

namespace SYLELIN.OctEngine.Core.Controllers
{
    public abstract partial class OctEngineController
    {
        /// <summary>
        /// Last fundus frame from the camera event; AutoFundusBrightnessContrast prefers it over
        /// asking the camera.
        /// </summary>
        FrameData _lastFundusFrame;
        /// <summary>
        /// Mesh flag from the last pattern-settings call, passed into every acquisition table
        /// build.
        /// </summary>
        bool _meshPattern;

        #region Scanning and acquisition
        /// <summary>Starts scanning: the OCT camera runs the alignment pattern, the fundus camera streams.</summary>
        public void Start()
        {
            CheckInitialized();
            // The fundus camera starts first, and only when the configuration supports it; the OCT
            // camera always starts.
            if (_octConfiguration.IsFundusCameraSupported) _fundusCamera.Start();
            _octCamera.Start();
        }

        /// <summary>Stops scanning and any acquisition in progress.</summary>
        public void Stop()
        {
            // Before initialization Stop returns at once and leaves IsAcquiring as it is.
            if (!_initialized) return;
            _fundusCamera.Stop();
            _octCamera.Stop();
            _isAcquiring = false;
        }

        bool IOctHardwareController.Stop()
        {
            // Read before Stop clears the flags, so the result tells whether anything was running.
            bool wasScanning = IsScanning || _isAcquiring;
            Stop();
            return wasScanning;
        }

        /// <summary>
        /// Acquires the current acquisition pattern. AcquireComplete follows with the AcquisitionData; while the engine is
        /// not scanning it comes with Failed and an InvalidOperationException.
        /// </summary>
        public void Acquire()
        {
            CheckInitialized();
            // Sets IsAcquiring and prepares the camera without tracking before the camera starts
            // the acquisition.
            PreAcquisitionSetup(false);
            _octCamera.Acquire();
        }

        /// <summary>Marks the engine acquiring and prepares the camera for the acquisition.</summary>
        protected void PreAcquisitionSetup(bool isTracking)
        {
            _isAcquiring = true;
            _octCamera.PrepareForAcquisition(isTracking, false);
        }

        public void CancelHDProcessing() { _octCamera.CancelHDAveraging(); }

        protected virtual void OnPatternAcquireComplete(object sender, AcquireCompleteEventArgs e)
        {
            // Only a successful camera result is gathered. If gathering throws, the event is
            // turned into Failed with that exception, so listeners see one status for both cases.
            if (e.Status == AcquireCompleteStatus.Success)
            {
                try { GatherAcquiredData(); }
                catch (Exception ex) { e.Status = AcquireCompleteStatus.Failed; e.Exception = ex; }
            }
            // Raised in every case, which also clears IsAcquiring.
            RaiseAcquireComplete(sender, e);
        }

        protected void RaiseAcquireComplete(object sender, AcquireCompleteEventArgs e)
        {
            _isAcquiring = false;
            // Copying the delegate first means a handler removed on another thread cannot leave a
            // null to call.
            var h = AcquireComplete; if (h != null) h(this, e);
        }

        /// <summary>
        /// Builds AcquisitionData from the acquired pattern: the OCT data with the scan data of its pattern type, the
        /// fundus image (rotated 90 degrees into display orientation) and the LoReFo image, the motor positions, eye,
        /// fixation, settings and date.
        /// </summary>
        protected void GatherAcquiredData()
        {
            var data = new AcquisitionData();
            var pattern = _octCamera.OctPatternData;
            var octScan = pattern.OctScanData;
            // Width and height both take the pattern length; the depth is fixed at 2 mm.
            octScan.Settings = new ImageSettings(OctImageSettings) { WidthMM = _scanPatternSettings.Length, HeightMM = _scanPatternSettings.Length, DepthMM = 2 };
            octScan.AlgorithmVersion = "1";
            pattern.ScanPatternSettings = _scanPatternSettings.Clone();
            pattern.PatternType = _acquisitionType;
            pattern.BrightnessMono = OctImageSettings.BrightnessMono; pattern.ContrastMono = OctImageSettings.ContrastMono;
            pattern.BrightnessColorMode = OctImageSettings.BrightnessColorMode; pattern.ContrastColorMode = OctImageSettings.ContrastColorMode;
            pattern.Gamma = OctImageSettings.Gamma;
            // Cube and Volume acquisitions are stored as cube data, every other pattern type as
            // raster data.
            if (_acquisitionType == PatternType.Cube || _acquisitionType == PatternType.Volume) pattern.CubeScanData = new CubeScanData(octScan);
            else pattern.RasterScanData = new RasterScanData(octScan);
            // With more than one frame per group, the enhanced raster status starts as None.
            if (octScan.FramesPerGroup > 1) pattern.EnhancedRasterScanDataReady = ProcessingCompleteStatus.None;
            pattern.OctEnfaceScanData = Enface(octScan);
            data.OctData = pattern;

            // There is no fundus image when the configuration has no fundus camera or the camera
            // has none; the fundus data is then left untouched.
            var fundus = _octConfiguration.IsFundusCameraSupported ? _fundusCamera.LastAcquiredFundusImage() : null;
            if (fundus != null)
            {
                // The Cirrus-format copy keeps the camera's width, height and pixels as acquired.
                data.FundusDataCirrusFormat.SetMemberVariables(new ScanData { FrameWidth = fundus.Width, FrameHeight = fundus.Height });
                data.FundusDataCirrusFormat.SetFrames(fundus.PixelData, 1);
                // The display copy is rotated 90 degrees, so width and height swap: a 512 x 496
                // frame becomes 496 wide and 512 high.
                data.FundusData.FrameWidth = fundus.Height; data.FundusData.FrameHeight = fundus.Width;
                data.FundusData.SetFrames(Services.Imaging.RotateFlipImage(fundus.PixelData, fundus.Width, fundus.Height, RotateFlipType.Rotate90FlipNone), 1);
                data.FundusData.Settings = new ImageSettings(FundusImageSettings);
            }
            var loReFo = _octCamera.LastLoReFoImage;
            if (loReFo != null)
            {
                data.LoReFoData.FrameWidth = loReFo.Width; data.LoReFoData.FrameHeight = loReFo.Height;
                data.LoReFoData.SetFrames(loReFo.PixelData, 1);
            }
            data.ExternalFundusData = ExternalFundusData;
            // Reads the current position of every available motor, after the acquisition has
            // completed.
            foreach (var motor in Motors) data.MotorPositions[motor.Key] = motor.Value.GetPosition();
            if (OcularLensMotor != null) data.OcluarLensPosition = OcularLensMotor.GetPosition();
            if (Fixation != null) data.FixationPosition = Fixation.LocationSetpoint;
            data.Eye = Eye;
            data.PatternType = _acquisitionType;
            data.EnhancedDepth = _enhancedDepthMode;
            // The offset is recorded only when enhanced depth is on; otherwise it is 0.
            data.ReferenceArmOffsetForEnhancedDepth = _enhancedDepthMode ? _enhancedDepthZOffset : 0;
            data.AcquisitionDate = DateTime.Now;
            // This method gathers no tracking data itself, so the previous AcquisitionData's
            // tracking data is carried into the new object.
            if (_acquisitionData != null) data.TrackingData = _acquisitionData.TrackingData;
            // The field is replaced only after the whole object is built, so an exception above
            // leaves the previous acquisition in place.
            _acquisitionData = data;
        }

        /// <summary>En-face image: the mean of every A-scan over depth, one row per frame.</summary>
        static OctEnfaceScanData Enface(ScanData scan)
        {
            // Pixels are stored frame by frame and each frame row by row, at index f*w*h + y*w +
            // x. For each frame f and column x, the h depth values are summed and divided by h,
            // which gives one output row per frame (w by frames). For example, a column holding
            // 100 and 201 averages to 150 with integer division.
            int w = scan.FrameWidth, h = scan.FrameHeight, frames = scan.NumberOfFrames;
            var pixels = scan.PixelData;
            var image = new byte[w * frames];
            for (int f = 0; f < frames; f++)
                for (int x = 0; x < w; x++)
                {
                    int sum = 0;
                    for (int y = 0; y < h; y++) sum += pixels[f * w * h + y * w + x];
                    image[f * w + x] = (byte)(sum / h);
                }
            var enface = new OctEnfaceScanData { FrameWidth = w, FrameHeight = frames };
            enface.SetFrames(image, 1);
            return enface;
        }

        void OnOctCameraImageAcquired(object sender, AcquiredImageEventArgs e) { Raise(OctFrameComplete, e); }

        protected virtual void OnFundusCameraImageAcquired(object sender, AcquiredImageEventArgs e)
        {
            // Stored before the event is raised, so AutoFundusBrightnessContrast can use it.
            _lastFundusFrame = e.FrameData;
            Raise(FundusFrameComplete, e);
        }

        void OnLoReFoImageAcquired(object sender, AcquiredImageEventArgs e) { Raise(LoReFoFrameComplete, e); }

        void OnHighDefinitionProcessingComplete(object sender, ProcessingCompleteEventArgs e) { Raise(HighDefinitionProcessingComplete, e); }
        #endregion

        #region Scan setup
        /// <summary>Sets the scan type: the alignment and acquisition patterns of that type.</summary>
        public void SetScanType(PatternType scanType, bool enhancedDepthOnlyChange = false)
        {
            // PatternType.None is refused before any field changes.
            if (scanType == PatternType.None) throw new ArgumentException("A scan type is required.", "scanType");
            var old = _scanType;
            _scanType = scanType;
            // A new ScanDefinition is built on every call. It carries the current alignment type,
            // a category taken from the configuration, the default fixation and a table file named
            // after the type: PatternType.Cube gives "Cube.tbl".
            _scanDefinition = new ScanDefinition(scanType)
            {
                AlignmentPatternType = _alignmentType,
                Category = _octConfiguration.IsAnteriorPatternReversed ? ScanCategory.Anterior : ScanCategory.Posterior,
                FixationPosition = OctEngineParameters.FixationPosition,
                AcquisitionFile = scanType + ".tbl",
            };
            // An enhanced-depth-only change keeps the current acquisition type and table.
            if (!enhancedDepthOnlyChange) SetAcquisitionType(scanType);
            // The old type, captured before the change, travels in AcquisitionId.
            Raise(ScanTypeChanged, new DataEventArgs("ScanType", (int)scanType) { AcquisitionId = old.ToString() });
        }

        public void SetAcquisitionType(PatternType acquisitionType)
        {
            if (acquisitionType == PatternType.None) throw new ArgumentException("An acquisition type is required.", "acquisitionType");
            _acquisitionType = acquisitionType;
            // Before initialization only the type is stored; no table is loaded.
            if (_initialized) LoadAcquisitionPattern();
            Raise(AcquisitionTypeChanged, new DataEventArgs("AcquisitionType", (int)acquisitionType));
        }

        public void SetAlignmentType(AlignmentPatternType alignmentPattern, LoReFoScanType loReFoMode)
        {
            _alignmentType = alignmentPattern;
            // Compared before the assignment, so LoReFoModeChanged is raised only on a real
            // change.
            bool loReFoChanged = _loReFoMode != loReFoMode;
            _loReFoMode = loReFoMode;
            // Reloaded with its own event suppressed, because AlignmentTypeChanged follows right
            // after.
            if (_initialized) ReLoadAlignmentPattern(true);
            Raise(AlignmentTypeChanged, new DataEventArgs("AlignmentType", (int)alignmentPattern));
            if (loReFoChanged) Raise(LoReFoModeChanged, EventArgs.Empty);
        }

        public void SetAlignmentAndAcquisitionType(AlignmentPatternType alignmentType, LoReFoScanType loReFoMode, PatternType acquisitionType)
        {
            SetAlignmentType(alignmentType, loReFoMode);
            SetAcquisitionType(acquisitionType);
        }

        public void SetAlignmentAndAcquisitionType(AlignmentPatternType alignmentType, LoReFoScanType loReFoMode, PatternType acquisitionType, double widthMm, double heightMm, double angle)
        {
            // The width becomes the pattern length; the height is only recorded. The angle is
            // rounded to an integer rotation: 12.6 gives 13.
            _specifiedWidthMm = widthMm; _specifiedHeightMm = heightMm; _patternAngle = angle;
            _scanPatternSettings.Length = widthMm; _scanPatternSettings.Rotation = (int)Math.Round(angle);
            SetAlignmentAndAcquisitionType(alignmentType, loReFoMode, acquisitionType);
        }

        /// <summary>
        /// Keeps the alignment type and changes only the LoReFo mode.
        /// </summary>
        public void SetLoReFoMode(LoReFoScanType enfaceMode) { SetAlignmentType(_alignmentType, enfaceMode); }

        public void LoadAcquisitionPattern()
        {
            // Tables are loaded only on the concrete OctCamera. With any other camera type nothing
            // is loaded, and TimeToApplyScanPatternSettings keeps its old value.
            var camera = _octCamera as OctCamera;
            if (camera == null) return;
            var sw = Stopwatch.StartNew();
            int aScans, lines, repeats;
            // Geometry yields A-scans, lines and repeats for the pattern; the repeats become the
            // camera's frames per group.
            ScanPatternManager.Geometry(_acquisitionType, _scanPatternSettings, out aScans, out lines, out repeats);
            camera.FramesPerGroup = repeats;
            camera.CurrentAcquisitionType = _acquisitionType;
            camera.LoadTable(GalvoTableIndex.Acquisition, ScanPatternManager.AcquisitionTable(_acquisitionType, _scanPatternSettings,
                _xScaleAcquisition, _yScaleAcquisition, camera.MirrorScanX, camera.MirrorScanY, camera.SwapXY, _meshPattern));
            // The measured time covers the geometry, the table build and the load.
            _timeToApplyScanPatternSettings = sw.ElapsedMilliseconds;
        }

        public void LoadAlignmentPattern(PatternType patternType)
        {
            var camera = _octCamera as OctCamera;
            if (camera == null) return;
            camera.LoReFoMode = _loReFoMode;
            camera.CurrentAlignmentType = _alignmentType;
            // The LoReFo field size follows the pattern length in both directions.
            camera.LoReFoWidthMm = camera.LoReFoHeightMm = _scanPatternSettings.Length;
            camera.LoadTable(GalvoTableIndex.Alignment, ScanPatternManager.AlignmentTable(_alignmentType, _loReFoMode, _scanPatternSettings,
                _xScaleAlignment, _yScaleAlignment, camera.MirrorScanX, camera.MirrorScanY, camera.SwapXY));
        }

        public void ReLoadAlignmentPattern(bool suppressEventNotification = false)
        {
            // _scanType is passed as the pattern type.
            LoadAlignmentPattern(_scanType);
            if (!suppressEventNotification) Raise(ScanPatternSettingsChanged, EventArgs.Empty);
        }

        void ApplyPatternSettings()
        {
            // Both tables are reloaded because the pattern settings and scales feed both builds.
            // The event is raised even before initialization.
            if (_initialized) { LoadAlignmentPattern(_scanType); LoadAcquisitionPattern(); }
            Raise(ScanPatternSettingsChanged, EventArgs.Empty);
        }

        /// <summary>Moves the pattern center; offsets beyond half the fundus field are refused.</summary>
        public virtual void SetScanPatternOffsets(double xOffsetMm, double yOffsetMm)
        {
            // The limit is half the fundus scan width: a 12 mm field allows +/-6 mm. When the
            // width is not positive, the limit is 6 mm.
            double limit = _fundusCamera.ScanWidthMm > 0 ? _fundusCamera.ScanWidthMm / 2 : 6;
            if (Math.Abs(xOffsetMm) > limit || Math.Abs(yOffsetMm) > limit)
                throw new ArgumentOutOfRangeException("xOffsetMm", "Scan pattern offsets must be within +/-" + limit + " mm.");
            _scanPatternSettings.XOffsetMM = xOffsetMm;
            _scanPatternSettings.YOffsetMM = yOffsetMm;
            // The offset goes to the camera even before initialization; the tables are reloaded
            // only after that.
            _octCamera.SetPatternOffsetMM(xOffsetMm, yOffsetMm);
            if (_initialized) { LoadAlignmentPattern(_scanType); LoadAcquisitionPattern(); }
            Raise(ScanPatternOffsetChanged, new LocationEventArgs(new System.Windows.Point(xOffsetMm, yOffsetMm)));
        }

        public void SetScanPatternSettingsAndApplyToTables(double length, double spacing, int rotation, bool isMeshPattern = false)
        {
            // Length and spacing must be positive; the rotation is not checked.
            if (length <= 0 || spacing <= 0) throw new ArgumentOutOfRangeException("length", "Pattern length and spacing must be positive.");
            _scanPatternSettings.Length = length;
            _scanPatternSettings.AcquisitionSpacing = spacing;
            _scanPatternSettings.Rotation = rotation;
            // The rotation also becomes the pattern angle that SetPatternScale keeps.
            _patternAngle = rotation;
            _meshPattern = isMeshPattern;
            ApplyPatternSettings();
        }

        public void SetMeshScanPatternSettingsAndApplyToTables(double length, double spacing, int rotation)
        {
            SetScanPatternSettingsAndApplyToTables(length, spacing, rotation, true);
        }

        /// <summary>
        /// Keeps the current pattern angle.
        /// </summary>
        public void SetPatternScale(double xScale, double yScale) { SetPatternScaleAndAngle(xScale, yScale, _patternAngle); }

        public void SetPatternScaleAndAngle(double xScale, double yScale, double angle)
        {
            if (xScale <= 0 || yScale <= 0) throw new ArgumentOutOfRangeException("xScale", "Pattern scales must be positive.");
            // Acquisition and alignment share the same scales.
            _xScaleAcquisition = _xScaleAlignment = xScale;
            _yScaleAcquisition = _yScaleAlignment = yScale;
            _patternAngle = angle;
            _scanPatternSettings.Rotation = (int)Math.Round(angle);
            ApplyPatternSettings();
        }

        /// <summary>Sizes the pattern in mm: the scales are the size over the default pattern size.</summary>
        public void SetPatternWidthAndHeightMm(double widthMm, double heightMm) { SetPatternWidthHeightMmAndAngle(widthMm, heightMm, _patternAngle); }

        /// <summary>
        /// Keeps the last specified height.
        /// </summary>
        public void SetPatternWidthMmAndAngle(double widthMm, double angle) { SetPatternWidthHeightMmAndAngle(widthMm, _specifiedHeightMm, angle); }

        public void SetPatternWidthHeightMmAndAngle(double widthMm, double heightMm, double angle)
        {
            if (widthMm <= 0 || heightMm <= 0) throw new ArgumentOutOfRangeException("widthMm", "Pattern size must be positive.");
            _specifiedWidthMm = widthMm; _specifiedHeightMm = heightMm;
            // Each scale is the size over the default acquisition size, or over the pattern length
            // when no default is set. A 6 mm width against a 3 mm default gives an x scale of 2.
            double dw = _scanPatternSettings.DefaultPatternWidthMMAcquisition > 0 ? _scanPatternSettings.DefaultPatternWidthMMAcquisition : _scanPatternSettings.Length;
            double dh = _scanPatternSettings.DefaultPatternHeightMMAcquisition > 0 ? _scanPatternSettings.DefaultPatternHeightMMAcquisition : _scanPatternSettings.Length;
            SetPatternScaleAndAngle(widthMm / dw, heightMm / dh, angle);
        }

        /// <summary>Back to the default (posterior or anterior) pattern settings, centered, unscaled.</summary>
        public void ResetScanPattern()
        {
            // Anterior or posterior defaults are chosen by the current scan definition, so
            // SetScanType must have run before this.
            _scanPatternSettings = (_scanDefinition.IsAnterior ? OctEngineParameters.AnteriorScanPatternSettings : OctEngineParameters.PosteriorScanPatternSettings).Clone();
            _xScaleAcquisition = _yScaleAcquisition = _xScaleAlignment = _yScaleAlignment = 1;
            _patternAngle = 0;
            _specifiedWidthMm = _specifiedHeightMm = _scanPatternSettings.Length;
            // Centers the pattern on the camera as well as in the settings.
            _octCamera.SetPatternOffsetMM(0, 0);
            ApplyPatternSettings();
        }

        /// <summary>Enhanced depth moves the reference arm by EnhancedDepthZOffset and switches the reconstruction.</summary>
        public virtual void SetEnhancedDepthMode(bool enhancedDepthMode)
        {
            // A call that changes nothing returns at once, so the arm is never moved twice for the
            // same state.
            if (_enhancedDepthMode == enhancedDepthMode) return;
            _enhancedDepthMode = enhancedDepthMode;
            IMotor refArm;
            if (Motors.TryGetValue(MotorType.ReferenceArm, out refArm))
            {
                // The arm moves by EnhancedDepthZOffset from its setpoint, up when switching on
                // and down when switching off, clamped to the motor range. Setpoint 900, offset
                // 200 and maximum 1000 give 1000.
                int target = refArm.GetPositionSetpoint() + (enhancedDepthMode ? _enhancedDepthZOffset : -_enhancedDepthZOffset);
                refArm.SetPosition(Math.Max(refArm.GetMinimum(), Math.Min(refArm.GetMaximum(), target)));
            }
            // Keeps the camera's current dispersion and axial scale and changes only the
            // enhanced-depth flag.
            _octCamera.ConfigureOctReconstruction(enhancedDepthMode, _octCamera.DispersionCoefficient2OpticalDelta, _octCamera.AxialScaleFactor);
            // Rebuilds the scan definition for the same type without reloading the acquisition
            // table, and raises ScanTypeChanged.
            SetScanType(_scanType, true);
        }

        public void ConfigureOct(bool opticalEnhancedDepth, double dispersionCoefficient2OpticalDelta, double axialScaleFactor, double opticalScaleX, double opticalScaleY, int deltaZReferenceArmPosition)
        {
            ConfigureOctReconstruction(opticalEnhancedDepth, dispersionCoefficient2OpticalDelta, axialScaleFactor);
            ConfigureOctOpticalScales(opticalScaleX, opticalScaleY);
            ConfigureOctDeltaZReferenceArmPosition(deltaZReferenceArmPosition);
        }

        public void ConfigureOctReconstruction(bool opticalEnhancedDepth, double dispersionCoefficient2OpticalDelta, double axialScaleFactor)
        {
            // Only the axial scale factor is checked; the dispersion value is passed on as given.
            if (axialScaleFactor <= 0) throw new ArgumentOutOfRangeException("axialScaleFactor", "The axial scale factor must be positive.");
            _octCamera.ConfigureOctReconstruction(opticalEnhancedDepth, dispersionCoefficient2OpticalDelta, axialScaleFactor);
        }

        public void ConfigureOctOpticalScales(double opticalScaleX, double opticalScaleY)
        {
            if (opticalScaleX <= 0 || opticalScaleY <= 0) throw new ArgumentOutOfRangeException("opticalScaleX", "Optical scales must be positive.");
            _octCamera.ConfigureOctOpticalScales(opticalScaleX, opticalScaleY);
        }

        public void ConfigureOctDeltaZReferenceArmPosition(int deltaZReferenceArmPosition) { _deltaZReferenceArmPosition = deltaZReferenceArmPosition; }

        public IScanPatternProperties GetScanPatternPropertiesAcquisition()
        {
            int aScans, lines, repeats;
            ScanPatternManager.Geometry(_acquisitionType, _scanPatternSettings, out aScans, out lines, out repeats);
            // Reports the line count from the geometry together with the unrounded pattern angle.
            return new ScanPatternProperties(_acquisitionType, _scanPatternSettings.Length, _scanPatternSettings.AcquisitionSpacing, _patternAngle, lines);
        }

        public IScanSettings GetScanSettingsAcquisition()
        {
            int aScans, lines, repeats;
            ScanPatternManager.Geometry(_acquisitionType, _scanPatternSettings, out aScans, out lines, out repeats);
            // Frames are lines times repeats: 128 lines with 2 repeats give 256. Width and height
            // are the pattern length times the acquisition scales.
            return new ScanSettings(aScans, ScanPatternManager.Depth, lines * repeats, _scanPatternSettings.Length * _xScaleAcquisition, _scanPatternSettings.Length * _yScaleAcquisition, 2);
        }

        public IOCTScannerSettings GetScannerSettings()
        {
            return new OCTScannerSettings(_xScaleAcquisition, _yScaleAcquisition, _patternAngle, _scanPatternSettings.XOffsetMM, _scanPatternSettings.YOffsetMM,
                _octCamera.MirrorScanX, _octCamera.MirrorScanY, _octCamera.SwapXY);
        }
        #endregion

        #region Image settings
        /// <summary>
        /// ShowColor selects which set changes; the other set keeps its value.
        /// </summary>
        public void SetOctBrightness(double brightness) { if (_showColor) OctImageSettings.BrightnessColorMode = brightness; else OctImageSettings.BrightnessMono = brightness; }
        public void SetOctContrast(double contrast) { if (_showColor) OctImageSettings.ContrastColorMode = contrast; else OctImageSettings.ContrastMono = contrast; }

        /// <summary>Sets the mono brightness, and the color one offset as the OCT parameters give.</summary>
        public void SetOctMonoAndColorBrightness(double monoBrightness)
        {
            OctImageSettings.BrightnessMono = monoBrightness;
            // The offset is scaled from 0..255 level units: an offset of 51 adds 51/255 = 0.2 to
            // the mono brightness.
            OctImageSettings.BrightnessColorMode = monoBrightness + OctEngineParameters.OctParameters.ColorToMonoBlackLevelOffset / 255.0;
        }

        public void SetOctMonoAndColorContrast(double monoContrast)
        {
            OctImageSettings.ContrastMono = monoContrast;
            // Contrast is scaled by (255 + offset)/255: an offset of 25.5 with mono contrast 1.0
            // gives 1.1.
            OctImageSettings.ContrastColorMode = monoContrast * (255.0 + OctEngineParameters.OctParameters.ColorToMonoWhiteLevelOffset) / 255.0;
        }

        /// <summary>Sets the fundus image settings from the last fundus frame.</summary>
        public void AutoFundusBrightnessContrast()
        {
            // The cached frame from the event is preferred; the camera is asked only when no frame
            // has arrived.
            var frame = _lastFundusFrame ?? _fundusCamera.LastAcquiredFundusImage();
            if (frame == null) throw new InvalidOperationException("No fundus image has been acquired.");
            double contrast, brightness;
            AutoFundusBrightnessContrast(frame.PixelData, out contrast, out brightness);
            FundusImageSettings.ContrastMono = contrast;
            FundusImageSettings.BrightnessMono = brightness;
        }

        /// <summary>
        /// Contrast and brightness that stretch the image's 1st..99th percentile to the full 0..255 range:
        /// contrast = 255 / (high - low), brightness = -low * contrast / 255.
        /// </summary>
        public void AutoFundusBrightnessContrast(byte[] imageData, out double contrast, out double brightness)
        {
            if (imageData == null || imageData.Length == 0) throw new ArgumentException("No image data.", "imageData");
            var histogram = new int[256];
            foreach (var b in imageData) histogram[b]++;
            // Example: with 10,000 pixels the percentiles fall at running counts 100 and 9,900. If
            // those give low 20 and high 220, contrast is 255/200 = 1.275 and brightness is
            // -20*1.275/255 = -0.1.
            int low = Percentile(histogram, imageData.Length, 0.01), high = Percentile(histogram, imageData.Length, 0.99);
            // A flat image makes high equal to low; forcing a gap of 1 avoids division by zero and
            // gives contrast 255.
            if (high <= low) high = low + 1;
            contrast = 255.0 / (high - low);
            brightness = -low * contrast / 255.0;
        }

        static int Percentile(int[] histogram, int count, double fraction)
        {
            long seen = 0;
            // Returns the first value whose running count reaches the fraction of all pixels;
            // otherwise the top bin.
            for (int i = 0; i < histogram.Length; i++) { seen += histogram[i]; if (seen >= fraction * count) return i; }
            return histogram.Length - 1;
        }
        #endregion

        #region Repeat scan
        /// <summary>
        /// Applies the settings of an earlier acquisition: scan type, pattern settings and offsets, motor and chinrest
        /// positions, fixation and image settings. RepeatScanSettingsChanged follows.
        /// </summary>
        public void SetRepeatScan(RepeatScanSettings settings)
        {
            // Null is taken as a request to clear.
            if (settings == null) { ClearRepeatScan(); return; }
            _repeatScanSettings = settings;
            // The scan type is applied only after initialization; before that the pattern type in
            // the settings is not applied.
            if (settings.PatternType != PatternType.None && _initialized) SetScanType(settings.PatternType);
            if (settings.ScanPatternSettings != null)
            {
                // The pattern settings, offsets included, come from the repeat. The offsets go to
                // the camera only once initialized; the tables are rebuilt through
                // ApplyPatternSettings.
                _scanPatternSettings = settings.ScanPatternSettings.Clone();
                if (_initialized) _octCamera.SetPatternOffsetMM(_scanPatternSettings.XOffsetMM, _scanPatternSettings.YOffsetMM);
                ApplyPatternSettings();
            }
            // A stored position of 0 counts as unset, so that motor stays where it is.
            MoveIfPresent(MotorType.ReferenceArm, settings.ReferenceArmPosition);
            MoveIfPresent(MotorType.Polarization1, settings.Polarization1Position);
            MoveIfPresent(MotorType.Polarization2, settings.Polarization2Position);
            MoveIfPresent(MotorType.OcularLens, settings.OcularLensPosition);
            // The chinrest moves unless all three stored positions are 0.
            if (Chinrest != null && (settings.ChinXPosition != 0 || settings.ChinYPosition != 0 || settings.ChinZPosition != 0))
                Chinrest.MoveTo(settings.ChinXPosition, settings.ChinYPosition, settings.ChinZPosition, false);
            // Fixation moves unless the stored point is (0, 0).
            if (Fixation != null && settings.FixationPosition != default(System.Windows.Point))
                Fixation.SlewToLocation(settings.FixationPosition.X, settings.FixationPosition.Y, true);
            // Only brightness, contrast and gamma are copied, into the existing settings objects.
            if (settings.OctImageSettings != null) Copy(settings.OctImageSettings, OctImageSettings);
            if (settings.FundusImageSettings != null) Copy(settings.FundusImageSettings, FundusImageSettings);
            if (settings.LoReFoImageSettings != null) Copy(settings.LoReFoImageSettings, LoReFoImageSettings);
            Raise(RepeatScanSettingsChanged, EventArgs.Empty);
        }

        public void ClearRepeatScan()
        {
            // No event is raised when no repeat scan was set.
            if (_repeatScanSettings == null) return;
            _repeatScanSettings = null;
            Raise(RepeatScanSettingsChanged, EventArgs.Empty);
        }

        /// <summary>The repeat settings of the last acquisition (to repeat it later).</summary>
        public RepeatScanSettings GetRepeatScanSettings()
        {
            var data = _acquisitionData;
            if (data == null || data.OctData == null || data.OctData.ScanPatternSettings == null) return null;
            // Motors missing from the recorded positions read as 0, which SetRepeatScan treats as
            // do not move.
            Func<MotorType, int> position = t => { int p; return data.MotorPositions.TryGetValue(t, out p) ? p : 0; };
            FrameData fundus = null;
            // Takes the first frame of the display-oriented fundus data, if it has any.
            if (data.FundusData.NumberOfFrames > 0) fundus = data.FundusData.GetFrameData(0);
            return new RepeatScanSettings
            {
                PatternType = data.PatternType,
                ScanPatternSettings = data.OctData.ScanPatternSettings.Clone(),
                ReferenceArmPosition = position(MotorType.ReferenceArm),
                Polarization1Position = position(MotorType.Polarization1),
                Polarization2Position = position(MotorType.Polarization2),
                OcularLensPosition = data.OcluarLensPosition,
                ChinXPosition = position(MotorType.CHINREST_X), ChinYPosition = position(MotorType.CHINREST_Y), ChinZPosition = position(MotorType.CHINREST_Z),
                FixationPosition = data.FixationPosition,
                ReferenceArmOffsetForEnhancedDepth = data.ReferenceArmOffsetForEnhancedDepth,
                FundusImage = fundus,
                OctImageSettings = new ImageSettings(OctImageSettings),
                FundusImageSettings = new ImageSettings(FundusImageSettings),
                TrackingSettings = new TrackingSettings { RotationDegrees = data.TrackingData == null ? 0 : data.TrackingData.FundusTransformation.RotationDegrees },
            };
        }

        void MoveIfPresent(MotorType type, int position)
        {
            IMotor motor;
            // Skips positions of 0 and motors the hardware does not have.
            if (position != 0 && Motors.TryGetValue(type, out motor)) motor.SetPosition(position);
        }

        static void Copy(ImageSettings from, ImageSettings to)
        {
            to.BrightnessMono = from.BrightnessMono; to.ContrastMono = from.ContrastMono;
            to.BrightnessColorMode = from.BrightnessColorMode; to.ContrastColorMode = from.ContrastColorMode; to.Gamma = from.Gamma;
        }
        #endregion
    }
}
