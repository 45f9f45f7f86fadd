using SYLELIN.OctEngine.Core;
using SYLELIN.OctEngine.Core.Controllers;
using SYLELIN.OctEngine.Core.Devices;
using SYLELIN.OctEngine.Wcf.Services.Utility;
using SYLELIN.OctEngine.Wcf.Utility;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.ServiceModel;
using System.Threading;
using System.Windows;

namespace SYLELIN.OctEngine.ConnectionManager
{
    public sealed class OctManager
    {
        private const string SERVICE_HOST = "SYLELIN.OctEngine.Wcf.Host.exe";

        #region Singleton

        //use static Create(type) for making new manager but use static OctEngineController for getting controller from existing

        #endregion
        #region NamedPipes

        private static int _displayEveryNthBscanFrameDuringOptimization = 1;
        private static BindingCode _bindingCode = BindingCode.None;
        private static ClientSession _clientSession;
        private static bool _isInitailized = false;

        private static OctControllerType _octControllerType = OctControllerType.Undefined;
        private static IAcquisitionController _octEngineController;

        /// <summary>
        /// To be called only when the WCF host service is expected to have crashed due to test manipulations
        /// </summary>
        /// <returns></returns>
        internal static ClientSession RestartSession()
        {
            StartSession(_bindingCode, true);
            return _clientSession;
        }

        /// <summary>
        /// This starts an OctEngine Service Host (named SYLELIN.OctEngine.Wcf.Host.exe) if it is not already running.
        /// Constructing the OctEngine singleton instance requires that 'Scan' is called first.
        /// </summary>
        /// <param name="bindingCode">The type of communication to be used.</param>
        public static void StartSession(BindingCode bindingCode)
        {
            StartSession(bindingCode, true);
        }

        /// <summary>
        /// This starts an OctEngine Service Host (named SYLELIN.OctEngine.Wcf.Host.exe) if it is not already running.
        /// Constructing the OctEngine singleton instance requires that 'Scan' is called first.  Startup using named pipes can occasionaly take
        /// up to 30 seconds (as of 09JUN2014)
        /// </summary>
        /// <param name="bindingCode">The type of communication to be used.</param>
        /// <param name="restartService">If true, will always restart the wcf service host</param>
        public static void StartSession(BindingCode bindingCode, bool restartService)
        {
            StartSession(bindingCode, restartService, true);
        }

        /// <summary>
        /// This starts an OctEngine Service Host (named SYLELIN.OctEngine.Wcf.Host.exe) if it is not already running.
        /// Constructing the OctEngine singleton instance requires that 'Scan' is called first.  Startup using named pipes can occasionaly take
        /// up to 30 seconds (as of 09JUN2014)
        /// </summary>
        /// <param name="bindingCode">The type of communication to be used.</param>
        /// <param name="restartService">If true, will always restart the wcf service host</param>
        /// <param name="useCallbacks">If true, callbacks are allowed (client must support IDuplexCallback interface), if false no callback are allowed (client need not support IDuplexCallback). When using named pipes in a non-wpf environment and acquisitions will allowed, this must be set to true</param>
        public static void StartSession(BindingCode bindingCode, bool restartService, bool useCallbacks)
        {
            //NOTE: This is managed by the debug server
            ApplicationStatus.EnableDebugLogging("Carl Zenlelio Dranovel", "SYLELIN.OctEngine.Wcf.Host", "EnableMemoryLogging");

            _isInitailized = true;

            _bindingCode = bindingCode;

            if (_bindingCode != BindingCode.None)
            {
                StartServiceProcess(restartService);

                _clientSession = new ClientSession(_bindingCode, useCallbacks);

                _acquisitionData = new AcquisitionDataClient(_clientSession, 0);
            }
            else
            {
                _clientSession = null;
            }
            _octEngineParameters = new OctEngineParametersClient(_clientSession);
            DisplayEveryNthBscanFrameDuringOptimization = _displayEveryNthBscanFrameDuringOptimization;
        }

        private static OctEngineParametersClient _octEngineParameters = null;
        private static AcquisitionDataClient _acquisitionData = null;

        private static void StartServiceProcess(bool restartService)
        {
            bool serviceHostRunning = WcfServiceHostManager.IsServiceHostRunning(SERVICE_HOST);
            // The host is started here whenever it is not running (named pipes or NetTcp; NetTcp is what works
            // under Mono), and always on a restart.
            if (!serviceHostRunning && (_bindingCode == BindingCode.NamedPipes || _bindingCode == BindingCode.Tcp) || restartService)
            {
                if (serviceHostRunning)
                {
                    //First, shutdown service host with remote call -- that call has code to kill orphaned processes, which the shutdown call does not kill
                    StopOrphanedService();
                }
                WcfServiceHostManager.StopServiceHost(SERVICE_HOST); //Insures other service host are not in the way

                //Sometimes if we stop for a quick restart, we get all sorts of trouble running.  Sleeping for a little
                //while continues to insure a clean restart
                if (serviceHostRunning)
                    Thread.Sleep(500);

                WcfServiceHostManager.StartServiceHost(SERVICE_HOST);

                // We need to wait for the process to reopen (especially with named pipes) and it can take up to 30 seconds. With tcp it is much faster.
                System.Threading.Thread.Sleep(2000);

                if (!WcfServiceHostManager.IsServiceHostRunning(SERVICE_HOST))
                {
                    throw new TimeoutException("Unable to start wcf service host named 'SYLELIN.OctEngine.Wcf.Host.exe'.");
                }

                Stopwatch timer = new Stopwatch();
                timer.Start();
                using (DiagnosticProxyWrapper diagnosticsProxyWrapper = new DiagnosticProxyWrapper(_bindingCode))
                {
                    bool isAvailable = false;
                    Exception exception = null;
                    while (!isAvailable && timer.ElapsedMilliseconds < 60000)
                    {
                        try
                        {
                            if(diagnosticsProxyWrapper.Echo(10)==10)
                                isAvailable = true;
                        }
                        catch(EndpointNotFoundException e)
                        {
                            exception = e;
                        }
                        catch (System.Net.Sockets.SocketException e)
                        {
                            // Under Mono a host that is not listening yet refuses the connection this way.
                            exception = e;
                        }
                        Thread.Sleep(500);
                    }
                    if (!isAvailable)
                    {
                        string message = "Unable to communicate with WCF service host named 'SYLELIN.OctEngine.Wcf.Host.exe'";
                        throw new System.TimeoutException(message, exception);
                    }

                    // Start watchdog
                    diagnosticsProxyWrapper.StartWatchdog(System.Diagnostics.Process.GetCurrentProcess().ProcessName);
                    
                }
            }

            if(!Helpers.IsWpfApplication())
            {
                Console.WriteLine("Not running in WPF!");
                // If running outside WPF we might not want to automatically start a Dispatcher (causes problems with Saas API)
                // Register the standard dispatcher by default (the application can later replace it after requesting the default dispatcher)
                CallbackThreadManager.RegisterNoWpfDispatcher();
            }
            else
                CallbackThreadManager.RegisterWpfDispatcher(Helpers.GetWpfApplicationDispatcher());

            // I we would like to return before the host has started then remove following line and add continuation mechanisms
            System.Threading.Thread.Sleep(2000);
        }

        private static void StopOrphanedService()
        {
            try
            {
                using (DiagnosticProxyWrapper diagnosticsProxyWrapper = new DiagnosticProxyWrapper(_bindingCode))
                {
                    diagnosticsProxyWrapper.StopOrphanedService();
                    diagnosticsProxyWrapper.Dispose();
                }
            }
            catch { }
        }

        /// <summary>
        /// Closes the session with the service host.  After this call the service host will be aware of client restart and
        /// goes through its own cleanup process
        /// </summary>
        public static void CloseSession()
        {
            if (_bindingCode == BindingCode.None)
            {
                if (OctEngineController != null)
                    OctEngineController.Dispose();
            }
            else
            {
                
                if (_clientSession!=null)
                {
                    try
                    {
                        CallbackThreadManager.Instance.Close();
                        _clientSession.Dispose();
                    }
                    catch (EndpointNotFoundException)
                    {
                    }
                    _clientSession = null;
                }
                WcfServiceHostManager.StopServiceHost(SERVICE_HOST);
            }
        }

        /// <summary>
        /// This will synchronize this application's clock with the specificed host name and it will the
        /// synchronize the clock of the service host with this application.  This also will setup both 
        /// applications to do enhanced logging
        /// </summary>
        /// <param name="ip"></param>
        public static void StartSessionLogging(string ip)
        {
            using (DiagnosticProxyWrapper diagnosticsProxyWrapper = new DiagnosticProxyWrapper(_bindingCode))
            {
                //Synchronize our clock with specified server clock -- this call blocks
                using(ClockSynchronizer synchronizer = new ClockSynchronizer(ip))
                {
                    synchronizer.SynchronizeSlave();
                }

                //Request server to synchronize to our clock
                diagnosticsProxyWrapper.SynchronizeClock(ip);
            }
        }

        #endregion




        /// <summary>
        /// Gets the currently running OctEngine controller type
        /// </summary>
        public static OctControllerType ControllerType
        {
            get
            {
                Initialize();
                if (_bindingCode != BindingCode.None)
                {
                    return _octControllerType;
                }
                return SYLELIN.OctEngine.Core.OctManager.ControllerType;
            }
        }

        /// <summary>
        /// Gets the currently running controller.
        /// </summary>
        /// <exception cref="OctEngine.Core.Exceptions.OperationInProgressException">The parameters cannot be queried when the hardware is scanning.</exception>
        public static IAcquisitionController OctEngineController
        {
            get
            {
                Initialize();
                if (_bindingCode == BindingCode.None)
                {
                    return SYLELIN.OctEngine.Core.OctManager.OctEngineController;
                }
                else
                {
                    return (IAcquisitionController)_octEngineController;
                }
            }
        }

        /// <summary>
        /// Gets the currently running tracking controller.
        /// </summary>
        /// <exception cref="OctEngine.Core.Exceptions.OperationInProgressException">The parameters cannot be queried when the hardware is scanning.</exception>
        public static IAcquisitionTrackingController OctEngineTrackingController
        {
            get
            {
                Initialize();
                if (_bindingCode == BindingCode.None)
                {
                    return SYLELIN.OctEngine.Core.OctManager.OctEngineTrackingController;
                }
                else
                {
                    throw new NotImplementedException();
                }
            }
        }

        /// <summary>
        /// Gets the currently running controller's Technology Parameters.
        /// </summary>
        /// <exception cref="OctEngine.Core.Exceptions.OperationInProgressException">The parameters cannot be queried when the hardware is scanning.</exception>
        public static OctEngineParametersClient OctEngineParameters
        {
            get
            {
                Initialize();
                return _octEngineParameters;
            }
        }

        /// <summary>
        /// Gets the current End User diagnostics controller
        /// </summary>
        internal static IDiagnosticsController DiagnosticController
        {
            get
            {
                Initialize();
                if (_bindingCode == BindingCode.None)
                {
                    return SYLELIN.OctEngine.Core.OctManager.OctEngineController as IDiagnosticsController;
                }
                else
                {
                    return _octEngineController as IDiagnosticsController;
                }
            }
        }

        /// <summary>
        /// Gets the current diagnostics controller
        /// </summary>
        public static IDiagnosticsController DiagnosticsController
        {
            get
            {
                return DiagnosticController;
            }
        }

        /// <summary>
        /// Creates the specificed controller type with no initial parameter file.
        /// </summary>
        /// <param name="controllerType"></param>
        public static void Create(OctControllerType controllerType)
        {
            Initialize();
            Helpers.NotImplemented("OctManager", new StackFrame().GetMethod().Name);
            throw new NotImplementedException();
        }

        /// <summary>
        /// Creates the specificed controller type with the specified initial parameter file.
        /// </summary>
        /// <param name="controllerType"></param>
        /// <param name="pathOctEngineConfiguration"></param>
        /// <exception cref="OctEngine.Core.Exceptions.OperationInProgressException">Connot create the controller while scanning or tracking.</exception>
        public static void Create(OctControllerType controllerType, string pathOctEngineConfiguration)
        {
            Initialize();
            // This is needed to allow the simulated mode with Intel's libmkl_mc.
            Environment.SetEnvironmentVariable("KMP_DUPLICATE_LIB_OK", "TRUE");
            if (_bindingCode == BindingCode.None)
            {
                SYLELIN.OctEngine.Core.OctManager.Create(controllerType, pathOctEngineConfiguration);
            }
            else
            {
                if (controllerType == OctControllerType.OctExotics || controllerType == OctControllerType.OctUltraExotics || controllerType==OctControllerType.Dev)
                {
                    _octEngineController = new OctEngineControllerClient(_clientSession, pathOctEngineConfiguration);
                    _octControllerType = controllerType;
                }
                else
                {
                    throw new ArgumentException(controllerType.ToString(), "controllerType");
                }
            }
        }

        /// <summary>
        /// Creates the specificed controller type with the specified initial parameter file.
        /// </summary>
        /// <param name="controllerType">The controller type.</param>
        /// <param name="pathOctEngineConfiguration">The path of the XML initial OctEngine parameter file.</param>
        /// <exception cref="OctEngine.Core.Exceptions.OperationInProgressException">Connot create the controller while scanning or tracking.</exception>
        public static void Create(OctControllerType controllerType, string pathOctEngineConfiguration, bool forceSimulatedMode = false)
        {
            // With a service session the controller is the service's, which runs as its configuration says.
            Initialize();
            if (_bindingCode != BindingCode.None)
            {
                Create(controllerType, pathOctEngineConfiguration);
                return;
            }
            SYLELIN.OctEngine.Core.OctManager.Create(controllerType, pathOctEngineConfiguration, forceSimulatedMode);
        }

        /// <summary>
        /// Creates the specificed controller type with the specified initial parameter file.
        /// </summary>
        /// <param name="controllerType">The controller type.</param>
        /// <param name="pathOctEngineConfiguration">The path of the XML initial OctEngine parameter file.</param>
        /// <param name="bindingCode">Defines the type of communication with the WCF service.</param>
        /// <exception cref="OctEngine.Core.Exceptions.OperationInProgressException">Connot create the controller while scanning or tracking.</exception>
        public static void Create(OctControllerType controllerType, string pathOctEngineConfiguration, BindingCode bindingCode)
        {
            StartSession(bindingCode);
            Create(controllerType, pathOctEngineConfiguration);
        }

        #region indirectly required exception / process handlers

        private static void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            try
            {
                using (System.IO.StreamWriter sw = new System.IO.StreamWriter("octunex.txt"))
                {
                    sw.WriteLine(e.ExceptionObject.ToString());
                }

                Logger.Log("SYLELIN.OctEngine.Core.OctManager", LogEntryType.Critical, "OnUnhandledException", e.ExceptionObject.ToString());
            }
            finally
            {
                OnProcessExit(null, null);
            }
        }

        internal static void OnProcessExit(object sender, EventArgs e)
        {
            if (OctEngineController != null)
            {
                OctEngineController.Dispose();
            }
        }

        #endregion

        public static BindingCode BindingCode
        {
            get
            {
                return _bindingCode;
            }
        }

        public static int Delay(int miliseconds)
        {
            return _clientSession.DiagnosticProxyWrapper.Delay(miliseconds);
        }

        /// <summary>
        /// Sets the number of frames to be visualized during optimization.  The default is 1 which means ALL are visualized.  If you
        /// set this to 5, then one out of every 5 frames will be visualized.  This can significanlty improve overall optimization
        /// performance at the expense of losing some visual feedback
        /// </summary>
        public static int DisplayEveryNthBscanFrameDuringOptimization
        {
            get 
            {
                return _displayEveryNthBscanFrameDuringOptimization;
            }
            set 
            {
                _displayEveryNthBscanFrameDuringOptimization = value;
                if (_clientSession != null)
                {
                    _clientSession.AcquisitionControllerProxyWrapper.SetDisplayEveryNthBscanFrameDuringOptimization(_clientSession.SessionId, value);
                }
            }
        }

        /// <summary>
        /// This allows access to the Firmware so debug task initial configuration can be done
        /// after a reboot
        /// </summary>
        public static IFirmwareController FirmwareController
        {
            get
            {
                return DiagnosticController.FirmwareController;
            }
        }

        /// <summary>
        /// This reboots the WCF service host and puts the system back into the state it was before the reboot
        /// </summary>
        /// <returns></returns>
        public static List<SYLELIN.OctEngine.Core.Diagnostics.TestResult> RebootWcfService()
        {
            //Save off subcribed events
            SYLELIN.OctEngine.Wcf.Services.Data.EventListenerData[] subscribedEvents = _clientSession.SessionProxyWrapper.GetSubscribedEvents(_clientSession.SessionId);

            //Save off what we can't re-initialize
            PatternType scanType = OctEngineController.ScanType;
            ScanPatternSettings scanPatternSettings = OctEngineController.ScanPatternSettings;
            ScanDefinition scanDefinition = OctEngineController.ScanDefinition;
            bool isScanning = OctEngineController.IsScanning;
            LoReFoScanType lorefoMode = OctEngineController.LoReFoMode;

            //Save off OctEngine.GetCurrentImageSettings
            double brightnessColor = OctEngineController.OctImageSettings.BrightnessColorMode;
            double brightnessMono = OctEngineController.OctImageSettings.BrightnessMono;
            double contrastMono = OctEngineController.OctImageSettings.ContrastMono;
            double contrastColor = OctEngineController.OctImageSettings.ContrastColorMode;
            double depthMM = OctEngineController.OctImageSettings.DepthMM;
            double gamma = OctEngineController.OctImageSettings.Gamma;
            double heightMM = OctEngineController.OctImageSettings.HeightMM;
            double widthMM = OctEngineController.OctImageSettings.WidthMM;

            //Move one motor to make sure we get a new position when we move it back
            // A motor this instrument does not have stays null (the indexer would throw).
            IMotor reference, referenceX, sample;
            OctEngineController.Motors.TryGetValue(Core.Devices.MotorType.SA, out reference);
            OctEngineController.Motors.TryGetValue(Core.Devices.MotorType.SensorArm, out referenceX);
            OctEngineController.Motors.TryGetValue(Core.Devices.MotorType.SampleArm, out sample);

            int sampleA = 0;
            int measureA = 0;
            int rfA = 0;

            if (reference != null)
            {
                sampleA = reference.GetPosition();
                reference.SetPosition(sampleA);
            }
            if (referenceX != null)
            {
                measureA = referenceX.GetPosition();
                referenceX.SetPosition(measureA);
            }
            if (sample != null)
            {
                rfA = sample.GetPosition();
                sample.SetPosition(rfA);
            }
            //Save off MCC overlay
            var color = OctEngineController.ShowColor;
            var imageSettings = OctEngineController.OctImageSettings;

            //Shutdown underlying service
            _clientSession.Disconnect();

            // Restart process
            StartServiceProcess(true);

            // re-create bindings to the new host
            _clientSession.Connect(_bindingCode);

            //Re initialize hardware
            OctEngineControllerClient controller = OctEngineController as OctEngineControllerClient;
            System.Collections.Generic.List<SYLELIN.OctEngine.Core.Diagnostics.TestResult> results = OctEngineController.Initialize();

            OctEngineController.SetScanType(scanType, false);
            OctEngineController.SetLoReFoMode(lorefoMode);

            //Move one motor to make sure we get a new position when we move it back
            if (reference != null)
            {
                reference.SetPosition(sampleA);
            }
            if (referenceX != null)
            {
                referenceX.SetPosition(measureA);
            }

            if (sample != null)
            {
                sample.SetPosition(rfA);
            }

            //Set OctEngine.SetImageSettings
            OctEngineController.OctImageSettings.BrightnessMono = brightnessMono;
            OctEngineController.OctImageSettings.BrightnessColorMode = brightnessColor;
            OctEngineController.OctImageSettings.ContrastColorMode = contrastColor;
            OctEngineController.OctImageSettings.ContrastMono = contrastMono;
            OctEngineController.OctImageSettings.DepthMM = depthMM;
            OctEngineController.OctImageSettings.Gamma = gamma;
            OctEngineController.OctImageSettings.HeightMM = heightMM;
            OctEngineController.OctImageSettings.WidthMM = widthMM;

            bool useEnhancedDepth = OctEngineController.EnhancedDepthMode;
            OctEngineController.SetScanPatternOffsets(scanPatternSettings.XOffsetMM, scanPatternSettings.YOffsetMM);
            if (scanType == PatternType.Line || scanType == PatternType.Volume)
            {
                OctEngineController.SetScanPatternSettingsAndApplyToTables(
                    scanPatternSettings.Length,
                    scanPatternSettings.AcquisitionSpacing,
                    scanPatternSettings.Rotation, false);
            }
            
            //Restore subscribed events
            foreach(var n in subscribedEvents)
            {
                _clientSession.SubscribeEvent(n.InstanceType, n.InstanceId, n.EventTypeId);
            }

            OctEngineController.SetScanType(scanType, false);
            OctEngineController.SetLoReFoMode(lorefoMode);
            if (scanType == PatternType.Line || scanType == PatternType.Volume)
            {
                OctEngineController.SetScanPatternSettingsAndApplyToTables(
                    scanPatternSettings.Length,
                    scanPatternSettings.AcquisitionSpacing,
                    scanPatternSettings.Rotation, false);
            }
            
            if (useEnhancedDepth)
            {
                OctEngineController.SetEnhancedDepthMode(true);
            }
            OctEngineController.SetScanPatternOffsets(scanPatternSettings.XOffsetMM, scanPatternSettings.YOffsetMM);
            DisplayEveryNthBscanFrameDuringOptimization = _displayEveryNthBscanFrameDuringOptimization;
            return results;
        }

        private static void Initialize()
        {
            if (_isInitailized)
                return;

            StartSession(BindingCode.None);
        }
    }
}
