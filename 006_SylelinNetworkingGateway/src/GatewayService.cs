/*
 * Hosts the gateway as a Windows service. The constructor captures the service name, assembly
 * version and test directory. OnStart saves the repository, starts the FIM, config and broadcast
 * servers, and announces the gateway for auto-configuration when needed. The static info methods
 * that other servers use to describe this service depend on the name and version stored by the
 * constructor, so an instance must exist first. OnStop withdraws the announcement and calls
 * CleanUpOnExit, which stops the listeners before force-cleaning connections that are still open.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.ServiceProcess;
using System.Net.NetworkInformation;
using System.Reflection;

using SYLELIN.Utility.Logging;

namespace Sylelin.Networking.Gateway
{
    public class GatewayService : ServiceBase
    {
        #region Public Constructors

        public GatewayService()
        {
            // Runs first so that ServiceName is already set when it is copied into the static
            // _serviceName.
            InitializeComponent();

            // The folder is only named here; CheckTestDirectory creates it during OnStart.
            TestDirectory = Path.Combine(CommonValues.CommonDataPath, "GatewayTest");            
            _serviceName = this.ServiceName;
            // Version.ToString gives all four components, for example 3.6.0.0.
            _assemblyVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();

            Logger.Log.Info(" ");
            Logger.Log.Info(" ");
            Logger.Log.Info("************* Gateway Service Start ***************************");
            Logger.Log.Info("Gateway Service. Version: " + _assemblyVersion);                                    
        }

        #endregion Public Constructors

        #region Public Properties

        /// <summary>
        /// Static, so it holds whatever the constructor last assigned; CheckTestDirectory passes it
        /// on to FimServer.
        /// </summary>
        public static string TestDirectory { get; set; }

        #endregion Public Properties

        /// <summary>
        /// Builds the full descriptor from the base info, whether the NIM worker is running, and a
        /// fresh DnsInfo; it is logged only when extended logging is on.
        /// </summary>
        public static ServiceInfoConfig GetServiceInfoConfig()
        {            
            ServiceInfoConfig info = new ServiceInfoConfig(GetServiceInfoBase(),
                                                           NimWorker.NimIsRunning, 
                                                           new DnsInfo());
            if (DebugOutputState.UseExtendedLog)
            {
                Logger.Log.InfoFormat("ServiceInfo: {0}", info);
            }

            return info;
        }

        public static ServiceInfoBase GetServiceInfoBase()
        {
            // Uses the statics set in the constructor, so they are null if no service instance has
            // been created yet.
            ServiceInfoBase basicInfo = new ServiceInfoBase(_assemblyVersion, _serviceName);            
            // The AE title is read from the repository on each call, so the descriptor always
            // reflects the current local NIM AE.
            basicInfo.AETitle = GatewayRepositoryDeputy.Rep.LocalNimAE;
            return basicInfo;
        }

        internal static void AnnounceAutoConfig(string localAE, string localPort)
        {
            // The announced name is the AE title prefixed with "Gateway_"; for example, AE STORE1
            // is announced as Gateway_STORE1.
            _autoConfig.Announce(String.Format("Gateway_{0}", localAE), localAE, localPort);
        }

        internal static void StopAnnounce()
        {
            _autoConfig.StopAnnounce();
        }

        /// <summary>
        /// Always announce outside TempAET mode; in TempAET mode only if TempAET is disabled.
        /// </summary>
        internal static bool NeedAutoConfigAnnouncement
        {
            get
            {
                if (!FORUMAETitleProvider.IsTempAETMode)
                {
                    return true;
                }
                else
                {
                    // Read on every check, so a change to DisableTempAET takes effect on the next
                    // announcement decision.
                    GatewayRepository repository = GatewayRepositoryDeputy.Rep;
                    return repository.DisableTempAET;
                }
            }
        }

        internal static void CleanUpOnExit()
        {
            // Stop listening for incoming connections.
            ConfigServer.Stop();
            FimServer.Stop();
            // The broadcast server only stops after its next received datagram.
            BroadcastServer.Stop();

            // Abort running associations.
            NimWorker.Exit();
            // The connection list is taken after the listeners are stopped. Null entries are
            // skipped, and each cleanup has its own try block so that one failure does not prevent
            // the others.
            ConnectionProcessor[] activeConnections = FimServer.GetActiveConnections();
            foreach (ConnectionProcessor connection in activeConnections)            
            {
                try
                {
                    if (connection != null)
                    {
                        connection.EmergencyCleanUp();
                    }
                }
                catch (Exception ex)
                {
                    Logger.Log.Error("Error cleaning up FIM Server connections while exiting the service. Connection Name: " + connection, ex);
                }
            }
            // The config server exposes one active connection, which may be null and is cleaned up
            // in the same guarded way.
            ConnectionProcessor configConnection = ConfigServer.ActiveConnection;
            try
            {
                if (configConnection != null)
                {
                    configConnection.EmergencyCleanUp();
                }
            }
            catch (Exception ex)
            {
                Logger.Log.Error("Error cleaning up Config Server connection while exiting the service. Connection Name: " + configConnection, ex);
            }
        }

        #region Protected Methods

        protected override void OnStart(string[] args)
        {
            
            try
            {
                Logger.Log.Debug("OnStart starts.");
                // Must run before FimServer.Start so that FimServer already has its test
                // directory.
                CheckTestDirectory();
                Logger.Log.Debug("CheckTestDirectory returned.");

                GatewayRepository repository = GatewayRepositoryDeputy.Rep;
                Logger.Log.Debug("GatewayRepository created");
                repository.Save();
                Logger.Log.Debug("GatewayRepository saved");
                // If the working config cannot be created, only FimServer is skipped; the config
                // and broadcast servers still start.
                if (!repository.CreateWorkingConfig())
                {
                    Logger.Log.Error("Cannot create working NIM Config file!");
                }
                else
                {
                    Logger.Log.Debug("Start FimServer");
                    FimServer.Start();
                }
                Logger.Log.Debug("Start ConfigServer");
                ConfigServer.Start();
                Logger.Log.Debug("Start BroadcastServer");
                BroadcastServer.Start();

                if (NeedAutoConfigAnnouncement)
                {
                    AnnounceAutoConfig(repository.LocalNimAE, repository.LocalNimPort);                    
                }
                // Subscribed last, so it is never attached if an earlier step throws.
                NetworkChange.NetworkAddressChanged += new NetworkAddressChangedEventHandler(OnNetworkAddressChanged);
            }
            catch (Exception ex)
            {
                Logger.Log.Error("Cannot initialize the Gateway.", ex);
                // Any start-up exception stops the service, and ServiceBase.Stop then runs OnStop
                // and its cleanup.
                Stop();
            }
            Logger.Log.Debug("OnStart returns.");
        }

        protected override void OnStop()
        {                                    
            // The announcement is withdrawn before the servers and connections are shut down.
            StopAnnounce();            
            CleanUpOnExit();
            Logger.Log.Debug("OnStop returns.");                                    
        }

        #endregion Protected Methods

        #region Private Methods

        #region Test Directory

        void CheckTestDirectory()
        {
            // Checked on every start, so the folder is created only when it is missing.
            if (!Directory.Exists(TestDirectory))
            {
                Directory.CreateDirectory(TestDirectory);
            }
            FimServer.TestDirectory = TestDirectory;
        }

        #endregion Test Directory

        void OnNetworkAddressChanged(object sender, EventArgs e)
        {
            // Repeats the announcement with the repository's current AE and port whenever the
            // machine's addresses change and an announcement is required.
            if (NeedAutoConfigAnnouncement)
            {
                Logger.Log.Debug("NetworkAddressChanged. Make AutoConfig announcement");
                GatewayRepository repository = GatewayRepositoryDeputy.Rep;

                AnnounceAutoConfig(repository.LocalNimAE, repository.LocalNimPort);
            }
        }

        #endregion Private Methods


        #region Dispose

        protected override void Dispose(bool disposing)
        {
            // components is never assigned by InitializeComponent, so this branch is skipped
            // unless something else sets it.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion Dispose

        #region Private Fields

        static string _serviceName;
        static string _assemblyVersion;

        /// <summary>
        /// One announcer shared by AnnounceAutoConfig and StopAnnounce; it is created with the
        /// type, before any instance exists.
        /// </summary>
        static DiscoverForum _autoConfig = new DiscoverForum();

        #endregion Private Fields

        #region Component Designer generated code

        private System.ComponentModel.IContainer components = null;

        private void InitializeComponent()
        {
            this.ServiceName = "DICOM Gateway 3.6";
        }

        #endregion Component Designer generated code

    }
}
