/*
 * Reads four OCT display values: two integer black and white level offsets, plus a default
 * brightness and contrast. With a session, each value comes from the session's
 * OctEngineParametersProxyWrapper. When the session is null, each value comes from
 * SYLELIN.OctEngine.Core.OctEngineParameters.OctParameters instead. The constructor is internal,
 * and OctEngineParametersClient builds an instance with its own session, so both objects read from
 * the same place.
 */
namespace SYLELIN.OctEngine.ConnectionManager {
    public class OctParameters {
        private ClientSession _clientSession;
        
        /// <summary>
        /// The session may be null and is stored as given. Each getter picks its branch when it is
        /// read, not here.
        /// </summary>
        internal OctParameters(ClientSession clientSession) {
            _clientSession = clientSession;
        }
        
        public int ColorToMonoBlackLevelOffset {
            get {
                // Tested on every read. With a session, each read is a separate proxy call, so two
                // reads can return different values if the engine's value changes in between.
                if (_clientSession != null) {
                    return _clientSession.OctEngineParametersProxyWrapper.GetColorToMonoBlackLevelOffset();
                }
                else {
                    return SYLELIN.OctEngine.Core.OctEngineParameters.OctParameters.ColorToMonoBlackLevelOffset;
                }
            }
            set {
                Helpers.NotImplemented(this, new System.Diagnostics.StackFrame().GetMethod().Name);
                throw new System.NotImplementedException();
            }
        }
        
        public int ColorToMonoWhiteLevelOffset {
            get {
                if (_clientSession != null) {
                    // Same branch as the black level offset; the two offsets come from separate
                    // proxy calls.
                    return _clientSession.OctEngineParametersProxyWrapper.GetColorToMonoWhiteLevelOffset();
                }
                else {
                    return SYLELIN.OctEngine.Core.OctEngineParameters.OctParameters.ColorToMonoWhiteLevelOffset;
                }
            }
            set {
                Helpers.NotImplemented(this, new System.Diagnostics.StackFrame().GetMethod().Name);
                throw new System.NotImplementedException();
            }
        }
        
        public double DefaultBrightness {
            get {
                if (_clientSession != null) {
                    // Unlike the two integer offsets, brightness and contrast are doubles on both
                    // the proxy side and the Core side.
                    return _clientSession.OctEngineParametersProxyWrapper.GetDefaultBrightness();
                }
                else {
                    return SYLELIN.OctEngine.Core.OctEngineParameters.OctParameters.DefaultBrightness;
                }
            }
            set {
                Helpers.NotImplemented(this, new System.Diagnostics.StackFrame().GetMethod().Name);
                throw new System.NotImplementedException();
            }
        }
        
        public double DefaultContrast {
            get {
                if (_clientSession != null) {
                    return _clientSession.OctEngineParametersProxyWrapper.GetDefaultContrast();
                }
                else {
                    return SYLELIN.OctEngine.Core.OctEngineParameters.OctParameters.DefaultContrast;
                }
            }
            set {
                Helpers.NotImplemented(this, new System.Diagnostics.StackFrame().GetMethod().Name);
                throw new System.NotImplementedException();
            }
        }
    }
}
