/*
 * Contracts of the OCT engine, split by audience. IOctHardwareController is the minimal hardware
 * view. IAcquisitionController extends it with scan setup, acquisition, image settings and device
 * access, and IAcquisitionTrackingController adds fundus tracking on top. IDiagnosticsController,
 * ICameraController and IFirmwareController expose the pattern loading, camera and firmware layers
 * for service use. Results of longer operations arrive as events: Acquire is answered by
 * AcquireComplete, and setting changes by the matching Changed events.
 */
using System;
using System.Collections.Generic;
using SYLELIN.OctEngine.Core.Devices;
using SYLELIN.OctEngine.Core.Diagnostics;
using SYLELIN.OctEngine.Core.OctSystem;
using SYLELIN.OctEngine.Core.Operations;
using SYLELIN.SDOCT.CorecoBridge;
using SYLELIN.SDOCT.FirmwareBridge;
using SYLELIN.SDOCT.FirmwareBridge.FirmwareClasses;

namespace SYLELIN.OctEngine.Core.Controllers
{
    /// <summary>The hardware side of the engine: stop everything, Z tracking, the acquired data, the configuration.</summary>
    public interface IOctHardwareController
    {
        /// <summary>
        /// Returns whether anything was running. OctEngineController answers true when it was
        /// scanning or acquiring before the stop.
        /// </summary>
        bool Stop();
        IZTrackingController ZTrackingController { get; }
        AcquisitionData AcquisitionData { get; }
        OctEngineConfiguration OctConfiguration { get; }
    }

    /// <summary>The engine as the application uses it: scan setup, scanning, acquisition, devices and operations.</summary>
    public interface IAcquisitionController : IOctHardwareController, IDisposable
    {
        /// <summary>
        /// Raised when an acquisition ends. The arguments carry the status and, when gathering the
        /// data failed, the exception. OctEngineController clears IsAcquiring before raising it.
        /// </summary>
        event EventHandler<AcquireCompleteEventArgs> AcquireComplete;
        event EventHandler ScanningComplete;
        event EventHandler<AcquiredImageEventArgs> OctFrameComplete;
        event EventHandler<AcquiredImageEventArgs> FundusFrameComplete;
        event EventHandler<AcquiredImageEventArgs> LoReFoFrameComplete;
        event EventHandler<ProcessingCompleteEventArgs> HighDefinitionProcessingComplete;
        event EventHandler<AcquisitionErrorEventArgs> OctAcquisitionError;
        event EventHandler<AcquisitionErrorEventArgs> FundusAcquisitionError;
        event EventHandler<DiagnosticsEventArgs> DiagnosticsFailure;
        event EventHandler<DiagnosticsEventArgs> DiagnosticsWarning;
        event EventHandler<EventArgs> FirmwareCommunicationFailure;
        event EventHandler<EventArgs> FirmwareCommunicationInactive;
        event EventHandler<MotorPositionEventArgs> MotorPositionChanged;
        event EventHandler<MotorMoveCompleteEventArgs> MotorMoveComplete;
        event EventHandler<LocationEventArgs> ScanPatternOffsetChanged;
        event EventHandler<EventArgs> ScanPatternSettingsChanged;
        /// <summary>
        /// OctEngineController raises this only when the LoReFo mode actually changes, right after
        /// AlignmentTypeChanged.
        /// </summary>
        event EventHandler<EventArgs> LoReFoModeChanged;
        event EventHandler<EventArgs> RepeatScanSettingsChanged;
        /// <summary>
        /// OctEngineController sends the new type as the data value and the name of the previous
        /// type in AcquisitionId.
        /// </summary>
        event EventHandler<DataEventArgs> ScanTypeChanged;
        event EventHandler<DataEventArgs> AcquisitionTypeChanged;
        event EventHandler<DataEventArgs> AlignmentTypeChanged;
        event EventHandler<EventArgs> ShowColorChanged;

        IOperation AutoFocus { get; }
        IOperation AutoReferenceArm { get; }
        IOperation AutoPolarization { get; }
        IOperation AutoPolarization2 { get; }
        IOperation AutoPolarizationDual { get; }
        IOperation Optimize { get; }

        /// <summary>
        /// Keyed by motor type. OctEngineController looks motors up with TryGetValue and skips
        /// types that are absent.
        /// </summary>
        Dictionary<MotorType, IMotor> Motors { get; }
        IOcularLensMotor OcularLensMotor { get; }
        ICornealLens CornealLensMotor { get; }
        IChinrest Chinrest { get; }
        IFixationDevice Fixation { get; }
        IIrisIllumination IrisIllumination { get; }

        ScanPatternSettings ScanPatternSettings { get; }
        PatternType ScanType { get; }
        ScanDefinition ScanDefinition { get; }
        RepeatScanSettings RepeatScanSettings { get; }
        Eye Eye { get; set; }
        /// <summary>
        /// Selects which set, color or mono, SetOctBrightness and SetOctContrast change.
        /// </summary>
        bool ShowColor { get; set; }
        bool EnhancedDepthMode { get; }
        bool UsingEnhancedDepth { get; }
        LoReFoScanType LoReFoMode { get; }
        bool IsAcquiring { get; }
        bool IsScanning { get; }
        bool IsDiagnosticsEnabled { get; }
        bool IsSpotlightMode { get; set; }
        ImageSettings OctImageSettings { get; }
        ImageSettings LoReFoImageSettings { get; }
        ImageSettings FundusImageSettings { get; }
        FundusScanData ExternalFundusData { get; set; }
        Exception FirmwareCommunicationException { get; }
        string FirmwareSelfTestError { get; }
        string FirmwareSelfTestWarning { get; }
        double AxialScaleFactor { get; }
        /// <summary>
        /// Stored as given by ConfigureOctDeltaZReferenceArmPosition.
        /// </summary>
        int DeltaZReferenceArmPosition { get; }
        double DispersionCoefficient1 { get; }
        double DispersionCoefficient2 { get; }
        double DispersionCoefficient2OpticalDelta { get; }
        /// <summary>
        /// OctEngineController adds this to the reference arm setpoint when enhanced depth is
        /// switched on and subtracts it when switched off.
        /// </summary>
        int EnhancedDepthZOffset { get; }
        double OpticalScaleX { get; }
        double OpticalScaleY { get; }
        double PatternAngle { get; }
        double PatternXScaleAcquisition { get; }
        double PatternXScaleAlignment { get; }
        double PatternYScaleAcquisition { get; }
        double PatternYScaleAlignment { get; }
        double SpecifiedPatternHeightMm { get; }
        double SpecifiedPatternWidthMm { get; }
        PatternType CurrentAcquisitionPattern { get; }
        AlignmentPatternType CurrentAlignmentPattern { get; }
        /// <summary>
        /// Milliseconds that the last acquisition table load took in OctEngineController.
        /// </summary>
        long TimeToApplyScanPatternSettings { get; }

        List<TestResult> Initialize();
        void Start();
        void Acquire();
        void CancelHDProcessing();
        void ResetScanPattern();
        void ClearRepeatScan();
        /// <summary>
        /// In OctEngineController, a null argument clears the repeat scan, the same as
        /// ClearRepeatScan.
        /// </summary>
        void SetRepeatScan(RepeatScanSettings settings);
        /// <summary>
        /// Built from the last acquisition's data; null when there is no acquisition with pattern
        /// settings.
        /// </summary>
        RepeatScanSettings GetRepeatScanSettings();
        void SetEnhancedDepthMode(bool enhancedDepthMode);
        void SetLoReFoMode(LoReFoScanType enfaceMode);
        /// <summary>
        /// With enhancedDepthOnlyChange, OctEngineController rebuilds the scan definition but keeps
        /// the acquisition type and its table.
        /// </summary>
        void SetScanType(PatternType scanType, bool enhancedDepthOnlyChange = false);
        void SetAcquisitionType(PatternType acquisitionType);
        void SetAlignmentType(AlignmentPatternType alignmentPattern, LoReFoScanType loReFoMode);
        void SetAlignmentAndAcquisitionType(AlignmentPatternType alignmentType, LoReFoScanType loReFoMode, PatternType acquisitionType);
        /// <summary>
        /// This overload stores width, height and angle before setting the types, so the tables
        /// loaded afterwards use them.
        /// </summary>
        void SetAlignmentAndAcquisitionType(AlignmentPatternType alignmentType, LoReFoScanType loReFoMode, PatternType acquisitionType, double widthMm, double heightMm, double angle);
        void SetOctBrightness(double brightness);
        void SetOctContrast(double contrast);
        /// <summary>
        /// The MonoAndColor setters derive the color value from the mono value using the OCT
        /// parameters' level offsets. The plain setters change only the set that ShowColor selects.
        /// </summary>
        void SetOctMonoAndColorBrightness(double monoBrightness);
        void SetOctMonoAndColorContrast(double monoContrast);
        /// <summary>
        /// Offsets are in mm and limited to half the fundus scan width, or to 6 mm when that width
        /// is not positive.
        /// </summary>
        void SetScanPatternOffsets(double xOffsetMm, double yOffsetMm);
        void SetScanPatternSettingsAndApplyToTables(double length, double spacing, int rotation, bool isMeshPattern = false);
        void SetMeshScanPatternSettingsAndApplyToTables(double length, double spacing, int rotation);
        /// <summary>
        /// Scales are relative to the default pattern size. The Mm setters convert sizes into
        /// scales and then apply them through SetPatternScaleAndAngle.
        /// </summary>
        void SetPatternScale(double xScale, double yScale);
        void SetPatternScaleAndAngle(double xScale, double yScale, double angle);
        void SetPatternWidthAndHeightMm(double widthMm, double heightMm);
        void SetPatternWidthHeightMmAndAngle(double widthMm, double heightMm, double angle);
        void SetPatternWidthMmAndAngle(double widthMm, double angle);
        void AutoFundusBrightnessContrast();
        /// <summary>
        /// The overload with data only computes values from a byte image; the overload without
        /// arguments applies them to the fundus image settings.
        /// </summary>
        void AutoFundusBrightnessContrast(byte[] imageData, out double contrast, out double brightness);
        /// <summary>
        /// ConfigureOct runs the three Configure calls in order. Reconstruction and optical scales
        /// reject non-positive values with ArgumentOutOfRangeException.
        /// </summary>
        void ConfigureOct(bool opticalEnhancedDepth, double dispersionCoefficient2OpticalDelta, double axialScaleFactor, double opticalScaleX, double opticalScaleY, int deltaZReferenceArmPosition);
        void ConfigureOctReconstruction(bool opticalEnhancedDepth, double dispersionCoefficient2OpticalDelta, double axialScaleFactor);
        void ConfigureOctOpticalScales(double opticalScaleX, double opticalScaleY);
        void ConfigureOctDeltaZReferenceArmPosition(int deltaZReferenceArmPosition);
        IScanPatternProperties GetScanPatternPropertiesAcquisition();
        IScanSettings GetScanSettingsAcquisition();
        IOCTScannerSettings GetScannerSettings();
    }

    /// <summary>Service and diagnostics access to the engine's cameras, firmware and tuning.</summary>
    public interface IDiagnosticsController
    {
        float TrackingRescanErrorThreshold { get; set; }
        IOperation AutoPolarizationDualFullSweep { get; }
        ICameraController CameraController { get; }
        IFirmwareController FirmwareController { get; }
        /// <summary>
        /// suppressEventNotification skips ScanPatternSettingsChanged after the reload.
        /// </summary>
        void ReLoadAlignmentPattern(bool suppressEventNotification = false);
        void LoadAcquisitionPattern();
        void LoadAlignmentPattern(PatternType patternType);
    }

    /// <summary>The frame grabber with the OCT and fundus cameras.</summary>
    public interface ICameraController : IDisposable
    {
        CorecoCalibration CalibrationValues { get; }
        CorecoBoardParameters SystemParameters { get; }
        IOctCamera OctCamera { get; }
        IFundusCamera FundusCamera { get; }
        string CameraDriverVersion { get; }
        string CameraFpgaVersion { get; }
        string CameraSerialNumber { get; }
        string CameraApiVersion { get; }
        string SaperaVersion { get; }
        int DisplayEveryNthFrame { get; }
    }

    /// <summary>The firmware board with its motors, SLDs, galvos, fixation, chinrest and iris illumination.</summary>
    public interface IFirmwareController : IDisposable
    {
        event EventHandler<EventArgs> CommunicationInactive;
        event EventHandler<EventArgs> PingFailure;
        event EventHandler<MotorMoveCompleteEventArgs> MotorMoveComplete;
        event EventHandler<MotorPositionEventArgs> MotorPositionChanged;
        FirmwareCalibration CalibrationValues { get; }
        FirmwareParameters SystemParameters { get; }
        string FirmwareVersion { get; }
        string FpgaVersion { get; }
        bool IsInitialized { get; }
        string FirmwareSelfTestError { get; }
        string FirmwareSelfTestWarning { get; }
        float? FixationFOVScaleX { get; }
        float? FixationFOVScaleY { get; }
        Dictionary<MotorType, IMotor> Motors { get; }
        IOcularLensMotor OcularLensMotor { get; }
        ICornealLens CornealLensMotor { get; }
        IChinrest Chinrest { get; }
        IFixationDevice FixationDevice { get; }
        IIrisIllumination IrisIllumination { get; }
        IGalvo XGalvo { get; }
        IGalvo YGalvo { get; }
        IGalvo LGalvo { get; }
        ISld OctSld { get; }
        ISld FundusSld { get; }
        void Enable(bool enable);
        void StartPing();
        void StopPing();
        void StopPingingOnly();
    }

    /// <summary>The engine with fundus (LSO) tracking of the eye during alignment and acquisition.</summary>
    public interface IAcquisitionTrackingController : IAcquisitionController
    {
        event EventHandler<TrackingStatusEventArgs> TrackingStatusReady;
        event EventHandler<TrackingStatusEventArgs> TrackingZStatusReady;
        event EventHandler<TrackingFrameQualityEventArgs> TrackingFrameQualityReady;
        event EventHandler<TrackingTransformationsEventArgs> TrackingFundusEyeMovement;
        event EventHandler<EventArgs> TrackingAcquisitionStarted;
        event EventHandler<TrackingRepeatStatusEventArgs> TrackingRepeatTrackingChanged;
        event EventHandler<TrackingStateEventArgs> TrackingStateChanged;
        event EventHandler<EventArgs> AcquisitionStarted;
        bool IsTracking { get; }
        bool ScanTracked { get; }
        bool EnableRepeatTracking { get; set; }
        bool IsRepeatTrackingOn { get; }
        bool ZTrackingEnabled { get; set; }
        double FundusQuality { get; }
        float RepeatFundusQuality { get; }
        RepeatFundusQualityStatus RepeatFundusQualityStatus { get; }
        TrackingTransformation InitialOffsets { get; }
        TrackingTransformation RepeatSettings { get; }
        void StartAlignmentTracking();
        void StopTracking();
        void PauseAlignmentTracking();
        void ResumeAlignmentTracking();
        void AbortAcquisitionTracking();
        /// <summary>
        /// Both repeat calls report the match quality through out parameters. The
        /// isLsoInAcquisitionOrientation default differs between them: false here, true in
        /// VerifyRepeatImage.
        /// </summary>
        void SetRepeatScan(RepeatScanSettings repeat, out float repeatFundusQuality, out RepeatFundusQualityStatus repeatFundusQualityStatus, bool isLsoInAcquisitionOrientation = false);
        void VerifyRepeatImage(byte[] repeatImage, int frameWidth, int frameHeight, out float repeatFundusQuality, out RepeatFundusQualityStatus repeatFundusQualityStatus, bool isLsoInAcquisitionOrientation = true);
        byte[] GetReferenceFrame();
    }
}
