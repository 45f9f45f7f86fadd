using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Threading;
using SYLELIN.OctEngine.Core;
using SYLELIN.OctEngine.Core.Controllers;
using SYLELIN.OctEngine.Core.Devices;
using SYLELIN.OctEngine.Core.Diagnostics;
using SYLELIN.OctEngine.Core.Operations;
using SYLELIN.OctEngine.Wcf.Data;
using SYLELIN.OctEngine.Wcf.Utility;

namespace SYLELIN.OctEngine.Wcf.Services.Host
{
    public class OctEngineHost
    {
        private const string ConfigFilename = "OctEngine.xml";
        private static object _syncRoot = new object();
        private static volatile OctEngineHost _singletonInstance;
        private static string _configurationPath = "";
        private OctControllerType _controllerType = OctControllerType.ZOptics;
        private static BackgroundWorker _backgroundWorkerWatchdog;
        private static string _clientProcessName = "";

        /// <summary>
        /// Create a singletonInstance of the OctEngineHost
        /// Note: _syncRoot is redundant for protecting creation of the object because it is
        /// created in the singleton getter atomically, however it will prevent double initialization
        /// if called in same thread like during unit testing.
        /// </summary>
        private OctEngineHost()
        {
            // Allow duplicate OpenMP runtime libraries to be loaded in the process.
            System.Environment.SetEnvironmentVariable("KMP_DUPLICATE_LIB_OK", "TRUE");

            ApplicationStatus.ReportGeneralStatus("loading configuration");

            // An explicit ConfigurationPath wins. Otherwise the default file under the configured
            // folder is used, and the constructor throws if that file is missing.
            if (_configurationPath.Length == 0)
            {
                _configurationPath = CreateConfiguration();
            }

            ReportStatus("Creating OCT controller using configuration '" + _configurationPath + "'.");
            OctManager.Create(_controllerType, _configurationPath);
        }

        /// <summary>
        /// Initialize the OCT engine, which detects the hardware and initializes a default
        /// version of the startup values on each of the devices (for example, move motors to their passable stop positions).
        /// Optionally, runs diagnostics on the hardware to get a list of TestResults (use Initialize call if testing is not needed).
        /// Also builds the instance index of remotable instances that can be accessed by WCF clients.
        /// </summary>
        /// <returns>List of test results as a list of Pass/Fail strings OR empty list if no errors.</returns>
        internal List<TestResult> Initialize()
        {
            // Hardware initialization comes first, so that the controller's motors and operations
            // exist before BuildInstanceIndex reads them.
            List<TestResult> testResults = OctManager.OctEngineController.Initialize();
            BuildInstanceIndex();
            return testResults;
        }

        /// <summary>
        /// Returns the full configuration path.
        /// Presumes the configuration already exists but if it doesn't, an
        /// exception is thrown.
        /// </summary>
        private string CreateConfiguration()
        {
            // Create the configuration path
            OctEngineConfiguration configuration = new OctEngineConfiguration();
            string configurationPath = Path.Combine(configuration.PathConfigurations, ConfigFilename);
            if(!File.Exists(configurationPath))
            {
                throw new FileNotFoundException("Unable to find configuration '" + configurationPath + "' in OCT Engine wcf service.");
            }

            return configurationPath;
        }

        private void ReportStatus(string message) { ApplicationStatus.ReportGeneralStatus(message); }

        /// <summary>
        /// Get the OCT controller instance for direct, whole API access via WCF.
        /// </summary>
        internal IAcquisitionController OctEngineController
        {
            get { return OctManager.OctEngineController; }
        }

        /// <summary>
        /// A method to create a list instances of objects in the OCTEngine
        /// that can be accessed via explicit methods in the Session.OctEngineSession class
        /// that is called by the client program.
        /// </summary>
        private void BuildInstanceIndex()
        {
            // The ocular lens instance handle has two signatures: ocular lens motor & AutoFocus operations

            if (OctManager.OctEngineController.OctConfiguration.IsOcularLensSupported)
            {
                // AutoFocus is registered only when the ocular lens is supported, and the
                // OcularLens motor below uses the same condition, so clients see both or neither.
                InstanceIndex.Instance.RegisterInstance((IOperation)OctManager.OctEngineController.AutoFocus, (int)OperationInstanceId.AutoFocus);
            }
            InstanceIndex.Instance.RegisterInstance((IOperation)OctManager.OctEngineController.AutoReferenceArm, (int)OperationInstanceId.AutoReferenceArm);
            InstanceIndex.Instance.RegisterInstance((IOperation)OctManager.OctEngineController.AutoPolarization, (int)OperationInstanceId.AutoPolarization);
            InstanceIndex.Instance.RegisterInstance((IOperation)OctManager.OctEngineController.AutoPolarization2, (int)OperationInstanceId.AutoPolarization2);
            InstanceIndex.Instance.RegisterInstance((IOperation)OctManager.OctEngineController.AutoPolarizationDual, (int)OperationInstanceId.AutoPolarizationDual);
            InstanceIndex.Instance.RegisterInstance((IOperation)OctManager.OctEngineController.Optimize, (int)OperationInstanceId.Optimize);

            // Diagnostic operations and the SLDs are reachable only through
            // IDiagnosticsController, so a controller without it exposes neither of them.
            IDiagnosticsController controllerDiagnostic = OctManager.OctEngineController as IDiagnosticsController;

            // Case with no IDiagnosticsController

            if (controllerDiagnostic != null)
            {
                InstanceIndex.Instance.RegisterInstance((IOperation)controllerDiagnostic.AutoPolarizationDualFullSweep, (int)OperationInstanceId.AutoPolarizationDualFullSweep);
            }

            IMotor motor;
            

            // Each motor is registered only if the hardware configuration includes it, so clients
            // must expect a missing id for absent motors. Each fixed id must stay unique across
            // all the instance-id enums, because RegisterInstance throws when a different object
            // reuses an id.
            if (OctManager.OctEngineController.Motors.ContainsKey(MotorType.ReferenceArm))
            {
                motor = OctManager.OctEngineController.Motors[MotorType.ReferenceArm];
                InstanceIndex.Instance.RegisterInstance((IMotor)motor, (int)MotorInstanceId.ReferenceArm);
            }

            if (OctManager.OctEngineController.Motors.ContainsKey(MotorType.Polarization1))
            {
                motor = OctManager.OctEngineController.Motors[MotorType.Polarization1];
                InstanceIndex.Instance.RegisterInstance((IMotor)motor, (int)MotorInstanceId.Polarization1);
            }

            if (OctManager.OctEngineController.Motors.ContainsKey(MotorType.Polarization2))
            {
                motor = OctManager.OctEngineController.Motors[MotorType.Polarization2];
                InstanceIndex.Instance.RegisterInstance((IMotor)motor, (int)MotorInstanceId.Polarization2);
            }

            if (OctManager.OctEngineController.Motors.ContainsKey(MotorType.LightSource))
            {
                motor = OctManager.OctEngineController.Motors[MotorType.LightSource];
                InstanceIndex.Instance.RegisterInstance((IMotor)motor, (int)MotorInstanceId.LightSource);
            }

            if (OctManager.OctEngineController.OctConfiguration.IsOcularLensSupported )
            {
                if (OctManager.OctEngineController.OcularLensMotor != null)
                {
                    motor = OctManager.OctEngineController.OcularLensMotor;
                    InstanceIndex.Instance.RegisterInstance((IMotor)motor, (int)MotorInstanceId.OcularLens);
                }
            }

            if (OctManager.OctEngineController.Motors.ContainsKey(MotorType.Chinrest))
            {
                motor = OctManager.OctEngineController.Motors[MotorType.Chinrest];
                InstanceIndex.Instance.RegisterInstance((IMotor)motor, (int)MotorInstanceId.Chinrest);
            }
            if (OctManager.OctEngineController.Motors.ContainsKey(MotorType.FundusCamera))
            {
                motor = OctManager.OctEngineController.Motors[MotorType.FundusCamera];
                InstanceIndex.Instance.RegisterInstance((IMotor)motor, (int)MotorInstanceId.FundusCamera);
            }

            if (OctManager.OctEngineController.Motors.ContainsKey(MotorType.Lens))
            {
                motor = OctManager.OctEngineController.Motors[MotorType.Lens];
                InstanceIndex.Instance.RegisterInstance((IMotor)motor, (int)MotorInstanceId.Lens);
            }

            // The rest of the motor set shared with the client (008 OctEngineControllerClient.InitializeMotors), each
            // registered when the hardware has it.
            var otherMotors = new Dictionary<MotorType, MotorInstanceId>
            {
                { MotorType.CornealLens, MotorInstanceId.CornealLens }, { MotorType.CHINREST_X, MotorInstanceId.ChinX },
                { MotorType.CHINREST_Y, MotorInstanceId.ChinY }, { MotorType.CHINREST_Z, MotorInstanceId.ChinZ },
                { MotorType.BeamTranslator, MotorInstanceId.BeamTranslator }, { MotorType.FocusMotor, MotorInstanceId.FocusMotor },
                { MotorType.FundusMotor, MotorInstanceId.FundusMotor }, { MotorType.ArenaTranslator, MotorInstanceId.ArenaTranslator },
                { MotorType.ArenaLift, MotorInstanceId.ArenaLift }
            };
            foreach (KeyValuePair<MotorType, MotorInstanceId> otherMotor in otherMotors)
            {
                if (OctManager.OctEngineController.Motors.ContainsKey(otherMotor.Key))
                {
                    InstanceIndex.Instance.RegisterInstance(OctManager.OctEngineController.Motors[otherMotor.Key], (int)otherMotor.Value);
                }
            }
            // Case with no IDiagnosticsController

            if (controllerDiagnostic != null)
            {
                // This assumes the camera controller, both cameras and their SLDs are all present
                // whenever diagnostics are available.
                InstanceIndex.Instance.RegisterInstance((ISld)controllerDiagnostic.CameraController.FundusCamera.Sld, (int)SldInstanceId.FundusCameraSld);
                InstanceIndex.Instance.RegisterInstance((ISld)controllerDiagnostic.CameraController.OctCamera.Sld, (int)SldInstanceId.OctCameraSld);
            }
        }

        /// <summary>
        /// Return an instance of OctEngineHost and create it if needed.
        /// </summary>
        internal static OctEngineHost Instance
        {
            get
            {
                if (_singletonInstance == null)
                {
                    lock (_syncRoot)
                    {
                        if (_singletonInstance == null)
                        {
                            _singletonInstance = new OctEngineHost();
                        }
                    }
                }

                return _singletonInstance;
            }
        }

        /// <summary>
        /// Gets or sets the full configuration path as a string.
        /// Must be set before calling 'Instance' the first time or this property has no effect.
        /// </summary>
        internal static string ConfigurationPath
        {
            get
            {
                return _configurationPath;
            }
            // The setter is ignored once a path is set or the host exists, so only the first value
            // given before the first Instance access takes effect.
            set
            {
                lock (_syncRoot)
                {
                    if (_configurationPath.Length == 0 && _singletonInstance == null)
                    {
                        _configurationPath = value;
                    }
                }
            }
        }

        /// <summary>
        /// Shutdown the OctEngine but leave the connection to the client open so he can get the correct exception status.
        /// </summary>
        public static void Shutdown(bool terminateProcess)
        {
            // Errors while stopping are swallowed, so termination in the finally block still
            // happens even if the hardware fails to stop.
            try
            {
                IOctHardwareController controller = OctManager.OctEngineController;
                controller.Stop();
            }
            catch (Exception )
            {
            }
            finally
            {
                if (terminateProcess)
                {
                    WcfServiceHostManager.Abort();
                }
            }
        }

        /// <summary>
        /// Start the background watchdog thread that ends the OctEngineHost process after
        /// the client process is dead. To call this from Outside the context
        /// of the OctEngineHost report visibility flag must be enabled so call
        /// it via OctEngineSession interface probably.
        /// </summary>
        /// <param name="clientProcessName"></param>
        internal static void StartWatchdog(string clientProcessName)
        {
            // Only one watchdog is allowed per process; a second call throws instead of replacing
            // the client name that is being watched.
            if (_backgroundWorkerWatchdog != null)
            {
                throw new InvalidOperationException("Watchdog is already running in WCF service.");
            }

            _clientProcessName = clientProcessName;
            _backgroundWorkerWatchdog = new BackgroundWorker();
            _backgroundWorkerWatchdog.DoWork += _backgroundWorkerWatchdog_DoWork;
            _backgroundWorkerWatchdog.RunWorkerAsync();
        }

        /// <summary>
        /// Check for the existence of the client process every few seconds as long 
        /// as the service host is running.
        /// </summary>
        private static void _backgroundWorkerWatchdog_DoWork(object sender, DoWorkEventArgs e)
        {
            bool monitorClient = true;
            while (monitorClient)
            {
                // Can't reset startup timeout is the issue so set startup timeout to "slightly" > poll time
                Thread.Sleep(15501);
                if (!WcfServiceHostManager.IsServiceHostRunning(_clientProcessName))
                {
                    // Client died. Stop monitoring client and stop the OCT engine service host app
                    monitorClient = false;
                }
            }

            // Make sound in background thread as warning to service is shutting down due to client error.
            Console.Beep();
            Thread.Sleep(1000);
            Console.Beep();
            Thread.Sleep(1000);
            Console.Beep();
            Thread.Sleep(1000);

            try
            {
                // Shutdown service but close the host because the client died if we close host,
                // and shutdown service, before client has a chance to reset the Report visibioity flag
                // then there is no way to report the status.
                // This assume client has called StartWatchdog already so he can close.

                ApplicationStatus.ReportGeneralStatus("Background watchdog is stopping OctEngineHost becuase " + _clientProcessName + " is not running.");
                OctEngineHost.Shutdown(true);
            }
            catch (Exception)
            {
                // If the status report or shutdown throws, the host is still aborted, so the
                // process never outlives its client.
                WcfServiceHostManager.Abort();
            }
        }
    }
}
