/*
 * Holds the OCT engine's state and sets it up. The constructor only stores the configuration and
 * cameras, builds a CameraController, takes the default posterior scan settings and creates the
 * FirmwareController, without touching hardware. Initialize must run next: it initializes the
 * firmware, wires the concrete cameras to firmware devices, forwards camera and firmware events as
 * this controller's own events through Raise, picks z-tracking, creates the operations, loads the
 * scan patterns and reports test results. CheckInitialized guards against use before that. Dispose
 * stops scanning and releases z-tracking, the camera controller and the firmware, once.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using SYLELIN.OctEngine.Core.Devices;
using SYLELIN.OctEngine.Core.Diagnostics;
using SYLELIN.OctEngine.Core.Firmware;
using SYLELIN.OctEngine.Core.Internal;
using SYLELIN.OctEngine.Core.Managers;
using SYLELIN.OctEngine.Core.OctSystem;
using SYLELIN.OctEngine.Core.Operations;
using SYLELIN.OctEngine.Core.Simulation;
using SYLELIN.SDOCT.CorecoBridge;

namespace SYLELIN.OctEngine.Core.Controllers
{
    /// <summary>
    /// The engine: owns the firmware board's devices and the two cameras, sets up the scan patterns, scans and acquires,
    /// and assembles AcquisitionData from the acquired frames.
    /// </summary>
    public abstract partial class OctEngineController : IAcquisitionController, IDiagnosticsController
    {
        #region Data members
        protected readonly OctEngineConfiguration _octConfiguration;
        protected readonly IOctCamera _octCamera;
        protected readonly IFundusCamera _fundusCamera;
        /// <summary>
        /// private protected, so only derived classes in the same assembly can reach the firmware
        /// controller directly; everyone else goes through the FirmwareController property.
        /// </summary>
        private protected FirmwareController _firmware;
        /// <summary>
        /// Starts as an empty instance, so the AcquisitionData property is never null before the
        /// first acquisition.
        /// </summary>
        protected AcquisitionData _acquisitionData = new AcquisitionData();
        protected bool _isAcquiring;
        readonly CameraController _cameraController;
        IZTrackingController _zTracking;
        ScanPatternSettings _scanPatternSettings;
        RepeatScanSettings _repeatScanSettings;
        ScanDefinition _scanDefinition;
        /// <summary>
        /// Both start as Raster. The constructor's ScanDefinition is built from this value.
        /// </summary>
        PatternType _scanType = PatternType.Raster, _acquisitionType = PatternType.Raster;
        AlignmentPatternType _alignmentType = AlignmentPatternType.Normal;
        LoReFoScanType _loReFoMode = LoReFoScanType.None;
        bool _enhancedDepthMode, _showColor, _initialized;
        float _trackingRescanErrorThreshold = 0.5f;
        /// <summary>
        /// Scales default to 1 and the angle to 0.
        /// </summary>
        double _patternAngle, _xScaleAcquisition = 1, _yScaleAcquisition = 1, _xScaleAlignment = 1, _yScaleAlignment = 1;
        double _specifiedWidthMm, _specifiedHeightMm;
        int _deltaZReferenceArmPosition, _enhancedDepthZOffset = 600;
        long _timeToApplyScanPatternSettings;
        /// <summary>
        /// These stay null until Initialize calls CreateOperations, so the AutoFocus and related
        /// properties return null before that.
        /// </summary>
        Operation _autoFocus, _autoReferenceArm, _autoPolarization, _autoPolarization2, _autoPolarizationDual, _optimize, _fullSweep;
        #endregion

        /// <summary>
        /// Only octConfig is validated here.
        /// </summary>
        protected OctEngineController(OctEngineConfiguration octConfig, IOctCamera octCamera, IFundusCamera fundusCamera)
        {
            if (octConfig == null) throw new ArgumentNullException("octConfig");
            _octConfiguration = octConfig;
            _octCamera = octCamera;
            _fundusCamera = fundusCamera;
            _cameraController = new CameraController(octCamera, fundusCamera);
            // Works on its own clone of the posterior defaults rather than on the
            // OctEngineParameters instance itself.
            _scanPatternSettings = OctEngineParameters.PosteriorScanPatternSettings.Clone();
            // Width and height both start from the settings' Length, so the initial pattern is
            // square; a Length of 6 gives 6 x 6.
            _specifiedWidthMm = _specifiedHeightMm = _scanPatternSettings.Length;
            // Field initializers run before this body, so _scanType is still Raster here.
            _scanDefinition = new ScanDefinition(_scanType);
            OctImageSettings = new ImageSettings(OctEngineParameters.OctImageSettings);
            FundusImageSettings = new ImageSettings(OctEngineParameters.FundusImageSettings);
            LoReFoImageSettings = new ImageSettings(OctEngineParameters.LoReFoImageSettings);
            // Created last and not yet initialized; device detection happens only in Initialize.
            _firmware = new FirmwareController(octConfig);
        }

        #region Events
        public event EventHandler<AcquireCompleteEventArgs> AcquireComplete;
        public event EventHandler ScanningComplete;
        public event EventHandler<AcquiredImageEventArgs> OctFrameComplete;
        public event EventHandler<AcquiredImageEventArgs> FundusFrameComplete;
        public event EventHandler<AcquiredImageEventArgs> LoReFoFrameComplete;
        public event EventHandler<ProcessingCompleteEventArgs> HighDefinitionProcessingComplete;
        public event EventHandler<AcquisitionErrorEventArgs> OctAcquisitionError;
        public event EventHandler<AcquisitionErrorEventArgs> FundusAcquisitionError;
        public event EventHandler<DiagnosticsEventArgs> DiagnosticsFailure;
        public event EventHandler<DiagnosticsEventArgs> DiagnosticsWarning;
        public event EventHandler<EventArgs> FirmwareCommunicationFailure;
        public event EventHandler<EventArgs> FirmwareCommunicationInactive;
        public event EventHandler<MotorPositionEventArgs> MotorPositionChanged;
        public event EventHandler<MotorMoveCompleteEventArgs> MotorMoveComplete;
        public event EventHandler<LocationEventArgs> ScanPatternOffsetChanged;
        public event EventHandler<EventArgs> ScanPatternSettingsChanged;
        public event EventHandler<EventArgs> LoReFoModeChanged;
        public event EventHandler<EventArgs> RepeatScanSettingsChanged;
        public event EventHandler<DataEventArgs> ScanTypeChanged;
        public event EventHandler<DataEventArgs> AcquisitionTypeChanged;
        public event EventHandler<DataEventArgs> AlignmentTypeChanged;
        public event EventHandler<EventArgs> ShowColorChanged;
        #endregion

        #region Initialize / Dispose
        /// <summary>
        /// Detects the devices on the firmware board, moves the motors to their start positions, loads the scan
        /// patterns and returns the diagnostics' TestResults. Failed checks also raise DiagnosticsFailure.
        /// </summary>
        public virtual List<TestResult> Initialize()
        {
            // The firmware's own test results form the list that the camera checks are appended to
            // and that is returned.
            var results = _firmware.Initialize();
            // The device wiring below applies only to the concrete OctCamera and FundusCamera
            // types; other implementations of the interfaces skip it.
            var octCamera = _octCamera as OctCamera;
            var fundusCamera = _fundusCamera as FundusCamera;
            if (octCamera != null)
            {
                octCamera.OctSld = _firmware.OctSld;
                octCamera.Calibration = _cameraController.CalibrationValues;
                octCamera.MirrorScanX = _octConfiguration.IsScanMirrorX;
                octCamera.MirrorScanY = _octConfiguration.IsScanMirrorY;
                octCamera.SwapXY = _octConfiguration.IsXYSwapped;
                // Signal gain is derived from the firmware's motor set at this moment.
                octCamera.SignalGain = SimulatedEye.SignalGain(_firmware.Motors);
            }
            if (fundusCamera != null) fundusCamera.FundusSld = _firmware.FundusSld;
            // From here on, camera and firmware events reach subscribers of this controller with
            // the controller as sender, through Raise.
            _octCamera.PatternAcquireComplete += OnPatternAcquireComplete;
            _octCamera.ImageAcquired += OnOctCameraImageAcquired;
            _octCamera.LoReFoImageAcquired += OnLoReFoImageAcquired;
            _octCamera.HighDefinitionProcessingComplete += OnHighDefinitionProcessingComplete;
            _octCamera.ScanningFinished += (s, e) => Raise(ScanningComplete, e);
            _octCamera.AcquisitionError += (s, e) => Raise(OctAcquisitionError, e);
            _fundusCamera.AcquisitionError += (s, e) => Raise(FundusAcquisitionError, e);
            // Fundus frames are handled only when the configuration supports a fundus camera,
            // while fundus acquisition errors are always forwarded.
            if (_octConfiguration.IsFundusCameraSupported) _fundusCamera.ImageAcquired += OnFundusCameraImageAcquired;
            _firmware.MotorPositionChanged += (s, e) => Raise(MotorPositionChanged, e);
            _firmware.MotorMoveComplete += (s, e) => Raise(MotorMoveComplete, e);
            // The exception is stored before the event is raised, so FirmwareCommunicationFailure
            // handlers can already read FirmwareCommunicationException.
            _firmware.PingFailure += (s, e) => { FirmwareCommunicationException = new TimeoutException("The firmware board does not answer."); Raise(FirmwareCommunicationFailure, e); };
            _firmware.CommunicationInactive += (s, e) => Raise(FirmwareCommunicationInactive, e);

            // System parameters choose between the real z-tracking controller and the simulator,
            // so ZTrackingController is never null after Initialize.
            _zTracking = _cameraController.SystemParameters.OCT.EnableZTracking ? (IZTrackingController)new ZTrackingController() : new ZTrackingSimulator();
            // Operations are created only after the event wiring, and their motor and readiness
            // lambdas read state at run time.
            CreateOperations();
            // The alignment pattern for the current scan type is loaded before the acquisition
            // pattern.
            LoadAlignmentPattern(_scanType);
            LoadAcquisitionPattern();
            results.Add(new TestResult(TestItem.OctCamera, _octCamera.IsSupported, "OCT camera", _cameraController.CameraSerialNumber, "", ""));
            // Passes automatically when the configuration has no fundus camera. Only when one is
            // configured does the result depend on the camera's IsSupported.
            results.Add(new TestResult(TestItem.FundusCamera, !_octConfiguration.IsFundusCameraSupported || _fundusCamera.IsSupported, "Fundus camera", _fundusCamera.FrameWidth + " x " + _fundusCamera.FrameHeight, "", ""));
            // The flag is set even if tests failed and before DiagnosticsFailure is raised, so
            // handlers of that event can call methods guarded by CheckInitialized. If anything
            // above throws, the engine stays uninitialized.
            _initialized = true;
            var failed = results.Where(r => !r.PassedTest).ToList();
            // Only the failed results go into the event arguments; the full list is still
            // returned.
            if (failed.Count > 0) Raise(DiagnosticsFailure, new DiagnosticsEventArgs(failed));
            return results;
        }

        bool _disposed;

        /// <summary>
        /// Repeat calls return at once. Stop's exceptions are swallowed so the device releases
        /// below still run.
        /// </summary>
        public virtual void Dispose()
        {
            if (_disposed) return;
            _disposed = true;
            try { Stop(); } catch (Exception) { }
            // _zTracking is null if Initialize never ran, which the null check covers.
            if (_zTracking != null) _zTracking.Dispose();
            _cameraController.Dispose();
            _firmware.Dispose();
        }
        #endregion

        #region Devices
        /// <summary>
        /// These pass straight through to the firmware controller, so they reflect what it holds
        /// after Initialize.
        /// </summary>
        public Dictionary<MotorType, IMotor> Motors { get { return _firmware.Motors; } }
        public IOcularLensMotor OcularLensMotor { get { return _firmware.OcularLensMotor; } }
        public ICornealLens CornealLensMotor { get { return _firmware.CornealLensMotor; } }
        public IChinrest Chinrest { get { return _firmware.Chinrest; } }
        public IFixationDevice Fixation { get { return _firmware.FixationDevice; } }
        public IIrisIllumination IrisIllumination { get { return _firmware.IrisIllumination; } }
        public ICameraController CameraController { get { return _cameraController; } }
        public IFirmwareController FirmwareController { get { return _firmware; } }
        public IZTrackingController ZTrackingController { get { return _zTracking; } }
        /// <summary>
        /// Null until the firmware's PingFailure handler sets it.
        /// </summary>
        public Exception FirmwareCommunicationException { get; private set; }
        public string FirmwareSelfTestError { get { return _firmware.FirmwareSelfTestError; } }
        public string FirmwareSelfTestWarning { get { return _firmware.FirmwareSelfTestWarning; } }
        #endregion

        #region Properties
        public OctEngineConfiguration OctConfiguration { get { return _octConfiguration; } }
        public AcquisitionData AcquisitionData { get { return _acquisitionData; } }
        public ScanPatternSettings ScanPatternSettings { get { return _scanPatternSettings; } }
        public PatternType ScanType { get { return _scanType; } }
        public ScanDefinition ScanDefinition { get { return _scanDefinition; } }
        public RepeatScanSettings RepeatScanSettings { get { return _repeatScanSettings; } }
        public Eye Eye { get; set; }
        public bool ShowColor
        {
            get { return _showColor; }
            // Raises ShowColorChanged only on an actual change, so setting the same value twice
            // fires once.
            set { if (_showColor == value) return; _showColor = value; Raise(ShowColorChanged, EventArgs.Empty); }
        }
        public bool EnhancedDepthMode { get { return _enhancedDepthMode; } }
        public bool UsingEnhancedDepth { get { return _octCamera.UsingEnhancedDepth; } }
        public LoReFoScanType LoReFoMode { get { return _loReFoMode; } }
        public bool IsAcquiring { get { return _isAcquiring; } }
        /// <summary>
        /// False for any camera that is not an OctCamera. The operations use this as their
        /// readiness check.
        /// </summary>
        public bool IsScanning { get { var c = _octCamera as OctCamera; return c != null && c.IsScanning; } }
        public bool IsDiagnosticsEnabled { get; set; }
        public bool IsSpotlightMode { get; set; }
        public ImageSettings OctImageSettings { get; private set; }
        public ImageSettings LoReFoImageSettings { get; private set; }
        public ImageSettings FundusImageSettings { get; private set; }
        public FundusScanData ExternalFundusData { get; set; }
        public double AxialScaleFactor { get { return _octCamera.AxialScaleFactor; } }
        public int DeltaZReferenceArmPosition { get { return _deltaZReferenceArmPosition; } }
        public double DispersionCoefficient1 { get { return _octCamera.DispersionCoefficient1; } }
        public double DispersionCoefficient2 { get { return _octCamera.DispersionCoefficient2; } }
        public double DispersionCoefficient2OpticalDelta { get { return _octCamera.DispersionCoefficient2OpticalDelta; } }
        public int EnhancedDepthZOffset { get { return _enhancedDepthZOffset; } }
        public double OpticalScaleX { get { return _octCamera.OpticalScaleX; } }
        public double OpticalScaleY { get { return _octCamera.OpticalScaleY; } }
        public double PatternAngle { get { return _patternAngle; } }
        public double PatternXScaleAcquisition { get { return _xScaleAcquisition; } }
        public double PatternXScaleAlignment { get { return _xScaleAlignment; } }
        public double PatternYScaleAcquisition { get { return _yScaleAcquisition; } }
        public double PatternYScaleAlignment { get { return _yScaleAlignment; } }
        public double SpecifiedPatternHeightMm { get { return _specifiedHeightMm; } }
        public double SpecifiedPatternWidthMm { get { return _specifiedWidthMm; } }
        public PatternType CurrentAcquisitionPattern { get { return _acquisitionType; } }
        public AlignmentPatternType CurrentAlignmentPattern { get { return _alignmentType; } }
        public long TimeToApplyScanPatternSettings { get { return _timeToApplyScanPatternSettings; } }

        public virtual float TrackingRescanErrorThreshold
        {
            get { return _trackingRescanErrorThreshold; }
            set { _trackingRescanErrorThreshold = value; }
        }
        #endregion

        #region Helpers
        /// <summary>
        /// The event's delegate is passed in as a parameter, so the null check and the call use the
        /// same instance even if a subscriber detaches in between.
        /// </summary>
        protected void Raise<T>(EventHandler<T> handler, T e) { if (handler != null) handler(this, e); }
        protected void Raise(EventHandler handler, EventArgs e) { if (handler != null) handler(this, e); }

        protected void CheckInitialized()
        {
            // Thrown until Initialize has reached the end of its pattern loading and test
            // reporting.
            if (!_initialized) throw new InvalidOperationException("The OCT engine is not initialized; call Initialize first.");
        }
        #endregion
    }
}
