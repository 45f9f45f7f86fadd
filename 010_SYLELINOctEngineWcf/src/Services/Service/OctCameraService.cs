/*
 * Exposes camera diagnostics over WCF. Each operation reads, writes or calls a member of the
 * OctCamera or the CameraController, reached through the host's engine controller viewed as
 * IDiagnosticsController, or it adds or removes camera event subscriptions for a client session.
 * Every public method except the constructor has one shape: it builds a ServiceOperation delegate
 * that holds the camera access, then hands it to the inherited ExecuteOperation with its own
 * method name. Void members use the plain ServiceOperation. Getters use ServiceOperation<T> and
 * return whatever ExecuteOperation<T> gives back. No method reads state of this class; all data
 * comes from the OctEngineHost, SessionIndex and LargeDataManager singletons.
 */
namespace SYLELIN.OctEngine.Wcf.Services.Service
{
    #region References

    using System.Diagnostics;
    using System.ServiceModel;
    using SYLELIN.OctEngine.Core.Controllers;
    using SYLELIN.OctEngine.Wcf.Data;
    using SYLELIN.OctEngine.Wcf.Services.Contracts;
    using SYLELIN.OctEngine.Wcf.Services.Host;
    using SYLELIN.OctEngine.Wcf.Services.EventListeners;

    #endregion

    /// <summary>
    /// WCF builds a fresh instance for every call and lets calls run concurrently, so a field here
    /// could not carry anything between calls; the shared state lives in the singletons the
    /// delegates read. Because IncludeExceptionDetailInFaults is false, exception details are not
    /// put into the faults sent back to the client.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerCall, ConcurrencyMode = ConcurrencyMode.Multiple, IncludeExceptionDetailInFaults = false)]
    public class OctCameraService : BaseService, IOctCameraService
    {
        #region Public Constructors
        /// <summary>
        /// Only passes the service name to BaseService; nothing else is set up per instance.
        /// </summary>
        public OctCameraService()
            : base("OctCameraService")
        { }
        #endregion

        #region Public Methods

        public void ActivateTable(SYLELIN.SDOCT.CorecoBridge.GalvoTableIndex galvoTable)
        {
            // The delegate only captures galvoTable; the camera is not touched when the delegate
            // is built, only when it is invoked.
            ServiceOperation operation = new ServiceOperation(delegate
            {
                // The as cast gives null when the engine controller does not implement
                // IDiagnosticsController, and the member access on the next line then throws
                // NullReferenceException inside the delegate. Each method repeats this lookup on
                // every call rather than caching it, so it reads the host's controller as it is at
                // that moment.
                var diagnosticsController = OctEngineHost.Instance.OctEngineController as IDiagnosticsController;
                diagnosticsController.CameraController.OctCamera.ActivateTable(galvoTable);
            });
            // new StackFrame() describes the frame of ActivateTable itself, not the anonymous
            // delegate, so the name handed to ExecuteOperation is ActivateTable. The same line in
            // every other method passes that method's own name.
            ExecuteOperation(operation, new StackFrame().GetMethod().Name);
        }

        public void CancelHDAveraging()
        {
            ServiceOperation operation = new ServiceOperation(delegate
            {
                var diagnosticsController = OctEngineHost.Instance.OctEngineController as IDiagnosticsController;
                diagnosticsController.CameraController.OctCamera.CancelHDAveraging();
            });
            ExecuteOperation(operation, new StackFrame().GetMethod().Name);
        }

        public void ClearLastLoFReFo()
        {
            ServiceOperation operation = new ServiceOperation(delegate
            {
                var diagnosticsController = OctEngineHost.Instance.OctEngineController as IDiagnosticsController;
                // The contract method is named ClearLastLoFReFo while the camera member it calls
                // is ClearLastLoReFo; ExecuteOperation receives the contract name.
                diagnosticsController.CameraController.OctCamera.ClearLastLoReFo();
            });
            ExecuteOperation(operation, new StackFrame().GetMethod().Name);
        }

        /// <returns>
        /// The <see cref="TupleDoubleData"/>.
        /// </returns>
        public TupleDoubleData GetPatternOffsetMM()
        {
            ServiceOperation<TupleDoubleData> operation = new ServiceOperation<TupleDoubleData>(delegate
            {
                var diagnosticsController = OctEngineHost.Instance.OctEngineController as IDiagnosticsController;
                double a, b;
                // The camera returns the two offsets through out parameters. They fill the first
                // two slots of TupleDoubleData and the third slot is fixed at 0, so offsets 1.5
                // and -0.25 come back as (1.5, -0.25, 0).
                diagnosticsController.CameraController.OctCamera.GetPatternOffsetMM(out a, out b);
                TupleDoubleData result = new TupleDoubleData(a, b, 0);
                return result;
            });
            return ExecuteOperation<TupleDoubleData>(operation, new StackFrame().GetMethod().Name);
        }

        /// <returns>
        /// The <see cref="SYLELIN.SDOCT.CorecoBridge.GalvoTableIndex"/>.
        /// </returns>
        public SYLELIN.SDOCT.CorecoBridge.GalvoTableIndex GetCurrentGalvoTableIndex()
        {
            ServiceOperation<SYLELIN.SDOCT.CorecoBridge.GalvoTableIndex> operation = new ServiceOperation<SYLELIN.SDOCT.CorecoBridge.GalvoTableIndex>(delegate
            {
                var diagnosticsController = OctEngineHost.Instance.OctEngineController as IDiagnosticsController;
                // The GalvoTableIndex value is returned as the camera reports it, with no
                // conversion; ActivateTable takes the same type.
                return diagnosticsController.CameraController.OctCamera.CurrentGalvoTableIndex;
            });
            return ExecuteOperation<SYLELIN.SDOCT.CorecoBridge.GalvoTableIndex>(operation, new StackFrame().GetMethod().Name);
        }

        /// <returns>
        /// The <see cref="string"/>.
        /// </returns>
        public string GetCurrentGalvoTableName()
        {
            ServiceOperation<string> operation = new ServiceOperation<string>(delegate
            {
                var diagnosticsController = OctEngineHost.Instance.OctEngineController as IDiagnosticsController;
                return diagnosticsController.CameraController.OctCamera.CurrentGalvoTableName;
            });
            return ExecuteOperation<string>(operation, new StackFrame().GetMethod().Name);
        }

        /// <returns>
        /// The <see cref="double"/>.
        /// </returns>
        public double GetDispersionCoefficient1()
        {
            ServiceOperation<double> operation = new ServiceOperation<double>(delegate
            {
                var diagnosticsController = OctEngineHost.Instance.OctEngineController as IDiagnosticsController;
                // This coefficient and the EnhancedDepth one below are read through separate
                // service calls, so a caller that needs both makes two round trips.
                return diagnosticsController.CameraController.OctCamera.DispersionCoefficient1;
            });
            return ExecuteOperation<double>(operation, new StackFrame().GetMethod().Name);
        }

        /// <returns>
        /// The <see cref="double"/>.
        /// </returns>
        public double GetDispersionCoefficient1EnhancedDepth()
        {
            ServiceOperation<double> operation = new ServiceOperation<double>(delegate
            {
                var diagnosticsController = OctEngineHost.Instance.OctEngineController as IDiagnosticsController;
                return diagnosticsController.CameraController.OctCamera.DispersionCoefficient1EnhancedDepth;
            });
            return ExecuteOperation<double>(operation, new StackFrame().GetMethod().Name);
        }

        /// <returns>
        /// The <see cref="FrameDataData"/>.
        /// </returns>
        public FrameDataData GetLastLoReFoImage()
        {
            ServiceOperation<FrameDataData> operation = new ServiceOperation<FrameDataData>(delegate
            {
                var diagnosticsController = OctEngineHost.Instance.OctEngineController as IDiagnosticsController;
                var frame = diagnosticsController.CameraController.OctCamera.LastLoReFoImage;
                // The frame read from LastLoReFoImage is handed to FrameDataData together with the
                // delivery depot of the LargeDataManager singleton; the way the image data reaches
                // the client is decided by those types.
                return new FrameDataData(frame, LargeDataManager.Instance.LargeDataDeliveryDepot);
            });
            return ExecuteOperation<FrameDataData>(operation, new StackFrame().GetMethod().Name);
        }

        /// <returns>
        /// The <see cref="double"/>.
        /// </returns>
        public double GetLoReFoHeightMM()
        {
            ServiceOperation<double> operation = new ServiceOperation<double>(delegate
            {
                var diagnosticsController = OctEngineHost.Instance.OctEngineController as IDiagnosticsController;
                // Height and width come from two separate calls, so a client that reads both can
                // see values taken at different moments.
                return diagnosticsController.CameraController.OctCamera.LoReFoHeightMm;
            });
            return ExecuteOperation<double>(operation, new StackFrame().GetMethod().Name);
        }

        /// <returns>
        /// The <see cref="double"/>.
        /// </returns>
        public double GetLoReFoWidthMM()
        {
            ServiceOperation<double> operation = new ServiceOperation<double>(delegate
            {
                var diagnosticsController = OctEngineHost.Instance.OctEngineController as IDiagnosticsController;
                return diagnosticsController.CameraController.OctCamera.LoReFoWidthMm;
            });
            return ExecuteOperation<double>(operation, new StackFrame().GetMethod().Name);
        }

        /// <returns>
        /// The <see cref="bool"/>.
        /// </returns>
        public bool GetMirrorScanX()
        {
            ServiceOperation<bool> operation = new ServiceOperation<bool>(delegate
            {
                var diagnosticsController = OctEngineHost.Instance.OctEngineController as IDiagnosticsController;
                return diagnosticsController.CameraController.OctCamera.MirrorScanX;
            });
            return ExecuteOperation<bool>(operation, new StackFrame().GetMethod().Name);
        }

        public void SetMirrorScanX(bool mirrorScanX)
        {
            ServiceOperation operation = new ServiceOperation(delegate
            {
                var diagnosticsController = OctEngineHost.Instance.OctEngineController as IDiagnosticsController;
                // The captured mirrorScanX is assigned only when the delegate runs; GetMirrorScanX
                // reads the same camera property back.
                diagnosticsController.CameraController.OctCamera.MirrorScanX = mirrorScanX;
            });
            ExecuteOperation(operation, new StackFrame().GetMethod().Name);
        }

        /// <returns>
        /// The <see cref="bool"/>.
        /// </returns>
        public bool GetMirrorScanY()
        {
            ServiceOperation<bool> operation = new ServiceOperation<bool>(delegate
            {
                var diagnosticsController = OctEngineHost.Instance.OctEngineController as IDiagnosticsController;
                return diagnosticsController.CameraController.OctCamera.MirrorScanY;
            });
            return ExecuteOperation<bool>(operation, new StackFrame().GetMethod().Name);
        }

        public void SetMirrorScanY(bool mirrorScanY)
        {
            ServiceOperation operation = new ServiceOperation(delegate
            {
                var diagnosticsController = OctEngineHost.Instance.OctEngineController as IDiagnosticsController;
                // Same pattern as SetMirrorScanX, for the Y axis and the MirrorScanY property.
                diagnosticsController.CameraController.OctCamera.MirrorScanY = mirrorScanY;
            });
            ExecuteOperation(operation, new StackFrame().GetMethod().Name);
        }

        /// <returns>
        /// The <see cref="bool"/>.
        /// </returns>
        public bool GetSldReady()
        {
            ServiceOperation<bool> operation = new ServiceOperation<bool>(delegate
            {
                var diagnosticsController = OctEngineHost.Instance.OctEngineController as IDiagnosticsController;
                // Reads the camera's SldReady flag as it is at call time; the value is not cached
                // here.
                return diagnosticsController.CameraController.OctCamera.SldReady;
            });
            return ExecuteOperation<bool>(operation, new StackFrame().GetMethod().Name);
        }

        /// <returns>
        /// The <see cref="bool"/>.
        /// </returns>
        public bool GetSwapXY()
        {
            ServiceOperation<bool> operation = new ServiceOperation<bool>(delegate
            {
                var diagnosticsController = OctEngineHost.Instance.OctEngineController as IDiagnosticsController;
                return diagnosticsController.CameraController.OctCamera.SwapXY;
            });
            return ExecuteOperation<bool>(operation, new StackFrame().GetMethod().Name);
        }

        public void SetSwapXY(bool swapXY)
        {
            ServiceOperation operation = new ServiceOperation(delegate
            {
                var diagnosticsController = OctEngineHost.Instance.OctEngineController as IDiagnosticsController;
                // Writes the camera's SwapXY property, the same one GetSwapXY reads.
                diagnosticsController.CameraController.OctCamera.SwapXY = swapXY;
            });
            ExecuteOperation(operation, new StackFrame().GetMethod().Name);
        }

        /// <returns>
        /// The <see cref="string"/>.
        /// </returns>
        public string GetCameraDriverVersion()
        {
            ServiceOperation<string> operation = new ServiceOperation<string>(delegate
            {
                var diagnosticsController = OctEngineHost.Instance.OctEngineController as IDiagnosticsController;
                // The driver, FPGA, API and Sapera versions, the serial number and
                // DisplayEveryNthFrame are read from CameraController itself, not from its
                // OctCamera as the other getters are.
                return diagnosticsController.CameraController.CameraDriverVersion;
            });
            return ExecuteOperation<string>(operation, new StackFrame().GetMethod().Name);
        }

        /// <returns>
        /// The <see cref="bool"/>.
        /// </returns>
        public bool GetIsAcquiring()
        {
            ServiceOperation<bool> operation = new ServiceOperation<bool>(delegate
            {
                var diagnosticsController = OctEngineHost.Instance.OctEngineController as IDiagnosticsController;
                // IsAcquiring is read once per call, so the answer can be stale by the time the
                // client gets it.
                return diagnosticsController.CameraController.OctCamera.IsAcquiring;
            });
            return ExecuteOperation<bool>(operation, new StackFrame().GetMethod().Name);
        }

        public void SubscribeEvent(int sessionId, OctCameraEventType eventType)
        {
            ServiceOperation operation = new ServiceOperation(delegate
            {
                // The session is looked up by the client-supplied id; what happens for an unknown
                // id is decided by SessionIndex.GetSession.
                Session session = SessionIndex.Instance.GetSession(sessionId);
                var diagnosticsController = OctEngineHost.Instance.OctEngineController as IDiagnosticsController;
                // The new listener receives the session's EventListener, the camera and the
                // requested event type; subscribing happens through this constructor rather than
                // through a direct call on the session.
                OctCameraEventListener eventListener = new OctCameraEventListener(session.EventListener, diagnosticsController.CameraController.OctCamera, eventType);
            });
            ExecuteOperation(operation, new StackFrame().GetMethod().Name);
        }

        public void UnsubscribeEvent(int sessionId, OctCameraEventType eventType)
        {
            ServiceOperation operation = new ServiceOperation(delegate
            {
                Session session = SessionIndex.Instance.GetSession(sessionId);
                // Unsubscribing goes straight to the session's EventListener, with
                // InstanceType.OctCamera and the event type cast to its integer value; an event
                // type whose underlying value is 3 is passed as 3.
                session.EventListener.UnsubscribeEvent(InstanceType.OctCamera, 0, (int)eventType);
            });
            ExecuteOperation(operation, new StackFrame().GetMethod().Name);
        }

        /// <returns>The <see cref="string"/>.</returns>
        public string CameraFpgaVersion()
        {
            ServiceOperation<string> operation = new ServiceOperation<string>(delegate
            {
                var diagnosticsController = OctEngineHost.Instance.OctEngineController as IDiagnosticsController;
                return diagnosticsController.CameraController.CameraFpgaVersion;
            });
            return ExecuteOperation<string>(operation, new StackFrame().GetMethod().Name);
        }

        /// <returns>The <see cref="string"/>.</returns>
        public string CameraSerialNumber()
        {
            ServiceOperation<string> operation = new ServiceOperation<string>(delegate
            {
                var diagnosticsController = OctEngineHost.Instance.OctEngineController as IDiagnosticsController;
                return diagnosticsController.CameraController.CameraSerialNumber;
            });
            return ExecuteOperation<string>(operation, new StackFrame().GetMethod().Name);
        }

        /// <returns>The <see cref="string"/>.</returns>
        public string CameraApiVersion()
        {
            ServiceOperation<string> operation = new ServiceOperation<string>(delegate
            {
                var diagnosticsController = OctEngineHost.Instance.OctEngineController as IDiagnosticsController;
                return diagnosticsController.CameraController.CameraApiVersion;
            });
            return ExecuteOperation<string>(operation, new StackFrame().GetMethod().Name);
        }

        /// <returns>The <see cref="int"/>.</returns>
        public int DisplayEveryNthFrame()
        {
            ServiceOperation<int> operation = new ServiceOperation<int>(delegate
            {
                var diagnosticsController = OctEngineHost.Instance.OctEngineController as IDiagnosticsController;
                // DisplayEveryNthFrame is returned as the controller's integer setting, unchanged.
                return diagnosticsController.CameraController.DisplayEveryNthFrame;
            });
            return ExecuteOperation<int>(operation, new StackFrame().GetMethod().Name);
        }

        /// <returns>The <see cref="string"/>.</returns>
        public string SaperaVersion()
        {
            ServiceOperation<string> operation = new ServiceOperation<string>(delegate
            {
                var diagnosticsController = OctEngineHost.Instance.OctEngineController as IDiagnosticsController;
                // The Sapera version string comes from CameraController, like the other version
                // getters.
                return diagnosticsController.CameraController.SaperaVersion;
            });
            return ExecuteOperation<string>(operation, new StackFrame().GetMethod().Name);
        }
        #endregion
    }
}
