/*
 * Serves the engine's configured parameters over WCF as read-only getters. Each getter builds a
 * ServiceOperation<T> whose delegate reads Core.OctEngineParameters, then hands it to the
 * inherited ExecuteOperation<T> with the method's own name. Settings objects are wrapped by
 * passing the core object to a ScanPatternSettingsData or ImageSettingsData constructor. The
 * fixation point and the numeric black-level, white-level, brightness and contrast values are
 * returned as read. No camera or controller is involved, and no state is kept in the instance.
 */
namespace SYLELIN.OctEngine.Wcf.Services.Service
{
    #region References

    using System.Diagnostics;
    using System.ServiceModel;
    using SYLELIN.OctEngine.Wcf.Data;
    using SYLELIN.OctEngine.Wcf.Services.Contracts;
    using SYLELIN.OctEngine.Wcf.Services.Host;

    #endregion

    /// <summary>
    /// A fresh instance is made per call and calls may run concurrently; the getters only read the
    /// shared parameter object, so no instance state is needed.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerCall, ConcurrencyMode = ConcurrencyMode.Multiple, IncludeExceptionDetailInFaults = false)]
    public class OctEngineParametersService : BaseService, IOctEngineParametersService
    {
        #region Public Constructors
        /// <summary>
        /// Only passes the service name to BaseService.
        /// </summary>
        public OctEngineParametersService()
            : base("OctEngineParametersService")
        { }        
        #endregion

        #region Public Methods

        /// <returns>
        /// The <see cref="ScanPatternSettingsData"/>.
        /// </returns>
        public ScanPatternSettingsData GetAnteriorScanPatternSettings()
        {
            ServiceOperation<ScanPatternSettingsData> operation = new ServiceOperation<ScanPatternSettingsData>(delegate
            {
                // A new ScanPatternSettingsData is built from the core settings on every call, so
                // each caller gets its own wrapper.
                return new ScanPatternSettingsData(Core.OctEngineParameters.AnteriorScanPatternSettings);
            });
            return ExecuteOperation<ScanPatternSettingsData>(operation, new StackFrame().GetMethod().Name);
        }

        /// <returns>
        /// The <see cref="System.Windows.Point"/>.
        /// </returns>
        public System.Windows.Point GetFixationPosition()
        {
            ServiceOperation<System.Windows.Point> operation = new ServiceOperation<System.Windows.Point>(delegate
            {
                // The fixation position is returned as the System.Windows.Point held by the
                // parameters, without a wrapper type.
                return Core.OctEngineParameters.FixationPosition;
            });
            return ExecuteOperation<System.Windows.Point>(operation, new StackFrame().GetMethod().Name);
        }

        /// <returns>
        /// The <see cref="ImageSettingsData"/>.
        /// </returns>
        public ImageSettingsData GetFundusImageSettings()
        {
            ServiceOperation<ImageSettingsData> operation = new ServiceOperation<ImageSettingsData>(delegate
            {
                // Fundus, LoReFo and OCT image settings all use the same ImageSettingsData
                // wrapper, built from a different core settings object.
                return new ImageSettingsData(Core.OctEngineParameters.FundusImageSettings);
            });
            return ExecuteOperation<ImageSettingsData>(operation, new StackFrame().GetMethod().Name);
        }

        /// <returns>
        /// The <see cref="ImageSettingsData"/>.
        /// </returns>
        public ImageSettingsData GetLoReFoImageSettings()
        {
            ServiceOperation<ImageSettingsData> operation = new ServiceOperation<ImageSettingsData>(delegate
            {
                return new ImageSettingsData(Core.OctEngineParameters.LoReFoImageSettings);
            });
            return ExecuteOperation<ImageSettingsData>(operation, new StackFrame().GetMethod().Name);
        }

        /// <returns>
        /// The <see cref="ImageSettingsData"/>.
        /// </returns>
        public ImageSettingsData GetOctImageSettings()
        {
            ServiceOperation<ImageSettingsData> operation = new ServiceOperation<ImageSettingsData>(delegate
            {
                return new ImageSettingsData(Core.OctEngineParameters.OctImageSettings);
            });
            return ExecuteOperation<ImageSettingsData>(operation, new StackFrame().GetMethod().Name);
        }

        /// <returns>
        /// The <see cref="ScanPatternSettingsData"/>.
        /// </returns>
        public ScanPatternSettingsData GetPosteriorScanPatternSettings()
        {
            ServiceOperation<ScanPatternSettingsData> operation = new ServiceOperation<ScanPatternSettingsData>(delegate
            {
                // Mirrors the anterior getter, but reads PosteriorScanPatternSettings.
                return new ScanPatternSettingsData(Core.OctEngineParameters.PosteriorScanPatternSettings);
            });
            return ExecuteOperation<ScanPatternSettingsData>(operation, new StackFrame().GetMethod().Name);
        }

        /// <returns>
        /// The <see cref="int"/>.
        /// </returns>
        public int GetColorToMonoBlackLevelOffset()
        {
            ServiceOperation<int> operation = new ServiceOperation<int>(delegate
            {
                // The colour-to-mono black and white offsets are read from the nested
                // OctParameters object, not from OctEngineParameters directly.
                return Core.OctEngineParameters.OctParameters.ColorToMonoBlackLevelOffset;
            });
            return ExecuteOperation<int>(operation, new StackFrame().GetMethod().Name);
        }

        /// <returns>
        /// The <see cref="int"/>.
        /// </returns>
        public int GetColorToMonoWhiteLevelOffset()
        {
            ServiceOperation<int> operation = new ServiceOperation<int>(delegate
            {
                return Core.OctEngineParameters.OctParameters.ColorToMonoWhiteLevelOffset;
            });
            return ExecuteOperation<int>(operation, new StackFrame().GetMethod().Name);
        }

        /// <returns>
        /// The <see cref="double"/>.
        /// </returns>
        public double GetDefaultBrightness()
        {
            ServiceOperation<double> operation = new ServiceOperation<double>(delegate
            {
                // The default brightness and contrast come from OctParameters as doubles and are
                // returned unchanged.
                return Core.OctEngineParameters.OctParameters.DefaultBrightness;
            });
            return ExecuteOperation<double>(operation, new StackFrame().GetMethod().Name);
        }

        /// <returns>
        /// The <see cref="double"/>.
        /// </returns>
        public double GetDefaultContrast()
        {
            ServiceOperation<double> operation = new ServiceOperation<double>(delegate
            {
                return Core.OctEngineParameters.OctParameters.DefaultContrast;
            });
            return ExecuteOperation<double>(operation, new StackFrame().GetMethod().Name);
        }
        #endregion
    }
}
