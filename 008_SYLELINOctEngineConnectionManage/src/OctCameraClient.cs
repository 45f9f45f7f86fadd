/*
 * Acts as the client-side OCT camera: each working member forwards a read, write or command to the
 * host through ClientSession.OctCameraProxyWrapper and keeps no local copy of camera state. Host
 * notifications arrive in OnInstanceEvent as EventRecords, and their EventType is cast to
 * OctCameraEventType; Started is raised to local handlers from there. The Started accessors tie
 * the host subscription for this SessionId to whether any local handler is attached. The
 * constructor builds an SldClient on the same ClientSession, and Sld exposes it, so SLD calls go
 * through the same session as the camera calls.
 */
using SYLELIN.OctEngine.Core;
using SYLELIN.OctEngine.Core.Devices;
using SYLELIN.OctEngine.Core.OctSystem;
using SYLELIN.OctEngine.Wcf.Data;
using SYLELIN.SDOCT.CorecoBridge;
using SYLELIN.SDOCT.FirmwareBridge;
using SYLELIN.SDOCT.ScanPatterns;
using System;
using System.Collections;

namespace SYLELIN.OctEngine.ConnectionManager
{
    /// <summary>
    /// Passes InstanceType.OctCamera to the base together with the session, and overrides the base
    /// hooks InstanceId and OnInstanceEvent.
    /// </summary>
    internal class OctCameraClient : BaseClientInstance, IOctCamera
    {
        #region Internal Objects

        /// <summary>
        /// Assigned only in InitialzieInstances during construction and never reassigned in this
        /// class, so Sld returns the same SldClient for the life of this object.
        /// </summary>
        private SldClient _sld;

        #endregion

        /// <summary>
        /// Base construction runs first with the session and InstanceType.OctCamera, then the SLD
        /// client is created, so Sld is non-null once the constructor returns.
        /// </summary>
        public OctCameraClient(ClientSession _clientSession) : base(_clientSession, InstanceType.OctCamera)
        {
            InitialzieInstances();
        }

        /// <summary>
        /// Constant 0 for every OctCameraClient, so two clients on different sessions report the
        /// same id.
        /// </summary>
        internal override int InstanceId => 0;

        /// <summary>
        /// Casts the integer EventType to OctCameraEventType without a range check and switches on
        /// it. For example, a record whose EventType equals (int)OctCameraEventType.Started calls
        /// every attached Started handler once, with this client as sender and a new empty
        /// EventArgs.
        /// </summary>
        protected override void OnInstanceEvent(EventRecord eventRecord)
        {
            OctCameraEventType eventType = (OctCameraEventType)eventRecord.EventType;

            switch (eventType)
            {
                case OctCameraEventType.Started:
                    {
                        // Null means no local handler is attached, and the check avoids invoking a
                        // null delegate if the host sends Started after the last handler was
                        // removed. Handlers run synchronously on the thread that called
                        // OnInstanceEvent.
                        if (_startedEvent != null)
                        {
                            _startedEvent(this, new EventArgs());
                        }
                        break;
                    }
                default:
                    {
                        Helpers.NotImplemented(this, new System.Diagnostics.StackFrame().GetMethod().Name);
                        throw new NotImplementedException();
                    }
            }
        }

        public void ActivateTable(GalvoTableIndex galvoTable)
        {
            // Forwards the table choice to the host without storing it, so CurrentGalvoTableIndex
            // reads the result back from the host rather than from a local field.
            ClientSession.OctCameraProxyWrapper.ActivateTable(galvoTable);
        }

        public void ClearLastLoReFo()
        {
            // Calls the proxy member ClearLastLoFReFo. No image is held locally, so the effect
            // shows only through LastLoReFoImage, which also reads from the host.
            ClientSession.OctCameraProxyWrapper.ClearLastLoFReFo();
        }

        /// <summary>
        /// Computed on every get by a proxy call. Two reads can differ if the host switched tables
        /// in between, and the same holds for CurrentGalvoTableName.
        /// </summary>
        public GalvoTableIndex CurrentGalvoTableIndex => ClientSession.OctCameraProxyWrapper.GetCurrentGalvoTableIndex();

        public string CurrentGalvoTableName => ClientSession.OctCameraProxyWrapper.GetCurrentGalvoTableName();

        /// <summary>
        /// DispersionCoefficient1 and DispersionCoefficient1EnhancedDepth come from separate proxy
        /// calls that return separate host values, and neither is derived from the other here.
        /// </summary>
        public double DispersionCoefficient1 => ClientSession.OctCameraProxyWrapper.GetDispersionCoefficient1();

        public double DispersionCoefficient1EnhancedDepth => ClientSession.OctCameraProxyWrapper.GetDispersionCoefficient1EnhancedDepth();

        /// <summary>
        /// Both axes come back in one TupleDoubleData from a single proxy call and are then split.
        /// X and Y therefore come from the same host read, not from two reads that a change on the
        /// host could fall between.
        /// </summary>
        public void GetPatternOffsetMM(out double xMm, out double yMm)
        {
            TupleDoubleData data = ClientSession.OctCameraProxyWrapper.GetPatternOffsetMM();
            xMm = data.ValueX;
            yMm = data.ValueY;
        }

        public ArrayList GetTableEntries(uint table)
        {
            Helpers.NotImplemented(this, new System.Diagnostics.StackFrame().GetMethod().Name);
            throw new NotImplementedException();
        }

        public event EventHandler<ProcessingCompleteEventArgs> HighDefinitionProcessingComplete
        {
            add
            {
                Helpers.NotImplemented(this, new System.Diagnostics.StackFrame().GetMethod().Name);
                throw new NotImplementedException();
            }
            remove
            {
                Helpers.NotImplemented(this, new System.Diagnostics.StackFrame().GetMethod().Name);
                throw new NotImplementedException();
            }
        }

        public void Initialize(string cameraConfigFile, bool largeTableSupport)
        {
            Helpers.NotImplemented(this, new System.Diagnostics.StackFrame().GetMethod().Name);
            throw new NotImplementedException();
        }

        public void Initialize(string cameraConfigFile)
        {
            Helpers.NotImplemented(this, new System.Diagnostics.StackFrame().GetMethod().Name);
            throw new NotImplementedException();
        }

        public FrameData LastLoReFoImage
        {
            get
            {
                // Each read fetches the image from the host and converts it with ToFrameData, and
                // nothing is cached. A caller that uses the frame more than once should keep the
                // returned FrameData rather than read the property again.
                FrameDataData data = ClientSession.OctCameraProxyWrapper.GetLastLoReFoImage();
                return data.ToFrameData();
            }
        }

        /// <summary>
        /// Height and width are two separate proxy calls. Unlike the pattern offset, they are not
        /// fetched as one pair.
        /// </summary>
        public double LoReFoHeightMm => ClientSession.OctCameraProxyWrapper.GetLoReFoHeightMM();

        public event EventHandler<Core.Devices.AcquiredImageEventArgs> LoReFoImageAcquired
        {
            add
            {
                Helpers.NotImplemented(this, new System.Diagnostics.StackFrame().GetMethod().Name);
                throw new NotImplementedException();
            }
            remove
            {
                Helpers.NotImplemented(this, new System.Diagnostics.StackFrame().GetMethod().Name);
                throw new NotImplementedException();
            }
        }

        public double LoReFoWidthMm => ClientSession.OctCameraProxyWrapper.GetLoReFoWidthMM();

        public void LoadAndActivateTable(string tableFileName, GalvoTableIndex galvoTable, bool mirrorXandY)
        {
            Helpers.NotImplemented(this, new System.Diagnostics.StackFrame().GetMethod().Name);
            throw new NotImplementedException();
        }

        public void LoadTable(string tableFileName, GalvoTableIndex galvoTable, bool mirrorXandY)
        {
            Helpers.NotImplemented(this, new System.Diagnostics.StackFrame().GetMethod().Name);
            throw new NotImplementedException();
        }

        /// <summary>
        /// Getter and setter both go to the host with no local field, so a read returns the host's
        /// current value rather than a copy of what this client last set.
        /// </summary>
        public bool MirrorScanX
        {
            get
            {
                return ClientSession.OctCameraProxyWrapper.GetMirrorScanX();
            }
            set
            {
                ClientSession.OctCameraProxyWrapper.SetMirrorScanX(value);
            }
        }

        /// <summary>
        /// Same host pass-through as MirrorScanX, for the Y axis.
        /// </summary>
        public bool MirrorScanY
        {
            get
            {
                return ClientSession.OctCameraProxyWrapper.GetMirrorScanY();
            }
            set
            {
                ClientSession.OctCameraProxyWrapper.SetMirrorScanY(value);
            }
        }

        public OctPatternData OctPatternData
        {
            get
            {
                Helpers.NotImplemented(this, new System.Diagnostics.StackFrame().GetMethod().Name);
                throw new NotImplementedException();
            }
        }

        public event EventHandler<AcquireCompleteEventArgs> PatternAcquireComplete
        {
            add
            {
                Helpers.NotImplemented(this, new System.Diagnostics.StackFrame().GetMethod().Name);
                throw new NotImplementedException();
            }
            remove
            {
                Helpers.NotImplemented(this, new System.Diagnostics.StackFrame().GetMethod().Name);
                throw new NotImplementedException();
            }
        }

        public GalvoTable ReadGalvoTableHeader(string tableFileName)
        {
            Helpers.NotImplemented(this, new System.Diagnostics.StackFrame().GetMethod().Name);
            throw new NotImplementedException();
        }

        public event EventHandler<LocationEventArgs> ScanPatternOffsetChanged
        {
            add
            {
                Helpers.NotImplemented(this, new System.Diagnostics.StackFrame().GetMethod().Name);
                throw new NotImplementedException();
            }
            remove
            {
                Helpers.NotImplemented(this, new System.Diagnostics.StackFrame().GetMethod().Name);
                throw new NotImplementedException();
            }
        }

        public event EventHandler<EventArgs> ScanPatternSettingsChanged
        {
            add
            {
                Helpers.NotImplemented(this, new System.Diagnostics.StackFrame().GetMethod().Name);
                throw new NotImplementedException();
            }
            remove
            {
                Helpers.NotImplemented(this, new System.Diagnostics.StackFrame().GetMethod().Name);
                throw new NotImplementedException();
            }
        }

        public void SetPatternLengthSpaceAngleAndApplyToTables(double length, double spacing, double angle, bool mirrorXandMirrorY)
        {
            Helpers.NotImplemented(this, new System.Diagnostics.StackFrame().GetMethod().Name);
            throw new NotImplementedException();
        }

        public event EventHandler ScanningFinished
        {
            add
            {
                Helpers.NotImplemented(this, new System.Diagnostics.StackFrame().GetMethod().Name);
                throw new NotImplementedException();
            }
            remove
            {
                Helpers.NotImplemented(this, new System.Diagnostics.StackFrame().GetMethod().Name);
                throw new NotImplementedException();
            }
        }

        public event EventHandler<FrameReconstructedEventArgs> FrameReconstructed
        {
            add
            {
                Helpers.NotImplemented(this, new System.Diagnostics.StackFrame().GetMethod().Name);
                throw new NotImplementedException();

            }
            remove
            {
                Helpers.NotImplemented(this, new System.Diagnostics.StackFrame().GetMethod().Name);
                throw new NotImplementedException();
            }
        }

        public void SetPatternOffsetMM(double xOffsetMm, double yOffsetMm)
        {
            Helpers.NotImplemented(this, new System.Diagnostics.StackFrame().GetMethod().Name);
            throw new NotImplementedException();
        }

        public void SetPatternScaleAndAngle(double xScale, double yScale, double angle, bool mirrorXandMirrorY)
        {
            Helpers.NotImplemented(this, new System.Diagnostics.StackFrame().GetMethod().Name);
            throw new NotImplementedException();
        }

        /// <summary>
        /// Read through the camera proxy, not through the Sld client, although both use the same
        /// ClientSession.
        /// </summary>
        public bool SldReady => ClientSession.OctCameraProxyWrapper.GetSldReady();

        /// <summary>
        /// Backing delegate for Started. The accessors below treat null as meaning that this client
        /// holds no host subscription for the Started type.
        /// </summary>
        private event EventHandler<EventArgs> _startedEvent;
        /// <summary>
        /// The custom accessors keep one host subscription for all local handlers. The host is
        /// asked to send Started for this SessionId when the first handler arrives, and the
        /// subscription is released when the last handler leaves.
        /// </summary>
        public event EventHandler<EventArgs> Started
        {
            add
            {
                // The subscribe call happens before the handler is added, so the host subscription
                // exists whenever a handler is present. For example, adding A and then B
                // subscribes once, on A, and B only joins the delegate.
                if (_startedEvent == null)
                {
                    ClientSession.OctCameraProxyWrapper.SubscribeEvent(ClientSession.SessionId, OctCameraEventType.Started);
                }
                _startedEvent += value;
            }
            remove
            {
                // Records whether any handler existed before the removal, so that removing from an
                // empty list does not unsubscribe when no subscription was made.
                bool hasSubscribers = true;
                if (_startedEvent == null)
                {
                    hasSubscribers = false;
                }
                _startedEvent -= value;
                // Traced with A and B attached: removing A leaves B, so nothing is sent. Removing
                // B empties the delegate with hasSubscribers true, so the host is unsubscribed.
                // Removing B again finds it already null, so nothing remote happens.
                if (_startedEvent == null)
                {
                    if (hasSubscribers)
                    {
                        ClientSession.OctCameraProxyWrapper.UnsubscribeEvent(ClientSession.SessionId, OctCameraEventType.Started);
                    }
                }
            }
        }

        /// <summary>
        /// A host pass-through like MirrorScanX and MirrorScanY. The three settings are read and
        /// written by separate calls, so changing several of them takes several host calls.
        /// </summary>
        public bool SwapXY
        {
            get
            {
                return ClientSession.OctCameraProxyWrapper.GetSwapXY();
            }
            set
            {
                ClientSession.OctCameraProxyWrapper.SetSwapXY(value);
            }
        }

        /// <summary>
        /// Forwards the cancel to the host. This client does not check whether averaging is running
        /// before sending it.
        /// </summary>
        public void CancelHDAveraging()
        {
            ClientSession.OctCameraProxyWrapper.CancelHDAveraging();
        }

        public void Acquire()
        {
            Helpers.NotImplemented(this, new System.Diagnostics.StackFrame().GetMethod().Name);
            throw new NotImplementedException();
        }

        public event EventHandler<Core.Devices.AcquisitionErrorEventArgs> AcquisitionError
        {
            add
            {
                Helpers.NotImplemented(this, new System.Diagnostics.StackFrame().GetMethod().Name);
                throw new NotImplementedException();
            }
            remove
            {
                Helpers.NotImplemented(this, new System.Diagnostics.StackFrame().GetMethod().Name);
                throw new NotImplementedException();
            }
        }

        public void Dispose()
        {
            Helpers.NotImplemented(this, new System.Diagnostics.StackFrame().GetMethod().Name);
            throw new NotImplementedException();
        }

        public event EventHandler<Core.Devices.AcquiredImageEventArgs> ImageAcquired
        {
            add
            {
                Helpers.NotImplemented(this, new System.Diagnostics.StackFrame().GetMethod().Name);
                throw new NotImplementedException();
            }
            remove
            {
                Helpers.NotImplemented(this, new System.Diagnostics.StackFrame().GetMethod().Name);
                throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Queried from the host on each read and never cached.
        /// </summary>
        public bool IsAcquiring
        {
            get
            {
                return ClientSession.OctCameraProxyWrapper.GetIsAcquiring();
            }
        }

        public bool IsEnabled
        {
            get
            {
                Helpers.NotImplemented(this, new System.Diagnostics.StackFrame().GetMethod().Name);
                throw new NotImplementedException();
            }
        }

        public bool IsSupported
        {
            get
            {
                Helpers.NotImplemented(this, new System.Diagnostics.StackFrame().GetMethod().Name);
                throw new NotImplementedException();
            }
        }

        public void Reset()
        {
            Helpers.NotImplemented(this, new System.Diagnostics.StackFrame().GetMethod().Name);
            throw new NotImplementedException();
        }

        /// <summary>
        /// Exposes the SldClient built in the constructor as ISld, so SLD calls made through it use
        /// this client's ClientSession.
        /// </summary>
        public ISld Sld => _sld;

        public void Start()
        {
            Helpers.NotImplemented(this, new System.Diagnostics.StackFrame().GetMethod().Name);
            throw new NotImplementedException();
        }

        public void Stop()
        {
            Helpers.NotImplemented(this, new System.Diagnostics.StackFrame().GetMethod().Name);
            throw new NotImplementedException();
        }
        #region Internal Functions

        /// <summary>
        /// The SLD client shares this session and is identified by SldInstanceId.OctCameraSld, so its
        /// calls go to the camera's SLD on the host.
        /// </summary>
        private void InitialzieInstances()
        {
            _sld = new SldClient(ClientSession, SldInstanceId.OctCameraSld);
        }

        #endregion

        public double AxialScaleFactor
        {
            get 
            {
                Helpers.NotImplemented(this, new System.Diagnostics.StackFrame().GetMethod().Name);
                throw new NotImplementedException();
            }
        }

        public void ConfigureOctOpticalScales(double scaleX, double scaleY)
        {
            Helpers.NotImplemented(this, new System.Diagnostics.StackFrame().GetMethod().Name);
        }

        public void ConfigureOctReconstruction(bool enhancedDepth, double dispersionCoefficient2OpticalDelta, double axialScaleFactor)
        {
            Helpers.NotImplemented(this, new System.Diagnostics.StackFrame().GetMethod().Name);
        }

        public double CurrentAcquisitionPatternNominalHeight
        {
            get 
            {
                Helpers.NotImplemented(this, new System.Diagnostics.StackFrame().GetMethod().Name);
                throw new NotImplementedException();
            }
        }

        public double CurrentAcquisitionPatternNominalWidth
        {
            get 
            {
                Helpers.NotImplemented(this, new System.Diagnostics.StackFrame().GetMethod().Name);
                throw new NotImplementedException();
            }
        }

        public int CurrentAcquisitionPatternNumberOfRasterLines
        {
            get 
            {
                Helpers.NotImplemented(this, new System.Diagnostics.StackFrame().GetMethod().Name);
                throw new NotImplementedException();
            }
        }

        public PatternType CurrentAcquisitionType
        {
            get 
            {
                Helpers.NotImplemented(this, new System.Diagnostics.StackFrame().GetMethod().Name);
                throw new NotImplementedException();
            }
            set 
            {
                Helpers.NotImplemented(this, new System.Diagnostics.StackFrame().GetMethod().Name);
            }
        }

        public double CurrentAlignmentPatternNominalHeight
        {
            get 
            {
                Helpers.NotImplemented(this, new System.Diagnostics.StackFrame().GetMethod().Name);
                throw new NotImplementedException();
            }
        }

        public double CurrentAlignmentPatternNominalWidth
        {
            get 
            {
                Helpers.NotImplemented(this, new System.Diagnostics.StackFrame().GetMethod().Name);
                throw new NotImplementedException();
            }
        }

        public int CurrentAlignmentPatternNumberOfRasterLines
        {
            get 
            {
                Helpers.NotImplemented(this, new System.Diagnostics.StackFrame().GetMethod().Name);
                throw new NotImplementedException();
            }
        }

        public AlignmentPatternType CurrentAlignmentType
        {
            get 
            {
                Helpers.NotImplemented(this, new System.Diagnostics.StackFrame().GetMethod().Name);
                throw new NotImplementedException();
            }
            set 
            { 
                Helpers.NotImplemented(this, new System.Diagnostics.StackFrame().GetMethod().Name);
                throw new NotImplementedException();
            }
        }

        public double DispersionCoefficient2
        {
            get 
            {
                Helpers.NotImplemented(this, new System.Diagnostics.StackFrame().GetMethod().Name);
                throw new NotImplementedException();
            }
        }

        public double DispersionCoefficient2OpticalDelta
        {
            get 
            {
                Helpers.NotImplemented(this, new System.Diagnostics.StackFrame().GetMethod().Name);
                throw new NotImplementedException();
            }
        }

        public void GetAcquisitionPatternLengthSpaceAngle(out double length, out double spacing, out double angle)
        {
            Helpers.NotImplemented(this, new System.Diagnostics.StackFrame().GetMethod().Name);
            throw new NotImplementedException();
        }

        public void GetAlignmentPatternLengthSpaceAngle(out double length, out double spacing, out double angle)
        {
            Helpers.NotImplemented(this, new System.Diagnostics.StackFrame().GetMethod().Name);
            throw new NotImplementedException();
        }

        public void GetPatternScaleAcquisition(out double xscale, out double yscale)
        {
            Helpers.NotImplemented(this, new System.Diagnostics.StackFrame().GetMethod().Name);
            throw new NotImplementedException();
        }

        public void GetPatternScaleAlignment(out double xscale, out double yscale)
        {
            Helpers.NotImplemented(this, new System.Diagnostics.StackFrame().GetMethod().Name);
            throw new NotImplementedException();
        }

        public ScanProperties GetReconstructionSetup()
        {
            Helpers.NotImplemented(this, new System.Diagnostics.StackFrame().GetMethod().Name);
            throw new NotImplementedException();
        }

        public void LoadAcquisitionPattern(Core.Internal.IOctScanPattern scanPattern, bool mirrorXandY)
        {
            Helpers.NotImplemented(this, new System.Diagnostics.StackFrame().GetMethod().Name);
            throw new NotImplementedException();
        }

        public void LoadAndActivateTable(string tableFileName, GalvoTableIndex galvoTable, int cameraMode, bool mirrorXandY)
        {
            Helpers.NotImplemented(this, new System.Diagnostics.StackFrame().GetMethod().Name);
            throw new NotImplementedException();
        }

        public void LoadScanPattern(Core.Internal.IOctScanPattern scanPattern, Core.Internal.IOctScanSetup scanSetup)
        {
            Helpers.NotImplemented(this, new System.Diagnostics.StackFrame().GetMethod().Name);
            throw new NotImplementedException();
        }

        public void LoadTable(string tableFileName, GalvoTableIndex galvoTable, int cameraMode, bool mirrorXandY, bool isAnterior)
        {
            Helpers.NotImplemented(this, new System.Diagnostics.StackFrame().GetMethod().Name);
            throw new NotImplementedException();
        }

        public double OpticalScaleX
        {
            get 
            {
                Helpers.NotImplemented(this, new System.Diagnostics.StackFrame().GetMethod().Name);
                throw new NotImplementedException();
            }
        }

        public double OpticalScaleY
        {
            get 
            {
                Helpers.NotImplemented(this, new System.Diagnostics.StackFrame().GetMethod().Name);
                throw new NotImplementedException();
            }
        }

        public void PreSetAcquisitionPatternScale(double scaleXAcquisition, double scaleYAcquisition)
        {
            Helpers.NotImplemented(this, new System.Diagnostics.StackFrame().GetMethod().Name);
            throw new NotImplementedException();
        }

        public void PreSetAlignmentPatternScale(double scaleXAlignment, double scaleYAlignment)
        {
            Helpers.NotImplemented(this, new System.Diagnostics.StackFrame().GetMethod().Name);
        }

        public void PreSetPatternScaleAndAngle(double scaleXAlignment, double scaleYAlignment, double scaleXAcquisition, double scaleYAcquisition, double angle)
        {
            Helpers.NotImplemented(this, new System.Diagnostics.StackFrame().GetMethod().Name);
        }

        public int ReconstructionFrameLengthAcquisition
        {
            get 
            {
                Helpers.NotImplemented(this, new System.Diagnostics.StackFrame().GetMethod().Name);
                throw new NotImplementedException();
            }
        }

        public int ReconstructionFrameLengthAlignment
        {
            get 
            {
                Helpers.NotImplemented(this, new System.Diagnostics.StackFrame().GetMethod().Name);
                throw new NotImplementedException();
            }
        }

        public void ReconstructionSetup(ScanProperties ri)
        {
            Helpers.NotImplemented(this, new System.Diagnostics.StackFrame().GetMethod().Name);
        }

        public void SetPatternLengthSpaceAngleAndApplyToTables(double length, double alignmentSpacing, double acquisitionSpacing, double angle, bool mirrorXandMirrorY, bool isMeshPattern)
        {
            Helpers.NotImplemented(this, new System.Diagnostics.StackFrame().GetMethod().Name);
        }

        public void SetPatternRotation(double degrees)
        {
            Helpers.NotImplemented(this, new System.Diagnostics.StackFrame().GetMethod().Name);
        }
        public Core.Internal.OCTScannerSettings GetOctScannerSettings(bool isAlignment)
        {
            Helpers.NotImplemented(this, new System.Diagnostics.StackFrame().GetMethod().Name);
            throw new NotImplementedException();
        }

        public IScanSettings GetScanPatternSettingsAcquisition(PatternType patternType)
        {
            Helpers.NotImplemented(this, new System.Diagnostics.StackFrame().GetMethod().Name);
            throw new NotImplementedException();
        }

        public void PrepareForAcquisition(bool isTracking, bool dumpRawDataToFile)
        {
            Helpers.NotImplemented(this, new System.Diagnostics.StackFrame().GetMethod().Name);
            throw new NotImplementedException();
        }

        public void SetPatternRotation(double degrees, int centerXInUm, int centerYInUm)
        {
            Helpers.NotImplemented(this, new System.Diagnostics.StackFrame().GetMethod().Name);
        }

        public void SetPatternScaleAndAngle(double xScaleAlignment, double yScaleAlignment, double xScaleAcquisition, double yScaleAcquisition, double angle, bool mirrorXandMirrorY)
        {
            Helpers.NotImplemented(this, new System.Diagnostics.StackFrame().GetMethod().Name);
        }
        
        public int NumberOfCubeScansAcquisition
        {
            get 
            {
                Helpers.NotImplemented(this, new System.Diagnostics.StackFrame().GetMethod().Name);
                throw new NotImplementedException();
            }
        }

        public bool UsingEnhancedDepth
        {
            get 
            {
                Helpers.NotImplemented(this, new System.Diagnostics.StackFrame().GetMethod().Name);
                throw new NotImplementedException();
            }
        }

        /// <summary>
        /// An explicit ICamera implementation that returns bool, separate from the public void
        /// Stop. Which one runs depends on whether the caller holds an ICamera reference or an
        /// OctCameraClient reference.
        /// </summary>
        bool ICamera.Stop()
        {
            Helpers.NotImplemented(this, new System.Diagnostics.StackFrame().GetMethod().Name);
            throw new NotImplementedException();
        }
    }
}
