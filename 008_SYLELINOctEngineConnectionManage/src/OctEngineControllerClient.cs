/*
 * Wraps a remote acquisition engine, reached through the proxy wrappers of a ClientSession, as one
 * local controller object for the diagnostics, acquisition and hardware controller interfaces.
 * Most members forward to AcquisitionControllerProxyWrapper on each call. Devices, motors,
 * operations and image settings are held as client wrappers built by InitialzieInstances. For each
 * event, the remote subscription is made when the local delegate gains its first handler and
 * dropped when it loses its last one. OnInstanceEvent converts incoming records and raises the
 * matching local event. The _isInitialized flag links the lifecycle: the constructor sets it,
 * Dispose clears it and empties the indexes, and Initialize rebuilds when it finds it cleared.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Threading;
using SYLELIN.OctEngine.Core;
using SYLELIN.OctEngine.Core.OctSystem;
using SYLELIN.OctEngine.Wcf.Data;
using SYLELIN.OctEngine.Core.Controllers;
using SYLELIN.OctEngine.Core.Devices;
using SYLELIN.OctEngine.Core.Diagnostics;
using SYLELIN.OctEngine.Core.Operations;
using System.Linq;

namespace SYLELIN.OctEngine.ConnectionManager
{
    /// <summary>
    /// The base class is given InstanceType.Controller, and InstanceId reports 0.
    /// IOctHardwareController.Stop is implemented explicitly, so it can return the remote result
    /// while the public Stop returns nothing and keeps a local stopped flag.
    /// </summary>
    public class OctEngineControllerClient : BaseClientInstance, IDiagnosticsController, IAcquisitionController, IOctHardwareController
    {
        /// <summary>
        /// Each member is a single distinct bit, so [Flags] lets values be combined with bitwise OR
        /// and tested with HasFlag; for example GET_CONTEXT | SET_CONTEXT gives 0x0008 | 0x0010 =
        /// 0x0018.
        /// </summary>
        [Flags]
        public enum ThreadAccess : int
        {
            TERMINATE = (0x0001),
            SUSPEND_RESUME = (0x0002),
            GET_CONTEXT = (0x0008),
            SET_CONTEXT = (0x0010),
            SET_INFORMATION = (0x0020),
            QUERY_INFORMATION = (0x0040),
            SET_THREAD_TOKEN = (0x0080),
            IMPERSONATE = (0x0100),
            DIRECT_IMPERSONATION = (0x0200)
        }

        /// <summary>
        /// InitialzieInstances sets this to true and Dispose sets it back to false. While it is
        /// false, OnInstanceEvent drops incoming records and the guarded getters return null, false
        /// or a default value without calling the server. Initialize also reads it to decide
        /// whether the session must be restarted.
        /// </summary>
        private bool _isInitialized;

        /// <summary>
        /// Kept for the object's lifetime so that InitialzieInstances can send the same
        /// configuration path again to a new session after Initialize restarts it.
        /// </summary>
        private string _pathOctEngineConfiguration;

        /// <summary>
        /// InitializeOperations fills this with Dictionary.Add, which throws on a duplicate key, so
        /// the index must be empty before InitialzieInstances runs again; Dispose clears it for
        /// that reason. The operation getters read from it by key.
        /// </summary>
        private Dictionary<OperationInstanceId, OperationClient> _operationIndex = new Dictionary<OperationInstanceId, OperationClient>();
        /// <summary>
        /// Holds the same MotorClient objects as _motors, keyed by the server-side instance id
        /// instead of by motor type; InitializeMotor adds to both dictionaries together.
        /// </summary>
        private Dictionary<MotorInstanceId, MotorClient> _motorIndex = new Dictionary<MotorInstanceId, MotorClient>();
        /// <summary>
        /// Exposed through Motors and used by OnInstanceEvent to find the motor that sent a motor
        /// event. An indexer read for a type that InitializeMotors did not add throws
        /// KeyNotFoundException.
        /// </summary>
        private Dictionary<MotorType, IMotor> _motors = new Dictionary<MotorType, IMotor>();

        /// <summary>
        /// Built lazily by the AcquisitionData getter for remote instance 0, and set back to null
        /// whenever the server reports that instance as null, so the next non-null period gets a
        /// new wrapper.
        /// </summary>
        private AcquisitionDataClient _acquisitionData;

        /// <summary>
        /// Created on the first OctConfiguration read and then refreshed in place with UpdateData,
        /// so callers keep getting the same object with current data.
        /// </summary>
        private OctEngineConfigurationRemote _octConfiguration;
        /// <summary>
        /// The three image settings wrappers are disposed and recreated on each InitialzieInstances
        /// run, and are disposed and nulled by Dispose.
        /// </summary>
        private ImageSettingsClient _fundusImageSettings;
        private ImageSettingsClient _octImageSettings;
        private ImageSettingsClient _loReFoImageSettings;

        private ChinrestClient _chinrest;
        private FixationDeviceClient _fixationDevice;
        private IrisIlluminationClient _irisIllumination;

        private CameraControllerClient _cameraController;
        private FirmwareControllerClient _firmwareController;

        private ZTrackingControllerClient _zTrackingControllerClient;

        /// <summary>
        /// Backing delegates for the two external fundus event types that OnInstanceEvent raises in
        /// the same way as the other events.
        /// </summary>
        private event EventHandler<Core.Devices.AcquiredImageEventArgs> _externalFundusFrameCompleteEvent;
        private event EventHandler<EventArgs> _useExternalFundusImageValueChangedEvent;

        /// <summary>
        /// The path is stored before InitialzieInstances runs because that method sends it to the
        /// session. The object is therefore initialized once construction ends, and a first
        /// Initialize() call skips the session restart.
        /// </summary>
        internal OctEngineControllerClient(ClientSession clientSession, string pathOctEngineConfiguration)
            : base(clientSession, InstanceType.Controller)
        {
            _pathOctEngineConfiguration = pathOctEngineConfiguration;

            InitialzieInstances();
        }

        #region Event Dispatcher

        /// <summary>
        /// The base class delivers each remote event record here. The numeric EventType is cast to
        /// AcquisitionControllerEventType. Each case then reads the payload member that fits its
        /// type (frame, exception status, diagnostics, motor position, location or plain data),
        /// converts it to Core event args, and raises the local delegate if it has handlers.
        /// Handlers run on the thread that calls this method.
        /// </summary>
        protected override void OnInstanceEvent(EventRecord eventRecord)
        {
            // After Dispose the indexes are empty, so records that still arrive are dropped here
            // instead of being dispatched to cleared state.
            if (!_isInitialized)
            {
                return;
            }

            AcquisitionControllerEventType eventType = (AcquisitionControllerEventType)eventRecord.EventType;

            switch (eventType)
            {
                case AcquisitionControllerEventType.AcquireComplete:
                    // ExceptionData is optional, so acException stays null for a completion
                    // without an error. Status is cast straight to AcquireCompleteStatus.
                    var acData = eventRecord.ExceptionStatusEventDataArgs;
                    Exception acException = null;
                    if (acData.ExceptionData != null)
                    {
                        acException = acData.ExceptionData.ToException();
                    }
                    AcquireCompleteEventArgs acCompleteArgs = new AcquireCompleteEventArgs((AcquireCompleteStatus)acData.Status, acException);
                    if (_acquireCompleteEvent != null)
                    {
                        _acquireCompleteEvent(this, acCompleteArgs);
                    }
                    // This runs after the handlers have returned, so objects they still reference
                    // survive. It forces a full blocking collection of all generations and waits
                    // for pending finalizers. The case ends in return rather than break, which
                    // makes the collection the last step before leaving the method.
                    GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced);
                    GC.WaitForPendingFinalizers();
                    return;
                case AcquisitionControllerEventType.FundusFrameComplete:
                    var ffData = eventRecord.FrameEventDataArgs;
                    // Fundus, OCT, external fundus and LoReFo frames all build
                    // AcquiredImageEventArgs the same way, from the converted FrameData and the
                    // record's timestamp. The conversion happens even when no handler is attached.
                    var ffArgs = new Core.Devices.AcquiredImageEventArgs(ffData.FrameData.ToFrameData(), ffData.Timestamp);
                    if (_fundusFrameCompleteEvent != null)
                    {
                        _fundusFrameCompleteEvent(this, ffArgs);
                    }
                    break;
                case AcquisitionControllerEventType.OctFrameComplete:
                    var ofData = eventRecord.FrameEventDataArgs;
                    var ofArgs = new Core.Devices.AcquiredImageEventArgs(ofData.FrameData.ToFrameData(), ofData.Timestamp);
                    if (_octFrameCompleteEvent != null)
                    {
                        _octFrameCompleteEvent(this, ofArgs);
                    }
                    break;
                case AcquisitionControllerEventType.DiagnosticsFailure:
                    // Failures and warnings share the diagnostics payload and the same
                    // ToDiagnosticsEventArgs conversion, and differ only in which delegate is
                    // raised.
                    var dfData = eventRecord.DiagnosticsEventDataArgs;
                    if (_diagnosticsFailureEvent != null)
                    {
                        _diagnosticsFailureEvent(this, dfData.ToDiagnosticsEventArgs());
                    }
                    break;
                case AcquisitionControllerEventType.DiagnosticsWarning:
                    var dwData = eventRecord.DiagnosticsEventDataArgs;
                    if (_diagnosticsWarningEvent != null)
                    {
                        _diagnosticsWarningEvent(this, dwData.ToDiagnosticsEventArgs());
                    }
                    break;
                case AcquisitionControllerEventType.ExternalFundusFrameComplete:
                    var efData = eventRecord.FrameEventDataArgs;
                    var efArgs = new Core.Devices.AcquiredImageEventArgs(efData.FrameData.ToFrameData(), efData.Timestamp);
                    if (_externalFundusFrameCompleteEvent != null)
                    {
                        _externalFundusFrameCompleteEvent(this, efArgs);
                    }
                    break;
                case AcquisitionControllerEventType.FirmwareCommunicationFailure:
                    // Both firmware communication types carry no payload, so a new empty EventArgs
                    // is passed; a handler that needs details can read
                    // FirmwareCommunicationException.
                    if (_firmwareCommunicationFailureEvent != null)
                    {
                        _firmwareCommunicationFailureEvent(this, new EventArgs());
                    }
                    break;
                case AcquisitionControllerEventType.FirmwareCommunicationInactive:
                    if (_firmwareCommunicationInactiveEvent != null)
                    {
                        _firmwareCommunicationInactiveEvent(this, new EventArgs());
                    }
                    break;
                case AcquisitionControllerEventType.FundusAcquisitionError:
                    // Fundus and OCT acquisition errors both read the exception-status payload
                    // through ToAcquisitionErrorEventArgs. The conversion is done before the
                    // handler check.
                    var faData = eventRecord.ExceptionStatusEventDataArgs;
                    var faArgs = faData.ToAcquisitionErrorEventArgs();
                    if (_fundusAcquisitionErrorEvent != null)
                    {
                        _fundusAcquisitionErrorEvent(this, faArgs);
                    }
                    break;
                case AcquisitionControllerEventType.HighDefinitionProcessingComplete:
                    var hdData = eventRecord.ExceptionStatusEventDataArgs;
                    var hdArgs = hdData.ToProcessingCompleteEventArgs();
                    if (_highDefinitionProcessingCompleteEvent != null)
                    {
                        _highDefinitionProcessingCompleteEvent(this, hdArgs);
                    }
                    break;
                case AcquisitionControllerEventType.LoReFoFrameComplete:
                    var lfData = eventRecord.FrameEventDataArgs;
                    var lfArgs = new Core.Devices.AcquiredImageEventArgs(lfData.FrameData.ToFrameData(), lfData.Timestamp);
                    if (_loReFoFrameCompleteEvent != null)
                    {
                        _loReFoFrameCompleteEvent(this, lfArgs);
                    }
                    break;
                case AcquisitionControllerEventType.LoReFoModeChanged:
                    // No payload is passed; a handler reads LoReFoMode to learn the new mode.
                    if (_loReFoModeChangedEvent != null)
                    {
                        _loReFoModeChangedEvent(this, new EventArgs());
                    }
                    break;
                case AcquisitionControllerEventType.MotorPositionChanged:
                    var mpData = eventRecord.MotorPositionEventDataArgs;
                    // The motor is looked up before the handler check and is then used as the
                    // event sender instead of this controller. If the reported MotorType is not in
                    // Motors, the lookup throws KeyNotFoundException whether or not a handler is
                    // attached.
                    var motor1 = Motors[mpData.MotorType];
                    var mpArgs = new Core.Devices.MotorPositionEventArgs(mpData.Position);
                    if (_motorPositionChangedEvent != null)
                    {
                        _motorPositionChangedEvent(motor1, mpArgs);
                    }
                    break;
                case AcquisitionControllerEventType.OctAcquisitionError:
                    var oaData = eventRecord.ExceptionStatusEventDataArgs;
                    var oaArgs = oaData.ToAcquisitionErrorEventArgs();
                    if (_octAcquisitionErrorEvent != null)
                    {
                        _octAcquisitionErrorEvent(this, oaArgs);
                    }
                    break;
                case AcquisitionControllerEventType.ScanningComplete:
                    var scData = eventRecord.ExceptionStatusEventDataArgs;
                    // The delegate has the plain EventHandler signature, so the args produced by
                    // ToAcquireCompleteEventArgs reach handlers typed as EventArgs.
                    var scArgs = scData.ToAcquireCompleteEventArgs();
                    if (_scanningCompleteEvent != null)
                    {
                        _scanningCompleteEvent(this, scArgs);
                    }
                    break;
                case AcquisitionControllerEventType.ScanPatternOffsetChanged:
                    var opData = eventRecord.LocationEventDataArgs;
                    // The location payload becomes LocationEventArgs through ToLocationEventArgs
                    // and is passed on with this controller as the sender.
                    var opArgs = opData.ToLocationEventArgs();
                    if (_scanPatternOffsetChangedEvent != null)
                    {
                        _scanPatternOffsetChangedEvent(this, opArgs);
                    }
                    break;
                case AcquisitionControllerEventType.ScanPatternSettingsChanged:
                    if (_scanPatternSettingsChangedEvent != null)
                    {
                        _scanPatternSettingsChangedEvent(this, new EventArgs());
                    }
                    break;
                case AcquisitionControllerEventType.ShowColorChanged:
                    if (_showColorChangedEvent != null)
                    {
                        _showColorChangedEvent(this, new EventArgs());
                    }
                    break;
                case AcquisitionControllerEventType.MotorMoveComplete:
                    var mcData = eventRecord.ExceptionStatusEventDataArgs;
                    var mcArgs = mcData.ToMotorMoveCompleteEventArgs();
                    // SenderId is cast directly to MotorType, so the server's sender ids must use
                    // the same numbers as MotorType. For example, a SenderId equal to the value of
                    // MotorType.FocusMotor makes the handler receive _motors[MotorType.FocusMotor]
                    // as its sender.
                    var motor2 = Motors[(MotorType)mcData.SenderId];
                    if (_motorMoveCompleteEvent != null)
                    {
                        _motorMoveCompleteEvent(motor2, mcArgs);
                    }
                    break;
                case AcquisitionControllerEventType.RepeatScanSettingsChanged:
                    if (_repeatScanSettingsChangedEvent != null)
                    {
                        _repeatScanSettingsChangedEvent(this, new EventArgs());
                    }
                    break;
                case AcquisitionControllerEventType.ScanTypeChanged:
                    // The data payload becomes DataEventArgs through ToDataEventArgs. In this case
                    // the conversion happens even when no handler is attached.
                    var stData = eventRecord.DataEventDataArgs;
                    var stArgs = stData.ToDataEventArgs();
                    if (_scanTypeChangedEvent != null)
                    {
                        _scanTypeChangedEvent(this, stArgs);
                    }
                    break;
                case AcquisitionControllerEventType.AlignmentTypeChanged:
                    if (_alignmentTypeChangedEvent != null)
                    {
                        // Here the payload is converted only when a handler is attached. The next
                        // case can reuse the names atData and atArgs because each pair lives in
                        // its own if-block scope.
                        var atData = eventRecord.DataEventDataArgs;
                        var atArgs = atData.ToDataEventArgs();
                        _alignmentTypeChangedEvent(this, atArgs);
                    }
                    break;

                case AcquisitionControllerEventType.AcquisitionTypeChanged:
                    if (_acquisitionTypeChangedEvent != null)
                    {
                        var atData = eventRecord.DataEventDataArgs;
                        var atArgs = atData.ToDataEventArgs();
                        _acquisitionTypeChangedEvent(this, atArgs);
                    }
                    break;
                case AcquisitionControllerEventType.UseExternalFundusImageValueChanged:
                    if (_useExternalFundusImageValueChangedEvent != null)
                    {
                        _useExternalFundusImageValueChangedEvent(this, new EventArgs());
                    }
                    break;
                default:
                    // A type with no case is reported through Helpers.NotImplemented, using the
                    // method name taken from a new StackFrame, and then a NotImplementedException
                    // is thrown to the caller of this method. A new event type therefore needs its
                    // own case here.
                    Helpers.NotImplemented(this, new StackFrame().GetMethod().Name);
                    throw new NotImplementedException();
            }

        }

        #endregion

        #region ClientInstance

        internal override int InstanceId
        {
            // The controller is addressed as instance 0, the same id that the AcquisitionData
            // getter passes for the remote acquisition data.
            get { return 0; }
        }

        #endregion

        #region IAcquisitionController

        /// <summary>
        /// No initialization check is made. Before forwarding the request, it writes separator
        /// lines and the large-data depot's inventory to the depot log, so each acquisition request
        /// in the log is paired with the depot contents at that moment.
        /// </summary>
        public void Acquire()
        {
            this.ClientSession.LargeDataDeliveryDepot.WriteToLog("Acquire");
            this.ClientSession.LargeDataDeliveryDepot.WriteToLog("-------");
            this.ClientSession.LargeDataDeliveryDepot.WriteInventoryToLog();
            this.ClientSession.LargeDataDeliveryDepot.WriteToLog("-------");

            this.ClientSession.AcquisitionControllerProxyWrapper.Acquire();
        }

        private event EventHandler<AcquireCompleteEventArgs> _acquireCompleteEvent;
        /// <summary>
        /// Remote delivery follows the local handler count. The first add subscribes the session
        /// for this event type, and removing the last handler unsubscribes it. Example: adding A
        /// calls SubscribeEvent; adding B makes no remote call; removing A makes no call; removing
        /// B calls UnsubscribeEvent; removing B again makes no call, because the delegate was
        /// already null.
        /// </summary>
        public event EventHandler<AcquireCompleteEventArgs> AcquireComplete
        {
            add
            {
                // The remote subscription is made before the handler is stored, so a record that
                // arrives right away finds the delegate still empty and raises nothing.
                if (_acquireCompleteEvent == null)
                {
                    this.ClientSession.AcquisitionControllerProxyWrapper.SubscribeEvent(this.ClientSession.SessionId, AcquisitionControllerEventType.AcquireComplete);
                }
                _acquireCompleteEvent += value;
            }
            remove
            {
                // Records whether any handler existed before this removal. An unsubscribe is sent
                // only on the change from some handlers to none, never for a removal on an empty
                // list.
                bool toUnsubscribeEvent = true;
                if (_acquireCompleteEvent == null)
                {
                    toUnsubscribeEvent = false;
                }
                _acquireCompleteEvent -= value;
                if (_acquireCompleteEvent == null)
                {
                    if (toUnsubscribeEvent)
                    {
                        this.ClientSession.AcquisitionControllerProxyWrapper.UnsubscribeEvent(this.ClientSession.SessionId, AcquisitionControllerEventType.AcquireComplete);
                    }
                }
            }
        }

        /// <summary>
        /// The server is asked on each read whether acquisition data instance 0 exists. A null
        /// result drops the cached wrapper, and a non-null result reuses it or creates one.
        /// </summary>
        public AcquisitionData AcquisitionData
        {
            get { 
                if (!_isInitialized)
                {
                    return null;
                }
                if (this.ClientSession.AcquisitionDataProxyWrapper.IsNull(0 /*instanceId*/))
                {
                    _acquisitionData = null;
                    return null;
                } 
                else if(_acquisitionData == null)
                {
                    _acquisitionData = new AcquisitionDataClient(this.ClientSession, 0);
                    // ResetObjectState runs once, when the wrapper is created. Later reads return
                    // the same wrapper unchanged until the server reports null again.
                    _acquisitionData.ResetObjectState();
                }
                return _acquisitionData; 
                
            }
        }

        public IOperation AutoFocus
        {
            get
            {
                if (!_isInitialized)
                {
                    return null;
                }
                // Returns the OperationClient registered by InitializeOperations, so repeated
                // reads give the same object until Dispose clears the index. The AutoPolarization,
                // AutoPolarization2, AutoPolarizationDual, AutoReferenceArm and Optimize getters
                // below work the same way with their own keys.
                return _operationIndex[OperationInstanceId.AutoFocus];
            }
        }

        /// <summary>
        /// The server computes both values from the supplied image bytes. ValueX is mapped to
        /// brightness and ValueY to contrast, the reverse of the order of the out parameters.
        /// </summary>
        public void AutoFundusBrightnessContrast(byte[] imageData, out double contrast, out double brightness)
        {
            var values = this.ClientSession.AcquisitionControllerProxyWrapper.AutoFundusBrightnessContrastExtended(imageData);
            brightness = values.ValueX;
            contrast = values.ValueY;
        }

        /// <summary>
        /// The server computes and applies the adjustment itself; no values come back to the
        /// caller.
        /// </summary>
        public void AutoFundusBrightnessContrast()
        {
            this.ClientSession.AcquisitionControllerProxyWrapper.AutoFundusBrightnessContrast();
        }

        public IOperation AutoPolarization
        {
            get
            {
                if (!_isInitialized)
                {
                    return null;
                }
                return _operationIndex[OperationInstanceId.AutoPolarization];
            }
        }

        public IOperation AutoPolarization2
        {
            get
            {
                if (!_isInitialized)
                {
                    return null;
                }
                return _operationIndex[OperationInstanceId.AutoPolarization2];
            }
        }

        public IOperation AutoPolarizationDual
        {
            get
            {
                if (!_isInitialized)
                {
                    return null;
                }
                return _operationIndex[OperationInstanceId.AutoPolarizationDual];
            }
        }

        public IOperation AutoReferenceArm
        {
            get
            {
                if (!_isInitialized)
                {
                    return null;
                }
                return _operationIndex[OperationInstanceId.AutoReferenceArm];
            }
        }

        /// <summary>
        /// The chinrest wrapper is built with this controller as its first argument in
        /// InitialzieInstances, and is hidden behind the initialization check like the other device
        /// getters.
        /// </summary>
        public IChinrest Chinrest
        {
            get {
                if (!_isInitialized)
                {
                    return null;
                }
                return _chinrest; 
            }
        }

        public void ClearRepeatScan()
        {
            // The locally kept repeat-scan frames are dropped before the server call. If that call
            // throws, RepeatScanSettings no longer fills in the old images.
            ClearRepeatScanFrames();
            this.ClientSession.AcquisitionControllerProxyWrapper.ClearRepeatScan();
        }

        public ICornealLens CornealLensMotor
        {
            get 
            {
                if (!_isInitialized)
                {
                    return null;
                }
                // InitializeMotor registers a CornealLensMotorClient under MotorType.CornealLens,
                // so this cast succeeds; the as operator would yield null for any other motor
                // class.
                return Motors[MotorType.CornealLens] as ICornealLens;
            }
        }

        private event EventHandler<DiagnosticsEventArgs> _diagnosticsFailureEvent;
        /// <summary>
        /// The pattern matches AcquireComplete, bound to the DiagnosticsFailure remote event type;
        /// OnInstanceEvent raises the delegate with args built by ToDiagnosticsEventArgs.
        /// </summary>
        public event EventHandler<DiagnosticsEventArgs> DiagnosticsFailure
        {
            add
            {
                if (_diagnosticsFailureEvent == null)
                {
                    this.ClientSession.AcquisitionControllerProxyWrapper.SubscribeEvent(this.ClientSession.SessionId, AcquisitionControllerEventType.DiagnosticsFailure);
                }
                _diagnosticsFailureEvent += value;
            }
            remove
            {
                bool toUnsubscribeEvent = true;
                if (_diagnosticsFailureEvent == null)
                {
                    toUnsubscribeEvent = false;
                }
                _diagnosticsFailureEvent -= value;
                if (_diagnosticsFailureEvent == null)
                {
                    if (toUnsubscribeEvent)
                    {
                        this.ClientSession.AcquisitionControllerProxyWrapper.UnsubscribeEvent(this.ClientSession.SessionId, AcquisitionControllerEventType.DiagnosticsFailure);
                    }
                }
            }
        }

        private event EventHandler<DiagnosticsEventArgs> _diagnosticsWarningEvent;
        /// <summary>
        /// This accessor pair is bound to the DiagnosticsWarning type. It shares the
        /// subscribe-on-first and unsubscribe-on-last rule and the payload conversion of
        /// DiagnosticsFailure.
        /// </summary>
        public event EventHandler<DiagnosticsEventArgs> DiagnosticsWarning
        {
            add
            {
                if (_diagnosticsWarningEvent == null)
                {
                    this.ClientSession.AcquisitionControllerProxyWrapper.SubscribeEvent(this.ClientSession.SessionId, AcquisitionControllerEventType.DiagnosticsWarning);
                }
                _diagnosticsWarningEvent += value;
            }
            remove
            {
                bool toUnsubscribeEvent = true;
                if (_diagnosticsWarningEvent == null)
                {
                    toUnsubscribeEvent = false;
                }
                _diagnosticsWarningEvent -= value;
                if (_diagnosticsWarningEvent == null)
                {
                    if (toUnsubscribeEvent)
                    {
                        this.ClientSession.AcquisitionControllerProxyWrapper.UnsubscribeEvent(this.ClientSession.SessionId, AcquisitionControllerEventType.DiagnosticsWarning);
                    }
                }
            }
        }

        /// <summary>
        /// The flag is cleared first so that event records and guarded getters stop using the
        /// wrappers while they are torn down. The image settings are then disposed and the session
        /// closed. Finally the indexes and references are cleared, which lets a later Initialize
        /// rebuild from scratch.
        /// </summary>
        public void Dispose()
        {
            _isInitialized = false;
            if (_loReFoImageSettings != null)
            {
                _loReFoImageSettings.Dispose();
            }
            if (_fundusImageSettings != null)
            {
                _fundusImageSettings.Dispose();
            }
            if (_octImageSettings != null)
            {
                _octImageSettings.Dispose();
            }

            // The session is closed through the static OctManager before the local indexes are
            // cleared. Initialize later obtains a new session through OctManager.RestartSession.
            OctManager.CloseSession();

            // Clear instances
            _operationIndex.Clear();
            // Clearing is required, not just tidy: InitialzieInstances fills these dictionaries
            // with Add, which throws ArgumentException if Initialize re-adds keys that are still
            // present.
            _motorIndex.Clear();
            _motors.Clear();

            _acquisitionData = null;
            _octConfiguration = null;
            _fundusImageSettings = null;
            _octImageSettings = null;
            _loReFoImageSettings = null;

            _chinrest = null;
            _fixationDevice = null;
            _irisIllumination = null;

            _cameraController = null;
            _firmwareController = null;
        }

        public bool EnhancedDepthMode
        {
            get 
            {
                if (!_isInitialized)
                {
                    return false;
                }
                // The mode is read from the server on each access and is changed through
                // SetEnhancedDepthMode; it returns false before initialization.
                return this.ClientSession.AcquisitionControllerProxyWrapper.GetEnhancedDepthMode(); 
            }
        }

        public Eye Eye
        {
            get
            {
                if (!_isInitialized)
                {
                    // default(Eye) is the enum's zero value. The setter below has no
                    // initialization check and forwards the value straight away.
                    return default(Eye);
                }
                return this.ClientSession.AcquisitionControllerProxyWrapper.GetEye();
            }
            set
            {
                this.ClientSession.AcquisitionControllerProxyWrapper.SetEye(value);
            }
        }

        public Exception FirmwareCommunicationException
        {
            get 
            {
                // No initialization check is made. The server's exception data is converted on
                // each read, and the result is null when the server reports no communication
                // exception.
                var exData = this.ClientSession.AcquisitionControllerProxyWrapper.GetFirmwareCommunicationException();
                if (exData != null)
                {
                    return exData.ToException();
                }
                return null;
            }
        }

        private event EventHandler<EventArgs> _firmwareCommunicationFailureEvent;
        /// <summary>
        /// The delegate is bound to the FirmwareCommunicationFailure type and uses the same
        /// first-add and last-remove subscription rule; handlers receive empty EventArgs.
        /// </summary>
        public event EventHandler<EventArgs> FirmwareCommunicationFailure
        {
            add
            {
                if (_firmwareCommunicationFailureEvent == null)
                {
                    this.ClientSession.AcquisitionControllerProxyWrapper.SubscribeEvent(this.ClientSession.SessionId, AcquisitionControllerEventType.FirmwareCommunicationFailure);
                }
                _firmwareCommunicationFailureEvent += value;
            }
            remove
            {
                bool toUnsubscribeEvent = true;
                if (_firmwareCommunicationFailureEvent == null)
                {
                    toUnsubscribeEvent = false;
                }
                _firmwareCommunicationFailureEvent -= value;
                if (_firmwareCommunicationFailureEvent == null)
                {
                    if (toUnsubscribeEvent)
                    {
                        this.ClientSession.AcquisitionControllerProxyWrapper.UnsubscribeEvent(this.ClientSession.SessionId, AcquisitionControllerEventType.FirmwareCommunicationFailure);
                    }
                }
            }
        }

        private event EventHandler<EventArgs> _firmwareCommunicationInactiveEvent;
        /// <summary>
        /// The delegate is bound to FirmwareCommunicationInactive and works like
        /// FirmwareCommunicationFailure, including the empty EventArgs payload.
        /// </summary>
        public event EventHandler<EventArgs> FirmwareCommunicationInactive
        {
            add
            {
                if (_firmwareCommunicationInactiveEvent == null)
                {
                    this.ClientSession.AcquisitionControllerProxyWrapper.SubscribeEvent(this.ClientSession.SessionId, AcquisitionControllerEventType.FirmwareCommunicationInactive);
                }
                _firmwareCommunicationInactiveEvent += value;
            }
            remove
            {
                bool toUnsubscribeEvent = true;
                if (_firmwareCommunicationInactiveEvent == null)
                {
                    toUnsubscribeEvent = false;
                }
                _firmwareCommunicationInactiveEvent -= value;
                if (_firmwareCommunicationInactiveEvent == null)
                {
                    if (toUnsubscribeEvent)
                    {
                        this.ClientSession.AcquisitionControllerProxyWrapper.UnsubscribeEvent(this.ClientSession.SessionId, AcquisitionControllerEventType.FirmwareCommunicationInactive);
                    }
                }
            }
        }

        public IFixationDevice Fixation
        {
            get 
            {
                if (!_isInitialized)
                {
                    return null;
                }
                // Returns the FixationDeviceClient built in InitialzieInstances. It is null before
                // initialization and after Dispose nulls the field.
                return _fixationDevice; 
            }
        }

        private event EventHandler<Core.Devices.AcquisitionErrorEventArgs> _fundusAcquisitionErrorEvent;
        /// <summary>
        /// The delegate is bound to FundusAcquisitionError; handlers receive args converted by
        /// ToAcquisitionErrorEventArgs from the exception-status payload.
        /// </summary>
        public event EventHandler<Core.Devices.AcquisitionErrorEventArgs> FundusAcquisitionError
        {
            add
            {
                if (_fundusAcquisitionErrorEvent == null)
                {
                    this.ClientSession.AcquisitionControllerProxyWrapper.SubscribeEvent(this.ClientSession.SessionId, AcquisitionControllerEventType.FundusAcquisitionError);
                }
                _fundusAcquisitionErrorEvent += value;
            }
            remove
            {
                bool toUnsubscribeEvent = true;
                if (_fundusAcquisitionErrorEvent == null)
                {
                    toUnsubscribeEvent = false;
                }
                _fundusAcquisitionErrorEvent -= value;
                if (_fundusAcquisitionErrorEvent == null)
                {
                    if (toUnsubscribeEvent)
                    {
                        this.ClientSession.AcquisitionControllerProxyWrapper.UnsubscribeEvent(this.ClientSession.SessionId, AcquisitionControllerEventType.FundusAcquisitionError);
                    }
                }
            }
        }

        private event EventHandler<Core.Devices.AcquiredImageEventArgs> _fundusFrameCompleteEvent;
        /// <summary>
        /// The delegate is bound to FundusFrameComplete. Each raise carries newly converted
        /// FrameData and the record's timestamp.
        /// </summary>
        public event EventHandler<Core.Devices.AcquiredImageEventArgs> FundusFrameComplete
        {
            add
            {
                if (_fundusFrameCompleteEvent == null)
                {
                    this.ClientSession.AcquisitionControllerProxyWrapper.SubscribeEvent(this.ClientSession.SessionId, AcquisitionControllerEventType.FundusFrameComplete);
                }
                _fundusFrameCompleteEvent += value;
            }
            remove
            {
                bool toUnsubscribeEvent = true;
                if (_fundusFrameCompleteEvent == null)
                {
                    toUnsubscribeEvent = false;
                }
                _fundusFrameCompleteEvent -= value;
                if (_fundusFrameCompleteEvent == null)
                {
                    if (toUnsubscribeEvent)
                    {
                        this.ClientSession.AcquisitionControllerProxyWrapper.UnsubscribeEvent(this.ClientSession.SessionId, AcquisitionControllerEventType.FundusFrameComplete);
                    }
                }
            }
        }

        public ImageSettings FundusImageSettings
        {
            get 
            {
                // Whether a value is returned is decided by the wrapper's own IsNull check, not by
                // _isInitialized; the same holds for the LoReFo and OCT image settings getters.
                if (_fundusImageSettings.IsNull())
                {
                    return null;
                }
                return _fundusImageSettings.ImageSettings; 
            }
        }

        private event EventHandler<ProcessingCompleteEventArgs> _highDefinitionProcessingCompleteEvent;
        /// <summary>
        /// The delegate is bound to HighDefinitionProcessingComplete; the payload is converted with
        /// ToProcessingCompleteEventArgs. CancelHDProcessing is the related command.
        /// </summary>
        public event EventHandler<ProcessingCompleteEventArgs> HighDefinitionProcessingComplete
        {
            add
            {
                if (_highDefinitionProcessingCompleteEvent == null)
                {
                    this.ClientSession.AcquisitionControllerProxyWrapper.SubscribeEvent(this.ClientSession.SessionId, AcquisitionControllerEventType.HighDefinitionProcessingComplete);
                }
                _highDefinitionProcessingCompleteEvent += value;
            }
            remove
            {
                bool toUnsubscribeEvent = true;
                if (_highDefinitionProcessingCompleteEvent == null)
                {
                    toUnsubscribeEvent = false;
                }
                _highDefinitionProcessingCompleteEvent -= value;
                if (_highDefinitionProcessingCompleteEvent == null)
                {
                    if (toUnsubscribeEvent)
                    {
                        this.ClientSession.AcquisitionControllerProxyWrapper.UnsubscribeEvent(this.ClientSession.SessionId, AcquisitionControllerEventType.HighDefinitionProcessingComplete);
                    }
                }
            }
        }

        public List<TestResult> Initialize(bool largeTableSupport)
        {
            Helpers.NotImplemented(this, new StackFrame().GetMethod().Name);
            throw new NotImplementedException();
        }

        public List<TestResult> Initialize()
        {
            // The flag is false only after Dispose, because the constructor already initialized.
            // In that case the session is restarted, the base class is rebound to the new session,
            // and all wrappers are rebuilt before the remote Initialize call is made.
            if (!_isInitialized)
            {
                ClientSession clientSession = OctManager.RestartSession();
                ChangeClientSession(clientSession);
                InitialzieInstances();
            }

            // The remote Initialize runs on every call, whether or not a restart happened. The
            // result array is converted into a TestResult sequence and copied into a list with
            // ToList.
            TestResultData[] testResultData = this.ClientSession.AcquisitionControllerProxyWrapper.Initialize();
            return TestResultData.ConvertDataArrayToTestResultCollection(testResultData).ToList();
        }

        public IIrisIllumination IrisIllumination
        {
            get {
                if (!_isInitialized)
                {
                    return null;
                }
                // Returns the IrisIlluminationClient created in InitialzieInstances, or null while
                // the controller is not initialized.
                return _irisIllumination; 
            }
        }

        public bool IsAcquiring
        {
            get 
            {
                if (!_isInitialized)
                {
                    return false;
                }
                // Queried from the server on each read, with no caching. IsDiagnosticsEnabled and
                // IsScanning below follow the same pattern and return false before initialization.
                return this.ClientSession.AcquisitionControllerProxyWrapper.GetIsAcquiring(); 
            }
        }

        public bool IsDiagnosticsEnabled
        {
            get 
            {
                if (!_isInitialized)
                {
                    return false;
                }
                return this.ClientSession.AcquisitionControllerProxyWrapper.GetIsDiagnosticsEnabled(); 
            }
        }

        public bool IsScanning
        {
            get 
            {
                if (!_isInitialized)
                {
                    return false;
                }
                return this.ClientSession.AcquisitionControllerProxyWrapper.GetIsScanning(); 
            }
        }

        private event EventHandler<Core.Devices.AcquiredImageEventArgs> _loReFoFrameCompleteEvent;
        /// <summary>
        /// The delegate is bound to LoReFoFrameComplete; frames are converted like the fundus and
        /// OCT frames in OnInstanceEvent.
        /// </summary>
        public event EventHandler<Core.Devices.AcquiredImageEventArgs> LoReFoFrameComplete
        {
            add
            {
                if (_loReFoFrameCompleteEvent == null)
                {
                    this.ClientSession.AcquisitionControllerProxyWrapper.SubscribeEvent(this.ClientSession.SessionId, AcquisitionControllerEventType.LoReFoFrameComplete);
                }
                _loReFoFrameCompleteEvent += value;
            }
            remove
            {
                bool toUnsubscribeEvent = true;
                if (_loReFoFrameCompleteEvent == null)
                {
                    toUnsubscribeEvent = false;
                }
                _loReFoFrameCompleteEvent -= value;
                if (_loReFoFrameCompleteEvent == null)
                {
                    if (toUnsubscribeEvent)
                    {
                        this.ClientSession.AcquisitionControllerProxyWrapper.UnsubscribeEvent(this.ClientSession.SessionId, AcquisitionControllerEventType.LoReFoFrameComplete);
                    }
                }
            }
        }

        public ImageSettings LoReFoImageSettings
        {
            get 
            {
                if (_loReFoImageSettings.IsNull())
                {
                    return null;
                }
                return _loReFoImageSettings.ImageSettings; 
            }
        }

        public LoReFoScanType LoReFoMode
        {
            get 
            {
                if (!_isInitialized)
                {
                    return default(LoReFoScanType);
                }
                // Before initialization this returns default(LoReFoScanType), the enum's zero
                // value; afterwards it asks the server on each read.
                return this.ClientSession.AcquisitionControllerProxyWrapper.GetLoReFoMode(); 
            }
        }

        private event EventHandler<EventArgs> _loReFoModeChangedEvent;
        /// <summary>
        /// The delegate is bound to LoReFoModeChanged and carries no payload; SetLoReFoMode changes
        /// the mode that handlers can then read back.
        /// </summary>
        public event EventHandler<EventArgs> LoReFoModeChanged
        {
            add
            {
                if (_loReFoModeChangedEvent == null)
                {
                    this.ClientSession.AcquisitionControllerProxyWrapper.SubscribeEvent(this.ClientSession.SessionId, AcquisitionControllerEventType.LoReFoModeChanged);
                }
                _loReFoModeChangedEvent += value;
            }
            remove
            {
                bool toUnsubscribeEvent = true;
                if (_loReFoModeChangedEvent == null)
                {
                    toUnsubscribeEvent = false;
                }
                _loReFoModeChangedEvent -= value;
                if (_loReFoModeChangedEvent == null)
                {
                    if (toUnsubscribeEvent)
                    {
                        this.ClientSession.AcquisitionControllerProxyWrapper.UnsubscribeEvent(this.ClientSession.SessionId, AcquisitionControllerEventType.LoReFoModeChanged);
                    }
                }
            }
        }

        public void LoadAlgorithmParameters(string fileName)
        {
            Helpers.NotImplemented(this, new StackFrame().GetMethod().Name);
            throw new NotImplementedException();
        }

        private event EventHandler<MotorMoveCompleteEventArgs> _motorMoveCompleteEvent;
        /// <summary>
        /// Unlike most events here, the sender passed to handlers is the motor looked up from
        /// SenderId, not this controller.
        /// </summary>
        public event EventHandler<MotorMoveCompleteEventArgs> MotorMoveComplete
        {
            add
            {
                if (_motorMoveCompleteEvent == null)
                {
                    this.ClientSession.AcquisitionControllerProxyWrapper.SubscribeEvent(this.ClientSession.SessionId, AcquisitionControllerEventType.MotorMoveComplete);
                }
                _motorMoveCompleteEvent += value;
            }
            remove
            {
                bool toUnsubscribeEvent = true;
                if (_motorMoveCompleteEvent == null)
                {
                    toUnsubscribeEvent = false;
                }
                _motorMoveCompleteEvent -= value;
                if (_motorMoveCompleteEvent == null)
                {
                    if (toUnsubscribeEvent)
                    {
                        this.ClientSession.AcquisitionControllerProxyWrapper.UnsubscribeEvent(this.ClientSession.SessionId, AcquisitionControllerEventType.MotorMoveComplete);
                    }
                }
            }
        }

        private event EventHandler<MotorPositionEventArgs> _motorPositionChangedEvent;
        /// <summary>
        /// The sender is the motor found in Motors by the payload's MotorType, and the args carry
        /// only the new position.
        /// </summary>
        public event EventHandler<MotorPositionEventArgs> MotorPositionChanged
        {
            add
            {
                if (_motorPositionChangedEvent == null)
                {
                    this.ClientSession.AcquisitionControllerProxyWrapper.SubscribeEvent(this.ClientSession.SessionId, AcquisitionControllerEventType.MotorPositionChanged);
                }
                _motorPositionChangedEvent += value;
            }
            remove
            {
                bool toUnsubscribeEvent = true;
                if (_motorPositionChangedEvent == null)
                {
                    toUnsubscribeEvent = false;
                }
                _motorPositionChangedEvent -= value;
                if (_motorPositionChangedEvent == null)
                {
                    if (toUnsubscribeEvent)
                    {
                        this.ClientSession.AcquisitionControllerProxyWrapper.UnsubscribeEvent(this.ClientSession.SessionId, AcquisitionControllerEventType.MotorPositionChanged);
                    }
                }
            }
        }

        public Dictionary<MotorType, IMotor> Motors
        {
            // The field itself is returned, so a caller that adds or removes entries changes the
            // lookups OnInstanceEvent depends on. After Dispose it is an empty dictionary until
            // Initialize refills it.
            get { return _motors; }
        }

        private event EventHandler<Core.Devices.AcquisitionErrorEventArgs> _octAcquisitionErrorEvent;
        /// <summary>
        /// The delegate is bound to OctAcquisitionError, with the same conversion as
        /// FundusAcquisitionError.
        /// </summary>
        public event EventHandler<Core.Devices.AcquisitionErrorEventArgs> OctAcquisitionError
        {
            add
            {
                if (_octAcquisitionErrorEvent == null)
                {
                    this.ClientSession.AcquisitionControllerProxyWrapper.SubscribeEvent(this.ClientSession.SessionId, AcquisitionControllerEventType.OctAcquisitionError);
                }
                _octAcquisitionErrorEvent += value;
            }
            remove
            {
                bool toUnsubscribeEvent = true;
                if (_octAcquisitionErrorEvent == null)
                {
                    toUnsubscribeEvent = false;
                }
                _octAcquisitionErrorEvent -= value;
                if (_octAcquisitionErrorEvent == null)
                {
                    if (toUnsubscribeEvent)
                    {
                        this.ClientSession.AcquisitionControllerProxyWrapper.UnsubscribeEvent(this.ClientSession.SessionId, AcquisitionControllerEventType.OctAcquisitionError);
                    }
                }
            }
        }

        public OctEngineConfiguration OctConfiguration
        {
            get 
            {
                if (!_isInitialized)
                {
                    return null;
                }
                // Current data is fetched on each read. On the first read it is used both to build
                // the wrapper and for the UpdateData call, so the same object is refreshed rather
                // than replaced.
                var data = this.ClientSession.AcquisitionControllerProxyWrapper.GetOctConfiguration();
                if (_octConfiguration == null)
                {
                    _octConfiguration = new OctEngineConfigurationRemote(this.ClientSession, data);
                }
                _octConfiguration.UpdateData(data);
                return _octConfiguration; 
            }
            set
            {
                Helpers.NotImplemented(this, new StackFrame().GetMethod().Name);
                throw new NotImplementedException();
            }
        }

        private event EventHandler<Core.Devices.AcquiredImageEventArgs> _octFrameCompleteEvent;
        /// <summary>
        /// The delegate is bound to OctFrameComplete; each raise carries newly converted frame
        /// data.
        /// </summary>
        public event EventHandler<Core.Devices.AcquiredImageEventArgs> OctFrameComplete
        {
            add
            {
                if (_octFrameCompleteEvent == null)
                {
                    this.ClientSession.AcquisitionControllerProxyWrapper.SubscribeEvent(this.ClientSession.SessionId, AcquisitionControllerEventType.OctFrameComplete);
                }
                _octFrameCompleteEvent += value;
            }
            remove
            {
                bool toUnsubscribeEvent = true;
                if (_octFrameCompleteEvent == null)
                {
                    toUnsubscribeEvent = false;
                }
                _octFrameCompleteEvent -= value;
                if (_octFrameCompleteEvent == null)
                {
                    if (toUnsubscribeEvent)
                    {
                        this.ClientSession.AcquisitionControllerProxyWrapper.UnsubscribeEvent(this.ClientSession.SessionId, AcquisitionControllerEventType.OctFrameComplete);
                    }
                }
            }
        }

        public ImageSettings OctImageSettings
        {
            get 
            {
                if (_octImageSettings.IsNull())
                {
                    return null;
                }
                return _octImageSettings.ImageSettings; 
            }
        }

        public IOcularLensMotor OcularLensMotor
        {
            get 
            {
                if (!_isInitialized)
                {
                    return null;
                }
                Helpers.NotImplemented(this, new StackFrame().GetMethod().Name);
                throw new NotImplementedException(); 
            }
        }

        public IOperation Optimize
        {
            get
            {
                if (!_isInitialized)
                {
                    return null;
                }
                return _operationIndex[OperationInstanceId.Optimize];
            }
        }

        public RepeatScanSettings RepeatScanSettings
        {
            get 
            {
                if (!_isInitialized)
                {
                    return null;
                }
                // The server's settings do not bring their images back. Any image that is null
                // after conversion is filled from the frames SetRepeatScan kept locally. Example:
                // after SetRepeatScan with a FundusImage set and a null LoReFoImage, this returns
                // the kept fundus frame and leaves LoReFoImage null.
                var data = this.ClientSession.AcquisitionControllerProxyWrapper.GetRepeatScanSettings();
                if (data == null)
                {
                    return null;
                }
                var settings = data.ToRepeatScanSettings();
                if (settings != null)
                {
                    if (settings.FundusImage == null)
                    {
                        settings.FundusImage = _repeatScanSettingsFundusImageFrameData;
                    }
                    if (settings.LoReFoImage == null)
                    {
                        settings.LoReFoImage = _repeatScanSettingsLoReFoImageFrameData;
                    }
                    if (settings.OctEnfaceImage == null)
                    {
                        settings.OctEnfaceImage = _repeatScanSettingsOctEnfaceImageFrameData;
                    }
                }
                return settings;
            }
        }

        private event EventHandler<EventArgs> _repeatScanSettingsChangedEvent;
        /// <summary>
        /// The delegate is bound to RepeatScanSettingsChanged and carries no payload; read
        /// RepeatScanSettings afterwards for the new values.
        /// </summary>
        public event EventHandler<EventArgs> RepeatScanSettingsChanged
        {
            add
            {
                if (_repeatScanSettingsChangedEvent == null)
                {
                    this.ClientSession.AcquisitionControllerProxyWrapper.SubscribeEvent(this.ClientSession.SessionId, AcquisitionControllerEventType.RepeatScanSettingsChanged);
                }
                _repeatScanSettingsChangedEvent += value;
            }
            remove
            {
                bool toUnsubscribeEvent = true;
                if (_repeatScanSettingsChangedEvent == null)
                {
                    toUnsubscribeEvent = false;
                }
                _repeatScanSettingsChangedEvent -= value;
                if (_repeatScanSettingsChangedEvent == null)
                {
                    if (toUnsubscribeEvent)
                    {
                        this.ClientSession.AcquisitionControllerProxyWrapper.UnsubscribeEvent(this.ClientSession.SessionId, AcquisitionControllerEventType.RepeatScanSettingsChanged);
                    }
                }
            }
        }

        public void SaveAlgorithmParametersToFile(string fileName)
        {
            Helpers.NotImplemented(this, new StackFrame().GetMethod().Name);
            throw new NotImplementedException();
        }

        public ScanDefinition ScanDefinition
        {
            get 
            {
                if (!_isInitialized)
                {
                    return null;
                }
                // The definition is fetched and converted on each read, so each call yields a new
                // object.
                var scanData = this.ClientSession.AcquisitionControllerProxyWrapper.GetScanDefinition();
                return scanData.ToScanDefinition();
            }
        }

        private event EventHandler<LocationEventArgs> _scanPatternOffsetChangedEvent;
        /// <summary>
        /// The delegate is bound to ScanPatternOffsetChanged; args come from ToLocationEventArgs.
        /// SetScanPatternOffsets is the matching command.
        /// </summary>
        public event EventHandler<LocationEventArgs> ScanPatternOffsetChanged
        {
            add
            {
                if (_scanPatternOffsetChangedEvent == null)
                {
                    this.ClientSession.AcquisitionControllerProxyWrapper.SubscribeEvent(this.ClientSession.SessionId, AcquisitionControllerEventType.ScanPatternOffsetChanged);
                }
                _scanPatternOffsetChangedEvent += value;
            }
            remove
            {
                bool toUnsubscribeEvent = true;
                if (_scanPatternOffsetChangedEvent == null)
                {
                    toUnsubscribeEvent = false;
                }
                _scanPatternOffsetChangedEvent -= value;
                if (_scanPatternOffsetChangedEvent == null)
                {
                    if (toUnsubscribeEvent)
                    {
                        this.ClientSession.AcquisitionControllerProxyWrapper.UnsubscribeEvent(this.ClientSession.SessionId, AcquisitionControllerEventType.ScanPatternOffsetChanged);
                    }
                }
            }
        }

        public ScanPatternSettings ScanPatternSettings
        {
            get 
            {
                if (!_isInitialized)
                {
                    return null;
                }
                // The settings are fetched and converted on each read, returning a new object each
                // time; the result is null before initialization.
                var settingsData = this.ClientSession.AcquisitionControllerProxyWrapper.GetScanPatternSettings();
                return settingsData.ToScanPatternSettings(); 
            }
        }

        private event EventHandler<EventArgs> _scanPatternSettingsChangedEvent;
        /// <summary>
        /// The delegate is bound to ScanPatternSettingsChanged and carries no payload.
        /// </summary>
        public event EventHandler<EventArgs> ScanPatternSettingsChanged
        {
            add
            {
                if (_scanPatternSettingsChangedEvent == null)
                {
                    this.ClientSession.AcquisitionControllerProxyWrapper.SubscribeEvent(this.ClientSession.SessionId, AcquisitionControllerEventType.ScanPatternSettingsChanged);
                }
                _scanPatternSettingsChangedEvent += value;
            }
            remove
            {
                bool toUnsubscribeEvent = true;
                if (_scanPatternSettingsChangedEvent == null)
                {
                    toUnsubscribeEvent = false;
                }
                _scanPatternSettingsChangedEvent -= value;
                if (_scanPatternSettingsChangedEvent == null)
                {
                    if (toUnsubscribeEvent)
                    {
                        this.ClientSession.AcquisitionControllerProxyWrapper.UnsubscribeEvent(this.ClientSession.SessionId, AcquisitionControllerEventType.ScanPatternSettingsChanged);
                    }
                }
            }
        }

        public PatternType ScanType
        {
            get
            {
                if (!_isInitialized)
                {
                    // Before initialization this returns PatternType.None instead of a default
                    // value; afterwards it is read from the server.
                    return PatternType.None;
                }
                return this.ClientSession.AcquisitionControllerProxyWrapper.GetScanType();
            }
        }

        private event EventHandler<DataEventArgs> _scanTypeChangedEvent;
        /// <summary>
        /// The delegate is bound to ScanTypeChanged; handlers receive DataEventArgs built with
        /// ToDataEventArgs.
        /// </summary>
        public event EventHandler<DataEventArgs> ScanTypeChanged
        {
            add
            {
                if (_scanTypeChangedEvent == null)
                {
                    this.ClientSession.AcquisitionControllerProxyWrapper.SubscribeEvent(this.ClientSession.SessionId, AcquisitionControllerEventType.ScanTypeChanged);
                }
                _scanTypeChangedEvent += value;
            }
            remove
            {
                bool toUnsubscribeEvent = true;
                if (_scanTypeChangedEvent == null)
                {
                    toUnsubscribeEvent = false;
                }
                _scanTypeChangedEvent -= value;
                if (_scanTypeChangedEvent == null)
                {
                    if (toUnsubscribeEvent)
                    {
                        this.ClientSession.AcquisitionControllerProxyWrapper.UnsubscribeEvent(this.ClientSession.SessionId, AcquisitionControllerEventType.ScanTypeChanged);
                    }
                }
            }
        }

        private event EventHandler _scanningCompleteEvent;
        /// <summary>
        /// The delegate is bound to ScanningComplete; it uses the non-generic EventHandler
        /// signature.
        /// </summary>
        public event EventHandler ScanningComplete
        {
            add
            {
                if (_scanningCompleteEvent == null)
                {
                    this.ClientSession.AcquisitionControllerProxyWrapper.SubscribeEvent(this.ClientSession.SessionId, AcquisitionControllerEventType.ScanningComplete);
                }
                _scanningCompleteEvent += value;
            }
            remove
            {
                bool toUnsubscribeEvent = true;
                if (_scanningCompleteEvent == null)
                {
                    toUnsubscribeEvent = false;
                }
                _scanningCompleteEvent -= value;
                if (_scanningCompleteEvent == null)
                {
                    if (toUnsubscribeEvent)
                    {
                        this.ClientSession.AcquisitionControllerProxyWrapper.UnsubscribeEvent(this.ClientSession.SessionId, AcquisitionControllerEventType.ScanningComplete);
                    }
                }
            }
        }

        public void SetEnhancedDepthMode(bool enhancedDepthMode)
        {
            // The setters that follow forward their values without an initialization check and
            // without local validation.
            this.ClientSession.AcquisitionControllerProxyWrapper.SetEnhancedDepthMode(enhancedDepthMode);
        }

        public void SetLoReFoMode(LoReFoScanType enfaceMode)
        {
            this.ClientSession.AcquisitionControllerProxyWrapper.SetLoReFoMode(enfaceMode);
        }

        public void SetOctBrightness(double brightness)
        {
            this.ClientSession.AcquisitionControllerProxyWrapper.SetOctBrightness(brightness);
        }

        public void SetOctContrast(double contrast)
        {
            this.ClientSession.AcquisitionControllerProxyWrapper.SetOctContrast(contrast);
        }

        public void SetOctMonoAndColorBrightness(double monoBrightness)
        {
            this.ClientSession.AcquisitionControllerProxyWrapper.SetOctMonoAndColorBrightness(monoBrightness);
        }

        public void SetOctMonoAndColorContrast(double monoContrast)
        {
            this.ClientSession.AcquisitionControllerProxyWrapper.SetOctMonoAndColorContrast(monoContrast);
        }

        /// <summary>
        /// These hold the images of the last settings passed to SetRepeatScan, so that
        /// RepeatScanSettings can hand them back. SetRepeatScan replaces them and ClearRepeatScan
        /// drops them.
        /// </summary>
        private Core.FrameData _repeatScanSettingsFundusImageFrameData = null;
        private Core.FrameData _repeatScanSettingsLoReFoImageFrameData = null;
        private Core.FrameData _repeatScanSettingsOctEnfaceImageFrameData = null;

        /// <summary>
        /// Each field is set to null; after this, RepeatScanSettings leaves those images null
        /// unless the server supplies them.
        /// </summary>
        private void ClearRepeatScanFrames()
        {
            if (_repeatScanSettingsFundusImageFrameData != null)
            {
                _repeatScanSettingsFundusImageFrameData = null;
            }
            if (_repeatScanSettingsLoReFoImageFrameData != null)
            {
                _repeatScanSettingsLoReFoImageFrameData = null;
            }
            if (_repeatScanSettingsOctEnfaceImageFrameData != null)
            {
                _repeatScanSettingsOctEnfaceImageFrameData = null;
            }
        }

        public void SetRepeatScan(RepeatScanSettings settings)
        {
            // The old frames are cleared first, so passing null leaves no stale images behind.
            ClearRepeatScanFrames();

            RepeatScanSettingsData data = null;
            if (settings != null)
            {
                // The settings are converted into the transfer object, and the three image frames
                // are also kept locally.
                data = new RepeatScanSettingsData(settings);

                _repeatScanSettingsFundusImageFrameData = settings.FundusImage;
                _repeatScanSettingsLoReFoImageFrameData = settings.LoReFoImage;
                _repeatScanSettingsOctEnfaceImageFrameData = settings.OctEnfaceImage;
            }

            // Null is sent to the server when settings is null.
            this.ClientSession.AcquisitionControllerProxyWrapper.SetRepeatScan(data);
        }

        public void SetScanPatternOffsets(double xOffsetMm, double yOffsetMm)
        {
            this.ClientSession.AcquisitionControllerProxyWrapper.SetScanPatternOffsets(xOffsetMm, yOffsetMm);

            // After the remote call, DoEvents runs work already queued on the calling thread's
            // dispatcher at Normal priority or higher before returning. ResetScanPattern and the
            // one-argument SetScanType do the same.
            DoEvents();
        }

        /// <summary>
        /// A call with exactly three arguments binds to this overload rather than the
        /// four-parameter one with the optional isMeshPattern, because C# prefers the candidate
        /// that needs no omitted optional parameters. So three-argument callers get isMeshPattern
        /// false plus the DoEvents pump.
        /// </summary>
        public void SetScanPatternSettingsAndApplyToTables(double length, double spacing, int rotation)
        {
            this.ClientSession.AcquisitionControllerProxyWrapper.SetScanPatternSettingsAndApplyToTables(length, spacing, rotation, false);
            DoEvents();
        }

        public void SetScanType(PatternType scanType)
        {
            // A one-argument call binds here rather than to the overload with the optional
            // enhancedDepthOnlyChange. It sends false for that flag and pumps dispatcher events
            // afterwards.
            this.ClientSession.AcquisitionControllerProxyWrapper.SetScanType(scanType, false);

            DoEvents();
        }

        /// <summary>
        /// Emulates Application.DoEvents(); in the implementing clients.
        /// (http://stackoverflow.com/questions/17028762/run-async-for-a-short-time)
        /// </summary>
        [System.Security.Permissions.SecurityPermissionAttribute(System.Security.Permissions.SecurityAction.Demand, Flags = System.Security.Permissions.SecurityPermissionFlag.UnmanagedCode)]
        public void DoEvents()
        {

            // ExitFrame is queued at Normal priority before the nested loop starts. PushFrame then
            // processes the queue, with operations queued earlier at Normal and all
            // higher-priority operations going first. When ExitFrame runs it ends the loop.
            // Dispatcher.CurrentDispatcher creates a dispatcher for the thread if it has none.
            DispatcherFrame frame = new DispatcherFrame();
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Normal, new DispatcherOperationCallback(ExitFrame), frame);
            Dispatcher.PushFrame(frame);
        }

        /// <summary>
        /// This runs as the queued dispatcher operation. Setting Continue to false makes the
        /// PushFrame in DoEvents return. The return value is ignored.
        /// </summary>
        public object ExitFrame(object f)
        {
            ((DispatcherFrame)f).Continue = false;

            return null;
        }

        public bool ShowColor
        {
            // No initialization check is made on either accessor; both go to the server on each
            // access.
            get { return this.ClientSession.AcquisitionControllerProxyWrapper.GetShowColor(); }
            set { this.ClientSession.AcquisitionControllerProxyWrapper.SetShowColor(value); }
        }

        private event EventHandler<EventArgs> _showColorChangedEvent;
        /// <summary>
        /// The delegate is bound to ShowColorChanged and carries no payload.
        /// </summary>
        public event EventHandler<EventArgs> ShowColorChanged
        {
            add
            {
                if (_showColorChangedEvent == null)
                {
                    this.ClientSession.AcquisitionControllerProxyWrapper.SubscribeEvent(this.ClientSession.SessionId, AcquisitionControllerEventType.ShowColorChanged);
                }
                _showColorChangedEvent += value;
            }
            remove
            {
                bool toUnsubscribeEvent = true;
                if (_showColorChangedEvent == null)
                {
                    toUnsubscribeEvent = false;
                }
                _showColorChangedEvent -= value;
                if (_showColorChangedEvent == null)
                {
                    if (toUnsubscribeEvent)
                    {
                        this.ClientSession.AcquisitionControllerProxyWrapper.UnsubscribeEvent(this.ClientSession.SessionId, AcquisitionControllerEventType.ShowColorChanged);
                    }
                }
            }
        }

        private event EventHandler<DataEventArgs> _acquisitionTypeChangedEvent;
        /// <summary>
        /// The delegate is bound to AcquisitionTypeChanged. SetAcquisitionType and
        /// SetAlignmentAndAcquisitionType are the commands on the same setting.
        /// </summary>
        public event EventHandler<DataEventArgs> AcquisitionTypeChanged
        {
            add
            {
                if (_acquisitionTypeChangedEvent == null)
                {
                    this.ClientSession.AcquisitionControllerProxyWrapper.SubscribeEvent(this.ClientSession.SessionId, AcquisitionControllerEventType.AcquisitionTypeChanged);
                }
                _acquisitionTypeChangedEvent += value;
            }
            remove
            {
                bool toUnsubscribeEvent = true;
                if (_acquisitionTypeChangedEvent == null)
                {
                    toUnsubscribeEvent = false;
                }
                _acquisitionTypeChangedEvent -= value;
                if (_acquisitionTypeChangedEvent == null)
                {
                    if (toUnsubscribeEvent)
                    {
                        this.ClientSession.AcquisitionControllerProxyWrapper.UnsubscribeEvent(this.ClientSession.SessionId, AcquisitionControllerEventType.AcquisitionTypeChanged);
                    }
                }
            }
        }

        private event EventHandler<DataEventArgs> _alignmentTypeChangedEvent;
        /// <summary>
        /// The delegate is bound to AlignmentTypeChanged; its payload is converted only when a
        /// handler is attached.
        /// </summary>
        public event EventHandler<DataEventArgs> AlignmentTypeChanged
        {
            add
            {
                if (_alignmentTypeChangedEvent == null)
                {
                    this.ClientSession.AcquisitionControllerProxyWrapper.SubscribeEvent(this.ClientSession.SessionId, AcquisitionControllerEventType.AlignmentTypeChanged);
                }
                _alignmentTypeChangedEvent += value;
            }
            remove
            {
                bool toUnsubscribeEvent = true;
                if (_alignmentTypeChangedEvent == null)
                {
                    toUnsubscribeEvent = false;
                }
                _alignmentTypeChangedEvent -= value;
                if (_alignmentTypeChangedEvent == null)
                {
                    if (toUnsubscribeEvent)
                    {
                        this.ClientSession.AcquisitionControllerProxyWrapper.UnsubscribeEvent(this.ClientSession.SessionId, AcquisitionControllerEventType.AlignmentTypeChanged);
                    }
                }
            }
        }

        /// <summary>
        /// This is local state only. Start sets it to false and the public Stop sets it to true.
        /// The server is never queried for it, and the explicit IOctHardwareController.Stop leaves
        /// it unchanged.
        /// </summary>
        private bool _isAcquistionStopped = false;
        public bool IsAcquistionStopped
        {
            get
            {
                return _isAcquistionStopped;
            }
        }

        public void ResetScanPattern()
        {
            this.ClientSession.AcquisitionControllerProxyWrapper.ResetScanPattern();

            DoEvents();
        }

        public void Start()
        {
            // The flag is reset before the remote call, so it reads false even if Start throws.
            _isAcquistionStopped = false;

            this.ClientSession.AcquisitionControllerProxyWrapper.Start();
        }

        public void Stop()
        {
            try
            {
                // The flag is set before StopRemote, so it reads true even if the remote call
                // fails. CommunicationException is the only exception caught; any other exception
                // reaches the caller.
                _isAcquistionStopped = true;
                this.ClientSession.AcquisitionControllerProxyWrapper.StopRemote();
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // Do nothing as we are just trying to stop.
            }

        }

        #endregion

        #region Internal interface

        internal void InitialzieInstances()
        {
            // Set first, so OnInstanceEvent and the guarded getters treat the object as live from
            // here on, even while the wrappers below are still being built.
            _isInitialized = true;

            // The configuration path is sent to the current session before any wrapper is created;
            // after a restart this points the new session at the same configuration.
            this.ClientSession.SessionProxyWrapper.SetOctEngineConfigurationPath(_pathOctEngineConfiguration);

            InitializeOperations();
            InitializeMotors();

            // The chinrest and firmware wrappers receive this controller as well as the session;
            // the others receive only the session. All are replaced with new objects on each run.
            _chinrest = new ChinrestClient(this, this.ClientSession);
            _cameraController = new CameraControllerClient(this.ClientSession);
            _fixationDevice = new FixationDeviceClient(this.ClientSession);
            _irisIllumination = new IrisIlluminationClient(this.ClientSession);
            _firmwareController = new FirmwareControllerClient(this, this.ClientSession);
            _zTrackingControllerClient = new ZTrackingControllerClient(this.ClientSession);
            // Clear out previous instances
            if (_loReFoImageSettings != null)
            {
                // Image settings wrappers left over from an earlier run are disposed before being
                // replaced. After Dispose these fields are already null, so nothing is disposed
                // twice.
                _loReFoImageSettings.Dispose();
            }
            if (_octImageSettings != null)
            {
                _octImageSettings.Dispose();
            }
            if (_fundusImageSettings != null)
            {
                _fundusImageSettings.Dispose();
            }

            // Create new instances
            _loReFoImageSettings = new ImageSettingsClient(this.ClientSession, ImageSettingsInstanceId.LoReFoImageSettings);
            // New wrappers are created for the three image settings ids on the current session.
            _octImageSettings = new ImageSettingsClient(this.ClientSession, ImageSettingsInstanceId.OctImageSettings);
            _fundusImageSettings = new ImageSettingsClient(this.ClientSession, ImageSettingsInstanceId.FundusImageSettings);
        }

        private void InitializeOperations()
        {
            // Seven operations are registered. Each id may appear only once, because
            // InitalizeOperationInstance uses Dictionary.Add.
            InitalizeOperationInstance(OperationInstanceId.AutoFocus);
            InitalizeOperationInstance(OperationInstanceId.AutoPolarization);
            InitalizeOperationInstance(OperationInstanceId.AutoPolarization2);
            InitalizeOperationInstance(OperationInstanceId.AutoPolarizationDual);
            InitalizeOperationInstance(OperationInstanceId.AutoReferenceArm);
            InitalizeOperationInstance(OperationInstanceId.Optimize);
            InitalizeOperationInstance(OperationInstanceId.AutoPolarizationDualFullSweep);
        }

        private void InitializeMotors()
        {
            // Seventeen motors are registered. Each instance id and each MotorType must be
            // distinct, because InitializeMotor adds them to two dictionaries with Add and a
            // repeat would throw ArgumentException.
            InitializeMotor(MotorInstanceId.BeamTranslator, MotorType.BeamTranslator);
            InitializeMotor(MotorInstanceId.FocusMotor, MotorType.FocusMotor);
            InitializeMotor(MotorInstanceId.FundusMotor, MotorType.FundusMotor);
            InitializeMotor(MotorInstanceId.CornealLens, MotorType.CornealLens);
            InitializeMotor(MotorInstanceId.OcularLens, MotorType.OcularLens);
            InitializeMotor(MotorInstanceId.ReferenceArm, MotorType.ReferenceArm);
            InitializeMotor(MotorInstanceId.ArenaTranslator, MotorType.ArenaTranslator);
            InitializeMotor(MotorInstanceId.ArenaLift, MotorType.ArenaLift);
            // The motors of the server's set (010 OctEngineHost.BuildInstanceIndex), joined with the ones above.
            InitializeMotor(MotorInstanceId.Polarization1, MotorType.Polarization1);
            InitializeMotor(MotorInstanceId.Polarization2, MotorType.Polarization2);
            InitializeMotor(MotorInstanceId.LightSource, MotorType.LightSource);
            InitializeMotor(MotorInstanceId.Chinrest, MotorType.Chinrest);
            InitializeMotor(MotorInstanceId.FundusCamera, MotorType.FundusCamera);
            InitializeMotor(MotorInstanceId.Lens, MotorType.Lens);
            InitializeMotor(MotorInstanceId.ChinX, MotorType.CHINREST_X);
            InitializeMotor(MotorInstanceId.ChinY, MotorType.CHINREST_Y);
            InitializeMotor(MotorInstanceId.ChinZ, MotorType.CHINREST_Z);
        }

        private void InitializeMotor(MotorInstanceId instanceId, MotorType motorType)
        {
            MotorClient motor;
            // The ocular and corneal lens types get specialised client classes, and all other
            // types get a plain MotorClient; CornealLensMotor depends on this to cast
            // successfully.
            switch (motorType)
            {
                case MotorType.OcularLens:
                    motor = new OcularLensMotorClient(this.ClientSession, instanceId);
                    break;
                case MotorType.CornealLens:
                    motor = new CornealLensMotorClient(this.ClientSession, instanceId);
                    break;
                default:
                    motor = new MotorClient(this.ClientSession, instanceId);
                    break;
            }
            // The same object is stored under both keys, so a motor reached through Motors and
            // through _motorIndex is one instance.
            _motorIndex.Add(instanceId, motor);
            _motors.Add(motorType, motor);
        }

        private void InitalizeOperationInstance(OperationInstanceId instanceId)
        {
            // One OperationClient per id, bound to the current session; a repeated id throws from
            // Add.
            OperationClient op = new OperationClient(this.ClientSession, instanceId);
            _operationIndex.Add(instanceId, op);
        }

        public IOperation AutoPolarizationDualFullSweep
        {
            // The registered operation is read from the index directly, without the initialization
            // check used by the other operation getters.
            get { return _operationIndex[OperationInstanceId.AutoPolarizationDualFullSweep]; }
        }

        public ICameraController CameraController
        {
            get 
            {
                if (!_isInitialized)
                {
                    return null;
                }
                // Both checks must pass: the controller must be initialized and the server must
                // report a camera controller. The server is asked on each read.
                if (this.ClientSession.AcquisitionControllerProxyWrapper.GetIsCameraControllerNull())
                {
                    return null;
                }
                return _cameraController; 
            }
        }

        public IFirmwareController FirmwareController
        {
            get 
            {
                if (!_isInitialized)
                {
                    return null;
                }
                // Here the null test is the wrapper's own IsNull property, not a server call made
                // by this getter.
                if (_firmwareController.IsNull)
                {
                    return null;
                }
                return _firmwareController; 
            }
        }

        public void LoadAcquisitionPattern()
        {
            Helpers.NotImplemented(this, new StackFrame().GetMethod().Name);
            throw new NotImplementedException();
        }

        public void LoadAlignmentPattern(PatternType patternType)
        {
            Helpers.NotImplemented(this, new StackFrame().GetMethod().Name);
            throw new NotImplementedException();
        }

        public void CancelHDProcessing()
        {
            // This asks the server to cancel high definition processing; completion is reported
            // through HighDefinitionProcessingComplete.
            this.ClientSession.AcquisitionControllerProxyWrapper.CancelHDProcessing();
        }

        public FundusScanData ExternalFundusData
        {
            get
            {
                throw new NotImplementedException();
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        public double AxialScaleFactor
        {
            get
            {
                // The OCT calibration getters here and below have no initialization check and read
                // the server on each access.
                return this.ClientSession.AcquisitionControllerProxyWrapper.GetAxialScaleFactor();
            }
        }

        public void ConfigureOct(bool opticalEnhancedDepth, double dispersionCoefficient2OpticalDelta, double axialScaleFactor, double opticalScaleX, double opticalScaleY, int deltaZReferenceArmPosition)
        {
            // All six reconstruction and scaling values are sent in one call. The three methods
            // below send smaller subsets of the same values.
            this.ClientSession.AcquisitionControllerProxyWrapper.ConfigureOct(opticalEnhancedDepth, dispersionCoefficient2OpticalDelta, axialScaleFactor, opticalScaleX, opticalScaleY, deltaZReferenceArmPosition);
        }

        public void ConfigureOctDeltaZReferenceArmPosition(int deltaZReferenceArmPosition)
        {
            this.ClientSession.AcquisitionControllerProxyWrapper.ConfigureOctDeltaZReferenceArmPosition(deltaZReferenceArmPosition);
        }

        public void ConfigureOctOpticalScales(double opticalScaleX, double opticalScaleY)
        {
            this.ClientSession.AcquisitionControllerProxyWrapper.ConfigureOctOpticalScales(opticalScaleX, opticalScaleY);
        }

        public void ConfigureOctReconstruction(bool opticalEnhancedDepth, double dispersionCoefficient2OpticalDelta, double axialScaleFactor)
        {
            this.ClientSession.AcquisitionControllerProxyWrapper.ConfigureOctReconstruction(opticalEnhancedDepth, dispersionCoefficient2OpticalDelta, axialScaleFactor);
        }

        public PatternType CurrentAcquisitionPattern
        {
            get
            {
                // The acquisition and alignment patterns are read separately from the server; the
                // alignment pattern uses its own AlignmentPatternType.
                return this.ClientSession.AcquisitionControllerProxyWrapper.GetCurrentAcquisitionPattern();
            }
        }

        public AlignmentPatternType CurrentAlignmentPattern
        {
            get
            {
                return this.ClientSession.AcquisitionControllerProxyWrapper.GetCurrentAlignmentPattern();
            }
        }

        public int DeltaZReferenceArmPosition
        {
            get
            {
                return this.ClientSession.AcquisitionControllerProxyWrapper.GetDeltaZReferenceArmPosition();
            }
        }

        public double DispersionCoefficient1
        {
            // The dispersion coefficients are read from the server on each access;
            // DispersionCoefficient2OpticalDelta is also one of the ConfigureOct inputs.
            get { return this.ClientSession.AcquisitionControllerProxyWrapper.GetDispersionCoefficient1(); }
        }

        public double DispersionCoefficient2
        {
            get { return this.ClientSession.AcquisitionControllerProxyWrapper.GetDispersionCoefficient2(); }
        }

        public double DispersionCoefficient2OpticalDelta
        {
            get { return this.ClientSession.AcquisitionControllerProxyWrapper.GEtDispersionCoefficient2OpticalDelta(); }
        }

        public int EnhancedDepthZOffset
        {
            get
            {
                return this.ClientSession.AcquisitionControllerProxyWrapper.GetEnhancedDepthZOffset();
            }
        }

        public string FirmwareSelfTestError
        {
            // The self-test error and warning strings are read from the server as they are.
            get { return this.ClientSession.AcquisitionControllerProxyWrapper.GetFirmwareSelfTestError(); }
        }

        public string FirmwareSelfTestWarning
        {
            get { return this.ClientSession.AcquisitionControllerProxyWrapper.GetFirmwareSelfTestWarning(); }
        }

        public RepeatScanSettings GetRepeatScanSettings()
        {
            // Unlike the RepeatScanSettings property, there is no initialization or null check and
            // no filling of locally kept frames; the server's result is converted directly.
            return this.ClientSession.AcquisitionControllerProxyWrapper.GetRepeatScanSettings().ToRepeatScanSettings();
        }

        public IScanPatternProperties GetScanPatternPropertiesAcquisition()
        {
            // The proxy's results are returned directly as interfaces, with no conversion.
            return this.ClientSession.AcquisitionControllerProxyWrapper.GetScanPatternPropertiesAcquisition();
        }

        public IScanSettings GetScanSettingsAcquisition()
        {
            return this.ClientSession.AcquisitionControllerProxyWrapper.GetScanSettingsAcquisition();
        }

        public IOCTScannerSettings GetScannerSettings()
        {
            return this.ClientSession.AcquisitionControllerProxyWrapper.GetScannerSettings();
        }

        public bool IsSpotlightMode
        {
            get
            {
                // Both accessors forward to the server with no initialization check.
                return this.ClientSession.AcquisitionControllerProxyWrapper.GetIsSpotlightMode();
            }
            set
            {
                this.ClientSession.AcquisitionControllerProxyWrapper.SetIsSpotlightMode(value);
            }
        }

        public void LoadAlgorithmParameters(Sylelin.Oct.Analysis.VolumeProcessing.Modality modality)
        {
            Helpers.NotImplemented(this, new StackFrame().GetMethod().Name);
            throw new NotImplementedException();
        }

        public double OpticalScaleX
        {
            get
            {
                // The optical scales are read back from the server; ConfigureOct and
                // ConfigureOctOpticalScales set them.
                return this.ClientSession.AcquisitionControllerProxyWrapper.GetOpticalScaleX();
            }
        }

        public double OpticalScaleY
        {
            get
            {
                return this.ClientSession.AcquisitionControllerProxyWrapper.GetOpticalScaleY();
            }
        }

        public double PatternAngle
        {
            get
            {
                // The pattern angle is read from the server; the Set...Angle methods below change
                // it.
                return this.ClientSession.AcquisitionControllerProxyWrapper.GetPatternAngle();
            }
        }

        public double PatternXScaleAcquisition
        {
            // Acquisition and alignment patterns have separate X and Y scales, each read from the
            // server on access.
            get
            {
                return this.ClientSession.AcquisitionControllerProxyWrapper.GetPatternXScaleAcquisition();
            }
        }

        public double PatternXScaleAlignment
        {
            get
            {
                return this.ClientSession.AcquisitionControllerProxyWrapper.GetPatternXScaleAlignment();
            }
        }

        public double PatternYScaleAcquisition
        {
            get
            {
                return this.ClientSession.AcquisitionControllerProxyWrapper.GetPatternYScaleAcquisition();
            }
        }

        public double PatternYScaleAlignment
        {
            get
            {
                return this.ClientSession.AcquisitionControllerProxyWrapper.GetPatternYScaleAlignment();
            }
        }

        public void SetAcquisitionType(PatternType acquisitionType)
        {
            // The acquisition pattern type is set alone; AcquisitionTypeChanged reports the
            // result.
            this.ClientSession.AcquisitionControllerProxyWrapper.SetAcquisitionType(acquisitionType);
        }

        public void SetAlignmentAndAcquisitionType(AlignmentPatternType alignmentType, LoReFoScanType loReFoMode, PatternType acquisitionType, double widthMm, double heightMm, double angle)
        {
            // The six-argument form also sends width, height and angle. The three-argument form
            // below calls a separate proxy method, SetAlignmentAndAcquisitionTypeWithPattern, that
            // takes no size or angle.
            this.ClientSession.AcquisitionControllerProxyWrapper.SetAlignmentAndAcquisitionType(alignmentType, loReFoMode, acquisitionType, widthMm, heightMm, angle);
        }

        public void SetAlignmentAndAcquisitionType(AlignmentPatternType alignmentType, LoReFoScanType loReFoMode, PatternType acquisitionType)
        {
            this.ClientSession.AcquisitionControllerProxyWrapper.SetAlignmentAndAcquisitionTypeWithPattern(alignmentType, loReFoMode, acquisitionType);
        }

        public void SetAlignmentType(AlignmentPatternType alignmentPattern, LoReFoScanType loReFoMode)
        {
            // The alignment pattern is set together with the LoReFo mode in one call.
            this.ClientSession.AcquisitionControllerProxyWrapper.SetAlignmentType(alignmentPattern, loReFoMode);
        }

        public void SetPatternScale(double xScale, double yScale)
        {
            // The pattern scale and size setters forward as given. Unlike SetScanPatternOffsets,
            // none of them pumps dispatcher events.
            this.ClientSession.AcquisitionControllerProxyWrapper.SetPatternScale(xScale, yScale);
        }

        public void SetPatternScaleAndAngle(double xScale, double yScale, double angle)
        {
            this.ClientSession.AcquisitionControllerProxyWrapper.SetPatternScaleAndAngle(xScale, yScale, angle);
        }

        public void SetPatternWidthAndHeightMm(double widthMm, double heightMm)
        {
            this.ClientSession.AcquisitionControllerProxyWrapper.SetPatternWidthAndHeightMm(widthMm, heightMm);
        }

        public void SetPatternWidthHeightMmAndAngle(double widthMm, double heightMm, double angle)
        {
            this.ClientSession.AcquisitionControllerProxyWrapper.SetPatternWidthHeightMmAndAngle(widthMm, heightMm, angle);
        }

        public void SetPatternWidthMmAndAngle(double widthMm, double angle)
        {
            this.ClientSession.AcquisitionControllerProxyWrapper.SetPatternWidthMmAndAngle(widthMm, angle);
        }

        public void SetScanPatternSettingsAndApplyToTables(double length, double spacing, int rotation, bool isMeshPattern = false)
        {
            // Reached only when isMeshPattern is passed explicitly, since three-argument calls
            // bind to the other overload. This version does not call DoEvents.
            this.ClientSession.AcquisitionControllerProxyWrapper.SetScanPatternSettingsAndApplyToTables(length, spacing, rotation, isMeshPattern);
        }

        public void SetScanType(PatternType scanType, bool enhancedDepthOnlyChange = false)
        {
            // Reached when enhancedDepthOnlyChange is passed explicitly; this version does not
            // call DoEvents.
            this.ClientSession.AcquisitionControllerProxyWrapper.SetScanType(scanType, enhancedDepthOnlyChange);
        }

        public double SpecifiedPatternHeightMm
        {
            get
            {
                // Returns the pattern size recorded by the server, as opposed to the scales.
                return this.ClientSession.AcquisitionControllerProxyWrapper.GetSpecifiedPatternHeightMm();
            }
        }

        public double SpecifiedPatternWidthMm
        {
            get
            {
                return this.ClientSession.AcquisitionControllerProxyWrapper.GetSpecifiedPatternWidthMm();
            }
        }

        bool IOctHardwareController.Stop()
        {
            // The hardware-interface Stop returns the server's result, does not set the local
            // stopped flag, and lets CommunicationException propagate.
            return this.ClientSession.AcquisitionControllerProxyWrapper.StopRemote();
        }

        public long TimeToApplyScanPatternSettings
        {
            get
            {
                // The value is read from the server as a long, in whatever unit the server uses.
                return this.ClientSession.AcquisitionControllerProxyWrapper.GetTimeToApplyScanPatternSettings();
            }
        }

        public bool UsingEnhancedDepth
        {
            get
            {
                // This is read from the server separately from EnhancedDepthMode and has no
                // initialization check.
                return this.ClientSession.AcquisitionControllerProxyWrapper.GetUsingEnhancedDepth();
            }
        }

        public IZTrackingController ZTrackingController
        {
            // Returns the wrapper created in InitialzieInstances with no initialization check;
            // Dispose does not null this field.
            get { return _zTrackingControllerClient; }
        }

        public ZTrackingController ZTrackingControllerEx
        {
            get
            {
                Helpers.NotImplemented(this, new StackFrame().GetMethod().Name);
                throw new NotImplementedException();
            }
        }

        public void ReLoadAlignmentPattern(bool suppressEventNotification = false)
        {
            // The flag is passed through to the server unchanged; with the default false, the
            // server's own event notification is not suppressed.
            this.ClientSession.AcquisitionControllerProxyWrapper.ReLoadAlignmentPattern(suppressEventNotification);
        }

        public float TrackingRescanErrorThreshold
        {
            get
            {
                Helpers.NotImplemented(this, new StackFrame().GetMethod().Name);
                throw new NotImplementedException();
            }
            set
            {
                Helpers.NotImplemented(this, new StackFrame().GetMethod().Name);
                throw new NotImplementedException();
            }
        }

        public void SetMeshScanPatternSettingsAndApplyToTables(double length, double spacing, int rotation)
        {
            // The mesh variant goes to a separate proxy method instead of passing isMeshPattern
            // true to SetScanPatternSettingsAndApplyToTables, and does not pump dispatcher events.
            this.ClientSession.AcquisitionControllerProxyWrapper.SetMeshScanPatternSettingsAndApplyToTables(length, spacing, rotation);
        }
        #endregion
    }
}
