/*
 * Forwards each acquisition-controller operation over a remote service connection, through an
 * object that also implements the service contract itself. Every member except GetAcquisitionData
 * works the same way. It asks the base class for a client through CheckConnection, then passes
 * CallService that client, a lambda that makes the matching call on it, and its own method name.
 * Any value the lambda yields comes back from CallService and is returned unchanged, and arguments
 * enter the lambda in the order they were received. The class has no fields of its own, so any
 * connection state it depends on lives in the base class.
 */
using System;
using System.Diagnostics;
using SYLELIN.OctEngine.Core;
using SYLELIN.OctEngine.Core.OctSystem;
using SYLELIN.OctEngine.Wcf.Data;
using SYLELIN.OctEngine.Wcf.Services.Contracts;

namespace SYLELIN.OctEngine.ConnectionManager
{
    /// <summary>
    /// Acts both as a BaseProxyWrapper over IAcquisitionControllerService and as an implementation
    /// of that same contract, so code typed against the interface can use it directly. Each
    /// interface member is matched here by name and signature, so a contract member with no
    /// matching public method here stops the build, which keeps the forwarding list complete.
    /// </summary>
    internal class AcquisitionControllerProxyWrapper : BaseProxyWrapper<IAcquisitionControllerService>, IAcquisitionControllerService
    {
        /// <summary>
        /// Only code in the same assembly can create one. The binding code and a fixed contract
        /// name go straight to the base constructor. The name is a string literal, not derived from
        /// the type, so it will not follow a rename of IAcquisitionControllerService by itself.
        /// </summary>
        internal AcquisitionControllerProxyWrapper(BindingCode bindingCode)
            : base(bindingCode, "IAcquisitionControllerService")
        {
        }

        public void Acquire()
        {
            // CheckConnection runs first, and the lambda below captures its result, so the client
            // handed to CallService is the same one the lambda calls. The client is fetched again
            // on every call and is never stored by this class.
            var client = CheckConnection();
            // The lambda is only a delegate: Acquire runs on the client when CallService invokes
            // it, not on this line. A parameterless new StackFrame() describes the current frame,
            // so GetMethod().Name yields "Acquire". Every other member gets its own name the same
            // way rather than from a typed string.
            CallService(client, () => client.Acquire(), new StackFrame().GetMethod().Name);
        }

        public void ClearRepeatScan()
        {
            var client = CheckConnection();
            // Any value CallService might yield is discarded here, as in the other void members.
            // The getters below keep that value and return it.
            CallService(client, () => client.ClearRepeatScan(), new StackFrame().GetMethod().Name);
        }

        public void SetEnhancedDepthMode(bool enhancedDepthMode)
        {
            var client = CheckConnection();
            // The closure captures the parameter, and the method never reassigns it, so the value
            // sent is exactly the one the caller passed.
            CallService(client, () => client.SetEnhancedDepthMode(enhancedDepthMode), new StackFrame().GetMethod().Name);
        }

        public void SetLoReFoMode(LoReFoScanType enfaceMode)
        {
            var client = CheckConnection();
            // The enum value is forwarded as is, with no range check, so an undefined
            // LoReFoScanType value goes through like any other.
            CallService(client, () => client.SetLoReFoMode(enfaceMode), new StackFrame().GetMethod().Name);
        }

        public void SetOctBrightness(double brightness)
        {
            var client = CheckConnection();
            // The double is neither clamped nor validated here; any limits are left to whatever
            // receives the call.
            CallService(client, () => client.SetOctBrightness(brightness), new StackFrame().GetMethod().Name);
        }

        public void SetOctContrast(double contrast)
        {
            var client = CheckConnection();
            CallService(client, () => client.SetOctContrast(contrast), new StackFrame().GetMethod().Name);
        }

        public void SetOctMonoAndColorBrightness(double monoBrightness)
        {
            var client = CheckConnection();
            CallService(client, () => client.SetOctMonoAndColorBrightness(monoBrightness), new StackFrame().GetMethod().Name);
        }

        public void SetOctMonoAndColorContrast(double monoContrast)
        {
            var client = CheckConnection();
            CallService(client, () => client.SetOctMonoAndColorContrast(monoContrast), new StackFrame().GetMethod().Name);
        }

        public void SetScanPatternOffsets(double x, double y)
        {
            var client = CheckConnection();
            // x and y are forwarded in the order received. Both are double, so swapping them
            // inside the lambda would still compile and would silently transpose the offset.
            CallService(client, () => client.SetScanPatternOffsets(x, y), new StackFrame().GetMethod().Name);
        }

        public void SetOctConfiguration(OctEngineConfigurationData octEngineConfigurationData)
        {
            var client = CheckConnection();
            // The configuration reference is handed over as received, null included. The wrapper
            // neither inspects nor copies it.
            CallService(client, () => client.SetOctConfiguration(octEngineConfigurationData), new StackFrame().GetMethod().Name);
        }

        public void ResetScanPattern()
        {
            var client = CheckConnection();
            CallService(client, () => client.ResetScanPattern(), new StackFrame().GetMethod().Name);
        }

        public void Start()
        {
            var client = CheckConnection();
            CallService(client, () => client.Start(), new StackFrame().GetMethod().Name);
        }

        public bool StopRemote()
        {
            var client = CheckConnection();
            // Unlike the other control calls, StopRemote yields a bool. It is taken from
            // CallService and returned to the caller unchanged.
            var result = CallService(client, () => client.StopRemote(), new StackFrame().GetMethod().Name);
            return result;
        }

        public void SubscribeEvent(int sessionId, AcquisitionControllerEventType eventType)
        {
            // sessionId and eventType are passed straight through. The wrapper keeps no record of
            // subscriptions, so removing one goes only through UnsubscribeEvent with its own
            // arguments.
            var client = CheckConnection();
            CallService(
                client,
                () => client.SubscribeEvent(sessionId, eventType),
                new StackFrame().GetMethod().Name);
        }

        public void UnsubscribeEvent(int sessionId, AcquisitionControllerEventType eventType)
        {
            var client = CheckConnection();
            // Mirrors SubscribeEvent with the same argument order: session first, event type
            // second.
            CallService(
                client,
                () => client.UnsubscribeEvent(sessionId, eventType),
                new StackFrame().GetMethod().Name);
        }

        public TestResultData[] Initialize()
        {
            var client = CheckConnection();
            // The TestResultData array is returned as CallService supplies it, with no check here
            // for null or for being empty. Callers that loop over it need to handle both.
            var result = CallService(client, () => client.Initialize(), new StackFrame().GetMethod().Name);
            return result;
        }

        public bool GetEnhancedDepthMode()
        {
            var client = CheckConnection();
            var result = CallService(client, () => client.GetEnhancedDepthMode(), new StackFrame().GetMethod().Name);
            return result;
        }

        public void SetImageSettings(ImageSettingsInstanceId imageSettingsInstanceId, ImageSettingsData imageSettingsData)
        {
            var client = CheckConnection();
            CallService(client, () => client.SetImageSettings(imageSettingsInstanceId, imageSettingsData), new StackFrame().GetMethod().Name);
        }

        public Eye GetEye()
        {
            var client = CheckConnection();
            var result = CallService(client, () => client.GetEye(), new StackFrame().GetMethod().Name);
            return result;
        }

        public void SetEye(Eye eye)
        {
            var client = CheckConnection();
            CallService(client, () => client.SetEye(eye), new StackFrame().GetMethod().Name);
        }

        public ImageSettingsData GetFundusImageSettings()
        {
            var client = CheckConnection();
            // Image settings are fetched per call and not cached. A value read earlier can
            // therefore differ from a later read after SetImageSettings or any other change.
            var result = CallService(client, () => client.GetFundusImageSettings(), new StackFrame().GetMethod().Name);
            return result;
        }

        public bool GetIsAcquiring()
        {
            var client = CheckConnection();
            // Every getter follows one shape. The lambda returns the client's value, CallService
            // passes it back, and the wrapper returns it without caching, so two GetIsAcquiring
            // calls in a row each go through CheckConnection and CallService again.
            var result = CallService(client, () => client.GetIsAcquiring(), new StackFrame().GetMethod().Name);
            return result;
        }

        public bool GetIsCameraControllerNull()
        {
            var client = CheckConnection();
            var result = CallService(client, () => client.GetIsCameraControllerNull(), new StackFrame().GetMethod().Name);
            return result;
        }

        public bool GetIsDiagnosticsEnabled()
        {
            var client = CheckConnection();
            var result = CallService(client, () => client.GetIsDiagnosticsEnabled(), new StackFrame().GetMethod().Name);
            return result;
        }

        public bool GetIsScanning()
        {
            var client = CheckConnection();
            var result = CallService(client, () => client.GetIsScanning(), new StackFrame().GetMethod().Name);
            return result;
        }

        public ImageSettingsData GetLoReFoImageSettings()
        {
            var client = CheckConnection();
            var result = CallService(client, () => client.GetLoReFoImageSettings(), new StackFrame().GetMethod().Name);
            return result;
        }

        public LoReFoScanType GetLoReFoMode()
        {
            var client = CheckConnection();
            // The returned LoReFoScanType is passed back without being checked against the defined
            // values, matching how SetLoReFoMode forwards its argument.
            var result = CallService(client, () => client.GetLoReFoMode(), new StackFrame().GetMethod().Name);
            return result;
        }

        public OctEngineConfigurationData GetOctConfiguration()
        {
            var client = CheckConnection();
            var result = CallService(client, () => client.GetOctConfiguration(), new StackFrame().GetMethod().Name);
            return result;
        }

        public ImageSettingsData GetOctImageSettings()
        {
            var client = CheckConnection();
            var result = CallService(client, () => client.GetOctImageSettings(), new StackFrame().GetMethod().Name);
            return result;
        }

        public ScanPatternSettingsData GetScanPatternSettings()
        {
            var client = CheckConnection();
            // The settings object reference comes back exactly as the client produced it, null
            // included.
            var result = CallService(client, () => client.GetScanPatternSettings(), new StackFrame().GetMethod().Name);
            return result;
        }

        public PatternType GetScanType()
        {
            var client = CheckConnection();
            var result = CallService(client, () => client.GetScanType(), new StackFrame().GetMethod().Name);
            return result;
        }

        public bool GetShowColor()
        {
            var client = CheckConnection();
            var result = CallService(client, () => client.GetShowColor(), new StackFrame().GetMethod().Name);
            return result;
        }

        public void SetShowColor(bool showColor)
        {
            var client = CheckConnection();
            CallService(client, () => client.SetShowColor(showColor), new StackFrame().GetMethod().Name);
        }

        public float? GetFixationFOVScaleX()
        {
            var client = CheckConnection();
            // The result is a float?. A null from the service is returned as null, and the wrapper
            // supplies no default scale in its place.
            var result = CallService(client, () => client.GetFixationFOVScaleX(), new StackFrame().GetMethod().Name);
            return result;
        }

        public float? GetFixationFOVScaleY()
        {
            var client = CheckConnection();
            var result = CallService(client, () => client.GetFixationFOVScaleY(), new StackFrame().GetMethod().Name);
            return result;
        }

        public ScanDefinitionData GetScanDefinition()
        {
            var client = CheckConnection();
            // The scan definition is returned as the client produced it, with no copy or
            // validation.
            var result = CallService(client, () => client.GetScanDefinition(), new StackFrame().GetMethod().Name);
            return result;
        }

        public string GetAssemblyVersion()
        {
            var client = CheckConnection();
            var result = CallService(client, () => client.GetAssemblyVersion(), new StackFrame().GetMethod().Name);
            return result;
        }

        public void AutoFundusBrightnessContrast()
        {
            var client = CheckConnection();
            CallService(client, () => client.AutoFundusBrightnessContrast(), new StackFrame().GetMethod().Name);
        }

        public TupleDoubleData AutoFundusBrightnessContrastExtended(byte[] imageData)
        {
            var client = CheckConnection();
            // The byte array reference is captured as is; the wrapper neither copies it nor checks
            // its length. The returned TupleDoubleData is passed back unchanged.
            var result = CallService(client, () => client.AutoFundusBrightnessContrastExtended(imageData), new StackFrame().GetMethod().Name);
            return result;
        }

        public AcquisitionData GetAcquisitionData()
        {
            // This is the only member that never contacts the service. It throws
            // NotSupportedException at once, without calling CheckConnection, so even callers
            // holding the object as IAcquisitionControllerService get an exception instead of
            // data.
            throw new NotSupportedException();
        }

        public RepeatScanSettingsData GetRepeatScanSettings()
        {
            var client = CheckConnection();
            var result = CallService(client, () => client.GetRepeatScanSettings(), new StackFrame().GetMethod().Name);
            return result;
        }

        public void SetRepeatScan(RepeatScanSettingsData repeatScanSettingsData)
        {
            var client = CheckConnection();
            // The settings object is forwarded as received, and nothing here relates it to the
            // ClearRepeatScan or GetRepeatScanSettings calls.
            CallService(client, () => client.SetRepeatScan(repeatScanSettingsData), new StackFrame().GetMethod().Name);
        }

        public void CancelHDProcessing()
        {
            var client = CheckConnection();
            // Like the other void control calls, it returns as soon as CallService does, and any
            // outcome the service reports is not passed back to the caller.
            CallService(client, () => client.CancelHDProcessing(), new StackFrame().GetMethod().Name);
        }

        public void SetDisplayEveryNthBscanFrameDuringOptimization(int sessionId, int displayEveryNthBscanFrameDuringOptimization)
        {
            var client = CheckConnection();
            // sessionId comes first and the frame interval second. Both are int, so the compiler
            // would not catch them being swapped inside the lambda. No check is made here that the
            // interval is positive.
            CallService(client, () => client.SetDisplayEveryNthBscanFrameDuringOptimization(sessionId, displayEveryNthBscanFrameDuringOptimization), new StackFrame().GetMethod().Name);
        }

        public ExceptionData GetFirmwareCommunicationException()
        {
            var client = CheckConnection();
            // The exception data comes back as a plain data object. It is returned to the caller,
            // not thrown.
            var result = CallService(client, () => client.GetFirmwareCommunicationException(), new StackFrame().GetMethod().Name);
            return result;
        }

        public void ConfigureOct(bool opticalEnhancedDepth, double dispersionCoefficient2OpticalDelta, double axialScaleFactor,
            double opticalScaleX, double opticalScaleY, int deltaZReferenceArmPosition)
        {
            var client = CheckConnection();
            // Six values are forwarded by position in declared order. Four of them are double
            // (dispersionCoefficient2OpticalDelta, axialScaleFactor, opticalScaleX and
            // opticalScaleY), so a reordering inside this lambda would still compile.
            // ConfigureOctOpticalScales, ConfigureOctReconstruction and
            // ConfigureOctDeltaZReferenceArmPosition below each forward a subset of these same
            // values.
            CallService(client, () => client.ConfigureOct(opticalEnhancedDepth, dispersionCoefficient2OpticalDelta, axialScaleFactor,
                opticalScaleX, opticalScaleY, deltaZReferenceArmPosition), new StackFrame().GetMethod().Name);
        }

        public void ConfigureOctDeltaZReferenceArmPosition(int deltaZReferenceArmPosition)
        {
            var client = CheckConnection();
            // Sends only the reference-arm delta, the last argument of ConfigureOct, as a single
            // int.
            CallService(client, () => client.ConfigureOctDeltaZReferenceArmPosition(deltaZReferenceArmPosition), new StackFrame().GetMethod().Name);
        }

        public void ConfigureOctOpticalScales(double opticalScaleX, double opticalScaleY)
        {
            var client = CheckConnection();
            // opticalScaleX and opticalScaleY are both double and keep the same relative order
            // they have in ConfigureOct.
            CallService(client, () => client.ConfigureOctOpticalScales(opticalScaleX, opticalScaleY), new StackFrame().GetMethod().Name);
        }

        public void ConfigureOctReconstruction(bool opticalEnhancedDepth, double dispersionCoefficient2OpticalDelta, double axialScaleFactor)
        {
            var client = CheckConnection();
            // Forwards the first three ConfigureOct values in the same order: a bool followed by
            // two doubles.
            CallService(client, () => client.ConfigureOctReconstruction(opticalEnhancedDepth, dispersionCoefficient2OpticalDelta, axialScaleFactor), new StackFrame().GetMethod().Name);
        }

        public double GEtDispersionCoefficient2OpticalDelta()
        {
            var client = CheckConnection();
            // The member name, with its capital E, has to match the contract exactly because this
            // class implements the interface by name. The stack frame also reports it to
            // CallService with that spelling.
            var result = CallService(client, () => client.GEtDispersionCoefficient2OpticalDelta(), new StackFrame().GetMethod().Name);
            return result;
        }

        public double GetAxialScaleFactor()
        {
            var client = CheckConnection();
            var result = CallService(client, () => client.GetAxialScaleFactor(), new StackFrame().GetMethod().Name);
            return result;
        }

        public PatternType GetCurrentAcquisitionPattern()
        {
            var client = CheckConnection();
            var result = CallService(client, () => client.GetCurrentAcquisitionPattern(), new StackFrame().GetMethod().Name);
            return result;
        }

        public AlignmentPatternType GetCurrentAlignmentPattern()
        {
            var client = CheckConnection();
            var result = CallService(client, () => client.GetCurrentAlignmentPattern(), new StackFrame().GetMethod().Name);
            return result;
        }

        public int GetDeltaZReferenceArmPosition()
        {
            var client = CheckConnection();
            var result = CallService(client, () => client.GetDeltaZReferenceArmPosition(), new StackFrame().GetMethod().Name);
            return result;
        }

        public double GetDispersionCoefficient1()
        {
            var client = CheckConnection();
            var result = CallService(client, () => client.GetDispersionCoefficient1(), new StackFrame().GetMethod().Name);
            return result;
        }

        public double GetDispersionCoefficient2()
        {
            var client = CheckConnection();
            var result = CallService(client, () => client.GetDispersionCoefficient2(), new StackFrame().GetMethod().Name);
            return result;
        }

        public int GetEnhancedDepthZOffset()
        {
            var client = CheckConnection();
            var result = CallService(client, () => client.GetEnhancedDepthZOffset(), new StackFrame().GetMethod().Name);
            return result;
        }

        public string GetFirmwareSelfTestError()
        {
            var client = CheckConnection();
            // The error text is returned as it arrives, null or empty included; this class gives
            // neither case any meaning.
            var result = CallService(client, () => client.GetFirmwareSelfTestError(), new StackFrame().GetMethod().Name);
            return result;
        }

        public string GetFirmwareSelfTestWarning()
        {
            var client = CheckConnection();
            var result = CallService(client, () => client.GetFirmwareSelfTestWarning(), new StackFrame().GetMethod().Name);
            return result;
        }

        public bool GetIsSpotlightMode()
        {
            var client = CheckConnection();
            var result = CallService(client, () => client.GetIsSpotlightMode(), new StackFrame().GetMethod().Name);
            return result;
        }

        public double GetOpticalScaleX()
        {
            var client = CheckConnection();
            var result = CallService(client, () => client.GetOpticalScaleX(), new StackFrame().GetMethod().Name);
            return result;
        }

        public double GetOpticalScaleY()
        {
            var client = CheckConnection();
            var result = CallService(client, () => client.GetOpticalScaleY(), new StackFrame().GetMethod().Name);
            return result;
        }

        public double GetPatternAngle()
        {
            var client = CheckConnection();
            var result = CallService(client, () => client.GetPatternAngle(), new StackFrame().GetMethod().Name);
            return result;
        }

        public double GetPatternXScaleAcquisition()
        {
            var client = CheckConnection();
            // X and Y scales for acquisition and alignment are read by separate calls, each
            // through CheckConnection and CallService. Nothing here ties two reads to the same
            // moment.
            var result = CallService(client, () => client.GetPatternXScaleAcquisition(), new StackFrame().GetMethod().Name);
            return result;
        }

        public double GetPatternXScaleAlignment()
        {
            var client = CheckConnection();
            var result = CallService(client, () => client.GetPatternXScaleAlignment(), new StackFrame().GetMethod().Name);
            return result;
        }

        public double GetPatternYScaleAcquisition()
        {
            var client = CheckConnection();
            var result = CallService(client, () => client.GetPatternYScaleAcquisition(), new StackFrame().GetMethod().Name);
            return result;
        }

        public double GetPatternYScaleAlignment()
        {
            var client = CheckConnection();
            var result = CallService(client, () => client.GetPatternYScaleAlignment(), new StackFrame().GetMethod().Name);
            return result;
        }

        public double GetSpecifiedPatternHeightMm()
        {
            var client = CheckConnection();
            var result = CallService(client, () => client.GetSpecifiedPatternHeightMm(), new StackFrame().GetMethod().Name);
            return result;
        }

        public double GetSpecifiedPatternWidthMm()
        {
            var client = CheckConnection();
            var result = CallService(client, () => client.GetSpecifiedPatternWidthMm(), new StackFrame().GetMethod().Name);
            return result;
        }

        public long GetTimeToApplyScanPatternSettings()
        {
            var client = CheckConnection();
            // The long result is returned unchanged; nothing here converts or interprets its unit.
            var result = CallService(client, () => client.GetTimeToApplyScanPatternSettings(), new StackFrame().GetMethod().Name);
            return result;
        }

        public bool GetUsingEnhancedDepth()
        {
            var client = CheckConnection();
            var result = CallService(client, () => client.GetUsingEnhancedDepth(), new StackFrame().GetMethod().Name);
            return result;
        }

        public void ReLoadAlignmentPattern(bool suppressEventNotification = false)
        {
            var client = CheckConnection();
            // The default of false applies only when the caller's reference is typed as this
            // class. C# takes default argument values from the static type at the call site, so a
            // call through the interface uses the interface's own default. In both cases the
            // lambda forwards an explicit value.
            CallService(client, () => client.ReLoadAlignmentPattern(suppressEventNotification), new StackFrame().GetMethod().Name);
        }

        public void SetAcquisitionType(PatternType acquisitionType)
        {
            var client = CheckConnection();
            CallService(client, () => client.SetAcquisitionType(acquisitionType), new StackFrame().GetMethod().Name);
        }

        public void SetAlignmentAndAcquisitionTypeWithPattern(AlignmentPatternType alignmentType, LoReFoScanType loReFoMode,
            PatternType acquisitionType)
        {
            var client = CheckConnection();
            // The three arguments are distinct enum types, so putting them in the wrong order
            // inside the lambda would not compile.
            CallService(client, () => client.SetAlignmentAndAcquisitionTypeWithPattern(alignmentType, loReFoMode, acquisitionType), new StackFrame().GetMethod().Name);
        }

        public void SetAlignmentAndAcquisitionType(AlignmentPatternType alignmentType, LoReFoScanType loReFoMode, PatternType acquisitionType,
            double widthMm, double heightMm, double angle)
        {
            var client = CheckConnection();
            // The three enums cannot be mixed up, but widthMm, heightMm and angle are all double,
            // so those three could be swapped unnoticed. Their order here matches the parameter
            // list.
            CallService(client, () => client.SetAlignmentAndAcquisitionType(alignmentType, loReFoMode, acquisitionType, widthMm, heightMm, angle), new StackFrame().GetMethod().Name);
        }

        public void SetAlignmentType(AlignmentPatternType alignmentPattern, LoReFoScanType loReFoMode)
        {
            var client = CheckConnection();
            CallService(client, () => client.SetAlignmentType(alignmentPattern, loReFoMode), new StackFrame().GetMethod().Name);
        }

        public void SetMeshScanPatternSettingsAndApplyToTables(double length, double spacing, int rotation)
        {
            var client = CheckConnection();
            // length and spacing are both double and rotation is an int, sent in that order. No
            // mesh flag is passed here, unlike SetScanPatternSettingsAndApplyToTables below.
            CallService(client, () => client.SetMeshScanPatternSettingsAndApplyToTables(length, spacing, rotation), new StackFrame().GetMethod().Name);
        }

        public void SetPatternScale(double xScale, double yScale)
        {
            var client = CheckConnection();
            CallService(client, () => client.SetPatternScale(xScale, yScale), new StackFrame().GetMethod().Name);
        }

        public void SetPatternScaleAndAngle(double xScale, double yScale, double angle)
        {
            var client = CheckConnection();
            CallService(client, () => client.SetPatternScaleAndAngle(xScale, yScale, angle), new StackFrame().GetMethod().Name);
        }

        public void SetPatternWidthAndHeightMm(double widthMm, double heightMm)
        {
            var client = CheckConnection();
            // Width comes before height, and both are double; the wrapper forwards them in that
            // order without checking either for range.
            CallService(client, () => client.SetPatternWidthAndHeightMm(widthMm, heightMm), new StackFrame().GetMethod().Name);
        }

        public void SetPatternWidthHeightMmAndAngle(double widthMm, double heightMm, double angle)
        {
            var client = CheckConnection();
            CallService(client, () => client.SetPatternWidthHeightMmAndAngle(widthMm, heightMm, angle), new StackFrame().GetMethod().Name);
        }

        public void SetPatternWidthMmAndAngle(double widthMm, double angle)
        {
            var client = CheckConnection();
            // Forwards width and angle only, with no height; both are double and keep this order.
            CallService(client, () => client.SetPatternWidthMmAndAngle(widthMm, angle), new StackFrame().GetMethod().Name);
        }

        public void SetScanPatternSettingsAndApplyToTables(double length, double spacing, int rotation, bool isMeshPattern = false)
        {
            var client = CheckConnection();
            // isMeshPattern defaults to false under the same call-site rule described for
            // ReLoadAlignmentPattern. The flag is always forwarded explicitly.
            CallService(client, () => client.SetScanPatternSettingsAndApplyToTables(length, spacing, rotation, isMeshPattern), new StackFrame().GetMethod().Name);
        }

        public void SetScanType(PatternType scanType, bool enhancedDepthOnlyChange = false)
        {
            var client = CheckConnection();
            // enhancedDepthOnlyChange follows the same pattern: it defaults to false on this class
            // and is always sent explicitly.
            CallService(client, () => client.SetScanType(scanType, enhancedDepthOnlyChange), new StackFrame().GetMethod().Name);
        }

        public IScanPatternProperties GetScanPatternPropertiesAcquisition()
        {
            var client = CheckConnection();
            // The result is typed as an interface. The wrapper neither knows nor changes which
            // concrete object the client supplies.
            var result = CallService(client, () => client.GetScanPatternPropertiesAcquisition(), new StackFrame().GetMethod().Name);
            return result;
        }

        public IScanSettings GetScanSettingsAcquisition()
        {
            var client = CheckConnection();
            var result = CallService(client, () => client.GetScanSettingsAcquisition(), new StackFrame().GetMethod().Name);
            return result;
        }

        public IOCTScannerSettings GetScannerSettings()
        {
            var client = CheckConnection();
            var result = CallService(client, () => client.GetScannerSettings(), new StackFrame().GetMethod().Name);
            return result;
        }

        public void SetIsSpotlightMode(bool value)
        {
            var client = CheckConnection();
            // Pairs with GetIsSpotlightMode above. The setter sends value and returns nothing, so
            // reading the mode back takes a separate call.
            CallService(client, () => client.SetIsSpotlightMode(value), new StackFrame().GetMethod().Name);
        }
    }
}
