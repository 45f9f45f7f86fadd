/*
 * Exposes the OCT engine's acquisition controller as a WCF service. Every operation wraps one call
 * or property access on OctEngineHost.Instance.OctEngineController in a ServiceOperation delegate;
 * initialization is the exception and calls the host itself. The delegate is passed, together with
 * the calling method's name taken from a StackFrame, to the inherited ExecuteOperation, and the
 * typed variants return its result. Instances are created per call, so the class keeps no fields;
 * all state lives in the OctEngineHost singleton and in SessionIndex sessions. Getters mostly turn
 * core objects into Data contract objects, setters pass their arguments straight through, and the
 * subscription methods connect a client session's event listener to controller events.
 */
using SYLELIN.OctEngine.Core;
using SYLELIN.OctEngine.Core.Controllers;
using SYLELIN.OctEngine.Core.Firmware;
using SYLELIN.OctEngine.Core.OctSystem;
using SYLELIN.OctEngine.Wcf.Data;
using SYLELIN.OctEngine.Wcf.Services.Contracts;
using SYLELIN.OctEngine.Wcf.Services.Host;
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Reflection;
using System.ServiceModel;

namespace SYLELIN.OctEngine.Wcf.Services.Service
{
    #region AcquisitionControllerService
    /// <summary>
    /// WCF creates a new instance for every call and lets calls run concurrently, so instance
    /// fields would never survive from one call to the next. IncludeExceptionDetailInFaults sends
    /// exception details to the client inside the fault. This class adds no locking, so concurrent
    /// requests can reach the shared controller at the same time.
    /// </summary>
    [System.ServiceModel.ServiceBehavior(IncludeExceptionDetailInFaults = true, InstanceContextMode = InstanceContextMode.PerCall, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class AcquisitionControllerService : BaseService, IAcquisitionControllerService
    {
        #region Methods

        #region Constructors

        /// <summary>
        /// Passes the fixed service name to BaseService. Nothing else is set up here because every
        /// operation reaches the engine through the OctEngineHost singleton rather than through
        /// per-instance state.
        /// </summary>
        public AcquisitionControllerService()
        : base("AcquisitionControllerService")
        {
        }

        #endregion
            #region Methods
        /// <summary>
        /// Forwards to the controller's Acquire. Like every void operation in this class, it gives
        /// the client no result value.
        /// </summary>
        public void Acquire()
        {
            // Building the ServiceOperation does not touch the controller. The lambda only
            // captures the call, and the controller is reached when the delegate runs.
            ServiceOperation so = new ServiceOperation(() => OctEngineHost.Instance.OctEngineController.Acquire());
            // new StackFrame().GetMethod() reflects on the method that is running, so the name
            // passed along here is "Acquire". Every operation below repeats this pattern, so
            // renaming a method also changes the name that ExecuteOperation receives.
            ExecuteOperation(so, new StackFrame().GetMethod().Name);
        }

        /// <summary>
        /// Forwards to the controller's parameterless ResetScanPattern and passes nothing back.
        /// </summary>
        public void ResetScanPattern()
        {
            ServiceOperation so = new ServiceOperation(() => OctEngineHost.Instance.OctEngineController.ResetScanPattern());
            ExecuteOperation(so, new StackFrame().GetMethod().Name);
        }

        /// <summary>
        /// Start gives back no result, unlike StopRemote at the end of the class, which returns the
        /// boolean from the controller's Stop.
        /// </summary>
        public void Start()
        {
            ServiceOperation so = new ServiceOperation(() => OctEngineHost.Instance.OctEngineController.Start());
            ExecuteOperation(so, new StackFrame().GetMethod().Name);
        }

        /// <summary>
        /// Counterpart of SetRepeatScan further down. The service keeps no repeat-scan state of its
        /// own, so only the controller's ClearRepeatScan is involved.
        /// </summary>
        public void ClearRepeatScan()
        {
            ServiceOperation so = new ServiceOperation(() => OctEngineHost.Instance.OctEngineController.ClearRepeatScan());
            ExecuteOperation(so, new StackFrame().GetMethod().Name);
        }

        /// <summary>
        /// The flag is captured by the lambda and passed on unchanged. GetEnhancedDepthMode reads
        /// back the controller's EnhancedDepthMode property, while GetUsingEnhancedDepth reads the
        /// separate UsingEnhancedDepth property.
        /// </summary>
        public void SetEnhancedDepthMode(bool enhancedDepthMode)
        {
            ServiceOperation so = new ServiceOperation(() => OctEngineHost.Instance.OctEngineController.SetEnhancedDepthMode(enhancedDepthMode));
            ExecuteOperation(so, new StackFrame().GetMethod().Name);
        }

        /// <summary>
        /// The parameter is named enfaceMode but is a LoReFoScanType and goes to SetLoReFoMode
        /// unchanged. GetLoReFoMode reads the value back from the controller's LoReFoMode property.
        /// </summary>
        public void SetLoReFoMode(LoReFoScanType enfaceMode)
        {
            ServiceOperation so = new ServiceOperation(() => OctEngineHost.Instance.OctEngineController.SetLoReFoMode(enfaceMode));
            ExecuteOperation(so, new StackFrame().GetMethod().Name);
        }

        /// <summary>
        /// The brightness value is forwarded as given, with no range check in this service.
        /// </summary>
        public void SetOctBrightness(double brightness)
        {
            ServiceOperation so = new ServiceOperation(() => OctEngineHost.Instance.OctEngineController.SetOctBrightness(brightness));
            ExecuteOperation(so, new StackFrame().GetMethod().Name);
        }

        /// <summary>
        /// The contrast value is forwarded as given, with no range check in this service.
        /// </summary>
        public void SetOctContrast(double contrast)
        {
            ServiceOperation so = new ServiceOperation(() => OctEngineHost.Instance.OctEngineController.SetOctContrast(contrast));
            ExecuteOperation(so, new StackFrame().GetMethod().Name);
        }

        /// <summary>
        /// Takes a single value even though the controller method's name covers both mono and
        /// color. The same double is passed through unchanged.
        /// </summary>
        public void SetOctMonoAndColorBrightness(double monoBrightness)
        {
            ServiceOperation so = new ServiceOperation(() => OctEngineHost.Instance.OctEngineController.SetOctMonoAndColorBrightness(monoBrightness));
            ExecuteOperation(so, new StackFrame().GetMethod().Name);
        }

        /// <summary>
        /// Takes a single contrast value for the controller's combined mono-and-color setter and
        /// forwards it unchanged.
        /// </summary>
        public void SetOctMonoAndColorContrast(double monoContrast)
        {
            ServiceOperation so = new ServiceOperation(() => OctEngineHost.Instance.OctEngineController.SetOctMonoAndColorContrast(monoContrast));
            ExecuteOperation(so, new StackFrame().GetMethod().Name);
        }

        /// <summary>
        /// The x and y offsets travel together in one controller call, so a client cannot change
        /// one without passing the other.
        /// </summary>
        public void SetScanPatternOffsets(double x, double y)
        {
            ServiceOperation so = new ServiceOperation(() => OctEngineHost.Instance.OctEngineController.SetScanPatternOffsets(x, y));
            ExecuteOperation(so, new StackFrame().GetMethod().Name);
        }

        /// <summary>
        /// This three-argument overload always passes false as the controller's fourth argument. A
        /// C# call with three arguments binds here rather than to the overload with the optional
        /// isMeshPattern further down, because overload resolution prefers the candidate that needs
        /// no default values. Both routes end with false.
        /// </summary>
        public void SetScanPatternSettingsAndApplyToTables(double length, double spacing, int rotation)
        {
            ServiceOperation so = new ServiceOperation(() => OctEngineHost.Instance.OctEngineController.SetScanPatternSettingsAndApplyToTables(length, spacing, rotation, false));
            ExecuteOperation(so, new StackFrame().GetMethod().Name);
        }

        /// <summary>
        /// Always passes false as the controller's second argument. As with the scan pattern
        /// overloads, a one-argument C# call binds here rather than to the overload with the
        /// optional enhancedDepthOnlyChange below.
        /// </summary>
        public void SetScanType(PatternType scanType)
        {
            ServiceOperation so = new ServiceOperation(() => OctEngineHost.Instance.OctEngineController.SetScanType(scanType, false));
            ExecuteOperation(so, new StackFrame().GetMethod().Name);
        }

        /// <summary>
        /// Parameterless variant that returns nothing. The Extended variant below takes image bytes
        /// from the caller and returns the computed values.
        /// </summary>
        public void AutoFundusBrightnessContrast()
        {
            ServiceOperation so = new ServiceOperation(() => OctEngineHost.Instance.OctEngineController.AutoFundusBrightnessContrast());
            ExecuteOperation(so, new StackFrame().GetMethod().Name);
        }

        /// <summary>
        /// Runs the controller overload that takes raw image bytes and reports the optimal mono and
        /// color values through out parameters, then packs both values into one reply object.
        /// </summary>
        public TupleDoubleData AutoFundusBrightnessContrastExtended(byte[] imageData)
        {
            ServiceOperation<TupleDoubleData> so = new ServiceOperation<TupleDoubleData>(
                delegate
                {
                    double optimalMono, optimalColor;
                    OctEngineHost.Instance.OctEngineController.AutoFundusBrightnessContrast(imageData, out optimalMono, out optimalColor);
                    // The order is color first, then mono, with the third slot fixed at 0. For
                    // example, out values of mono 0.4 and color 0.7 give TupleDoubleData(0.7, 0.4,
                    // 0), so clients must read the first item as color.
                    TupleDoubleData result = new TupleDoubleData(optimalColor, optimalMono, 0d);
                    return result;
                }
            );
            return (ExecuteOperation(so, new StackFrame().GetMethod().Name));
        }

        /// <summary>
        /// Returns the controller's AcquisitionData property as it is, without wrapping it in a new
        /// Data object the way the settings getters do.
        /// </summary>
        public AcquisitionData GetAcquisitionData()
        {
            ServiceOperation<AcquisitionData> so = new ServiceOperation<AcquisitionData>(
                delegate
                {
                    return OctEngineHost.Instance.OctEngineController.AcquisitionData;
                }
            );
            return (ExecuteOperation(so, new StackFrame().GetMethod().Name));
        }

        /// <summary>
        /// Initialization goes through the host's Initialize, not through the controller. The
        /// host's result list is converted into a TestResultData array so it can cross the service
        /// boundary.
        /// </summary>
        public TestResultData[] Initialize()
        {
            ServiceOperation<TestResultData[]> so = new ServiceOperation<TestResultData[]>(
                delegate
                {
                    return TestResultData.ConvertTestResultListToDataArrayT(OctEngineHost.Instance.Initialize());
                }
            );
            return (ExecuteOperation(so, new StackFrame().GetMethod().Name));
        }

        /// <summary>
        /// Reads the controller's EnhancedDepthMode, the same property SetEnhancedDepthMode sets.
        /// </summary>
        public bool GetEnhancedDepthMode()
        {
            ServiceOperation<bool> so = new ServiceOperation<bool>(
                delegate
                {
                    return OctEngineHost.Instance.OctEngineController.EnhancedDepthMode;
                }
            );
            return (ExecuteOperation(so, new StackFrame().GetMethod().Name));
        }

        /// <summary>
        /// Applies settings supplied by the client to one of the controller's three image-settings
        /// objects, chosen by the instance id.
        /// </summary>
        public void SetImageSettings(ImageSettingsInstanceId imageSettingsImstanceId, ImageSettingsData imageSettingsData)
        {
            ServiceOperation so = new ServiceOperation(
                delegate
                {
                    // There is no default branch. An id outside the three handled values leaves
                    // every settings object unchanged, and the call completes without an error.
                    switch (imageSettingsImstanceId)
                    {
                        case ImageSettingsInstanceId.OctImageSettings:
                            // AssignToImageSettings receives the object the controller already
                            // holds, and the property itself is never reassigned. The controller
                            // therefore keeps the same OctImageSettings reference; only its
                            // contents change.
                            imageSettingsData.AssignToImageSettings(OctEngineHost.Instance.OctEngineController.OctImageSettings);
                            break;
                        case ImageSettingsInstanceId.LoReFoImageSettings:
                            // Same write path as above, targeting the controller's existing
                            // LoReFoImageSettings object.
                            imageSettingsData.AssignToImageSettings(OctEngineHost.Instance.OctEngineController.LoReFoImageSettings);
                            break;
                        case ImageSettingsInstanceId.FundusImageSettings:
                            // Same write path as above, targeting the controller's existing
                            // FundusImageSettings object.
                            imageSettingsData.AssignToImageSettings(OctEngineHost.Instance.OctEngineController.FundusImageSettings);
                            break;
                    }
                }
            );
            ExecuteOperation(so, new StackFrame().GetMethod().Name);
        }

        /// <summary>
        /// Reads the controller's Eye property. SetEye below writes the same property.
        /// </summary>
        public Eye GetEye()
        {
            ServiceOperation<Eye> so = new ServiceOperation<Eye>(
                delegate
                {
                    return OctEngineHost.Instance.OctEngineController.Eye;
                }
            );
            return (ExecuteOperation(so, new StackFrame().GetMethod().Name));
        }

        /// <summary>
        /// The lambda body is a property assignment, so the controller's Eye setter runs when the
        /// delegate is invoked.
        /// </summary>
        public void SetEye(Eye eye)
        {
            ServiceOperation so = new ServiceOperation(() => OctEngineHost.Instance.OctEngineController.Eye = eye);
            ExecuteOperation(so, new StackFrame().GetMethod().Name);
        }

        /// <summary>
        /// Builds a new ImageSettingsData from the controller's FundusImageSettings.
        /// SetImageSettings with FundusImageSettings is the matching write path.
        /// </summary>
        public ImageSettingsData GetFundusImageSettings()
        {
            ServiceOperation<ImageSettingsData> so = new ServiceOperation<ImageSettingsData>(
                delegate
                {
                    return new ImageSettingsData(OctEngineHost.Instance.OctEngineController.FundusImageSettings);
                }
            );
            return (ExecuteOperation(so, new StackFrame().GetMethod().Name));
        }

        /// <summary>
        /// Reads IsAcquiring at the moment the delegate runs. Because concurrent calls are allowed,
        /// the value can change right after it is returned.
        /// </summary>
        public bool GetIsAcquiring()
        {
            ServiceOperation<bool> so = new ServiceOperation<bool>(
                delegate
                {
                    return OctEngineHost.Instance.OctEngineController.IsAcquiring;
                }
            );
            return (ExecuteOperation(so, new StackFrame().GetMethod().Name));
        }

        /// <summary>
        /// Reads the controller's IsDiagnosticsEnabled flag.
        /// </summary>
        public bool GetIsDiagnosticsEnabled()
        {
            ServiceOperation<bool> so = new ServiceOperation<bool>(
                delegate
                {
                    return OctEngineHost.Instance.OctEngineController.IsDiagnosticsEnabled;
                }
            );
            return (ExecuteOperation(so, new StackFrame().GetMethod().Name));
        }

        /// <summary>
        /// IsScanning is a separate property from IsAcquiring. A client that polls both makes two
        /// calls, so the two values do not come from the same instant.
        /// </summary>
        public bool GetIsScanning()
        {
            ServiceOperation<bool> so = new ServiceOperation<bool>(
                delegate
                {
                    return OctEngineHost.Instance.OctEngineController.IsScanning;
                }
            );
            return (ExecuteOperation(so, new StackFrame().GetMethod().Name));
        }

        /// <summary>
        /// Builds a new ImageSettingsData from the controller's LoReFoImageSettings, the read side
        /// of SetImageSettings with LoReFoImageSettings.
        /// </summary>
        public ImageSettingsData GetLoReFoImageSettings()
        {
            ServiceOperation<ImageSettingsData> so = new ServiceOperation<ImageSettingsData>(
                delegate
                {
                    return new ImageSettingsData(OctEngineHost.Instance.OctEngineController.LoReFoImageSettings);
                }
            );
            return (ExecuteOperation(so, new StackFrame().GetMethod().Name));
        }

        /// <summary>
        /// Reads the controller's LoReFoMode, which SetLoReFoMode and the alignment setters accept
        /// as input.
        /// </summary>
        public LoReFoScanType GetLoReFoMode()
        {
            ServiceOperation<LoReFoScanType> so = new ServiceOperation<LoReFoScanType>(
                delegate
                {
                    return OctEngineHost.Instance.OctEngineController.LoReFoMode;
                }
            );
            return (ExecuteOperation(so, new StackFrame().GetMethod().Name));
        }

        /// <summary>
        /// Wraps the controller's OctConfiguration in a new OctEngineConfigurationData for the
        /// reply. SetOctConfiguration is the write side.
        /// </summary>
        public OctEngineConfigurationData GetOctConfiguration()
        {
            ServiceOperation<OctEngineConfigurationData> so = new ServiceOperation<OctEngineConfigurationData>(
                delegate
                {
                    return new OctEngineConfigurationData(OctEngineHost.Instance.OctEngineController.OctConfiguration);
                }
            );
            return (ExecuteOperation(so, new StackFrame().GetMethod().Name));
        }

        /// <summary>
        /// Copies each listed field from the client's data onto the controller's existing
        /// OctConfiguration object, one property at a time. The configuration object itself is
        /// never replaced.
        /// </summary>
        public void SetOctConfiguration(OctEngineConfigurationData octEngineConfigurationData)
        {
            ServiceOperation so = new ServiceOperation(
                delegate
                {
                    // Each line reads OctEngineHost.Instance.OctEngineController.OctConfiguration
                    // again. If an assignment throws, the assignments above it stay applied and
                    // the rest are skipped, because nothing is rolled back.
                    OctEngineHost.Instance.OctEngineController.OctConfiguration.DoNotDeleteProcessedData = octEngineConfigurationData.DoNotDeleteProcessedData;
                    OctEngineHost.Instance.OctEngineController.OctConfiguration.FileAlgorithmParameters = octEngineConfigurationData.FileAlgorithmParameters;
                    OctEngineHost.Instance.OctEngineController.OctConfiguration.FileCorecoCalibration = octEngineConfigurationData.FileCorecoCalibration;
                    OctEngineHost.Instance.OctEngineController.OctConfiguration.FileDiagnosticParameters = octEngineConfigurationData.FileDiagnosticParameters;
                    OctEngineHost.Instance.OctEngineController.OctConfiguration.FileFirmwareCalibration = octEngineConfigurationData.FileFirmwareCalibration;
                    OctEngineHost.Instance.OctEngineController.OctConfiguration.FileFirmwareParameters = octEngineConfigurationData.FileFirmwareParameters;
                    OctEngineHost.Instance.OctEngineController.OctConfiguration.FileScanDefinitions = octEngineConfigurationData.FileScanDefinitions;
                    OctEngineHost.Instance.OctEngineController.OctConfiguration.IsAnteriorPatternReversed = octEngineConfigurationData.IsAnteriorPatternReversed;
                    OctEngineHost.Instance.OctEngineController.OctConfiguration.IsChinrestSupported = octEngineConfigurationData.IsChinrestSupported;
                    OctEngineHost.Instance.OctEngineController.OctConfiguration.IsCornealLensSupported = octEngineConfigurationData.IsCornealLensSupported;
                    OctEngineHost.Instance.OctEngineController.OctConfiguration.IsFixationSupported = octEngineConfigurationData.IsFixationSupported;
                    OctEngineHost.Instance.OctEngineController.OctConfiguration.IsFundusCameraSupported = octEngineConfigurationData.IsFundusCameraSupported;
                    // The source and target property names differ here:
                    // IsIrisIlluminationSupported on the data object feeds
                    // IsIrisIlliminationSupported on the configuration.
                    OctEngineHost.Instance.OctEngineController.OctConfiguration.IsIrisIlliminationSupported = octEngineConfigurationData.IsIrisIlluminationSupported;
                    OctEngineHost.Instance.OctEngineController.OctConfiguration.IsOcularLensSupported = octEngineConfigurationData.IsOcularLensSupported;
                    OctEngineHost.Instance.OctEngineController.OctConfiguration.IsScanMirrorX = octEngineConfigurationData.IsScanMirrorX;
                    OctEngineHost.Instance.OctEngineController.OctConfiguration.IsScanMirrorY = octEngineConfigurationData.IsScanMirrorY;
                    OctEngineHost.Instance.OctEngineController.OctConfiguration.IsXYSwapped = octEngineConfigurationData.IsXYSwapped;
                    OctEngineHost.Instance.OctEngineController.OctConfiguration.PathAnalysisData = octEngineConfigurationData.PathAnalysisData;
                    OctEngineHost.Instance.OctEngineController.OctConfiguration.PathGalvoTables = octEngineConfigurationData.PathGalvoTables;
                    OctEngineHost.Instance.OctEngineController.OctConfiguration.PathSimulatedData = octEngineConfigurationData.PathSimulatedData;
                    OctEngineHost.Instance.OctEngineController.OctConfiguration.PathWorkspace = octEngineConfigurationData.PathWorkspace;
                    // A field added to OctEngineConfigurationData has no effect until a matching
                    // assignment is added to this list.
                    OctEngineHost.Instance.OctEngineController.OctConfiguration.SimulatedMode = octEngineConfigurationData.SimulatedMode;
                }
            );
            ExecuteOperation(so, new StackFrame().GetMethod().Name);
        }

        /// <summary>
        /// Builds a new ImageSettingsData from the controller's OctImageSettings, the read side of
        /// SetImageSettings with OctImageSettings.
        /// </summary>
        public ImageSettingsData GetOctImageSettings()
        {
            ServiceOperation<ImageSettingsData> so = new ServiceOperation<ImageSettingsData>(
                delegate
                {
                    return new ImageSettingsData(OctEngineHost.Instance.OctEngineController.OctImageSettings);
                }
            );
            return (ExecuteOperation(so, new StackFrame().GetMethod().Name));
        }

        /// <summary>
        /// Wraps the controller's ScanPatternSettings in a new ScanPatternSettingsData for the
        /// reply.
        /// </summary>
        public ScanPatternSettingsData GetScanPatternSettings()
        {
            ServiceOperation<ScanPatternSettingsData> so = new ServiceOperation<ScanPatternSettingsData>(
                delegate
                {
                    return new ScanPatternSettingsData(OctEngineHost.Instance.OctEngineController.ScanPatternSettings);
                }
            );
            return (ExecuteOperation(so, new StackFrame().GetMethod().Name));
        }

        /// <summary>
        /// Reads the controller's ScanType, which both SetScanType overloads change.
        /// </summary>
        public PatternType GetScanType()
        {
            ServiceOperation<PatternType> so = new ServiceOperation<PatternType>(
                delegate
                {
                    return OctEngineHost.Instance.OctEngineController.ScanType;
                }
            );
            return (ExecuteOperation(so, new StackFrame().GetMethod().Name));
        }

        /// <summary>
        /// Reads the controller's ShowColor flag.
        /// </summary>
        public bool GetShowColor()
        {
            ServiceOperation<bool> so = new ServiceOperation<bool>(
                delegate
                {
                    return OctEngineHost.Instance.OctEngineController.ShowColor;
                }
            );
            return (ExecuteOperation(so, new StackFrame().GetMethod().Name));
        }
        
        /// <summary>
        /// Assigns ShowColor directly through the property setter inside the lambda.
        /// </summary>
        public void SetShowColor(bool showColor)
        {
            ServiceOperation so = new ServiceOperation(() => OctEngineHost.Instance.OctEngineController.ShowColor = showColor);
            ExecuteOperation(so, new StackFrame().GetMethod().Name);
        }
        
        /// <summary>
        /// Reaches the camera controller through the IDiagnosticsController view of the engine
        /// controller. The as-cast gives null when the controller does not implement that
        /// interface, and the property read on the next line then throws a NullReferenceException
        /// inside the delegate.
        /// </summary>
        public bool GetIsCameraControllerNull()
        {
            ServiceOperation<bool> so = new ServiceOperation<bool>(
                delegate
                {
                    IDiagnosticsController diagnosticController = OctEngineHost.Instance.OctEngineController as IDiagnosticsController;
                    // Returns true when no camera controller is present. The camera controller
                    // object itself is never returned.
                    return (diagnosticController.CameraController == null);
                }
            );
            return (ExecuteOperation(so, new StackFrame().GetMethod().Name));
        }

        /// <summary>
        /// Connects the client's session event listener to one controller event type.
        /// </summary>
        public void SubscribeEvent(int sessionId, AcquisitionControllerEventType eventType)
        {
            ServiceOperation so = new ServiceOperation
            (
                () =>
                {
                    // The session is looked up on every call from the id the client supplies,
                    // because a per-call instance cannot remember it.
                    Session session = SessionIndex.Instance.GetSession(sessionId);
                    // The listener is built from the session's EventListener, the controller and
                    // the event type, and this method does not store it.
                    // SetDisplayEveryNthBscanFrameDuringOptimization later finds listeners of this
                    // type through session.EventListener.GetEventListeners.
                    AcquisitionControllerEventListener eventListener = new AcquisitionControllerEventListener(session.EventListener, OctEngineHost.Instance.OctEngineController, eventType);
                    // Copying the session's current value means a listener created after
                    // SetDisplayEveryNthBscanFrameDuringOptimization starts with that setting
                    // rather than the listener's own initial value.
                    eventListener.DisplayEveryNthBscanFrameDuringOptimization = session.DisplayEveryNthBscanFrameDuringOptimization;
                }
            );
            ExecuteOperation(so, new StackFrame().GetMethod().Name);
            
        }

        /// <summary>
        /// Removes the subscription through the session's event listener rather than through an
        /// AcquisitionControllerEventListener object, so nothing created by SubscribeEvent has to
        /// be kept.
        /// </summary>
        public void UnsubscribeEvent(int sessionId, AcquisitionControllerEventType eventType)
        {
            ServiceOperation so = new ServiceOperation(
                () =>
                {
                    Session session = SessionIndex.Instance.GetSession(sessionId);
                    // The event type is cast to int and passed with InstanceType.Controller and
                    // the literal 0.
                    session.EventListener.UnsubscribeEvent(InstanceType.Controller, 0, (int)eventType);
                }
            );
            ExecuteOperation(so, new StackFrame().GetMethod().Name);
        }

        /// <summary>
        /// Unlike every other operation here, this one does not use a ServiceOperation or
        /// ExecuteOperation, so an exception leaves the method directly. The version read is that
        /// of the assembly defining OctEngineConfiguration, rendered by Version.ToString in dotted
        /// form.
        /// </summary>
        public string GetAssemblyVersion()
        {
            Assembly asm = Assembly.GetAssembly(typeof(OctEngineConfiguration));
            return asm.GetName().Version.ToString();
        }

        /// <summary>
        /// Reads the fixation X scale from the firmware controller's system parameters, reached
        /// through the IDiagnosticsController cast. The result is nullable, so a null value reaches
        /// the client as null, while a null anywhere along the chain, including a failed cast,
        /// throws inside the delegate.
        /// </summary>
        public Nullable<float> GetFixationFOVScaleX()
        {
            ServiceOperation<Nullable<float>> so = new ServiceOperation<Nullable<float>>(
                delegate
                {
                    IDiagnosticsController diagnosticController = OctEngineHost.Instance.OctEngineController as IDiagnosticsController;
                    return diagnosticController.FirmwareController.SystemParameters.Fixation.FixationFOVScaleX;
                }
            );
            return (ExecuteOperation(so, new StackFrame().GetMethod().Name));
        }

        /// <summary>
        /// Same path as the X variant, reading FixationFOVScaleY instead.
        /// </summary>
        public Nullable<float> GetFixationFOVScaleY()
        {
            ServiceOperation<Nullable<float>> so = new ServiceOperation<Nullable<float>>(
                delegate
                {
                    IDiagnosticsController diagnosticController = OctEngineHost.Instance.OctEngineController as IDiagnosticsController;
                    return diagnosticController.FirmwareController.SystemParameters.Fixation.FixationFOVScaleY;
                }
            );
            return (ExecuteOperation(so, new StackFrame().GetMethod().Name));
        }

        /// <summary>
        /// Wraps the controller's ScanDefinition in a new ScanDefinitionData for the reply.
        /// </summary>
        public ScanDefinitionData GetScanDefinition()
        {
            ServiceOperation<ScanDefinitionData> so = new ServiceOperation<ScanDefinitionData>(
                delegate
                {
                    return new ScanDefinitionData(OctEngineHost.Instance.OctEngineController.ScanDefinition);
                }
            );
            return (ExecuteOperation(so, new StackFrame().GetMethod().Name));
        }

        /// <summary>
        /// Returns null when the controller has no repeat-scan settings. The RepeatScanSettingsData
        /// constructor is only called with an existing object.
        /// </summary>
        public RepeatScanSettingsData GetRepeatScanSettings()
        {
            ServiceOperation<RepeatScanSettingsData> so = new ServiceOperation<RepeatScanSettingsData>(
                delegate
                {
                    if (OctEngineHost.Instance.OctEngineController.RepeatScanSettings == null)
                    {
                        return null;
                    }
                    else
                    {
                        return new RepeatScanSettingsData(OctEngineHost.Instance.OctEngineController.RepeatScanSettings);
                    }
                }
            );
            return (ExecuteOperation(so, new StackFrame().GetMethod().Name));
        }

        /// <summary>
        /// Converts the data contract into the core RepeatScanSettings before handing it over. A
        /// null argument throws at the ToRepeatScanSettings call inside the delegate.
        /// </summary>
        public void SetRepeatScan(RepeatScanSettingsData repeatScanSettingsData)
        {
            ServiceOperation so = new ServiceOperation(
                delegate
                {
                    RepeatScanSettings repeatScanSettings = repeatScanSettingsData.ToRepeatScanSettings();
                    OctEngineHost.Instance.OctEngineController.SetRepeatScan(repeatScanSettings);
                }
            );
            ExecuteOperation(so, new StackFrame().GetMethod().Name);
        }

        /// <summary>
        /// Forwards to the controller's CancelHDProcessing with no arguments and no result.
        /// </summary>
        public void CancelHDProcessing()
        {
            ServiceOperation so = new ServiceOperation(() => OctEngineHost.Instance.OctEngineController.CancelHDProcessing());
            ExecuteOperation(so, new StackFrame().GetMethod().Name);
        }
        
        /// <summary>
        /// Reports the firmware communication exception held by the controller, or null when there
        /// is none. The exception is wrapped in ExceptionData for the reply rather than sent as it
        /// is.
        /// </summary>
        public ExceptionData GetFirmwareCommunicationException()
        {
            ServiceOperation<ExceptionData> so = new ServiceOperation<ExceptionData>(
                delegate
                {
                    if (OctEngineHost.Instance.OctEngineController.FirmwareCommunicationException == null)
                    {
                        return null;
                    }
                    else
                    {
                        return new ExceptionData(OctEngineHost.Instance.OctEngineController.FirmwareCommunicationException);
                    }
                }
            );
            return (ExecuteOperation(so, new StackFrame().GetMethod().Name));
        }

        /// <summary>
        /// Stores the frame interval on the session and pushes it to every
        /// AcquisitionControllerEventListener already registered for that session, so earlier and
        /// later subscriptions use the same value.
        /// </summary>
        public void SetDisplayEveryNthBscanFrameDuringOptimization(int sessionId, int displayEveryNthBscanFrameDuringOptimization)
        {
            ServiceOperation so = new ServiceOperation
            (
                delegate
                {
                    Session session = SessionIndex.Instance.GetSession(sessionId);
                    // Saved on the session first so that SubscribeEvent can copy it into listeners
                    // created afterwards.
                    session.DisplayEveryNthBscanFrameDuringOptimization = displayEveryNthBscanFrameDuringOptimization;

                    // Only listeners of type AcquisitionControllerEventListener are updated. When
                    // nothing is subscribed yet, the collection is empty and the loop does
                    // nothing, leaving just the stored session value.
                    Collection<AcquisitionControllerEventListener> octControllerEventListeners = session.EventListener.GetEventListeners<AcquisitionControllerEventListener>();
                    foreach (AcquisitionControllerEventListener octControllerEventListener in octControllerEventListeners)
                    {
                        // Reads the value back from the session rather than from the argument.
                        // Both are the same here, since it was assigned just above.
                        octControllerEventListener.DisplayEveryNthBscanFrameDuringOptimization = session.DisplayEveryNthBscanFrameDuringOptimization;
                    }
                }
            );
            ExecuteOperation(so, new StackFrame().GetMethod().Name);

        }

        /// <summary>
        /// Reads the axial scale factor, which ConfigureOct and ConfigureOctReconstruction below
        /// accept as an argument.
        /// </summary>
        public double GetAxialScaleFactor()
        {
            ServiceOperation<double> so = new ServiceOperation<double>(
                delegate
                {
                    return OctEngineHost.Instance.OctEngineController.AxialScaleFactor;
                }
            );
            return (ExecuteOperation(so, new StackFrame().GetMethod().Name));
        }

        /// <summary>
        /// Forwards all six optics and reconstruction values in one controller call. The narrower
        /// ConfigureOct methods below each pass a subset of the same values.
        /// </summary>
        public void ConfigureOct(bool opticalEnhancedDepth, double dispersionCoefficient2OpticalDelta, double axialScaleFactor, double opticalScaleX, double opticalScaleY, int deltaZReferenceArmPosition)
        {
            ServiceOperation so = new ServiceOperation(
                () => OctEngineHost.Instance.OctEngineController.ConfigureOct(opticalEnhancedDepth, dispersionCoefficient2OpticalDelta, axialScaleFactor, opticalScaleX, opticalScaleY, deltaZReferenceArmPosition)
            );
            ExecuteOperation(so, new StackFrame().GetMethod().Name);
        }

        /// <summary>
        /// Passes only the reference arm delta, the last argument of ConfigureOct.
        /// GetDeltaZReferenceArmPosition reads it back.
        /// </summary>
        public void ConfigureOctDeltaZReferenceArmPosition(int deltaZReferenceArmPosition)
        {
            ServiceOperation so = new ServiceOperation(
                () => OctEngineHost.Instance.OctEngineController.ConfigureOctDeltaZReferenceArmPosition(deltaZReferenceArmPosition)
            );
            ExecuteOperation(so, new StackFrame().GetMethod().Name);
        }

        /// <summary>
        /// Passes only the X and Y optical scales. GetOpticalScaleX and GetOpticalScaleY read them
        /// back.
        /// </summary>
        public void ConfigureOctOpticalScales(double opticalScaleX, double opticalScaleY)
        {
            ServiceOperation so = new ServiceOperation(
                () => OctEngineHost.Instance.OctEngineController.ConfigureOctOpticalScales(opticalScaleX, opticalScaleY)
            );
            ExecuteOperation(so, new StackFrame().GetMethod().Name);
        }

        /// <summary>
        /// Passes the first three ConfigureOct values: the enhanced-depth flag, the dispersion
        /// delta and the axial scale factor.
        /// </summary>
        public void ConfigureOctReconstruction(bool opticalEnhancedDepth, double dispersionCoefficient2OpticalDelta, double axialScaleFactor)
        {
            ServiceOperation so = new ServiceOperation(
                () => OctEngineHost.Instance.OctEngineController.ConfigureOctReconstruction(opticalEnhancedDepth, dispersionCoefficient2OpticalDelta, axialScaleFactor)
            );
            ExecuteOperation(so, new StackFrame().GetMethod().Name);
        }

        /// <summary>
        /// Reads the controller's DeltaZReferenceArmPosition as an int.
        /// </summary>
        public int GetDeltaZReferenceArmPosition()
        {
            ServiceOperation<int> so = new ServiceOperation<int>(
                delegate
                {
                    return OctEngineHost.Instance.OctEngineController.DeltaZReferenceArmPosition;
                }
            );
            return (ExecuteOperation(so, new StackFrame().GetMethod().Name));
        }

        /// <summary>
        /// Reads the controller's DispersionCoefficient1; no setter for it exists in this service.
        /// </summary>
        public double GetDispersionCoefficient1()
        {
            ServiceOperation<double> so = new ServiceOperation<double>(
                delegate
                {
                    return OctEngineHost.Instance.OctEngineController.DispersionCoefficient1;
                }
            );
            return (ExecuteOperation(so, new StackFrame().GetMethod().Name));
        }

        /// <summary>
        /// Reads the controller's DispersionCoefficient2; the ConfigureOct methods take only its
        /// optical delta, read by the next method.
        /// </summary>
        public double GetDispersionCoefficient2()
        {
            ServiceOperation<double> so = new ServiceOperation<double>(
                delegate
                {
                    return OctEngineHost.Instance.OctEngineController.DispersionCoefficient2;
                }
            );
            return (ExecuteOperation(so, new StackFrame().GetMethod().Name));
        }

        /// <summary>
        /// Returns the controller's DispersionCoefficient2OpticalDelta, the value that ConfigureOct
        /// and ConfigureOctReconstruction accept. Clients call it under the exact name
        /// GEtDispersionCoefficient2OpticalDelta.
        /// </summary>
        public double GEtDispersionCoefficient2OpticalDelta()
        {
            ServiceOperation<double> so = new ServiceOperation<double>(
                delegate
                {
                    return OctEngineHost.Instance.OctEngineController.DispersionCoefficient2OpticalDelta;
                }
            );
            return (ExecuteOperation(so, new StackFrame().GetMethod().Name));
        }

        /// <summary>
        /// Reads the controller's EnhancedDepthZOffset as an int.
        /// </summary>
        public int GetEnhancedDepthZOffset()
        {
            ServiceOperation<int> so = new ServiceOperation<int>(
                delegate
                {
                    return OctEngineHost.Instance.OctEngineController.EnhancedDepthZOffset;
                }
            );
            return (ExecuteOperation(so, new StackFrame().GetMethod().Name));
        }

        /// <summary>
        /// Returns the firmware self-test error string exactly as the controller holds it.
        /// </summary>
        public string GetFirmwareSelfTestError()
        {
            ServiceOperation<string> so = new ServiceOperation<string>(
                delegate
                {
                    return OctEngineHost.Instance.OctEngineController.FirmwareSelfTestError;
                }
            );
            return (ExecuteOperation(so, new StackFrame().GetMethod().Name));
        }

        /// <summary>
        /// The warning is read separately from the error, so a client that wants both makes two
        /// calls.
        /// </summary>
        public string GetFirmwareSelfTestWarning()
        {
            ServiceOperation<string> so = new ServiceOperation<string>(
                delegate
                {
                    return OctEngineHost.Instance.OctEngineController.FirmwareSelfTestWarning;
                }
            );
            return (ExecuteOperation(so, new StackFrame().GetMethod().Name));
        }

        /// <summary>
        /// Reads IsSpotlightMode; SetIsSpotlightMode near the end writes the same property.
        /// </summary>
        public bool GetIsSpotlightMode()
        {
            ServiceOperation<bool> so = new ServiceOperation<bool>(
                delegate
                {
                    return OctEngineHost.Instance.OctEngineController.IsSpotlightMode;
                }
            );
            return (ExecuteOperation(so, new StackFrame().GetMethod().Name));
        }

        /// <summary>
        /// Reads OpticalScaleX, which ConfigureOct and ConfigureOctOpticalScales set.
        /// </summary>
        public double GetOpticalScaleX()
        {
            ServiceOperation<double> so = new ServiceOperation<double>(
                delegate
                {
                    return OctEngineHost.Instance.OctEngineController.OpticalScaleX;
                }
            );
            return (ExecuteOperation(so, new StackFrame().GetMethod().Name));
        }

        /// <summary>
        /// Reads OpticalScaleY, which ConfigureOct and ConfigureOctOpticalScales set.
        /// </summary>
        public double GetOpticalScaleY()
        {
            ServiceOperation<double> so = new ServiceOperation<double>(
                delegate
                {
                    return OctEngineHost.Instance.OctEngineController.OpticalScaleY;
                }
            );
            return (ExecuteOperation(so, new StackFrame().GetMethod().Name));
        }

        /// <summary>
        /// Reads the controller's PatternAngle, the angle accepted by the pattern and alignment
        /// setters below.
        /// </summary>
        public double GetPatternAngle()
        {
            ServiceOperation<double> so = new ServiceOperation<double>(
                delegate
                {
                    return OctEngineHost.Instance.OctEngineController.PatternAngle;
                }
            );
            return (ExecuteOperation(so, new StackFrame().GetMethod().Name));
        }

        /// <summary>
        /// One of four getters that expose the X and Y scales separately for acquisition and
        /// alignment; each reads a single controller property.
        /// </summary>
        public double GetPatternXScaleAcquisition()
        {
            ServiceOperation<double> so = new ServiceOperation<double>(
                delegate
                {
                    return OctEngineHost.Instance.OctEngineController.PatternXScaleAcquisition;
                }
            );
            return (ExecuteOperation(so, new StackFrame().GetMethod().Name));
        }

        /// <summary>
        /// Reads the alignment X scale, kept apart from the acquisition X scale above.
        /// </summary>
        public double GetPatternXScaleAlignment()
        {
            ServiceOperation<double> so = new ServiceOperation<double>(
                delegate
                {
                    return OctEngineHost.Instance.OctEngineController.PatternXScaleAlignment;
                }
            );
            return (ExecuteOperation(so, new StackFrame().GetMethod().Name));
        }

        /// <summary>
        /// Reads the acquisition Y scale.
        /// </summary>
        public double GetPatternYScaleAcquisition()
        {
            ServiceOperation<double> so = new ServiceOperation<double>(
                delegate
                {
                    return OctEngineHost.Instance.OctEngineController.PatternYScaleAcquisition;
                }
            );
            return (ExecuteOperation(so, new StackFrame().GetMethod().Name));
        }

        /// <summary>
        /// Reads the alignment Y scale.
        /// </summary>
        public double GetPatternYScaleAlignment()
        {
            ServiceOperation<double> so = new ServiceOperation<double>(
                delegate
                {
                    return OctEngineHost.Instance.OctEngineController.PatternYScaleAlignment;
                }
            );
            return (ExecuteOperation(so, new StackFrame().GetMethod().Name));
        }

        /// <summary>
        /// Sets the alignment pattern, the LoReFo mode and the acquisition pattern, together with a
        /// size in millimetres and an angle, in one controller call.
        /// </summary>
        public void SetAlignmentAndAcquisitionType(AlignmentPatternType alignmentType, LoReFoScanType loReFoMode, PatternType acquisitionType, double widthMm, double heightMm, double angle)
        {
            ServiceOperation so = new ServiceOperation(
                () => OctEngineHost.Instance.OctEngineController.SetAlignmentAndAcquisitionType(alignmentType, loReFoMode, acquisitionType, widthMm, heightMm, angle)
            );
            ExecuteOperation(so, new StackFrame().GetMethod().Name);
        }

        /// <summary>
        /// Uses a different service name for the controller's three-argument
        /// SetAlignmentAndAcquisitionType overload, which passes no size or angle.
        /// </summary>
        public void SetAlignmentAndAcquisitionTypeWithPattern(AlignmentPatternType alignmentType, LoReFoScanType loReFoMode, PatternType acquisitionType)
        {
            ServiceOperation so = new ServiceOperation(
                () => OctEngineHost.Instance.OctEngineController.SetAlignmentAndAcquisitionType(alignmentType, loReFoMode, acquisitionType)
            );
            ExecuteOperation(so, new StackFrame().GetMethod().Name);
        }

        /// <summary>
        /// Changes only the alignment pattern and LoReFo mode and leaves the acquisition pattern
        /// out of the call.
        /// </summary>
        public void SetAlignmentType(AlignmentPatternType alignmentPattern, LoReFoScanType loReFoMode)
        {
            ServiceOperation so = new ServiceOperation(
                () => OctEngineHost.Instance.OctEngineController.SetAlignmentType(alignmentPattern, loReFoMode)
            );
            ExecuteOperation(so, new StackFrame().GetMethod().Name);
        }

        /// <summary>
        /// Goes to the controller's dedicated mesh method rather than to
        /// SetScanPatternSettingsAndApplyToTables with isMeshPattern set to true. Both routes exist
        /// side by side.
        /// </summary>
        public void SetMeshScanPatternSettingsAndApplyToTables(double length, double spacing, int rotation)
        {
            ServiceOperation so = new ServiceOperation
            (
                () => OctEngineHost.Instance.OctEngineController.SetMeshScanPatternSettingsAndApplyToTables(length, spacing, rotation)
            );
            ExecuteOperation(so, new StackFrame().GetMethod().Name);
        }

        /// <summary>
        /// Passes the X and Y scale factors together. The acquisition and alignment scale getters
        /// above read the controller's scale properties.
        /// </summary>
        public void SetPatternScale(double xScale, double yScale)
        {
            ServiceOperation so = new ServiceOperation
            (
                () => OctEngineHost.Instance.OctEngineController.SetPatternScale(xScale, yScale)
            );
            ExecuteOperation(so, new StackFrame().GetMethod().Name);
        }

        /// <summary>
        /// Same as SetPatternScale, with an angle passed in the same call.
        /// </summary>
        public void SetPatternScaleAndAngle(double xScale, double yScale, double angle)
        {
            ServiceOperation so = new ServiceOperation
            (
                () => OctEngineHost.Instance.OctEngineController.SetPatternScaleAndAngle(xScale, yScale, angle)
            );
            ExecuteOperation(so, new StackFrame().GetMethod().Name);
        }

        /// <summary>
        /// Sizes the pattern in millimetres rather than by scale factors.
        /// GetSpecifiedPatternWidthMm and GetSpecifiedPatternHeightMm read the sizes back.
        /// </summary>
        public void SetPatternWidthAndHeightMm(double widthMm, double heightMm)
        {
            ServiceOperation so = new ServiceOperation
            (
                () => OctEngineHost.Instance.OctEngineController.SetPatternWidthAndHeightMm(widthMm, heightMm)
            );
            ExecuteOperation(so, new StackFrame().GetMethod().Name);
        }

        /// <summary>
        /// Millimetre size plus angle in one controller call.
        /// </summary>
        public void SetPatternWidthHeightMmAndAngle(double widthMm, double heightMm, double angle)
        {
            ServiceOperation so = new ServiceOperation
            (
                () => OctEngineHost.Instance.OctEngineController.SetPatternWidthHeightMmAndAngle(widthMm, heightMm, angle)
            );
            ExecuteOperation(so, new StackFrame().GetMethod().Name);
        }

        /// <summary>
        /// Passes a width and an angle but no height.
        /// </summary>
        public void SetPatternWidthMmAndAngle(double widthMm, double angle)
        {
            ServiceOperation so = new ServiceOperation
            (
                () => OctEngineHost.Instance.OctEngineController.SetPatternWidthMmAndAngle(widthMm, angle)
            );
            ExecuteOperation(so, new StackFrame().GetMethod().Name);
        }

        /// <summary>
        /// A C# call with three arguments binds to the three-parameter overload above, so this
        /// overload runs only when a fourth argument is given, and its false default has no effect
        /// on direct calls.
        /// </summary>
        public void SetScanPatternSettingsAndApplyToTables(double length, double spacing, int rotation, bool isMeshPattern = false)
        {
            ServiceOperation so = new ServiceOperation
            (
                () => OctEngineHost.Instance.OctEngineController.SetScanPatternSettingsAndApplyToTables(length, spacing, rotation, isMeshPattern)
            );
            ExecuteOperation(so, new StackFrame().GetMethod().Name);
        }

        /// <summary>
        /// The same binding applies: a one-argument C# call resolves to the overload above, which
        /// also passes false.
        /// </summary>
        public void SetScanType(PatternType scanType, bool enhancedDepthOnlyChange = false)
        {
            ServiceOperation so = new ServiceOperation
            (
                () => OctEngineHost.Instance.OctEngineController.SetScanType(scanType, enhancedDepthOnlyChange)
            );
            ExecuteOperation(so, new StackFrame().GetMethod().Name);
        }

        /// <summary>
        /// Reads SpecifiedPatternHeightMm, the millimetre height given through the pattern setters.
        /// </summary>
        public double GetSpecifiedPatternHeightMm()
        {
            ServiceOperation<double> so = new ServiceOperation<double>(
                delegate
                {
                    return OctEngineHost.Instance.OctEngineController.SpecifiedPatternHeightMm;
                }
            );
            return (ExecuteOperation(so, new StackFrame().GetMethod().Name));
        }

        /// <summary>
        /// Reads SpecifiedPatternWidthMm, the millimetre width given through the pattern setters.
        /// </summary>
        public double GetSpecifiedPatternWidthMm()
        {
            ServiceOperation<double> so = new ServiceOperation<double>(
                delegate
                {
                    return OctEngineHost.Instance.OctEngineController.SpecifiedPatternWidthMm;
                }
            );
            return (ExecuteOperation(so, new StackFrame().GetMethod().Name));
        }

        /// <summary>
        /// Changes only the acquisition pattern, without alignment, LoReFo, size or angle values.
        /// </summary>
        public void SetAcquisitionType(PatternType acquisitionType)
        {
            ServiceOperation so = new ServiceOperation
            (
                () => OctEngineHost.Instance.OctEngineController.SetAcquisitionType(acquisitionType)
            );
            ExecuteOperation(so, new StackFrame().GetMethod().Name);
        }

        /// <summary>
        /// Reads CurrentAcquisitionPattern, a property separate from ScanType, which GetScanType
        /// returns.
        /// </summary>
        public PatternType GetCurrentAcquisitionPattern()
        {
            ServiceOperation<PatternType> so = new ServiceOperation<PatternType>(
                delegate
                {
                    return OctEngineHost.Instance.OctEngineController.CurrentAcquisitionPattern;
                }
            );
            return (ExecuteOperation(so, new StackFrame().GetMethod().Name));
        }

        /// <summary>
        /// Reads CurrentAlignmentPattern, the alignment counterpart of the getter above.
        /// </summary>
        public AlignmentPatternType GetCurrentAlignmentPattern()
        {
            ServiceOperation<AlignmentPatternType> so = new ServiceOperation<AlignmentPatternType>(
                delegate
                {
                    return OctEngineHost.Instance.OctEngineController.CurrentAlignmentPattern;
                }
            );
            return (ExecuteOperation(so, new StackFrame().GetMethod().Name));
        }

        /// <summary>
        /// Returns TimeToApplyScanPatternSettings as the long the controller holds, without any
        /// conversion.
        /// </summary>
        public long GetTimeToApplyScanPatternSettings()
        {
            ServiceOperation<long> so = new ServiceOperation<long>(
                delegate
                {
                    return OctEngineHost.Instance.OctEngineController.TimeToApplyScanPatternSettings;
                }
            );
            return (ExecuteOperation(so, new StackFrame().GetMethod().Name));
        }

        /// <summary>
        /// Reads UsingEnhancedDepth, a separate property from EnhancedDepthMode, which
        /// GetEnhancedDepthMode returns.
        /// </summary>
        public bool GetUsingEnhancedDepth()
        {
            ServiceOperation<bool> so = new ServiceOperation<bool>(
                delegate
                {
                    return OctEngineHost.Instance.OctEngineController.UsingEnhancedDepth;
                }
            );
            return (ExecuteOperation(so, new StackFrame().GetMethod().Name));
        }

        /// <summary>
        /// Reloads through the IDiagnosticsController view. suppressEventNotification defaults to
        /// false and is passed on unchanged, and the cast behaves as in GetIsCameraControllerNull
        /// when the interface is absent.
        /// </summary>
        public void ReLoadAlignmentPattern(bool suppressEventNotification = false)
        {
            ServiceOperation so = new ServiceOperation
            (
                delegate
                {
                    IDiagnosticsController diagnosticController = OctEngineHost.Instance.OctEngineController as IDiagnosticsController;
                    diagnosticController.ReLoadAlignmentPattern(suppressEventNotification);
                }
            );
            ExecuteOperation(so, new StackFrame().GetMethod().Name);
        }

        /// <summary>
        /// Returns the controller's interface object as it is, without converting it to a Data
        /// class as most getters do.
        /// </summary>
        public IScanPatternProperties GetScanPatternPropertiesAcquisition()
        {
            ServiceOperation<IScanPatternProperties> so = new ServiceOperation<IScanPatternProperties>(
                    delegate
                    {
                        return OctEngineHost.Instance.OctEngineController.GetScanPatternPropertiesAcquisition();
                    }
                );
            return (ExecuteOperation(so, new StackFrame().GetMethod().Name));
        }

        /// <summary>
        /// Returns the controller's IScanSettings object as it is, without converting it.
        /// </summary>
        public IScanSettings GetScanSettingsAcquisition()
        {
            ServiceOperation<IScanSettings> so = new ServiceOperation<IScanSettings>(
                    delegate
                    {
                        return OctEngineHost.Instance.OctEngineController.GetScanSettingsAcquisition();
                    }
                );
            return (ExecuteOperation(so, new StackFrame().GetMethod().Name));
        }

        /// <summary>
        /// Returns the controller's IOCTScannerSettings object as it is, without converting it.
        /// </summary>
        public IOCTScannerSettings GetScannerSettings()
        {
            ServiceOperation<IOCTScannerSettings> so = new ServiceOperation<IOCTScannerSettings>(
                    delegate
                    {
                        return OctEngineHost.Instance.OctEngineController.GetScannerSettings();
                    }
                );
            return (ExecuteOperation(so, new StackFrame().GetMethod().Name));
        }

        /// <summary>
        /// Assigns IsSpotlightMode through the property setter inside the lambda.
        /// </summary>
        public void SetIsSpotlightMode(bool value)
        {
            ServiceOperation so = new ServiceOperation
            (
                () => OctEngineHost.Instance.OctEngineController.IsSpotlightMode = value
            );
            ExecuteOperation(so, new StackFrame().GetMethod().Name);
        }

        /// <summary>
        /// Named StopRemote but calls the controller's Stop. Unlike Start, it passes the
        /// controller's boolean result back to the client.
        /// </summary>
        public bool StopRemote()
        {
            ServiceOperation<bool> so = new ServiceOperation<bool>(
                delegate
                {
                    return OctEngineHost.Instance.OctEngineController.Stop();
                }
            );
            return (ExecuteOperation(so, new StackFrame().GetMethod().Name));
        }
        #endregion
        #endregion
    }
    #endregion
}
