/*
 * Runs the request/response exchange for one accepted TCP client. The constructor wraps the
 * client's stream in a DicomGatewayProtocol. ServeTransactions then loops PerformTransaction,
 * which receives one message, checks its origin, hands it to a RequestProcessor and sends the
 * response back. The loop continues until the stop flag is set, a receive fails or no response is
 * produced. It runs either on the caller's thread or, through StartServingFimTransactions, on its
 * own background thread that removes the connection from FimServer's list when done. On exit the
 * stream and socket are closed and Connected turns false, and optional debug dumps write each
 * request and response under FimServer.TestDirectory.
 */
using System;
using System.Linq;
using System.Text;
using System.Net.Sockets;
using System.Threading;
using System.Xml;
using System.IO;
using SYLELIN.Utility.Logging;

namespace Sylelin.Networking.Gateway
{
    public class ConnectionProcessor
    {
        private const string REQUEST = "REQ-";
        private const string RESPONSE = "RES-";
        private TcpClient _clientSocket;
        private DicomGatewayProtocol _gatewayProtocol;
        private NetworkStream _thisStream;
        private Thread _thisThread;
        /// <summary>
        /// Set from other threads through SetStopFlag and checked before each transaction, so it
        /// takes effect only between messages or when a blocked read fails.
        /// </summary>
        private volatile bool _stopFlag;
        private volatile bool _connected = true;
        private RequestProcessor _requestProcessor;
        private System.Text.UTF8Encoding _theEncoder;
        private readonly string ConnectionName;
        /// <summary>
        /// These dump file name suffixes share the connection's start time, so dumps from different
        /// connections differ; each transaction adds its own counter prefix.
        /// </summary>
        private readonly string DUMP_COMMAND_NM;
        private readonly string DUMP_XML_NM;
        private readonly string DUMP_BIN_NM;
        /// <summary>
        /// Incremented once per transaction and placed in front of dump file names, so each
        /// request/response pair gets its own files.
        /// </summary>
        private int _dumpCount;
        private bool AllowToCreateTempAET;
         

        public ConnectionProcessor(TcpClient client)
        {
            string currTime = DateTime.Now.ToString("HH-mm-ss.fff");
            ConnectionName = String.Format("Client address: {0}  started at  {1}", client.Client.RemoteEndPoint.ToString(), currTime);
            DUMP_COMMAND_NM = String.Format("COM{0}.txt", currTime);
            DUMP_XML_NM = String.Format("XML{0}.xml", currTime);
            DUMP_BIN_NM = String.Format("BIN{0}.bin", currTime);
            _clientSocket = client;
            _thisStream = _clientSocket.GetStream();
            _gatewayProtocol = new DicomGatewayProtocol(_thisStream);
            _requestProcessor = new RequestProcessor();
            // Writes no byte order mark, and invalid data throws instead of being silently
            // replaced.
            _theEncoder = new System.Text.UTF8Encoding(false, true);
            AllowToCreateTempAET = FORUMAETitleProvider.IsTempAETMode;
        }

        public override string ToString()
        {
            return ConnectionName;
        }

        public bool Connected { get { return _connected; } }
        public void SetStopFlag(bool bStop) { _stopFlag = bStop; }

        /// <summary>
        /// ConfigServer calls this when its listener thread exits with this connection still open;
        /// it logs the closing and then releases the stream and socket.
        /// </summary>
        public void EmergencyCleanUp()
        {
            Logger.Log.InfoFormat("Connection  \"{0}\" had been closed by outside force.", ConnectionName);
            CleanUp();
        }

        public void StartServingFimTransactions()
        {
            // Runs ServeTransactions on a background thread, so the caller (FimServer's accept
            // loop) can go straight back to accepting clients.
            _thisThread = new Thread(this.WorkingLoopForFimServer);
            _thisThread.IsBackground = true;
            _thisThread.Start();
        }

        public void ServeTransactions()
        {
            Logger.Log.Debug("Connection Processor Started connection: " + ConnectionName);
            try
            {
                while (!_stopFlag)
                {
                    if (!PerformTransaction())
                    {
                        return;
                    }
                }
            }
            catch (ThreadAbortException ex)
            {
                // Cancels the pending abort so the thread leaves through the finally block
                // normally.
                Thread.ResetAbort();
                Logger.Log.Debug("DEBUG. Connection:" + ConnectionName, ex);
                return;
            }
            catch (IOException exio)
            {
                // An I/O error after the stop flag was set is the expected way a blocked read ends
                // during stopping, so it is logged only at debug level.
                if (_stopFlag)
                {
                    Logger.Log.Debug("StopServerFlagSet - OK! for connection: " + ConnectionName, exio);
                    return;
                }
                SocketException socky = exio.InnerException as SocketException;
                string socketCodeStr = "";
                string socketNativeErrorStr = "";
                if (socky != null)
                {
                    socketCodeStr = "  Socket ErrorCode=" + socky.ErrorCode;
                    socketNativeErrorStr = "  Socket NativeErrorCode=" + socky.NativeErrorCode;
                }
                Logger.Log.Error(String.Format("Possible cause: the server stopped while the client was connected: {0}{1}{2}", ConnectionName, socketCodeStr, socketNativeErrorStr), exio);
            }
            catch (ObjectDisposedException exod)
            {
                if (exod.ObjectName == "System.Net.Sockets.NetworkStream")
                {
                    Logger.Log.Error("Connection: " + ConnectionName, exod);
                }
                // Rethrown after logging; the finally block still closes the connection first.
                throw;
            }
            catch (Exception ex)
            {
                Logger.Log.Error("Connection:" + ConnectionName, ex);
            }
            finally
            { 
                CleanUp();
                Logger.Log.Debug("Disconnected connection: " + ConnectionName); 
            }
        }

        /// <summary>
        /// A thread that is started at the server receives and handles requests from outside and serves FIM.
        /// </summary>
        private void WorkingLoopForFimServer()
        {
            ServeTransactions();
            // Runs only after ServeTransactions returns, and by then that method has already
            // closed the connection.
            FimServer.RemoveFromActiveConnections(this);
        }

        /// <summary>
        /// Receive the Request from the client, process it and return the Response.
        /// </summary>
        /// <returns>false when the request is an End message or in the case of an error.</returns>
        private bool PerformTransaction()
        {
            _dumpCount++;            
            string command;
            byte[][] binaryData;
            string xmlData;
            string outsideIp;
          
            // The dumps below are written before bReceived is checked, so even a failed receive's
            // partial data is recorded.
            bool bReceived = _gatewayProtocol.ReceiveMessage(out command, out xmlData, out binaryData, out outsideIp);

            if (DebugOutputState.DumpRequest)
            {
                FakeSendData(command, xmlData, binaryData, REQUEST);
            }
            if (DebugOutputState.DumpXmlAndCommand)
            {
                DumpXmlAndCommand(command, xmlData, REQUEST);
            }

            if (!bReceived)
            {
                return false;
            }

            GatewayResponse response;
            // The origin check depends on the mode read at construction. Normally the reported
            // outside address must contain the local IP address; in temp AET mode it must contain
            // "Review". With no outside address reported, neither check applies. A rejected client
            // gets an InvalidClient response with error code -1, and the connection stays open.
            if (!this.AllowToCreateTempAET && outsideIp != null && !outsideIp.Contains(DnsInfo.GetLocalIpAddress))
            {
                response = new GatewayResponse("InvalidClient", null, null, -1, "Disallowed connection has been attempted.");
            }
            else if (this.AllowToCreateTempAET && outsideIp != null && !outsideIp.Contains("Review"))
            {
                response = new GatewayResponse("InvalidClient", null, null, -1, "Disallowed connection has been attempted.");
            }
            else
            {
                response = _requestProcessor.ProcessRequest(command, xmlData, binaryData);
            }

            // A null response ends the loop in ServeTransactions and closes the connection.
            if (response == null)
            {
                return false;
            }
            else
            {
                if (DebugOutputState.DumpResponse)
                {
                    FakeSendData(response.Command, response.SylelinXmlData, response.BinaryData, RESPONSE);
                }
                if (DebugOutputState.DumpXmlAndCommand)
                {
                    DumpXmlAndCommand(response.Command, response.SylelinXmlData, RESPONSE);
                }
                _gatewayProtocol.SendMessage(response.Command, response.SylelinXmlData, 
                    response.BinaryData, outsideIp);
            }
            return true;
        }

        private void CleanUp()
        {
            // Resources are released in order: stream, protocol, then socket. _connected is
            // cleared last, so Connected turns false only after everything is closed.
            if (this._thisStream != null)
            {
                _thisStream.Close();
                _thisStream = null;
            }
            _gatewayProtocol = null;
            if (_clientSocket != null)
            {
                _clientSocket.Close();
                _clientSocket = null;
            }
            _connected = false;
        }

        private void FakeSendData(string command, string xmlData, byte[][] binData, string direction)
        {
            FileStream fstream = null;
            try
            {
                string fName = String.Format("{0}\\{1}{2}", FimServer.TestDirectory, _dumpCount, direction + DUMP_BIN_NM);
                fstream = new FileStream(fName, FileMode.Create, FileAccess.Write);
                // Writes the message into a file through the protocol's stream overload, using the
                // same origin suffix that the client check expects, so the dump matches what would
                // be sent to the client.
                this._gatewayProtocol.SendMessage(fstream, command, xmlData, binData, 
                    DnsInfo.GetLocalIpAddress + (FORUMAETitleProvider.IsTempAETMode ? "Review" : string.Empty));
                fstream.Close();
            }
            catch (Exception ex)
            {
                if (fstream != null)
                {
                    fstream.Close();
                }
                Logger.Log.Error("Cannot dump the binary stream.", ex);
            }
        }

        private void DumpXmlAndCommand(string command, string xmlData, string direction)
        {
            FileStream cStream = null;
            FileStream tStream = null;
            XmlWriter writer = null;
            try
            {

                // Example name: with counter 3, direction "REQ-" and start time 14-05-09.123, the
                // file is TestDirectory\3REQ-XML14-05-09.123.xml.
                if (xmlData != null && xmlData != String.Empty)
                {
                    string fName = String.Format("{0}\\{1}{2}", FimServer.TestDirectory, _dumpCount, direction + DUMP_XML_NM);
                    try
                    {
                        XmlDocument doc = new XmlDocument();
                        doc.LoadXml(xmlData);
                        writer = new XmlTextWriter(fName, this._theEncoder);
                        doc.Save(writer);
                        writer.Close();
                    }
                    catch (XmlException)
                    {
                        // XML that fails to parse is instead written as raw UTF-8 text to a .txt
                        // file with the same base name.
                        if (writer != null)
                        {
                            writer.Close();
                        }
                        fName = fName.Replace(".xml", ".txt");
                        tStream = new FileStream(fName, FileMode.Create, FileAccess.Write);
                        byte[] toTextAr = this._theEncoder.GetBytes(xmlData);
                        tStream.Write(toTextAr, 0, toTextAr.Length);
                        tStream.Close();
                    }
                }
                if (command != null && command != String.Empty)
                {
                    string fName = String.Format("{0}\\{1}{2}", FimServer.TestDirectory, _dumpCount, direction + DUMP_COMMAND_NM);
                    cStream = new FileStream(fName, FileMode.Create, FileAccess.Write);
                    byte[] toTextAr = this._theEncoder.GetBytes(command);
                    cStream.Write(toTextAr, 0, toTextAr.Length);
                    cStream.Close();
                    cStream = null;
                }
            }
            catch (Exception ex)
            {
                if (writer != null)
                {
                    writer.Close();
                }
                if (cStream != null)
                {
                    cStream.Close();
                }
                if (tStream != null)
                {
                    tStream.Close();
                }
                Logger.Log.Error("Cannot dump XML and/or Command.", ex);
            }
        }
    }
}
