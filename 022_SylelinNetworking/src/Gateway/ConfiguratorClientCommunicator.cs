using System;
using System.Net.Sockets;
using System.Net;
using System.Text;
using System.Timers;
using Sylelin.Networking.DicomConfiguration.Core;
using SYLELIN.Utility.Logging;
using System.IO;
using System.Xml;

namespace Sylelin.Networking.Gateway
{
   /// <summary>
   /// This class is a TCP client that lets the application to connect the Gateway software
   /// and download/upload configuration information.
   /// </summary>
   public class ConfiguratorClientCommunicator
   {
      /// <summary>
      /// Lower bound in seconds. A smaller requested timeout is raised to this value before the
      /// timer is created.
      /// </summary>
      private const int MinimumTimeout = 10;
      private const string REQ = "REQ";
      private const string RSP = "RSP";
      private const string STREAM_PUT = "STREAM_PUT";
      private const string STREAM_GET = "STREAM_GET";
      private UTF8Encoding _theEncoder;
      private int _serverPort;
      private IPAddress _ipAddress;
      private System.Timers.Timer _timeoutTimer;
      private volatile bool _timeoutHappened;
      private string _testDir;

      /// <summary>
      /// Raised once per candidate port, before the connect attempt, while Port already holds the
      /// new value. It is static, so every subscriber sees the probes of every instance.
      /// </summary>
      public static event EventHandler AttemptToConnect;

      /// <summary>
      /// Gets or sets number of seconds to wait for the data to trasfer via TCP/IP. Apply to all new instances of this class. 
      /// </summary>
      public static int DefaultConfigurationTimeout { get; set; }

      static ConfiguratorClientCommunicator()
      {
         DefaultConfigurationTimeout = 60;
      }

      #region Static methods

      /// <summary>
      /// This call makes no network access. Any failure while building the default repository is
      /// swallowed and reported as null.
      /// </summary>
      public static IConfigurableData GetGatewayConfigurationData()
      {
         try
         {
            var gr = new GatewayRepository();
            var configurableData = new ConfigurableData(gr);
            return configurableData;

         }
         catch (Exception)
         {
            return null;
         }

      }

      /// <summary>
      /// Retrieves configuration of the Gateway.
      /// </summary>
      /// <returns> Information about the Gateway configuration encapsulated in
      /// <see cref="IConfigurableData"/></returns>
      public static IConfigurableData GetConfiguration()
      {
         // The channel is opened outside the try block. If it fails, OpenConfigurationChannel has
         // already closed its own client and rethrown, and the finally block never runs.
         ServiceInfoConfig svcInfo = null;
         // Create client and connect to Gateway server
         ConfiguratorClientCommunicator client = OpenConfigurationChannel(out svcInfo);
        
         try
         {
            // This encoder throws on invalid bytes, so a response that is not valid UTF-8 fails
            // here instead of being decoded with replacement characters.
            UTF8Encoding encoder = new UTF8Encoding(false, true);
            byte[] xmlData = encoder.GetBytes(string.Empty);
            byte[][] binData = null;
            // Send the GET_CONFIGURATION command to the Gateway and get response
            // in which the configuration info is in XML format and should be
            // already built at targeted version (e.g. 2.5)          
            string result = client.PerformCommand("GET_CONFIGURATION", ref xmlData, ref binData, ConfiguratorClientCommunicator.DefaultConfigurationTimeout);
            // "0" means success. Any other value, including the local codes -1001, -1002 and
            // -1003, is passed on in ex.Data["GatewayErrorCode"].
            if (result != "0")
            {
               Logger.Log.ErrorFormat("Cannot retrieve configuration data. Gateway Error: {0}", result);
               Exception ex = new Exception("Cannot retrieve configuration data.");
               ex.Data["GatewayErrorCode"] = result;
               throw ex;
            }
            
            string strXmlContent = encoder.GetString(xmlData);
            GatewayRepository gr = new GatewayRepository(strXmlContent);
            var configurableData = new ConfigurableData(gr);
            return configurableData;
         }
         finally
         {

            client?.DisconnectFromServer();
         }
      }

      /// <summary>
      /// Sets up the configuration of the Gateway.
      /// </summary>
      /// <param name="configurationData"> 
      /// The configuration of type <see cref="IConfigurableData"/> to be set.
      /// </param>
      public static void SetConfiguration(IConfigurableData configurationData)
      {
         ServiceInfoConfig svcInfo = null;
         // Create client and connect to Gateway server
         ConfiguratorClientCommunicator client = OpenConfigurationChannel(out svcInfo);

         try
         {
            
            byte[][] binData = null;
            // The direct cast means only the concrete ConfigurableData is accepted. Any other
            // IConfigurableData implementation throws InvalidCastException.
            var configData = ((ConfigurableData)configurationData);
            // Craft the xmldata using the ConfigurableData's content
            string xmlTosend = configData.GetDataAsXmlString();

            // Send the SET_CONFIGURATION command to the Gateway and get response.
            // The configuration info is in XML format and should be already built 
            // at targeted version (e.g. 2.5)

            string result = client.PerformCommand("SET_CONFIGURATION", ref xmlTosend, ref binData, ConfiguratorClientCommunicator.DefaultConfigurationTimeout);
            if (result != "0")
            {
               Logger.Log.ErrorFormat("Cannot update configuration. Gateway Error: {0}", result);
               Exception ex = new Exception("Cannot update configuration.");
               ex.Data["GatewayErrorCode"] = result;
               throw ex;
            }
         }
         finally
         {
            if (client != null)
            {
               client.DisconnectFromServer();
            }
         }
      }

      /// <summary>
      /// Opens configuration channel to the Gateway. 
      /// If the Gateway is running multiple code versions (such as 3.6 and 4.0) 
      /// then searching through the candidate ports selects the appropriate one.
      /// That port and its correct version is established to perform further actions required by the 
      /// calling process.
      /// </summary>
      /// <param name="serviceInfo"> The service information returned by the connected Gateway. </param>
      /// <returns> Returns a client that provides Gateway communication service. </returns>
      public static ConfiguratorClientCommunicator OpenConfigurationChannel(out ServiceInfoConfig serviceInfo)
      {
         // Candidate ports 51010 to 51020 are tried in order, and the first one that connects and
         // reports the 3.6 compatibility key is returned still connected.
         serviceInfo = null;
         ConfiguratorClientCommunicator client = new ConfiguratorClientCommunicator();

         try
         {
            // Connect to the Gateway service and attempt to get a version successfully.
            // Note that multiple instances of Gateway services can be running on 
            // different ports on the same hardware.

            for (int port = 51010; port <= 51020; port++)
            {
               client.Port = port;
               // do early handling in case attempt raised to connect is changing port
               Logger.Log.InfoFormat("Attempting to connect to: '{0}'", client.Port);

               AttemptToConnect?.Invoke(null, EventArgs.Empty);

               try
               {
                  client.ConnectToServer();
                  Logger.Log.InfoFormat("Successful connection to: '{0}'", client.Port);
               }
               catch (Exception ex)
               {
                  // A refused or failed connect only skips to the next port. It is logged at Debug
                  // level because failures are expected during the scan.
                  Logger.Log.Debug("Cannot connect to server port", ex);
                  continue;
               }

               // To verify the current Gateway version, command GET_SERVICE_INFO asks 
               // the Gateway to provide its version info. 
               // The compatibility key is extracted from the info that Gateway 
               // returns. The key is present only in 3.6 and newer versions. Thus, when 
               // the key equals 3.6, we can safely assume the version is compatible to this code.
               string dataString = null;
               byte[][] binData = null;

               string result = client.PerformCommand("GET_SERVICE_INFO", ref dataString, ref binData, ConfiguratorClientCommunicator.DefaultConfigurationTimeout);
               // A connected port that answers with a non-zero code ends the whole scan with an
               // exception instead of moving on to the next candidate.
               if (result == "0")
               {
                  serviceInfo = new ServiceInfoConfig(dataString);
                  // An exact string match is required, so any other key value, a missing key or a
                  // difference in case makes the port be skipped.
                  if ("DICOM Gateway Service 3.6" == serviceInfo.CompatibilityKey)
                  {
                     return client;
                  }
                  // close connection if the code does not match requirements
                  client.DisconnectFromServer();
               }
               else
               {
                  Exception ex = new Exception("Cannot get version information from the Gateway.");
                  ex.Data["GatewayErrorCode"] = result;
                  throw ex;
               }
            }
            // This is reached only when no port in the range both connected and matched the key.
            // It uses the same -1003 code that PerformCommand returns for a failed connect.
            Exception ex1 = new Exception("Cannot connect to the DICOM Gateway.");
            ex1.Data["GatewayErrorCode"] = "-1003";
            throw ex1;
         }
         catch (Exception ex)
         {
            Logger.Log.Error("Error while opening configuration channel", ex);
            // The client is closed before rethrowing, so the caller never receives a half-open
            // client, and serviceInfo may still hold the last info that was parsed.
            client.DisconnectFromServer();
            throw;
         }
      }

      #endregion

      #region ConfiguratorClientCommunicator class Members

      #region Constructors
      /// <summary>
      /// Constructs an instance given an IP address of a Gateway's machine 
      /// and a the port number of Gateway's listener.
      /// </summary>
      /// <param name="serverIPAddr"> 
      /// IP address of a Gateway's host machine. 
      /// </param>
      /// <param name="serverPort"> 
      /// Pecific listener port number on Gateway where it's listening 
      /// to client request. 
      /// </param>
      public ConfiguratorClientCommunicator(IPAddress serverIPAddr, int serverPort)
      {
         _theEncoder = new UTF8Encoding(false, true);
         _ipAddress = serverIPAddr;
         _serverPort = serverPort;
      }

      /// <summary>
      /// Constructs an instance assuming the Gateway's TCP listening is on 
      /// standard port 51010 and on a local machine.
      /// </summary>
      public ConfiguratorClientCommunicator()
         : this(IPAddress.Loopback, 51010)
      {
      }

      #endregion Constructors

      #region Properties


      /// <summary>
      /// Gets/Sets the IP address of the Gateway's machine.
      /// </summary>
      public IPAddress IpAddress
      {
         get { return _ipAddress; }
         set { _ipAddress = value; }
      }

      /// <summary>
      /// Gets/Sets the port number on which the Gateway is listening to connecting clients.
      /// </summary>
      public int Port
      {
         get { return _serverPort; }
         set { _serverPort = value; }
      }

      #endregion Properties

      #region Public

      /// <summary>
      /// Set the out floder.
      /// </summary>
      /// <returns>true if success</returns>
      public bool SetTestDirectory(string dir)
      {
         if (!EnsureTestDirectory(dir))
         {
            _testDir = null;
            return false;
         }
         _testDir = dir;
         return true;
      }

      /// <summary>
      /// Gets the status information of this TCP client.
      /// </summary>
      public bool Connected
      {
         get { return (_thisClient != null) && _thisClient.Connected; }
      }

      /// <summary>
      /// Connects to the Gateway server.
      /// </summary>
      public void ConnectToServer()
      {
         // An IPv6 address needs a socket of that family. The default TcpClient constructor
         // creates an IPv4 socket, and connecting it to an IPv6 address fails.
         if (_ipAddress.AddressFamily == AddressFamily.InterNetworkV6)
            _thisClient = new TcpClient(AddressFamily.InterNetworkV6);
         else
            _thisClient = new TcpClient();

         _thisClient.Connect(_ipAddress, _serverPort);
         _thisStream = _thisClient.GetStream();

         _gatewayProtocol = new DicomGatewayProtocol(_thisStream);
      }

      /// <summary>
      /// Disconnects from the Gateway server.
      /// </summary>
      public void DisconnectFromServer()
      {
         Close();
      }

      public string PerformCommand(string command, ref string xmlData, ref byte[][] binData, int timeout)
      {
         // Convert the XML data from string to byte array
         byte[] rawXmlData = null;
         // A null string is sent as no XML at all, and an empty string is sent as a zero-length
         // payload. On return, xmlData is replaced only when the response carried XML, so a
         // request string with no XML in the reply is left unchanged.
         if (xmlData != null)
            rawXmlData = _theEncoder.GetBytes(xmlData);

         string result = PerformCommand(command, ref rawXmlData, ref binData, timeout);

         // Convert the response XML data from byte array back to string
         if (rawXmlData != null)
            xmlData = _theEncoder.GetString(rawXmlData);

         return result;
      }

      /// <summary>
      /// Sends a command, which could be accompanied by associated 
      /// XML data and/or binary data, to the server.
      /// The command is sent as a Gateway Protocol Command message.
      /// </summary>
      /// <param name="command">
      /// A string representation of a command specified in wcAgentGatewayProtocol 
      /// in app's shared module library.
      /// </param>
      /// <param name="xmlData"> 
      /// Associated XML data to be passed to the receiving party.
      /// May be null (i.e. no XML is passed).
      /// </param>
      /// <param name="binData"> 
      /// An array of byte streams of binary (non-XML) data.
      /// May be null (i.e. no binary data is passed).
      /// </param>
      public string PerformCommand(string command, ref byte[] xmlData, ref byte[][] binData, int timeout)
      {
         DateTime dumpTime;
         // The request dump happens before the connect check, so a request is written to disk even
         // when the send fails later.
         if (!string.IsNullOrEmpty(_testDir))
         {
            dumpTime = DateTime.Now;
            if (DebugOutputState.DumpXmlAndCommand)
               DumpXmlAndCommand(command, xmlData, REQ, dumpTime);
            if (DebugOutputState.DumpRequest)
               FakeSendData(command, xmlData, binData, STREAM_PUT, dumpTime);
         }

         // The connection is opened on demand. Connect failures are not thrown but returned as the
         // code "-1003".
         if (!Connected)
         {
            try
            {
               ConnectToServer();
            }
            catch (Exception ex)
            {
               Logger.Log.Error(string.Format("Failed to connect to the server at {0}:{1}", this.IpAddress, this.Port), ex);

               return "-1003";
            }
         }

         try
         {
            // The flag must be cleared before the timer starts. After a failure it tells a
            // timer-forced close (-1001) apart from any other error (-1002).
            _timeoutHappened = false;

            SetTimeoutTimer(timeout);

            // Send the command to Gateway over the linked NetworkStream.
            _gatewayProtocol.SendMessage(command, xmlData, binData, DnsInfo.GetLocalIpAddress + (FORUMAETitleProvider.IsTempAETMode ? "Review" : string.Empty));

            // Get the response from the Gateway
            string response = null;
            byte[] rspXmlData = null;
            byte[][] rspBinData = null;
            string errorCode;
            bool okay = _gatewayProtocol.ReceiveMessage(out response, out rspXmlData, out rspBinData, out errorCode);

            // The response buffers replace the caller's arguments even when ReceiveMessage reports
            // failure.
            xmlData = rspXmlData;
            binData = rspBinData;
            // A failed receive returns without calling KillTimeoutTimer here, but
            // DisconnectFromServer calls Close, which stops the timer.
            if (!okay)
            {
               DisconnectFromServer();
               return "-1002";
            }

            KillTimeoutTimer();

            if (!string.IsNullOrEmpty(_testDir))
            {
               dumpTime = DateTime.Now;
               if (DebugOutputState.DumpXmlAndCommand)
                  DumpXmlAndCommand(response, rspXmlData, RSP, dumpTime);
               if (DebugOutputState.DumpResponse)
                  FakeSendData(response, rspXmlData, rspBinData, STREAM_GET, dumpTime);
            }
            return response;
         }
         // Normally the server should not shutdown
         catch (SocketException ex1)
         {
            Logger.Log.ErrorFormat("Failed to perform transaction. {0}\nPossible cause: the Gateway2 is not running or response was timed out.",
                                   ex1.Message);
         }
         // Most commonly, the server shut down in the middle of transaction
         catch (IOException ex2)
         {
            Logger.Log.Error("Failed to perform transaction.\nPossible cause: the Gateway2 closed connection " +
                              "in the middle of transaction or responce was timed out.", ex2);
         }
         catch (Exception ex)
         {
            Logger.Log.Error("Failed to perform transaction.", ex);
         }

         // The timer is stopped before the flag is read, so that no more timeouts can be flagged
         // at this point.
         KillTimeoutTimer();

         if (_timeoutHappened)
         {
            return "-1001";
         }
         else
         {
            return "-1002";
         }
      }
      #endregion Public

      #region Private

      #region Data Members

      #region Network-related

      private TcpClient _thisClient;
      private NetworkStream _thisStream;
      private DicomGatewayProtocol _gatewayProtocol;

      #endregion Network-related

      #endregion Data Members

      /// <summary>
      /// When a stream exists, only the stream is closed, and _thisClient is left as it is.
      /// Connected then reports on the old client, so the next PerformCommand may skip
      /// reconnecting.
      /// </summary>
      private void Close()
      {
         KillTimeoutTimer();

         if (_thisStream != null)
         {
            _thisStream.Close();
            _thisStream = null;
         }
         else if (_thisClient != null)
         {
            _thisClient.Close();
            _thisClient = null;
         }
      }

      private void SetTimeoutTimer(int timeout)
      {
         // The timeout is given in seconds. For example, timeout 5 is raised to 10, which gives a
         // 10000 ms timer. AutoReset false makes it fire only once.
         int seconds = timeout < MinimumTimeout ? MinimumTimeout : timeout;

         _timeoutTimer = new System.Timers.Timer(seconds * 1000);
         _timeoutTimer.AutoReset = false;
         _timeoutTimer.Elapsed += new ElapsedEventHandler(_timeoutTimer_Elapsed);
         _timeoutTimer.Start();
      }

      private void KillTimeoutTimer()
      {
         if (_timeoutTimer != null)
         {
            _timeoutTimer.Close();
            _timeoutTimer = null;
         }
      }

      /// <summary>
      /// This runs on a thread-pool thread. Closing the stream makes the blocked send or receive
      /// throw, and the catch blocks then map that failure to -1001 through this flag.
      /// </summary>
      private void _timeoutTimer_Elapsed(object sender, ElapsedEventArgs e)
      {
         _timeoutHappened = true;
         Logger.Log.Error("Response was timed out!");
         Close();
      }

      #region Testing
      static private bool EnsureTestDirectory(string dir)
      {
         // For testing only
         if (string.IsNullOrEmpty(dir))
            return false;
         try
         {
            if (!Directory.Exists(dir))
               Directory.CreateDirectory(dir);
            return true;
         }
         catch (Exception ex)
         {
            Logger.Log.Error("Cannot find or create test directory.", ex);
            return false;
         }
      }

      /// <summary>
      /// For future tests
      /// </summary>
      /// <param name="command"></param>
      /// <param name="xmlData"></param>
      /// <param name="binData"></param>
      /// <param name="fileNmPrefix"></param>
      private void FakeSendData(string command, byte[] xmlData, byte[][] binData, string fileNmPrefix,
         DateTime dumpTime)
      {
         // For testing only
         FileStream fs = null;
         try
         {
            // The file name uses the current time in a 12-hour format, not dumpTime, so the name
            // does not line up with the matching XML and command dumps. Two dumps within the same
            // millisecond overwrite each other because of FileMode.Create.
            string name = DateTime.Now.ToString("hh-mm-ss.fff");
            string fileName = string.Format(@"{0}\{1}-{2}.bin", _testDir, fileNmPrefix, name);
            fs = new FileStream(fileName, FileMode.Create, FileAccess.Write);
            // A protocol object with a null stream is created only so that its file-stream
            // overload can serialize the message. A later PerformCommand still connects first and
            // replaces it.
            if (_gatewayProtocol == null)
            {
               _gatewayProtocol = new DicomGatewayProtocol(null);
            }
            _gatewayProtocol.SendMessage(fs, command, xmlData, binData, DnsInfo.GetLocalIpAddress + (FORUMAETitleProvider.IsTempAETMode ? "Review" : string.Empty));
            fs.Close();
         }
         catch (Exception ex)
         {
            if (fs != null)
            {
               fs.Close();
            }
            Logger.Log.Error(@"Cannot dump the binary stream.", ex);
         }
      }

      private void DumpXmlAndCommand(string command, byte[] xml, string fileNamePrefix, DateTime dumpTime)
      {
         // For testing only
         XmlWriter writer = null;
         FileStream fsdbg = null;
         FileStream txfs = null;
         try
         {
            if ((xml != null) && (xml.Length > 0))
            {
               string path = CreateFilePath(fileNamePrefix + "_XML", dumpTime, "xml");
               try
               {
                  var doc = new XmlDocument();
                  doc.LoadXml(_theEncoder.GetString(xml));
                  writer = new XmlTextWriter(path, _theEncoder);
                  doc.Save(writer);
                  writer.Close();
               }
               catch (XmlException)
               {
                  if (writer != null)
                  {
                     writer.Close();
                  }
                  // Content that does not parse as XML is written raw to a .txt file with the same
                  // name, so the payload is still captured.
                  path = path.Replace(".xml", ".txt");
                  txfs = new FileStream(path, FileMode.Create, FileAccess.Write);
                  txfs.Write(xml, 0, xml.Length);
                  txfs.Close();
               }

            }
            if ((command != null) && (command != string.Empty))
            {
               // Dump command
               string path = CreateFilePath(fileNamePrefix + "_COMMAND", dumpTime, "txt");
               fsdbg = new FileStream(path, FileMode.Create, FileAccess.Write);
               byte[] rawCommand = _theEncoder.GetBytes(command);
               fsdbg.Write(rawCommand, 0, rawCommand.Length);
               fsdbg.Close();
               fsdbg = null;
            }
         }
         catch (Exception ex)
         {
            if (writer != null)
               writer.Close();
            if (fsdbg != null)
               fsdbg.Close();
            if (txfs != null)
               txfs.Close();

            Logger.Log.Error("Cannot dump XML and/or Command.", ex);
         }
      }

      private string CreateFilePath(string fileNamePrefix, DateTime dumpTime, string extension)
      {
         // "hh" is a 12-hour clock with no AM/PM marker, so dumps exactly 12 hours apart get the
         // same name and the later one overwrites the earlier.
         string timePart = dumpTime.ToString("hh-mm-ss.fff");
         string fileName = string.Format(@"{0}-{1}.{2}", fileNamePrefix, timePart, extension);
         return Path.Combine(_testDir, fileName);
      }
      #endregion Testing

      #endregion Private

      #endregion ConfiguratorClientCommunicator class Members
   }
}
