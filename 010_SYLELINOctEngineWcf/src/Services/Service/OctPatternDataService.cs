/*
 * Exposes the OCT engine's per-acquisition display and processing values (brightness, contrast,
 * gamma, correction vectors, scan pattern settings, signal strength, fovea results and location)
 * as WCF get/set operations. Every read or write is wrapped in a delegate that reaches the
 * controller held by OctEngineHost.Instance, casts it to IOctHardwareController and touches
 * AcquisitionData.OctData. The delegate is handed to the inherited ExecuteOperation together with
 * the calling method's name. Getters reuse static delegates built once. Setters build a new
 * delegate on each call, because it has to capture the incoming value.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.ServiceModel;
using SYLELIN.OctEngine.Core;
using SYLELIN.OctEngine.Core.Controllers;
using SYLELIN.OctEngine.Wcf.Utility;
using SYLELIN.OctEngine.Wcf.Services.Host;
using SYLELIN.OctEngine.Wcf.Services.Contracts;
using SYLELIN.OctEngine.Wcf.Data;

namespace SYLELIN.OctEngine.Wcf.Services.Service
{
    /// <summary>
    /// Provides the operations to interact with the OCT Engine.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerCall, ConcurrencyMode = ConcurrencyMode.Multiple, IncludeExceptionDetailInFaults = false)]
    public class OctPatternDataService : BaseService, IOctPatternDataService
    {
        #region Method ServiceOperations

        /// <summary>
        /// Getter delegates capture no arguments, so one static instance per property is shared by
        /// every service object and every call. This matters because PerCall hosting creates a new
        /// OctPatternDataService for each request. The controller is looked up again each time the
        /// delegate runs, so a controller replaced on the host is seen by the next call.
        /// </summary>
        private static ServiceOperation<double> GetBrightnessColorMode_ServiceOperation = () =>
        {
            return ((IOctHardwareController)OctEngineHost.Instance.OctEngineController).AcquisitionData.OctData.BrightnessColorMode;
        };

        private static ServiceOperation<double> GetBrightnessMono_ServiceOperation = () =>
        {
            return ((IOctHardwareController)OctEngineHost.Instance.OctEngineController).AcquisitionData.OctData.BrightnessMono;
        };

        private static ServiceOperation<double> GetContrastColorMode_ServiceOperation = () =>
        {
            return ((IOctHardwareController)OctEngineHost.Instance.OctEngineController).AcquisitionData.OctData.ContrastColorMode;
        };

        private static ServiceOperation<double> GetContrastMono_ServiceOperation = () =>
        {
            return ((IOctHardwareController)OctEngineHost.Instance.OctEngineController).AcquisitionData.OctData.ContrastMono;
        };

        private static ServiceOperation<int[]> GetCorrectionVector_ServiceOperation = () =>
        {
            return ((IOctHardwareController)OctEngineHost.Instance.OctEngineController).AcquisitionData.OctData.CorrectionVector;
        };

        private static ServiceOperation<int[]> GetCorrectionVector2_ServiceOperation = () =>
        {
            return ((IOctHardwareController)OctEngineHost.Instance.OctEngineController).AcquisitionData.OctData.CorrectionVector2;
        };

        private static ServiceOperation<double> GetGamma_ServiceOperation = () =>
        {
            return ((IOctHardwareController)OctEngineHost.Instance.OctEngineController).AcquisitionData.OctData.Gamma;
        };

        private static ServiceOperation<PatternType> GetPatternType_ServiceOperation = () =>
        {
            return ((IOctHardwareController)OctEngineHost.Instance.OctEngineController).AcquisitionData.OctData.PatternType;
        };

        /// <summary>
        /// The engine's ScanPatternSettings object is wrapped in a new ScanPatternSettingsData, so
        /// the object returned over the service is built fresh on each read.
        /// </summary>
        private static ServiceOperation<ScanPatternSettingsData> GetScanPatternSettings_ServiceOperation = () =>
        {
            return new ScanPatternSettingsData(((IOctHardwareController)OctEngineHost.Instance.OctEngineController).AcquisitionData.OctData.ScanPatternSettings);
        };

        private static ServiceOperation<double> GetSignalStrength_ServiceOperation = () =>
        {
            return ((IOctHardwareController)OctEngineHost.Instance.OctEngineController).AcquisitionData.OctData.SignalStrength;
        };

        /// <summary>
        /// FoveaFindResults and EnhancedRasterScanDataReady are both read as
        /// ProcessingCompleteStatus values, so a client polls them through these getters to learn a
        /// processing state.
        /// </summary>
        private static ServiceOperation<ProcessingCompleteStatus> GetFoveaFindResults_ServiceOperation = () =>
        {
            return ((IOctHardwareController)OctEngineHost.Instance.OctEngineController).AcquisitionData.OctData.FoveaFindResults;
        };

        private static ServiceOperation<ProcessingCompleteStatus> GetEnhancedRasterScanDataReady_ServiceOperation = () =>
        {
            return ((IOctHardwareController)OctEngineHost.Instance.OctEngineController).AcquisitionData.OctData.EnhancedRasterScanDataReady;
        };

        /// <summary>
        /// PointF is converted to a Tuple&lt;float, float&gt; before returning, with X as Item1 and
        /// Y as Item2. For example, a location of (12.5, 40) comes back as Item1 = 12.5 and Item2 =
        /// 40.
        /// </summary>
        private static ServiceOperation<Tuple<float, float>> GetFoveaLocation_ServiceOperation = () =>
        {
            PointF location = ((IOctHardwareController)OctEngineHost.Instance.OctEngineController).AcquisitionData.OctData.FoveaLocation;
            return new Tuple<float, float>(location.X, location.Y);
        };

        #endregion

        #region Constructors

        /// <summary>
        /// The fixed string is passed to BaseService's constructor, which takes it as a name for
        /// this service.
        /// </summary>
        public OctPatternDataService()
            : base("OctPatternDataService")
        {
        }

        #endregion

        #region Public Service Hosting Methods

        /// <summary>
        /// The acquisitionDataInstanceId argument never reaches the delegate. Every getter and
        /// setter here acts on the one AcquisitionData held by the host's controller.
        /// </summary>
        public double GetBrightnessColorMode(int acquisitionDataInstanceId)
        {
            // new StackFrame() captures the frame of this method, so GetMethod().Name yields
            // "GetBrightnessColorMode". That name is what ExecuteOperation receives alongside the
            // delegate; every other operation follows the same pattern.
            return ExecuteOperation(GetBrightnessColorMode_ServiceOperation, new StackFrame().GetMethod().Name);
        }

        /// <summary>
        /// The value is written directly into OctData with no range check in this method. Any
        /// limits on brightness therefore have to come from OctData or ExecuteOperation.
        /// </summary>
        public void SetBrightnessColorMode(int acquisitionDataInstanceId, double brightnessColorMode)
        {
            // An anonymous delegate is used so that brightnessColorMode is captured. It cannot be
            // a static field the way the getters are, since the value differs per call.
            ServiceOperation acquireDataInstance = delegate
            {
                ((IOctHardwareController)OctEngineHost.Instance.OctEngineController).AcquisitionData.OctData.BrightnessColorMode = brightnessColorMode;
            };

            // The assignment only happens when ExecuteOperation invokes the delegate. Any
            // exception from the cast or the property setter is raised inside that call.
            ExecuteOperation(acquireDataInstance, new StackFrame().GetMethod().Name);
        }

        public double GetBrightnessMono(int acquisitionDataInstanceId)
        {
            return ExecuteOperation(GetBrightnessMono_ServiceOperation, new StackFrame().GetMethod().Name);
        }

        public void SetBrightnessMono(int acquisitionDataInstanceId, double brightnessMono)
        {
            ServiceOperation acquireDataInstance = delegate
            {
                ((IOctHardwareController)OctEngineHost.Instance.OctEngineController).AcquisitionData.OctData.BrightnessMono = brightnessMono;
            };

            ExecuteOperation(acquireDataInstance, new StackFrame().GetMethod().Name);
        }

        public double GetContrastColorMode(int acquisitionDataInstanceId)
        {
            return ExecuteOperation(GetContrastColorMode_ServiceOperation, new StackFrame().GetMethod().Name);
        }

        public void SetContrastColorMode(int acquisitionDataInstanceId, double contrastColorMode)
        {
            ServiceOperation acquireDataInstance = delegate
            {
                ((IOctHardwareController)OctEngineHost.Instance.OctEngineController).AcquisitionData.OctData.ContrastColorMode = contrastColorMode;
            };

            ExecuteOperation(acquireDataInstance, new StackFrame().GetMethod().Name);
        }

        public double GetContrastMono(int acquisitionDataInstanceId)
        {
            return ExecuteOperation(GetContrastMono_ServiceOperation, new StackFrame().GetMethod().Name);
        }

        public void SetContrastMono(int acquisitionDataInstanceId, double contrastMono)
        {
            ServiceOperation acquireDataInstance = delegate
            {
                ((IOctHardwareController)OctEngineHost.Instance.OctEngineController).AcquisitionData.OctData.ContrastMono = contrastMono;
            };

            ExecuteOperation(acquireDataInstance, new StackFrame().GetMethod().Name);
        }

        /// <summary>
        /// The array is returned as held by OctData. Any copy is made only by WCF serialization on
        /// the way to the client.
        /// </summary>
        public int[] GetCorrectionVector(int acquisitionDataInstanceId)
        {
            return ExecuteOperation(GetCorrectionVector_ServiceOperation, new StackFrame().GetMethod().Name);
        }

        /// <summary>
        /// The incoming array is assigned as is, so a null or differently sized vector is handed
        /// straight to OctData.CorrectionVector without any check here.
        /// </summary>
        public void SetCorrectionVector(int acquisitionDataInstanceId, int[] correctionVector)
        {
            ServiceOperation acquireDataInstance = delegate
            {
                ((IOctHardwareController)OctEngineHost.Instance.OctEngineController).AcquisitionData.OctData.CorrectionVector = correctionVector;
            };

            ExecuteOperation(acquireDataInstance, new StackFrame().GetMethod().Name);
        }

        public int[] GetCorrectionVector2(int acquisitionDataInstanceId)
        {
            return ExecuteOperation(GetCorrectionVector2_ServiceOperation, new StackFrame().GetMethod().Name);
        }

        /// <summary>
        /// Same pattern as SetCorrectionVector, but targets CorrectionVector2, which is kept
        /// separately in OctData.
        /// </summary>
        public void SetCorrectionVector2(int acquisitionDataInstanceId, int[] correctionVector2)
        {
            ServiceOperation acquireDataInstance = delegate
            {
                ((IOctHardwareController)OctEngineHost.Instance.OctEngineController).AcquisitionData.OctData.CorrectionVector2 = correctionVector2;
            };

            ExecuteOperation(acquireDataInstance, new StackFrame().GetMethod().Name);
        }

        public double GetGamma(int acquisitionDataInstanceId)
        {
            return ExecuteOperation(GetGamma_ServiceOperation, new StackFrame().GetMethod().Name);
        }

        public void SetGamma(int acquisitionDataInstanceId, double gamma)
        {
            ServiceOperation acquireDataInstance = delegate
            {
                ((IOctHardwareController)OctEngineHost.Instance.OctEngineController).AcquisitionData.OctData.Gamma = gamma;
            };

            ExecuteOperation(acquireDataInstance, new StackFrame().GetMethod().Name);
        }

        /// <summary>
        /// Pattern type has a getter only. No operation in this service writes PatternType, so it
        /// can change only through other code or through the scan pattern settings.
        /// </summary>
        public PatternType GetPatternType(int acquisitionDataInstanceId)
        {
            return ExecuteOperation(GetPatternType_ServiceOperation, new StackFrame().GetMethod().Name);
        }

        public ScanPatternSettingsData GetScanPatternSettings(int acquisitionDataInstanceId)
        {
            return ExecuteOperation(GetScanPatternSettings_ServiceOperation, new StackFrame().GetMethod().Name);
        }

        /// <summary>
        /// The data contract is converted inside the delegate rather than before it. As a result, a
        /// null scanPatternSettingsData raises its NullReferenceException during ExecuteOperation.
        /// </summary>
        public void SetScanPatternSettings(int acquisitionDataInstanceId, ScanPatternSettingsData scanPatternSettingsData)
        {
            ServiceOperation acquireDataInstance = delegate
            {
                // OctData receives an engine-side ScanPatternSettings built by the data object's
                // ToScanPatternSettings. It does not receive the ScanPatternSettingsData sent by
                // the client.
                ScanPatternSettings scanPatternSettings = scanPatternSettingsData.ToScanPatternSettings();
                ((IOctHardwareController)OctEngineHost.Instance.OctEngineController).AcquisitionData.OctData.ScanPatternSettings = scanPatternSettings;
            };

            ExecuteOperation(acquireDataInstance, new StackFrame().GetMethod().Name);
        }

        public double GetSignalStrength(int acquisitionDataInstanceId)
        {
            return ExecuteOperation(GetSignalStrength_ServiceOperation, new StackFrame().GetMethod().Name);
        }

        /// <summary>
        /// Signal strength is settable as well as readable here. The value written replaces
        /// whatever OctData held, with no check in this method.
        /// </summary>
        public void SetSignalStrength(int acquisitionDataInstanceId, double signalStrength)
        {
            ServiceOperation acquireDataInstance = delegate
            {
                ((IOctHardwareController)OctEngineHost.Instance.OctEngineController).AcquisitionData.OctData.SignalStrength = signalStrength;
            };

            ExecuteOperation(acquireDataInstance, new StackFrame().GetMethod().Name);
        }

        public ProcessingCompleteStatus GetFoveaFindResults(int acquisitionDataInstanceId)
        {
            return ExecuteOperation(GetFoveaFindResults_ServiceOperation, new StackFrame().GetMethod().Name);
        }

        /// <summary>
        /// The ProcessingCompleteStatus passed in overwrites the stored fovea-find state. A client
        /// that writes it affects what later GetFoveaFindResults calls report.
        /// </summary>
        public void SetFoveaFindResults(int acquisitionDataInstanceId, ProcessingCompleteStatus value)
        {
            ServiceOperation acquireDataInstance = delegate
            {
                ((IOctHardwareController)OctEngineHost.Instance.OctEngineController).AcquisitionData.OctData.FoveaFindResults = value;
            };

            ExecuteOperation(acquireDataInstance, new StackFrame().GetMethod().Name);
        }

        public ProcessingCompleteStatus GetEnhancedRasterScanDataReady(int acquisitionDataInstanceId)
        {
            return ExecuteOperation(GetEnhancedRasterScanDataReady_ServiceOperation, new StackFrame().GetMethod().Name);
        }

        /// <summary>
        /// Like SetFoveaFindResults, this overwrites the stored EnhancedRasterScanDataReady status
        /// with the caller's value.
        /// </summary>
        public void SetEnhancedRasterScanDataReady(int acquisitionDataInstanceId, ProcessingCompleteStatus value)
        {
            ServiceOperation acquireDataInstance = delegate
            {
                ((IOctHardwareController)OctEngineHost.Instance.OctEngineController).AcquisitionData.OctData.EnhancedRasterScanDataReady = value;
            };

            ExecuteOperation(acquireDataInstance, new StackFrame().GetMethod().Name);
        }

        /// <summary>
        /// The return type is a Tuple rather than PointF; the conversion is done in the static
        /// delegate.
        /// </summary>
        public Tuple<float,float> GetFoveaLocation(int acquisitionDataInstanceId)
        {
            return ExecuteOperation(GetFoveaLocation_ServiceOperation, new StackFrame().GetMethod().Name);
        }

        /// <summary>
        /// This reverses the getter's conversion, with Item1 becoming X and Item2 becoming Y. For
        /// example, Tuple(3.0f, 7.5f) is stored as PointF(3.0, 7.5). A null location fails when the
        /// delegate runs inside ExecuteOperation.
        /// </summary>
        public void SetFoveaLocation(int acquisitionDataInstanceId, Tuple<float,float> location)
        {
            ServiceOperation acquireDataInstance = delegate
            {
                ((IOctHardwareController)OctEngineHost.Instance.OctEngineController).AcquisitionData.OctData.FoveaLocation = new PointF(location.Item1, location.Item2);
            };

            // As with the other setters, nothing is returned. The caller learns of a failure only
            // through whatever ExecuteOperation does when the delegate throws.
            ExecuteOperation(acquireDataInstance, new StackFrame().GetMethod().Name);
        }

        #endregion
    }
}
