/*
 * Announces this gateway's DICOM settings on the network through an auto-configuration announcer,
 * and browses for remote services that publish auto-configuration data. Announce builds a
 * device-configuration XML and a serial number and starts a repeating announcement that
 * StopAnnounce ends. Reading GetForumInfo starts a browse, blocks for ResolvedServicesDelay
 * milliseconds, then returns only the resolved services that carry configuration text. A simulator
 * branch returns two fixed service descriptions instead of touching the network. The MAC
 * identifier is captured once in the constructor and reused in every serial number.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Threading.Tasks;
using Sylelin.GenericDevice.AutoConfiguration;
using Sylelin.GenericDevice.AutoConfiguration.Generated;
using SYLELIN.Utility.Logging;

namespace Sylelin.Networking.Gateway
{
    public class DiscoverForum : IDiscoverForum
    {
        /// <summary>
        /// Constructed with the same Logging instance that the Log property exposes.
        /// </summary>
        private IAutoConfigurationAnnouncer _announcer;
        private Logging _logs;
        /// <summary>
        /// Holds the list from the latest browse; entries without configuration text are removed
        /// from it in place.
        /// </summary>
        private System.Collections.Generic.IList<IServiceInfo> _getForumInfo;
        private bool _builtAsSimulator;
        private string _macID;
        private Process _currentProcess;
        private int _processID;
        private Stopwatch _announceStopWatch;
        private Stopwatch _serviceFoundStopWatch;
        /// <summary>
        /// These initial values are replaced in the constructor, which sets 8000 and 20000 ms.
        /// </summary>
        private int _browseDelay = 15000;
        private int _resolvedServicesDelay = 10000;

        public Logging Log
        {
            get { return _logs; }
        }

        /// <summary>
        /// The MAC identifier is read here so that Announce can build its serial number from it,
        /// and the delays set here override the field initializers.
        /// </summary>
        public DiscoverForum()
        {
            _logs = new Logging();
            _announcer = new AutoConfigurationAnnouncer(_logs);
            BrowseDelay = 8000;
            ResolvedServicesDelay = 20000; // Wait this delay after caller asks for results.
            GetMacID();
            _currentProcess = Process.GetCurrentProcess();
        }

        /// <summary>
        /// This method describes the Gateway configuration to the forum.  The Gateway should use
        /// this method when the Forum service is activated.
        /// </summary>
        /// <param name="stationName">The station name.</param>
        /// <param name="aeTitle">The AE title for the Gateway".</param>
        /// <param name="port">The port number used for DICOM communicaion</param>
        public void Announce(string stationName, string aeTitle, string port)
        {
            // In simulator mode nothing is announced and the announcer is never touched.
            if (_builtAsSimulator)
            {
                return;
            }

            try
            {
                System.Version version = Assembly.GetExecutingAssembly().GetName().Version;
                // The version parts are concatenated without separators, so version 3.6.12 becomes
                // "3612".
                string setVersion = version.Major.ToString() + version.Minor.ToString() + version.Build.ToString();
                // A milliseconds argument of 10000 gives a ten-second re-announce interval.
                _announcer.ReannounceDelay = new TimeSpan(0, 0, 0, 0, 10000);

                string devType = "OPT";
                const int dicomPort = 24500;
                const int healthPort = 24504;
                // int.Parse throws for a non-numeric port; the catch below logs it and nothing is
                // announced.
                int portNbrUsed = int.Parse(port);                
                // The serial number joins a fixed prefix, the MAC identifier and the concatenated
                // version with underscores, and it is also the first argument passed to
                // BeginAnnounce.
                deviceConfigurationMetaInformation configInfo = new deviceConfigurationMetaInformation
                {
                    productName = "Gateway",
                    serialNumber = "SYLELIN_" + MacID + "_" + setVersion,
                    softwareVersion = version.ToString()
                };
                DeviceConfigurationBuilder builder = new DeviceConfigurationBuilder();
                // The port from the caller goes into the configuration XML, while the fixed
                // dicomPort and healthPort constants go to BeginAnnounce.
                builder.AddDicomConfiguration(stationName,
                                               aeTitle,
                                               portNbrUsed,
                                               devType);
                builder.AddMetaInformation(configInfo.productName,
                                            configInfo.softwareVersion,
                                            configInfo.serialNumber);
                // The text-record dictionary is passed empty.
                Dictionary<string, string> TxtRecords = new Dictionary<string, string>();
                _logs.LogInfo ("");
                _logs.LogInfo ("GATEWAY: BeginAnnounce(), Starting Stopwatch");
                _announceStopWatch = Stopwatch.StartNew();
                _announcer.BeginAnnounce(configInfo.serialNumber, "_czmgd._tcp",
                                            dicomPort, healthPort, TxtRecords,
                                            builder.BuildDeviceConfigurationXml());
            }
            catch (Exception ex)
            {
                // Every failure, including a bad port string or an announcer error, is logged and
                // swallowed, so the caller gets no signal that announcing failed.
                Logger.Log.Error("GATEWAY: Cannot announce device details.", ex);
            }
        }

        /// <summary>
        /// Ends the repeating announcement that Announce started.
        /// </summary>
        public void StopAnnounce()
        {
            _announcer.StopAnnouncement();
        }

        /// <summary>
        /// Each read performs a full browse and blocks the calling thread for ResolvedServicesDelay
        /// (20000 ms by default) before collecting results, so it should not be read on a thread
        /// that must stay responsive.
        /// </summary>
        public IList<IServiceInfo> GetForumInfo
        {
            get
            {
                if (_builtAsSimulator)
                {
                    return GetSimulatedServiceInfo();
                }

                try
                {
                    _logs.LogInfo("GATEWAY: Max Delay, {0} mSeconds before Browse", BrowseDelay);
                    _logs.LogInfo ("");
                    _logs.LogInfo ("\n\nGATEWAY: BeginBrowse()");
                    _serviceFoundStopWatch = Stopwatch.StartNew();
                    _announcer.BeginBrowse ("_czmforum._tcp");
                    // The wait gives the announcer time to resolve the services found by the
                    // browse; a shorter delay can return fewer services.
                    Task.Delay(ResolvedServicesDelay).Wait();
                    _logs.LogInfo ("");
                    _logs.LogInfo ("GATEWAY: GetResolvedServices()");
                    _getForumInfo = _announcer.GetResolvedServices();
                    _logs.LogInfo("GATEWAY: Resolved {0} FORUMS", _getForumInfo.Count);
                    // Walking backward keeps indexes valid while RemoveAt shifts later entries.
                    // For example, with three entries where index 1 has no configuration, removing
                    // it still leaves index 0 to be visited next.
                    for (int i = _getForumInfo.Count - 1; i>=  0; i--)
                    {
                        IServiceInfo info = _getForumInfo[i];
                        string uri = info.AutoConfigurationUri.AbsoluteUri.ToString();
                        if (info.AutoConfiguration != null)
                        {
                            _logs.LogInfo("GATEWAY: Returned from GetResolvedService(): {0}; Yes AC info", uri);
                        }
                        else
                        {
                            _logs.LogInfo("GATEWAY: Returned from GetResolvedService(): {0}; No AC info", uri);
                            // Only entries that carry configuration text stay in the returned
                            // list.
                            _getForumInfo.RemoveAt(i);
                        }
                    }
                    _logs.LogInfo("");                   
                }
                catch (System.Exception ex)
                {
                    SYLELIN.Utility.Logging.Logger.Log.Error("GATEWAY: Error during browse or get resolved Forum services.", ex);
                    // On any failure a fresh empty list is returned, so callers never get null
                    // from this path, while _getForumInfo keeps whatever was assigned before the
                    // failure.
                    return new List<IServiceInfo>();
                }

                return _getForumInfo;
            }
        }

        private string MacID
        {
            get
            {
                return _macID;
            }
        }

        private int ProcessID
        {
            get
            {
                _processID = _currentProcess.Id;
                return _processID;
            }
        }

        public int BrowseDelay
        {
            get { return _browseDelay; }
            set { _browseDelay = value; }
        }

        public int ResolvedServicesDelay
        {
            get { return _resolvedServicesDelay; }
            set { _resolvedServicesDelay = value; }
        }

        //========= Private Methods Begin 
        private void GetMacID()
        {
            // Takes the first adapter of Ethernet type in the order the system lists them, whether
            // or not it is up; PhysicalAddress.ToString gives the hex digits without separators.
            // When no such adapter exists, a fixed placeholder text is used so the serial number
            // can still be built.
            NetworkInterface[] networkInterfaces = NetworkInterface.GetAllNetworkInterfaces();
            
            foreach (var net in networkInterfaces)
            {

                if (net.NetworkInterfaceType == NetworkInterfaceType.Ethernet)
                {
                    _macID = net.GetPhysicalAddress().ToString();
                    return;
                }
            }

            _macID = "NoEthernetAdapterFound";
        }

        /// <summary>
        /// Builds two fake services with the same configuration XML and different host names, each
        /// reporting itself as resolved, so callers see the same shape of result as a real browse
        /// that found two services.
        /// </summary>
        private IList<IServiceInfo> GetSimulatedServiceInfo()
        {
            IList<IServiceInfo> simulatedForum = new List<IServiceInfo>();
            
            // First Forum Simulation Data            
            const string firstServiceXml = @"<?xml version=""1.0"" encoding=""UTF-8"" standalone=""yes""?><forumConfiguration><dicomConfiguration><dicomModalityWorklistConfiguration><applicationEntityTitle>CZMAMWL</applicationEntityTitle><autoconfigUID>FORUMMWL0a81785e</autoconfigUID><port>11119</port></dicomModalityWorklistConfiguration><dicomQueryConfiguration><applicationEntityTitle>CZMA</applicationEntityTitle><autoconfigUID>FORUM2990fdd7</autoconfigUID><port>11119</port></dicomQueryConfiguration><dicomRetrieveConfiguration><applicationEntityTitle>CZMA</applicationEntityTitle><autoconfigUID>FORUM2990fdd7</autoconfigUID><port>11119</port></dicomRetrieveConfiguration><dicomStorageConfiguration><applicationEntityTitle>CZMA</applicationEntityTitle><autoconfigUID>FORUM2990fdd7</autoconfigUID><port>11119</port></dicomStorageConfiguration></dicomConfiguration><metaInformation/><systemConfiguration><forumAuthenticationURL>/rest/forum/security/authentication/authenticateUser</forumAuthenticationURL><forumHTTPPort>8080</forumHTTPPort><forumIIOPPort>3700</forumIIOPPort><forumPluginInterfaceVersion>1.0,1.1</forumPluginInterfaceVersion></systemConfiguration><systemInformation><forumAutoconfigurationMode>AUTOMATIC</forumAutoconfigurationMode><forumBuildnumber>???-41411-19</forumBuildnumber><forumServerStatus>OK</forumServerStatus><forumVersion>3.2</forumVersion></systemInformation></forumConfiguration>";
            const string firstServiceIP = "http://192.168.0.37";
            const string firstServiceName = "FORUM-SIM-21";
            ForumSimulator firstSimulation = new ForumSimulator(firstServiceXml, firstServiceIP, firstServiceName);
            simulatedForum.Add(firstSimulation);

            // Second Simulation service info
            const string secondServiceXml = @"<?xml version=""1.0"" encoding=""UTF-8"" standalone=""yes""?><forumConfiguration><dicomConfiguration><dicomModalityWorklistConfiguration><applicationEntityTitle>CZMAMWL</applicationEntityTitle><autoconfigUID>FORUMMWL0a81785e</autoconfigUID><port>11119</port></dicomModalityWorklistConfiguration><dicomQueryConfiguration><applicationEntityTitle>CZMA</applicationEntityTitle><autoconfigUID>FORUM2990fdd7</autoconfigUID><port>11119</port></dicomQueryConfiguration><dicomRetrieveConfiguration><applicationEntityTitle>CZMA</applicationEntityTitle><autoconfigUID>FORUM2990fdd7</autoconfigUID><port>11119</port></dicomRetrieveConfiguration><dicomStorageConfiguration><applicationEntityTitle>CZMA</applicationEntityTitle><autoconfigUID>FORUM2990fdd7</autoconfigUID><port>11119</port></dicomStorageConfiguration></dicomConfiguration><metaInformation/><systemConfiguration><forumAuthenticationURL>/rest/forum/security/authentication/authenticateUser</forumAuthenticationURL><forumHTTPPort>8080</forumHTTPPort><forumIIOPPort>3700</forumIIOPPort><forumPluginInterfaceVersion>1.0,1.1</forumPluginInterfaceVersion></systemConfiguration><systemInformation><forumAutoconfigurationMode>AUTOMATIC</forumAutoconfigurationMode><forumBuildnumber>???-41411-19</forumBuildnumber><forumServerStatus>OK</forumServerStatus><forumVersion>3.2</forumVersion></systemInformation></forumConfiguration>";
            const string secondServiceIP = "http://192.168.0.42";
            const string secondServiceName = "FORUM-SIM-53";
            ForumSimulator secondSimulation = new ForumSimulator(secondServiceXml, secondServiceIP, secondServiceName);
            simulatedForum.Add(secondSimulation);

            return simulatedForum;
        }

        //======= Private Methods End

        private class ForumSimulator : IServiceInfo
        {
            /// <summary>
            /// A minimal IServiceInfo used only by GetSimulatedServiceInfo: it returns the given
            /// XML, URI text and host name, and fixed values for everything else.
            /// </summary>
            private string _xml;
            private string _ip;
            private string _name;

            public string AutoConfiguration
            {
                get
                {
                    return _xml;
                }
            }

            /// <summary>
            /// A new Uri is parsed from the stored text on each read, so malformed text would throw
            /// here rather than in the constructor.
            /// </summary>
            public Uri AutoConfigurationUri
            {
                get
                {
                    return new Uri(_ip);
                }
            }

            public string Domain
            {
                get
                {
                    return "";
                }
            }

            public string FullName
            {
                get
                {
                    return "";
                }
            }

            public string HostName
            {
                get
                {
                    return _name;
                }
            }

            public int InterfaceIndex
            {
                get
                {
                    return 1;
                }
            }

            public bool IsResolved
            {
                get
                {
                    return true;
                }
            }

            public int Port
            {
                get
                {
                    return 1024;
                }
            }

            public string RegType
            {
                get
                {
                    return "";
                }
            }

            public string ServiceName
            {
                get
                {
                    return "";
                }
            }

            public IDictionary<string, string> TxtRecord
            {
                get
                {
                    // Returns null rather than an empty dictionary, so code reading it must check
                    // for null.
                    return null;
                }
            }

            public ForumSimulator(string xml, string ip, string name)
            {
                _xml = xml;
                _ip = ip;
                _name = name;
            }
        }
    }
}
