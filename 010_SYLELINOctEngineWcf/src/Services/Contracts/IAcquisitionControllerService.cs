/*
 * Declares the WCF operations a client uses to drive OCT acquisition. Through it a client
 * initializes, starts and stops acquisition, and reads and changes scan pattern, alignment and
 * acquisition types, image settings and OCT reconstruction values. Clients also subscribe to
 * AcquisitionControllerEventType notifications by the session id that SessionIndex issues. Every
 * member is a request-reply operation, and no callback contract is declared. SessionMode.Allowed
 * lets bindings with or without transport sessions host it. Three getters return engine interfaces
 * whose concrete classes are registered as known types so the serializer can write them.
 */
using System.ServiceModel;
using SYLELIN.OctEngine.Core;
using SYLELIN.OctEngine.Wcf.Data;
using SYLELIN.OctEngine.Core.OctSystem;

namespace SYLELIN.OctEngine.Wcf.Services.Contracts
{
    /// <summary>Acquisition controller service contract.</summary>
    [ServiceContract(SessionMode = SessionMode.Allowed)]
    public interface IAcquisitionControllerService
    {
        #region Operations exposed

        /// <summary>Loads current settings and starts acquisition process of all data.</summary>
        [OperationContract]
        void Acquire();
        /// <summary>Initializes system.</summary>
        /// <returns>Array of TestResultData objects.</returns>
        [OperationContract]
        TestResultData[] Initialize();
        [OperationContract]
        void ClearRepeatScan();
        [OperationContract]
        AcquisitionData GetAcquisitionData();
        [OperationContract]
        void AutoFundusBrightnessContrast();
        /// <summary>
        /// Unlike AutoFundusBrightnessContrast, this variant takes the image bytes from the caller
        /// and returns a TupleDoubleData result instead of nothing.
        /// </summary>
        [OperationContract]
        TupleDoubleData AutoFundusBrightnessContrastExtended(byte[] imageData);
        [OperationContract]
        void SetEnhancedDepthMode(bool enhancedDepthMode);
        [OperationContract]
        void SetLoReFoMode(LoReFoScanType enfaceMode);
        [OperationContract]
        void SetOctBrightness(double brightness);
        [OperationContract]
        void SetOctContrast(double contrast);
        [OperationContract]
        void SetOctMonoAndColorBrightness(double monoBrightness);
        [OperationContract]
        void SetOctMonoAndColorContrast(double monoContrast);
        [OperationContract]
        void SetScanPatternOffsets(double offsetX, double offsetY);
        [OperationContract]
        void ResetScanPattern();
        /// <summary>Starts acquisition.</summary>
        [OperationContract]
        void Start();
        /// <summary>Stops acquisition.</summary>
        /// <returns>Boolean value indicating whether acquisition was stopped.</returns>
        [OperationContract]
        bool StopRemote();
        [OperationContract]
        bool GetEnhancedDepthMode();
        [OperationContract]
        Eye GetEye();
        [OperationContract]
        void SetEye(Eye eye);
        [OperationContract]
        ImageSettingsData GetFundusImageSettings();
        [OperationContract]
        bool GetIsAcquiring();
        [OperationContract]
        bool GetIsDiagnosticsEnabled();
        [OperationContract]
        bool GetIsScanning();
        [OperationContract]
        ImageSettingsData GetLoReFoImageSettings();
        [OperationContract]
        LoReFoScanType GetLoReFoMode();
        /// <summary>Gets OCT engine configuration.</summary>
        /// <returns>OctEngineConfigurationData object.</returns>
        [OperationContract]
        OctEngineConfigurationData GetOctConfiguration();
        [OperationContract]
        void SetOctConfiguration(OctEngineConfigurationData octEngineConfigurationData);
        [OperationContract]
        ImageSettingsData GetOctImageSettings();
        /// <summary>
        /// One setter serves all three image-settings sets, with ImageSettingsInstanceId picking
        /// which one, matching GetOctImageSettings, GetLoReFoImageSettings and
        /// GetFundusImageSettings.
        /// </summary>
        [OperationContract]
        void SetImageSettings(ImageSettingsInstanceId imageSettingsInstanceId, ImageSettingsData imageSettingsData);
        [OperationContract]
        ScanPatternSettingsData GetScanPatternSettings();
        [OperationContract]
        PatternType GetScanType();
        [OperationContract]
        bool GetShowColor();
        [OperationContract]
        void SetShowColor(bool showColor);
        [OperationContract]
        RepeatScanSettingsData GetRepeatScanSettings();
        [OperationContract]
        void SetRepeatScan(RepeatScanSettingsData repeatScanSettingsData);
        [OperationContract]
        string GetAssemblyVersion();
        [OperationContract]
        bool GetIsCameraControllerNull();
        /// <summary>
        /// Session keeps a DisplayEveryNthBscanFrameDuringOptimization value per session that
        /// starts at 1, and the session id here is one issued by SessionIndex.CreateSession.
        /// </summary>
        [OperationContract]
        void SetDisplayEveryNthBscanFrameDuringOptimization(int sessionId, int displayEveryNthBscanFrameDuringOptimization);
        /// <summary>
        /// Subscriptions are keyed by session id and event type; in OperationService, an id that
        /// SessionIndex never issued throws from GetSession's dictionary lookup.
        /// </summary>
        [OperationContract]
        void SubscribeEvent(int sessionId, AcquisitionControllerEventType eventType);
        [OperationContract]
        void UnsubscribeEvent(int sessionId, AcquisitionControllerEventType eventType);
        /// <summary>
        /// These return nullable floats, so callers must check HasValue before using the scale.
        /// </summary>
        [OperationContract]
        float? GetFixationFOVScaleX();
        [OperationContract]
        float? GetFixationFOVScaleY();
        [OperationContract]
        ScanDefinitionData GetScanDefinition();
        [OperationContract]
        void CancelHDProcessing();
        [OperationContract]
        ExceptionData GetFirmwareCommunicationException();
        [OperationContract]
        double GetAxialScaleFactor();
        /// <summary>
        /// Takes the union of the parameters of ConfigureOctReconstruction,
        /// ConfigureOctOpticalScales and ConfigureOctDeltaZReferenceArmPosition.
        /// </summary>
        [OperationContract]
        void ConfigureOct(bool opticalEnhancedDepth, double dispersionCoefficient2OpticalDelta, double axialScaleFactor, double opticalScaleX, double opticalScaleY, int deltaZReferenceArmPosition);
        [OperationContract]
        void ConfigureOctDeltaZReferenceArmPosition(int deltaZReferenceArmPosition);
        [OperationContract]
        void ConfigureOctOpticalScales(double opticalScaleX, double opticalScaleY);
        [OperationContract]
        void ConfigureOctReconstruction(bool opticalEnhancedDepth, double dispersionCoefficient2OpticalDelta, double axialScaleFactor);
        [OperationContract]
        int GetDeltaZReferenceArmPosition();
        [OperationContract]
        double GetDispersionCoefficient1();
        [OperationContract]
        double GetDispersionCoefficient2();
        /// <summary>
        /// The operation name clients call is the method name as spelled, so changing its letters
        /// changes the contract clients bind to.
        /// </summary>
        [OperationContract]
        double GEtDispersionCoefficient2OpticalDelta();
        [OperationContract]
        int GetEnhancedDepthZOffset();
        [OperationContract]
        string GetFirmwareSelfTestError();
        [OperationContract]
        string GetFirmwareSelfTestWarning();
        [OperationContract]
        bool GetIsSpotlightMode();
        [OperationContract]
        void SetIsSpotlightMode(bool value);
        [OperationContract]
        double GetOpticalScaleX();
        [OperationContract]
        double GetOpticalScaleY();
        [OperationContract]
        double GetPatternAngle();
        [OperationContract]
        double GetPatternXScaleAcquisition();
        [OperationContract]
        double GetPatternXScaleAlignment();
        [OperationContract]
        double GetPatternYScaleAcquisition();
        [OperationContract]
        double GetPatternYScaleAlignment();
        /// <summary>
        /// Sets the alignment pattern, LoReFo mode and acquisition pattern in one call, together
        /// with width, height and angle, while the WithPattern variant below takes only the three
        /// types.
        /// </summary>
        [OperationContract]
        void SetAlignmentAndAcquisitionType(
            AlignmentPatternType alignmentType,
            LoReFoScanType loReFoMode,
            PatternType acquisitionType,
            double widthMm,
            double heightMm,
            double angle);
        [OperationContract]
        void SetAlignmentAndAcquisitionTypeWithPattern(
            AlignmentPatternType alignmentType,
            LoReFoScanType loReFoMode,
            PatternType acquisitionType);
        [OperationContract]
        void SetAlignmentType(AlignmentPatternType alignmentPattern, LoReFoScanType loReFoMode);
        /// <summary>
        /// WCF needs unique operation names within a contract, so variants get distinct names
        /// instead of overloads; this one matches SetScanPatternSettingsAndApplyToTables without
        /// the isMeshPattern flag.
        /// </summary>
        [OperationContract]
        void SetMeshScanPatternSettingsAndApplyToTables(
            double length,
            double spacing,
            int rotation);
        /// <summary>
        /// The pattern-size setters cover these combinations as separate operations: scale; scale
        /// and angle; width and height; width, height and angle; and width and angle.
        /// </summary>
        [OperationContract]
        void SetPatternScale(double xScale, double yScale);
        [OperationContract]
        void SetPatternScaleAndAngle(double xScale, double yScale, double angle);
        [OperationContract]
        void SetPatternWidthAndHeightMm(double widthMm, double heightMm);
        [OperationContract]
        void SetPatternWidthHeightMmAndAngle(
            double widthMm,
            double heightMm,
            double angle);
        [OperationContract]
        void SetPatternWidthMmAndAngle(double widthMm, double angle);
        [OperationContract]
        void SetScanPatternSettingsAndApplyToTables(
            double length,
            double spacing,
            int rotation,
            bool isMeshPattern);
        [OperationContract]
        void SetScanType(PatternType scanType,
            bool enhancedDepthOnlyChange);
        [OperationContract]
        double GetSpecifiedPatternHeightMm();
        [OperationContract]
        double GetSpecifiedPatternWidthMm();
        [OperationContract]
        void SetAcquisitionType(PatternType acquisitionType);
        [OperationContract]
        PatternType GetCurrentAcquisitionPattern();
        [OperationContract]
        AlignmentPatternType GetCurrentAlignmentPattern();
        [OperationContract]
        long GetTimeToApplyScanPatternSettings();
        [OperationContract]
        bool GetUsingEnhancedDepth();
        /// <summary>
        /// The default of false applies only to code compiled against this interface, and the value
        /// still travels as an ordinary parameter.
        /// </summary>
        [OperationContract]
        void ReLoadAlignmentPattern(bool suppressEventNotification = false);

        /// <summary>
        /// These three return interfaces; the known type of each is the engine's class.
        /// </summary>
        [OperationContract, ServiceKnownType(typeof(Core.Internal.ScanPatternProperties))]
        IScanPatternProperties GetScanPatternPropertiesAcquisition();
        /// <summary>
        /// DataContractSerializer writes only runtime types it knows in advance, so without the
        /// ServiceKnownType entry, returning the Core.Internal class through the interface makes
        /// serialization fail.
        /// </summary>
        [OperationContract, ServiceKnownType(typeof(Core.Internal.ScanSettings))]
        IScanSettings GetScanSettingsAcquisition();
        [OperationContract, ServiceKnownType(typeof(Core.Internal.OCTScannerSettings))]
        IOCTScannerSettings GetScannerSettings();

        #endregion
    }
}
