/*
 * Gives callers the engine's image settings, scan pattern settings and fixation position. With a
 * session, each value comes from the session's OctEngineParametersProxyWrapper on every read. When
 * the class is built with a null session, each getter instead returns the in-process static values
 * from SYLELIN.OctEngine.Core.OctEngineParameters. The constructor hands the same session to the
 * OctParameters instance it builds, so that object takes the same branch as this one.
 */
namespace SYLELIN.OctEngine.ConnectionManager {
    public class OctEngineParametersClient {
        /// <summary>
        /// Static, so it is shared by every instance of the class. The OctImageSettings getter
        /// passes this object to AssignToImageSettings and returns it. All callers therefore hold
        /// the same reference, and any later read by any instance works on that object again.
        /// </summary>
        private static SYLELIN.OctEngine.Core.ImageSettings _octImageSettings = new SYLELIN.OctEngine.Core.ImageSettings(1, 0, 1, 2, 6, 6);
        
        private static SYLELIN.OctEngine.Core.ImageSettings _fundusImageSettings = new SYLELIN.OctEngine.Core.ImageSettings(1, 0, 1, 2, 8.6, 10.32);
        
        private static SYLELIN.OctEngine.Core.ImageSettings _lorefoImageSettings = new SYLELIN.OctEngine.Core.ImageSettings(1, 0, 1, 2, 6, 10.3);
        
        private static SYLELIN.OctEngine.Core.ImageSettings _externalImageSettings = new SYLELIN.OctEngine.Core.ImageSettings(1, 0, 1, 2, 8.6, 12.3);
        
        private ClientSession _clientSession;
        
        private OctParameters _octParameters;
        
        /// <summary>
        /// A null session is accepted here without a check. Each getter below tests the session at
        /// read time and falls back to the Core static values when it is null.
        /// </summary>
        internal OctEngineParametersClient(ClientSession clientSession) {
            _clientSession = clientSession;
            _octParameters = new OctParameters(clientSession);
        }
        
        public SYLELIN.OctEngine.Core.FundusParameters FundusParameters {
            get {
                Helpers.NotImplemented(this, new System.Diagnostics.StackFrame().GetMethod().Name);
                throw new System.NotImplementedException();
            }
        }
        
        public SYLELIN.OctEngine.Core.ImageSettings OctImageSettings {
            get {
                if (_clientSession != null) {
                    // Fetched anew on every read with no cache. The fetched data is then applied
                    // to the shared static object rather than to a new one, so a reference kept
                    // from an earlier read is the same object returned now.
                    SYLELIN.OctEngine.Wcf.Data.ImageSettingsData settings = _clientSession.OctEngineParametersProxyWrapper.GetOctImageSettings();
                    settings.AssignToImageSettings(_octImageSettings);
                    return _octImageSettings;
                }
                else {
                    return SYLELIN.OctEngine.Core.OctEngineParameters.OctImageSettings;
                }
            }
        }
        
        public SYLELIN.OctEngine.Core.ImageSettings FundusImageSettings {
            get {
                if (_clientSession != null) {
                    SYLELIN.OctEngine.Wcf.Data.ImageSettingsData settings = _clientSession.OctEngineParametersProxyWrapper.GetFundusImageSettings();
                    // Same pattern as OctImageSettings, using its own static object.
                    settings.AssignToImageSettings(_fundusImageSettings);
                    return _fundusImageSettings;
                }
                else {
                    return SYLELIN.OctEngine.Core.OctEngineParameters.FundusImageSettings;
                }
            }
        }
        
        public SYLELIN.OctEngine.Core.ImageSettings LoReFoImageSettings {
            get {
                if (_clientSession != null) {
                    SYLELIN.OctEngine.Wcf.Data.ImageSettingsData settings = _clientSession.OctEngineParametersProxyWrapper.GetLoReFoImageSettings();
                    // Same pattern again, with the LoReFo static object.
                    settings.AssignToImageSettings(_lorefoImageSettings);
                    return _lorefoImageSettings;
                }
                else {
                    return SYLELIN.OctEngine.Core.OctEngineParameters.LoReFoImageSettings;
                }
            }
        }
        
        public SYLELIN.OctEngine.Core.ScanPatternSettings PosteriorScanPatternSettings {
            get {
                if (_clientSession != null) {
                    // The transfer object from the proxy is converted with ToScanPatternSettings
                    // on each read. Unlike the image settings, no static object is reused on this
                    // path.
                    return _clientSession.OctEngineParametersProxyWrapper.GetPosteriorScanPatternSettings().ToScanPatternSettings();
                }
                else {
                    return SYLELIN.OctEngine.Core.OctEngineParameters.PosteriorScanPatternSettings;
                }
            }
        }
        
        public SYLELIN.OctEngine.Core.ScanPatternSettings AnteriorScanPatternSettings {
            get {
                if (_clientSession != null) {
                    // Same proxy-then-convert path as the posterior settings, through a separate
                    // proxy call.
                    return _clientSession.OctEngineParametersProxyWrapper.GetAnteriorScanPatternSettings().ToScanPatternSettings();
                }
                else {
                    return SYLELIN.OctEngine.Core.OctEngineParameters.AnteriorScanPatternSettings;
                }
            }
        }
        
        public System.Windows.Point FixationPosition {
            get {
                if (_clientSession != null) {
                    // The proxy call returns the point itself, with no conversion step.
                    return _clientSession.OctEngineParametersProxyWrapper.GetFixationPosition();
                }
                else {
                    return SYLELIN.OctEngine.Core.OctEngineParameters.FixationPosition;
                }
            }
        }
        
        /// <summary>
        /// Built once in the constructor, so every read returns the same instance, tied to the same
        /// session as this object.
        /// </summary>
        public OctParameters OctParameters {
            get {
                return _octParameters;
            }
        }
    }
}
