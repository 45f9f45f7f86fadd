/*
 * Defines the enum types the WCF layer uses to name hardware instances and event kinds. The
 * instance-id enums give each family its own numeric block: image settings 1-3, operations from
 * 10, motors from 30, SLDs from 50 and scan data from 60. Because of this, an id cast to int can
 * key a lookup such as InstanceIndex.GetInstance<T>((int)id) in OperationService. The event-type
 * enums start at zero and are paired with an InstanceType value. OperationService unsubscribes by
 * passing the InstanceType, the instance id and the event type as ints to the session's event
 * agent.
 */
namespace SYLELIN.OctEngine.Wcf.Data
{
    /// <summary>Acquisition controller event type.</summary>
    public enum AcquisitionControllerEventType
    {
        /// <summary>
        /// Members take implicit values from 0 in declaration order, so inserting a member
        /// renumbers every member after it, while adding at the end keeps the existing integer
        /// values.
        /// </summary>
        AcquireComplete,
        DiagnosticsFailure,
        DiagnosticsWarning,
        ExternalFundusFrameComplete,
        FirmwareCommunicationFailure,
        FirmwareCommunicationInactive,
        FundusAcquisitionError,
        FundusFrameComplete,
        LoReFoFrameComplete,
        LoReFoModeChanged,
        HighDefinitionProcessingComplete,
        MotorPositionChanged,
        ScanningComplete,
        OctFrameComplete,
        OctAcquisitionError,
        ScanPatternOffsetChanged,
        ScanPatternSettingsChanged,
        UseExternalFundusImageValueChanged,
        MotorMoveComplete,
        RepeatScanSettingsChanged,
        ScanTypeChanged,
        ShowColorChanged,
        AlignmentTypeChanged,
        AcquisitionTypeChanged,
    }

    /// <summary>Chinrest event type.</summary>
    public enum ChinrestEventType
    {
        EyeSensorStatusChanged,
        HomeComplete,
    }

    /// <summary>Firmware controller event type.</summary>
    public enum FirmwareControllerEventType
    {
        CommunicationInactive,
        MotorMoveComplete,
        MotorPositionChanged,
        PingFailure
    }

    /// <summary>Fixation device event type.</summary>
    public enum FixationDeviceEventType
    {
        FixationEnableChanged,
        FixationOffsetChanged
    }

    /// <summary>Image identifier.</summary>
    public enum ImageSettingsInstanceId
    {
        /// <summary>
        /// None = 0 sits outside the 1-3 range, so a default value names no settings set.
        /// </summary>
        None = 0,
        OctImageSettings = 1,
        LoReFoImageSettings = 2,
        FundusImageSettings = 3,
    }

    /// <summary>Instance type.</summary>
    public enum InstanceType
    {
        /// <summary>
        /// Undefined = 0 is the default of an unset field, and the remaining members count on from
        /// Controller = 1, so IrisIllumination is 17.
        /// </summary>
        Undefined = 0,
        Controller = 1,
        Operation,
        Motor,
        Chinrest,
        FixationDevice,
        Sld,
        CameraController,
        FundusCamera,
        FirmwareController,
        OctCamera,
        ScanData,
        OctPatternData,
        AcquisitionData,
        ImageSettings,
        ZTrackingController,
        TestTimeout,
        IrisIllumination
    }

    /// <summary>Motor event type.</summary>
    public enum MotorEventType
    {
        MoveComplete,
        PositionChanged,
        HomeFailStateDetected,
    }

    /// <summary>Motor instance identifier.</summary>
    public enum MotorInstanceId
    {
        None = 0,
        /// <summary>
        /// Members after ChinX count upward: ReferenceArm is 37, LightSource 38, FundusCamera 40
        /// and ArenaLift 46.
        /// </summary>
        ChinX = 30,
        ChinY,
        ChinZ,
        CornealLens,
        OcularLens,
        Polarization1,
        Polarization2,
        ReferenceArm,
        // Motors of other instrument models; each id stays unique across the instance-id enums (40-49 is free).
        LightSource,
        Chinrest,
        FundusCamera,
        Lens,
        BeamTranslator,
        FocusMotor,
        FundusMotor,
        ArenaTranslator,
        ArenaLift
    }

    /// <summary>Oct camera event type.</summary>
    public enum OctCameraEventType
    {
        Started,
    }

    /// <summary>OCT engine event type.</summary>
    public enum OctEngineEventType
    {
        Type1
    }

    /// <summary>Operation event type.</summary>
    public enum OperationEventType
    {
        Started,
        Completed
    }

    /// <summary>Operation instance identifier.</summary>
    public enum OperationInstanceId
    {
        None = 0,
        /// <summary>
        /// Operations run from AutoFocus = 10 to Optimize = 16, below the motor block at 30.
        /// </summary>
        AutoFocus = 10,
        AutoReferenceArm,
        AutoPolarization,
        AutoPolarization2,
        AutoPolarizationDual,
        AutoPolarizationDualFullSweep,
        Optimize
    }

    /// <summary>Scan data instance identifier.</summary>
    public enum ScanDataInstanceId
    {
        None = 0,
        /// <summary>
        /// The fifteen scan-data ids occupy 60 to 74, so AcquisitionDataOctDataOctScanData is 74.
        /// </summary>
        AcquisitionDataExternalFundusData = 60,
        AcquisitionDataFundusData,
        AcquisitionDataFundusDataCirrusFormat,
        AcquisitionDataLoReFoData,
        AcquisitionDataLoReFoDataCirrusFormat,
        AcquisitionDataOctDataCorrectedScanData,
        AcquisitionDataOctDataCubeScanData,
        AcquisitionDataOctDataEnhancedRasterScanData,
        AcquisitionDataOctDataHorizontalHighDefinitionScanData,
        AcquisitionDataOctDataMotionCorrectionScanData,
        AcquisitionDataOctDataNoiseScanData,
        AcquisitionDataOctDataOctEnfaceScanData,
        AcquisitionDataOctDataRasterScanData,
        AcquisitionDataOctDataVerticalHighDefinitionScanData,
        AcquisitionDataOctDataOctScanData
    }

    /// <summary>SLD instance identifier.</summary>
    public enum SldInstanceId
    {
        None = 0,
        /// <summary>
        /// OctCameraSld follows at 51.
        /// </summary>
        FundusCameraSld = 50,
        OctCameraSld,
    }
}
