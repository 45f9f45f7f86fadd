/*
 * Gives the client side an IFirmwareController whose firmware facts (version, FPGA version,
 * calibration, self-test results, fixation scale) are fetched from
 * ClientSession.FirmwareControllerProxyWrapper on every read. Device members are taken from
 * elsewhere. Chinrest and FixationDevice come from the parent OctEngineControllerClient, while
 * Motors and OcularLensMotor are read through the static OctManager.OctEngineController. The
 * session and the parent controller are fixed at construction, and SystemParameters is a
 * FirmwareParametersClient built on the same session.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.ServiceModel;
using System.Security.Policy;
using SYLELIN.OctEngine.Core.Controllers;
using SYLELIN.OctEngine.Core.Devices;
using SYLELIN.OctEngine.Core.Diagnostics;
using SYLELIN.OctEngine.Wcf.Data;
using SYLELIN.OctEngine.Wcf.Services;
using SYLELIN.SDOCT.FirmwareBridge;
using master = SYLELIN.OctEngine.Core;
using slave = SYLELIN.OctEngine.Wcf.Data;

namespace SYLELIN.OctEngine.ConnectionManager
{
    /// <summary>
    /// Registered with the base as InstanceType.FirmwareController, and its remote calls go through
    /// the inherited ClientSession.
    /// </summary>
    internal class FirmwareControllerClient : BaseClientInstance, IFirmwareController
    {
        /// <summary>
        /// Supplies the Chinrest and FixationDevice instances, so those match what the parent
        /// controller exposes.
        /// </summary>
        private OctEngineControllerClient _parentController;
        /// <summary>
        /// Built once in the constructor, so every read of SystemParameters returns this same
        /// object.
        /// </summary>
        private FirmwareParametersClient _systemParameters;

        public FirmwareControllerClient(OctEngineControllerClient parentController,
            ClientSession _clientSession)
            : base(_clientSession, InstanceType.FirmwareController)
        {
            _parentController = parentController;
            _systemParameters = new FirmwareParametersClient(_clientSession);
        }

        /// <summary>
        /// Always 0; this instance reports no other id to the base class.
        /// </summary>
        internal override int InstanceId
        {
            get { return 0; }
        }

        protected override void OnInstanceEvent(EventRecord eventRecord)
        {
            var eventObject = (FirmwareControllerEventType) eventRecord.EventType;
            Helpers.NotImplemented(this, new StackFrame().GetMethod().Name);
            throw new NotImplementedException();
        }

        /// <summary>
        /// Each read is a separate remote call through the proxy wrapper; nothing is cached here.
        /// </summary>
        internal bool IsNull
        {
            get
            {
                return ClientSession.FirmwareControllerProxyWrapper.GetIsNull();
            }
        }

        /// <summary>
        /// Fetched and converted with ToFirmwareCalibration on every read, so two reads can differ
        /// if the remote values change between them.
        /// </summary>
        public FirmwareCalibration CalibrationValues
        {
            get
            {
                return ClientSession.FirmwareControllerProxyWrapper.GetCalibrationValues().ToFirmwareCalibration();
            }
        }

        /// <summary>
        /// Delegates to the parent controller rather than asking the firmware proxy.
        /// </summary>
        public Core.Devices.IChinrest Chinrest
        {
            get
            {
                return _parentController.Chinrest;
            }
        }

        public event EventHandler<EventArgs> CommunicationInactive
        {
            add
            {
                Helpers.NotImplemented(this, new StackFrame().GetMethod().Name);
                throw new NotImplementedException();
            }
            remove
            {
                Helpers.NotImplemented(this, new StackFrame().GetMethod().Name);
                throw new NotImplementedException();
            }
        }

        public master.Devices.IControllerStatus ControllerStatus
        {
            get
            {
                Helpers.NotImplemented(this, new StackFrame().GetMethod().Name);
                throw new NotImplementedException();
            }
        }

        public Core.Devices.ICornealLens CornealLensMotor
        {
            get
            {
                Helpers.NotImplemented(this, new StackFrame().GetMethod().Name);
                throw new NotImplementedException();
            }
        }

        public FirmwareDiagnostic DiagnosticParameters
        {
            get
            {
                Helpers.NotImplemented(this, new StackFrame().GetMethod().Name);
                throw new NotImplementedException();
            }
        }

        public void Dispose()
        {
            Helpers.NotImplemented(this, new StackFrame().GetMethod().Name);
            throw new NotImplementedException();
        }

        public void Enable(bool enable)
        {
            Helpers.NotImplemented(this, new StackFrame().GetMethod().Name);
            throw new NotImplementedException();
        }

        /// <summary>
        /// Fetched remotely on each access; callers that read it often pay one call per read.
        /// </summary>
        public string FirmwareVersion
        {
            get { return ClientSession.FirmwareControllerProxyWrapper.GetFirmwareVersion(); }
        }


        /// <summary>
        /// Returns the parent controller's Fixation, not a device held by this class.
        /// </summary>
        public Core.Devices.IFixationDevice FixationDevice
        {
            get
            {
                return _parentController.Fixation;
            }
        }


        /// <summary>
        /// Like FirmwareVersion, read straight from the proxy wrapper each time.
        /// </summary>
        public string FpgaVersion
        {
            get
            {
                return ClientSession.FirmwareControllerProxyWrapper.GetFpgaVersion();
            }
        }

        public TestResult Initialize(Core.OctEngineConfiguration octConfig)
        {
            Helpers.NotImplemented(this, new StackFrame().GetMethod().Name);
            throw new NotImplementedException();
        }

        public Core.Devices.IIrisIllumination IrisIllumination
        {
            get
            {
                Helpers.NotImplemented(this, new StackFrame().GetMethod().Name);
                throw new NotImplementedException();
            }
        }


        /// <summary>
        /// Read remotely each time, so it can change between reads while the remote side
        /// initializes.
        /// </summary>
        public bool IsInitialized
        {
            get
            {
                return ClientSession.FirmwareControllerProxyWrapper.GetIsInitialized();
            }
        }

        public IGalvo LGalvo
        {
            get
            {
                Helpers.NotImplemented(this, new StackFrame().GetMethod().Name);
                throw new NotImplementedException();
            }
        }

        public event EventHandler<Core.Devices.MotorMoveCompleteEventArgs> MotorMoveComplete
        {
            add
            {
                Helpers.NotImplemented(this, new StackFrame().GetMethod().Name);
                throw new NotImplementedException();
            }
            remove
            {
                Helpers.NotImplemented(this, new StackFrame().GetMethod().Name);
                throw new NotImplementedException();
            }
        }

        public event EventHandler<Core.Devices.MotorPositionEventArgs> MotorPositionChanged
        {
            add
            {
                Helpers.NotImplemented(this, new StackFrame().GetMethod().Name);
                throw new NotImplementedException();
            }
            remove
            {
                Helpers.NotImplemented(this, new StackFrame().GetMethod().Name);
                throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Reads through the static OctManager.OctEngineController rather than _parentController,
        /// so it follows whichever controller OctManager currently holds.
        /// </summary>
        public Dictionary<MotorType, IMotor> Motors
        {
            get
            {
                return OctManager.OctEngineController.Motors;
            }
        }


        /// <summary>
        /// The dictionary indexer throws KeyNotFoundException when there is no OcularLens entry,
        /// and the as cast yields null when that motor does not implement IOcularLensMotor.
        /// </summary>
        public IOcularLensMotor OcularLensMotor
        {
            get
            {
                return OctManager.OctEngineController.Motors[MotorType.OcularLens] as IOcularLensMotor;
            }
        }

        public event EventHandler<EventArgs> PingFailure
        {
            add
            {
                Helpers.NotImplemented(this, new StackFrame().GetMethod().Name);
                throw new NotImplementedException();
            }
            remove
            {
                Helpers.NotImplemented(this, new StackFrame().GetMethod().Name);
                throw new NotImplementedException();
            }
        }

        public IPowerSupply PowerSupply
        {
            get
            {
                Helpers.NotImplemented(this, new StackFrame().GetMethod().Name);
                throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Ping start and stop are passed straight to the proxy wrapper; this class keeps no ping
        /// state of its own.
        /// </summary>
        public void StartPing()
        {
            ClientSession.FirmwareControllerProxyWrapper.StartPing();
        }

        public void StopPing()
        {
            ClientSession.FirmwareControllerProxyWrapper.StopPing();
        }

        /// <summary>
        /// Separate from StopPing; the difference between the two is decided entirely by the proxy
        /// wrapper.
        /// </summary>
        public void StopPingingOnly()
        {
            ClientSession.FirmwareControllerProxyWrapper.StopPingingOnly();
        }

        /// <summary>
        /// Always the FirmwareParametersClient created in the constructor.
        /// </summary>
        public FirmwareParameters SystemParameters
        {
            get
            {
                return _systemParameters;
            }
        }

        public IGalvo XGalvo
        {
            get
            {
                Helpers.NotImplemented(this, new StackFrame().GetMethod().Name);
                throw new NotImplementedException();
            }
        }

        public IGalvo YGalvo
        {
            get
            {
                Helpers.NotImplemented(this, new StackFrame().GetMethod().Name);
                throw new NotImplementedException();
            }
        }

        public bool IgnoreLGalvoSldSetpointCheck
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

        /// <summary>
        /// The self-test error and warning strings are fetched remotely on every read.
        /// </summary>
        public string FirmwareSelfTestError
        {
            get { return ClientSession.FirmwareControllerProxyWrapper.GetFirmwareSelfTestError(); }
        }

        public string FirmwareSelfTestWarning
        {
            get { return ClientSession.FirmwareControllerProxyWrapper.GetFirmwareSelfTestWarning(); }
        }

        /// <summary>
        /// A null from the proxy wrapper is passed to the caller as is; FixationFOVScaleY below
        /// behaves the same way.
        /// </summary>
        public float? FixationFOVScaleX
        {
            get { return ClientSession.FirmwareControllerProxyWrapper.GetFixationFOVScaleX(); }
        }

        public float? FixationFOVScaleY
        {
            get { return ClientSession.FirmwareControllerProxyWrapper.GetFixationFOVScaleY(); }
        }

        public ISld FundusSld
        {
            get { Helpers.NotImplemented(this, new StackFrame().GetMethod().Name);
                throw new NotImplementedException();}
        }

        public ISld OctSld
        {
            get { Helpers.NotImplemented(this, new StackFrame().GetMethod().Name);
                throw new NotImplementedException();}
        }
    }
}
