/*
 * Keeps a client-side copy of the host's OCT engine configuration and pushes each change back to
 * the host. The constructor fills the copy from OctEngineConfigurationData through UpdateData
 * while _isInitialized is still false, so the initial load sends nothing back. After that, each
 * overridden setter compares the new value with the current one, stores it in the base class and
 * calls WriteBack. WriteBack sends a full snapshot of this object to the host through the
 * session's acquisition-controller proxy.
 */
using SYLELIN.OctEngine.Core;
using SYLELIN.OctEngine.Wcf.Data;

namespace SYLELIN.OctEngine.ConnectionManager
{
    /// <summary>
    /// Only the setters are overridden and the getters come from OctEngineConfiguration, so each
    /// equality check reads the value the base class already stores.
    /// </summary>
    public class OctEngineConfigurationRemote : OctEngineConfiguration
    {
        #region Private Fields
        /// <summary>
        /// Used only by WriteBack to reach AcquisitionControllerProxyWrapper, and assigned in the
        /// constructor before UpdateData runs.
        /// </summary>
        private ClientSession _clientSession;
        /// <summary>
        /// False during construction, so setters called by the first UpdateData only store their
        /// values. It is set true afterwards and never reset in this class, so every later
        /// UpdateData does write back.
        /// </summary>
        private bool _isInitialized;
        #endregion

        #region Constructors
        public OctEngineConfigurationRemote(ClientSession clientSession, OctEngineConfigurationData octEngineConfigurationData)
        {
            _clientSession = clientSession;
            // Runs while _isInitialized is still false, so loading the host's own data does not
            // echo it back to the host.
            UpdateData(octEngineConfigurationData);
            _isInitialized = true;
        }
        #endregion 


        #region Public Functions

        /// <summary>
        /// Copies every field from host data into this object through the overridden setters. Once
        /// the object is initialized, each changed value sends its own WriteBack, so one update can
        /// cause several host calls.
        /// </summary>
        public void UpdateData(OctEngineConfigurationData octEngineConfigurationData)
        {
            // Fields are assigned in this order, so a WriteBack triggered by an early field still
            // carries the old values of later fields. For example, if PathWorkspace and
            // SimulatedMode both change, the first host call has the new PathWorkspace with the
            // old SimulatedMode, and the second has both new values.
            DoNotDeleteProcessedData = octEngineConfigurationData.DoNotDeleteProcessedData;
            FileAlgorithmParameters = octEngineConfigurationData.FileAlgorithmParameters;
            FileCorecoCalibration = octEngineConfigurationData.FileCorecoCalibration;
            FileCorecoParameters = octEngineConfigurationData.FileCorecoParameters;
            FileDiagnosticParameters = octEngineConfigurationData.FileDiagnosticParameters;
            FileFirmwareCalibration = octEngineConfigurationData.FileFirmwareCalibration;
            FileFirmwareParameters = octEngineConfigurationData.FileFirmwareParameters;
            FileScanDefinitions = octEngineConfigurationData.FileScanDefinitions;
            IsAnteriorPatternReversed = octEngineConfigurationData.IsAnteriorPatternReversed;
            IsChinrestSupported = octEngineConfigurationData.IsChinrestSupported;
            IsCornealLensSupported = octEngineConfigurationData.IsCornealLensSupported;
            IsFixationSupported = octEngineConfigurationData.IsFixationSupported;
            IsFundusCameraSupported = octEngineConfigurationData.IsFundusCameraSupported;
            // The data member IsIrisIlluminationSupported feeds the property
            // IsIrisIlliminationSupported; each name is used exactly as its member declares it.
            IsIrisIlliminationSupported = octEngineConfigurationData.IsIrisIlluminationSupported;
            IsOcularLensSupported = octEngineConfigurationData.IsOcularLensSupported;
            IsScanMirrorX = octEngineConfigurationData.IsScanMirrorX;
            IsScanMirrorY = octEngineConfigurationData.IsScanMirrorY;
            IsXYSwapped = octEngineConfigurationData.IsXYSwapped;
            PathAnalysisData = octEngineConfigurationData.PathAnalysisData;
            PathGalvoTables = octEngineConfigurationData.PathGalvoTables;
            PathSimulatedData = octEngineConfigurationData.PathSimulatedData;
            PathWorkspace = octEngineConfigurationData.PathWorkspace;
            SimulatedMode = octEngineConfigurationData.SimulatedMode;
        }    

        #endregion

        #region Public Properties with Write Back
        public override bool DoNotDeleteProcessedData
        {    
            set
            {
                // The equality check skips both the store and the host call when nothing changed,
                // so applying identical data sends no WriteBack.
                if (DoNotDeleteProcessedData == value) { return; }
                // The value is stored in the base before WriteBack, so the snapshot built from
                // this object already holds the new value.
                base.DoNotDeleteProcessedData = value;
                WriteBack();
            }
        }
        public override string FileAlgorithmParameters
        {    
            set
            {
                // String == compares by content, so an equal path in a different string instance
                // counts as unchanged, and null to null also counts as unchanged.
                if (FileAlgorithmParameters == value) { return; }
                base.FileAlgorithmParameters = value;
                WriteBack();
            }
        }
        public override string FileCorecoCalibration
        {    
            set
            {
                if (FileCorecoCalibration == value) { return; }
                base.FileCorecoCalibration = value;
                WriteBack();
            }
        }
        public override string FileCorecoParameters
        {    
            set
            {
                if (FileCorecoParameters == value) { return; }
                base.FileCorecoParameters = value;
                WriteBack();
            }
        }
        public override string FileDiagnosticParameters
        {    
            set
            {
                if (FileDiagnosticParameters == value) { return; }
                base.FileDiagnosticParameters = value;
                WriteBack();
            }
        }
        public override string FileFirmwareCalibration
        {    
            set
            {
                if (FileFirmwareCalibration == value) { return; }
                base.FileFirmwareCalibration = value;
                WriteBack();
            }
        }

        public override string FileFirmwareParameters
        {
            set
            {
                if (FileFirmwareParameters == value) { return; }
                base.FileFirmwareParameters = value;
                WriteBack();
            }
        }
        public override string FileScanDefinitions
        {
            set
            {
                if (FileScanDefinitions == value) { return; }
                base.FileScanDefinitions = value;
                WriteBack();
            }
        }
        public override bool IsAnteriorPatternReversed
        {
            set
            {
                if (IsAnteriorPatternReversed == value) { return; }
                base.IsAnteriorPatternReversed = value;
                WriteBack();
            }
        }
        public override bool IsChinrestSupported
        {
            set
            {
                if (IsChinrestSupported == value) { return; }
                base.IsChinrestSupported = value;
                WriteBack();
            }
        }
        public override bool IsCornealLensSupported
        {
            set
            {
                if (IsCornealLensSupported == value) { return; }
                base.IsCornealLensSupported = value;
                WriteBack();
            }
        }
        public override bool IsFixationSupported
        {
            set
            {
                if (IsFixationSupported == value) { return; }
                base.IsFixationSupported = value;
                WriteBack();
            }
        }
        public override bool IsFundusCameraSupported
        {
            set
            {
                if (IsFundusCameraSupported == value) { return; }
                base.IsFundusCameraSupported = value;
                WriteBack();
            }
        }
        public override bool IsIrisIlliminationSupported
        {
            set
            {
                if (IsIrisIlliminationSupported == value) { return; }
                base.IsIrisIlliminationSupported = value;
                WriteBack();
            }
        }
        public override bool IsOcularLensSupported
        {
            set
            {
                if (IsOcularLensSupported == value) { return; }
                base.IsOcularLensSupported = value;
                WriteBack();
            }
        }
        public override bool IsScanMirrorX
        {
            set
            {
                if (IsScanMirrorX == value) { return; }
                base.IsScanMirrorX = value;
                WriteBack();
            }
        }
        public override bool IsScanMirrorY
        {
            set
            {
                if (IsScanMirrorY == value) { return; }
                base.IsScanMirrorY = value;
                WriteBack();
            }
        }
        public override bool IsXYSwapped
        {
            set 
            {
                // The same compare, store and write-back order as the other properties, so
                // skipping the base assignment here would send the old value to the host.
                if (IsXYSwapped == value) { return; }
                base.IsXYSwapped = value;
                WriteBack();
            }   
        }
        public override string PathAnalysisData
        {
            set
            {
                if (PathAnalysisData == value) { return; }
                base.PathAnalysisData = value;
                WriteBack();
            }
        }
        public override string PathGalvoTables
        {    
            set
            {
                if (PathGalvoTables == value) { return; }
                base.PathGalvoTables = value;
                WriteBack();
            }
        }
        public override string PathSimulatedData
        {    
            set
            {
                if (PathSimulatedData == value) { return; }
                base.PathSimulatedData = value;
                WriteBack();
            }
        }
        public override string PathWorkspace
        {    
            set
            {
                if (PathWorkspace == value) { return; }
                base.PathWorkspace = value;
                WriteBack();
            }
        }
        public override bool SimulatedMode
        {    
            set
            {
                if (SimulatedMode == value) { return; }
                base.SimulatedMode = value;
                WriteBack();
            }
        }
        #endregion


        #region Private  Functions
        /// <summary>
        /// Sends the whole configuration, not just the changed field, by building
        /// OctEngineConfigurationData from this object. Each changed property therefore costs one
        /// full-snapshot host call.
        /// </summary>
        private void WriteBack()
        {
            // Nothing is queued while uninitialized. Values set before initialization reach the
            // host only inside the next full snapshot that a later change triggers.
            if (!_isInitialized) { return; }

            // since the basic OctEngineConfiguration is 'remote' from the host - we need to pass the data back to the host so the change is saved.
            _clientSession.AcquisitionControllerProxyWrapper.SetOctConfiguration(new OctEngineConfigurationData(this));
        }

        #endregion
    }
}
