/*
 * Presents one acquisition's OCT pattern data through the Core OctPatternData type, while the data
 * itself stays behind the session's proxy wrappers. Each scalar property is a pass-through keyed
 * by the acquisition instance id: reads call OctPatternDataProxyWrapper getters and writes call
 * its setters, with no local copy. The scan data properties instead hand out client wrapper
 * objects, built on first use and cached, one per field. For most of them, each read asks
 * ScanDataProxyWrapper.IsNull whether the cached wrapper is kept or disposed and dropped.
 * ResetObjectState clears every cached wrapper, so later reads build fresh ones.
 */
namespace SYLELIN.OctEngine.ConnectionManager {
    using SYLELIN.OctEngine.Core;
    using SYLELIN.OctEngine.Wcf.Data;
    using System;
    using System.Drawing;
    using System.Windows;
    
    /// <summary>
    /// Internal, so code outside the assembly sees it only as a Core OctPatternData. Unlike the
    /// parameter clients, no member here tests _clientSession for null, so an instance needs a live
    /// session.
    /// </summary>
    internal class OctPatternDataClient : SYLELIN.OctEngine.Core.OctPatternData {
        /// <summary>
        /// Passed on every proxy call to select this acquisition, and given to each scan data
        /// wrapper built below.
        /// </summary>
        private int _acquisitionDataInstanceId;
        
        /// <summary>
        /// The scan data fields act as a cache of wrappers, one per kind. A null field means the
        /// wrapper is not built yet, was dropped after the server reported no data, or was cleared
        /// by ResetObjectState.
        /// </summary>
        private CorrectedScanDataClient _correctedScanData;
        
        private CubeScanDataClient _cubeScanData;
        
        private EnhancedRasterScanDataClient _enhancedRasterScanData;
        
        private HorizontalHighDefinitionScanDataClient _horizontalHighDefinitionScanData;
        
        private MotionCorrectionScanDataClient _motionCorrectionScanData;
        
        private NoiseScanDataClient _noiseScanData;
        
        private OctEnfaceScanDataClient _octEnfaceScanData;
        
        private RasterScanDataClient _rasterScanData;
        
        private VerticalHighDefinitionScanDataClient _verticalHighDefinitionScanData;
        
        /// <summary>
        /// Declared after the others, but OctScanData and ResetObjectState handle it the same way
        /// as the rest.
        /// </summary>
        private OctScanDataClient _octScanData;
        
        private ClientSession _clientSession;
        
        /// <summary>
        /// Only stores the pair, with no checks and no proxy calls. Nothing is fetched until a
        /// property is read.
        /// </summary>
        public OctPatternDataClient(ClientSession clientSession, int acquisitionDataInstanceId) {
            _clientSession = clientSession;
            _acquisitionDataInstanceId = acquisitionDataInstanceId;
        }
        
        public override double BrightnessColorMode {
            get {
                // Each read is a separate proxy call, so two reads can differ if the server value
                // changes in between.
                return _clientSession.OctPatternDataProxyWrapper.GetBrightnessColorMode(_acquisitionDataInstanceId);
            }
            set {
                // The value goes straight to the proxy and nothing is kept locally, so the next
                // read returns whatever the server then holds.
                _clientSession.OctPatternDataProxyWrapper.SetBrightnessColorMode(_acquisitionDataInstanceId, value);
            }
        }
        
        /// <summary>
        /// Mono and color mode keep separate brightness and contrast values, each with its own
        /// proxy getter and setter.
        /// </summary>
        public override double BrightnessMono {
            get {
                return _clientSession.OctPatternDataProxyWrapper.GetBrightnessMono(_acquisitionDataInstanceId);
            }
            set {
                _clientSession.OctPatternDataProxyWrapper.SetBrightnessMono(_acquisitionDataInstanceId, value);
            }
        }
        
        public override double ContrastColorMode {
            get {
                return _clientSession.OctPatternDataProxyWrapper.GetContrastColorMode(_acquisitionDataInstanceId);
            }
            set {
                _clientSession.OctPatternDataProxyWrapper.SetContrastColorMode(_acquisitionDataInstanceId, value);
            }
        }
        
        public override double ContrastMono {
            get {
                return _clientSession.OctPatternDataProxyWrapper.GetContrastMono(_acquisitionDataInstanceId);
            }
            set {
                _clientSession.OctPatternDataProxyWrapper.SetContrastMono(_acquisitionDataInstanceId, value);
            }
        }
        
        public override SYLELIN.OctEngine.Core.CorrectedScanData CorrectedScanData {
            get {
                // Selects which scan data slot of this acquisition IsNull asks about.
                ScanDataInstanceId scanDataId = ScanDataInstanceId.AcquisitionDataOctDataCorrectedScanData;
                // Asked on every read, so the wrapper's lifetime follows the server. Data present
                // keeps the cached wrapper or builds one; data absent disposes and drops it.
                if (_clientSession.ScanDataProxyWrapper.IsNull(_acquisitionDataInstanceId, scanDataId)) {
                    if (_correctedScanData != null) {
                        // Disposed before the field is cleared. A caller that kept the reference
                        // from an earlier read now holds a disposed object.
                        _correctedScanData.Dispose();
                    }
                    _correctedScanData = null;
                    return null;
                }
                else {
                    // Built only on the first read that finds data. The same instance is then
                    // returned until the server reports null or ResetObjectState clears the field.
                    if (_correctedScanData == null) {
                        _correctedScanData = new CorrectedScanDataClient(_clientSession, _acquisitionDataInstanceId);
                    }
                    return _correctedScanData;
                }
            }
            set {
                Helpers.NotImplemented(this, new System.Diagnostics.StackFrame().GetMethod().Name);
                throw new System.NotImplementedException();
            }
        }
        
        public override int[] CorrectionVector {
            get {
                // Not stored here; every read asks the proxy again.
                return _clientSession.OctPatternDataProxyWrapper.GetCorrectionVector(_acquisitionDataInstanceId);
            }
            set {
                // A whole-array write. This class sends correction values to the server only
                // through this setter, so a changed array has to be assigned back here.
                _clientSession.OctPatternDataProxyWrapper.SetCorrectionVector(_acquisitionDataInstanceId, value);
            }
        }
        
        public override int[] CorrectionVector2 {
            get {
                return _clientSession.OctPatternDataProxyWrapper.GetCorrectionVector2(_acquisitionDataInstanceId);
            }
            set {
                // Works like CorrectionVector, but through its own proxy pair.
                _clientSession.OctPatternDataProxyWrapper.SetCorrectionVector2(_acquisitionDataInstanceId, value);
            }
        }
        
        public override SYLELIN.OctEngine.Core.CubeScanData CubeScanData {
            get {
                ScanDataInstanceId scanDataId = ScanDataInstanceId.AcquisitionDataOctDataCubeScanData;
                // Same check-then-cache steps as CorrectedScanData. This property has no setter,
                // so its wrapper only ever comes from the server state.
                if (_clientSession.ScanDataProxyWrapper.IsNull(_acquisitionDataInstanceId, scanDataId)) {
                    if (_cubeScanData != null) {
                        _cubeScanData.Dispose();
                    }
                    _cubeScanData = null;
                    return null;
                }
                else {
                    if (_cubeScanData == null) {
                        _cubeScanData = new CubeScanDataClient(_clientSession, _acquisitionDataInstanceId);
                    }
                    return _cubeScanData;
                }
            }
        }
        
        public override SYLELIN.OctEngine.Core.EnhancedRasterScanData EnhancedRasterScanData {
            get {
                ScanDataInstanceId scanDataId = ScanDataInstanceId.AcquisitionDataOctDataEnhancedRasterScanData;
                // Same IsNull-driven keep, build or dispose steps as the other checked scan data
                // properties.
                if (_clientSession.ScanDataProxyWrapper.IsNull(_acquisitionDataInstanceId, scanDataId)) {
                    if (_enhancedRasterScanData != null) {
                        _enhancedRasterScanData.Dispose();
                    }
                    _enhancedRasterScanData = null;
                    return null;
                }
                else {
                    if (_enhancedRasterScanData == null) {
                        _enhancedRasterScanData = new EnhancedRasterScanDataClient(_clientSession, _acquisitionDataInstanceId);
                    }
                    return _enhancedRasterScanData;
                }
            }
            set {
                Helpers.NotImplemented(this, new System.Diagnostics.StackFrame().GetMethod().Name);
                throw new System.NotImplementedException();
            }
        }
        
        public override double Gamma {
            get {
                // Gamma is one value per acquisition here, with no mono and color split like
                // brightness and contrast.
                return _clientSession.OctPatternDataProxyWrapper.GetGamma(_acquisitionDataInstanceId);
            }
            set {
                _clientSession.OctPatternDataProxyWrapper.SetGamma(_acquisitionDataInstanceId, value);
            }
        }
        
        public override SYLELIN.OctEngine.Core.HorizontalHighDefinitionScanData HorizontalHighDefinitionScanData {
            get {
                ScanDataInstanceId scanDataId = ScanDataInstanceId.AcquisitionDataOctDataHorizontalHighDefinitionScanData;
                // Each high definition direction has its own ScanDataInstanceId and its own cached
                // wrapper, so horizontal and vertical data come and go independently.
                if (_clientSession.ScanDataProxyWrapper.IsNull(_acquisitionDataInstanceId, scanDataId)) {
                    if (_horizontalHighDefinitionScanData != null) {
                        _horizontalHighDefinitionScanData.Dispose();
                    }
                    _horizontalHighDefinitionScanData = null;
                    return null;
                }
                else {
                    if (_horizontalHighDefinitionScanData == null) {
                        _horizontalHighDefinitionScanData = new HorizontalHighDefinitionScanDataClient(_clientSession, _acquisitionDataInstanceId);
                    }
                    return _horizontalHighDefinitionScanData;
                }
            }
            set {
                Helpers.NotImplemented(this, new System.Diagnostics.StackFrame().GetMethod().Name);
                throw new System.NotImplementedException();
            }
        }
        
        public override SYLELIN.OctEngine.Core.MotionCorrectionScanData MotionCorrectionScanData {
            get {
                ScanDataInstanceId scanDataId = ScanDataInstanceId.AcquisitionDataOctDataMotionCorrectionScanData;
                // Same check-then-cache steps. A server-side null disposes only this wrapper and
                // leaves the other cached wrappers untouched.
                if (_clientSession.ScanDataProxyWrapper.IsNull(_acquisitionDataInstanceId, scanDataId)) {
                    if (_motionCorrectionScanData != null) {
                        _motionCorrectionScanData.Dispose();
                    }
                    _motionCorrectionScanData = null;
                    return null;
                }
                else {
                    if (_motionCorrectionScanData == null) {
                        _motionCorrectionScanData = new MotionCorrectionScanDataClient(_clientSession, _acquisitionDataInstanceId);
                    }
                    return _motionCorrectionScanData;
                }
            }
            set {
                Helpers.NotImplemented(this, new System.Diagnostics.StackFrame().GetMethod().Name);
                throw new System.NotImplementedException();
            }
        }
        
        public override SYLELIN.OctEngine.Core.NoiseScanData NoiseScanData {
            get {
                // Unlike the other scan data properties, IsNull is asked only while no wrapper is
                // cached. Once built, this wrapper is returned on every later read without asking
                // the server, and this getter never disposes it.
                if (_noiseScanData == null) {
                    ScanDataInstanceId scanDataId = ScanDataInstanceId.AcquisitionDataOctDataNoiseScanData;
                    if (_clientSession.ScanDataProxyWrapper.IsNull(_acquisitionDataInstanceId, scanDataId)) {
                        // Nothing is cached on a null answer, so the next read asks the server
                        // again.
                        return null;
                    }
                    // Kept until ResetObjectState clears it, since this getter has no path that
                    // drops it.
                    _noiseScanData = new NoiseScanDataClient(_clientSession, _acquisitionDataInstanceId);
                }
                return _noiseScanData;
            }
            set {
                Helpers.NotImplemented(this, new System.Diagnostics.StackFrame().GetMethod().Name);
                throw new System.NotImplementedException();
            }
        }
        
        public override SYLELIN.OctEngine.Core.OctEnfaceScanData OctEnfaceScanData {
            get {
                ScanDataInstanceId scanDataId = ScanDataInstanceId.AcquisitionDataOctDataOctEnfaceScanData;
                // Same IsNull-driven steps as CorrectedScanData, with the enface slot id.
                if (_clientSession.ScanDataProxyWrapper.IsNull(_acquisitionDataInstanceId, scanDataId)) {
                    if (_octEnfaceScanData != null) {
                        _octEnfaceScanData.Dispose();
                    }
                    _octEnfaceScanData = null;
                    return null;
                }
                else {
                    if (_octEnfaceScanData == null) {
                        _octEnfaceScanData = new OctEnfaceScanDataClient(_clientSession, _acquisitionDataInstanceId);
                    }
                    return _octEnfaceScanData;
                }
            }
            set {
                Helpers.NotImplemented(this, new System.Diagnostics.StackFrame().GetMethod().Name);
                throw new System.NotImplementedException();
            }
        }
        
        public override SYLELIN.OctEngine.Core.PatternType PatternType {
            get {
                // Read-only here; the type is fetched from the server on each read.
                return _clientSession.OctPatternDataProxyWrapper.GetPatternType(_acquisitionDataInstanceId);
            }
        }
        
        public override SYLELIN.OctEngine.Core.RasterScanData RasterScanData {
            get {
                ScanDataInstanceId scanDataId = ScanDataInstanceId.AcquisitionDataOctDataRasterScanData;
                // Same steps as CubeScanData, and like it there is no setter.
                if (_clientSession.ScanDataProxyWrapper.IsNull(_acquisitionDataInstanceId, scanDataId)) {
                    if (_rasterScanData != null) {
                        _rasterScanData.Dispose();
                    }
                    _rasterScanData = null;
                    return null;
                }
                else {
                    if (_rasterScanData == null) {
                        _rasterScanData = new RasterScanDataClient(_clientSession, _acquisitionDataInstanceId);
                    }
                    return _rasterScanData;
                }
            }
        }
        
        /// <summary>
        /// Get the scan pattern settings for this pattern
        /// </summary>
        public override SYLELIN.OctEngine.Core.ScanPatternSettings ScanPatternSettings {
            get {
                // Converted from the transfer object on each read. This class sends settings back
                // only through the setter below.
                return _clientSession.OctPatternDataProxyWrapper.GetScanPatternSettings(_acquisitionDataInstanceId).ToScanPatternSettings();
            }
            set {
                // The Core settings are wrapped in a new ScanPatternSettingsData before the proxy
                // call.
                _clientSession.OctPatternDataProxyWrapper.SetScanPatternSettings(_acquisitionDataInstanceId, new ScanPatternSettingsData(value));
            }
        }
        
        public override double SignalStrength {
            get {
                // A plain pass-through in both directions: the setter sends the value to the
                // server and later reads fetch it again.
                return _clientSession.OctPatternDataProxyWrapper.GetSignalStrength(_acquisitionDataInstanceId);
            }
            set {
                _clientSession.OctPatternDataProxyWrapper.SetSignalStrength(_acquisitionDataInstanceId, value);
            }
        }
        
        public override SYLELIN.OctEngine.Core.VerticalHighDefinitionScanData VerticalHighDefinitionScanData {
            get {
                ScanDataInstanceId scanDataId = ScanDataInstanceId.AcquisitionDataOctDataVerticalHighDefinitionScanData;
                // Same IsNull-driven steps as the horizontal counterpart, with its own slot id and
                // field.
                if (_clientSession.ScanDataProxyWrapper.IsNull(_acquisitionDataInstanceId, scanDataId)) {
                    if (_verticalHighDefinitionScanData != null) {
                        _verticalHighDefinitionScanData.Dispose();
                    }
                    _verticalHighDefinitionScanData = null;
                    return null;
                }
                else {
                    if (_verticalHighDefinitionScanData == null) {
                        _verticalHighDefinitionScanData = new VerticalHighDefinitionScanDataClient(_clientSession, _acquisitionDataInstanceId);
                    }
                    return _verticalHighDefinitionScanData;
                }
            }
            set {
                Helpers.NotImplemented(this, new System.Diagnostics.StackFrame().GetMethod().Name);
                throw new System.NotImplementedException();
            }
        }
        
        /// <summary>
        /// Calls ResetObjectState on each cached wrapper and clears its field, without calling
        /// Dispose and without any IsNull call. The next read of each property then builds a new
        /// wrapper if the server has data. Fields that are already null are skipped, so a second
        /// call in a row does nothing.
        /// </summary>
        public void ResetObjectState() {
            if (_correctedScanData != null) {
                _correctedScanData.ResetObjectState();
                _correctedScanData = null;
            }
            if (_cubeScanData != null) {
                _cubeScanData.ResetObjectState();
                _cubeScanData = null;
            }
            if (_octScanData != null) {
                _octScanData.ResetObjectState();
                _octScanData = null;
            }
            if (_enhancedRasterScanData != null) {
                _enhancedRasterScanData.ResetObjectState();
                _enhancedRasterScanData = null;
            }
            if (_horizontalHighDefinitionScanData != null) {
                _horizontalHighDefinitionScanData.ResetObjectState();
                _horizontalHighDefinitionScanData = null;
            }
            if (_motionCorrectionScanData != null) {
                _motionCorrectionScanData.ResetObjectState();
                _motionCorrectionScanData = null;
            }
            // The noise wrapper is reset and cleared here as well, which is the only way to make
            // its getter ask IsNull again once a wrapper is cached.
            if (_noiseScanData != null) {
                _noiseScanData.ResetObjectState();
                _noiseScanData = null;
            }
            if (_octEnfaceScanData != null) {
                _octEnfaceScanData.ResetObjectState();
                _octEnfaceScanData = null;
            }
            if (_rasterScanData != null) {
                _rasterScanData.ResetObjectState();
                _rasterScanData = null;
            }
            if (_verticalHighDefinitionScanData != null) {
                _verticalHighDefinitionScanData.ResetObjectState();
                _verticalHighDefinitionScanData = null;
            }
        }
        
        public override SYLELIN.OctEngine.Core.OctScanData OctScanData {
            get {
                ScanDataInstanceId scanDataId = ScanDataInstanceId.AcquisitionDataOctDataOctScanData;
                // Handled like the other checked properties. The field it caches is also cleared
                // by ResetObjectState.
                if (_clientSession.ScanDataProxyWrapper.IsNull(_acquisitionDataInstanceId, scanDataId)) {
                    if (_octScanData != null) {
                        _octScanData.Dispose();
                    }
                    _octScanData = null;
                    return null;
                }
                else {
                    if (_octScanData == null) {
                        _octScanData = new OctScanDataClient(_clientSession, _acquisitionDataInstanceId);
                    }
                    return _octScanData;
                }
            }
        }
        
        public override ProcessingCompleteStatus FoveaFindResults {
            get {
                // The status passes through the proxy unchanged, like the scalar properties.
                return _clientSession.OctPatternDataProxyWrapper.GetFoveaFindResults(_acquisitionDataInstanceId);
            }
            set {
                _clientSession.OctPatternDataProxyWrapper.SetFoveaFindResults(_acquisitionDataInstanceId, value);
            }
        }
        
        public override ProcessingCompleteStatus EnhancedRasterScanDataReady {
            get {
                // Writable, so code holding this object can change the server's ready status for
                // the enhanced raster data. Reads always fetch the current server value.
                return _clientSession.OctPatternDataProxyWrapper.GetEnhancedRasterScanDataReady(_acquisitionDataInstanceId);
            }
            set {
                _clientSession.OctPatternDataProxyWrapper.SetEnhancedRasterScanDataReady(_acquisitionDataInstanceId, value);
            }
        }
        
        public override PointF FoveaLocation {
            get {
                // The proxy carries the point as a pair of floats. Item1 becomes X and Item2
                // becomes Y, so (12.5, 3.0) reads as PointF(12.5, 3.0).
                Tuple<float, float> location = _clientSession.OctPatternDataProxyWrapper.GetFoveaLocation(_acquisitionDataInstanceId);
                return new PointF(location.Item1, location.Item2);
            }
            set {
                // Packs X and Y into a new tuple in the same order the getter unpacks them. A
                // point written and then read back keeps its coordinates as long as the server
                // returns the pair unchanged.
                _clientSession.OctPatternDataProxyWrapper.SetFoveaLocation(_acquisitionDataInstanceId, new System.Tuple<float, float>(value.X, value.Y));
            }
        }
    }
}
