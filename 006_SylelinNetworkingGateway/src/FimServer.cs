/*
 * Runs the FIM server, which accepts any number of concurrent clients on the IP address and port
 * stored in the gateway repository. Start launches Listen on a background thread. Listen binds the
 * listener, then for each accepted client starts a ConnectionProcessor on its own thread and adds
 * it to a shared list. The list is guarded by a lock on itself, and connections remove themselves
 * when they finish. Stop sets the stop flag, tells every live connection to stop and stops the
 * listener, which interrupts the blocked accept.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Net;
using System.Threading;
using LUCSharp;
using SYLELIN.Utility.Logging;

namespace Sylelin.Networking.Gateway
{
    // The Server listens to the Fim requests and answers them.
    public class FimServer
    {
        private static List<ConnectionProcessor> _activeConnections = new List<ConnectionProcessor>();
        private static Thread _serverThread;
        /// <summary>
        /// Starts as true and is cleared only after the listener is bound.
        /// </summary>
        private static volatile bool _stopServerFlagSet = true;
        private static TcpListener _tcpServer;
        private static volatile string _testDirectory;
        /// <summary>
        /// Set to true once StartTheServer has returned, whether or not it succeeded, so other code
        /// in the assembly can wait for the outcome; _isRunning then tells whether startup
        /// succeeded.
        /// </summary>
        internal static volatile bool _startTheServerReturned = false;
        private static volatile bool _isRunning = false;

        
        /// <summary>
        /// Gets and sets the path for test dumps.
        /// </summary>
        public static string TestDirectory
        {
            get { return _testDirectory; }
            set { _testDirectory = value; }
        }

        public static IPEndPoint ListeningEndPoint
        {
            get
            {
                if (_tcpServer != null && IsRunning)
                {
                    return (IPEndPoint)_tcpServer.LocalEndpoint;
                }
                return null;
            }
        }

        public static bool IsRunning { get { return _isRunning; } }

        public static ConnectionProcessor[] GetActiveConnections()
        {
            lock (_activeConnections)
            {
                // Iterates over a copy because removing from the list while enumerating it would
                // throw. Null entries and closed connections are dropped, so the returned array
                // holds only processors that were connected at the time of the call.
                foreach (var item in _activeConnections.ToArray())
                {
                    if (item == null || !item.Connected)
                    {
                        _activeConnections.Remove(item);
                    }
                }
                return _activeConnections.ToArray();
            }
        }

        public static void AddToActiveConnections(ConnectionProcessor newConnection)
        {
            lock (_activeConnections)
            {
                _activeConnections.Add(newConnection);
            }
        }

        public static void RemoveFromActiveConnections(ConnectionProcessor oldConnection)
        {
            lock (_activeConnections)
            {
                _activeConnections.Remove(oldConnection);
            }
        }

        public static void RemoveFromActiveConnections(IEnumerable<ConnectionProcessor> oldConnections)
        {
            lock (_activeConnections)
            {
                foreach (var item in oldConnections)
                {
                    _activeConnections.Remove(item);
                }
            }
        }

        public static void ClearConnectionList()
        {
            lock (_activeConnections)
            {
                _activeConnections.Clear();
            }
        }

        public static void Start()
        {
            _serverThread = new Thread(Listen);
            _serverThread.IsBackground = true;
            _serverThread.Start();
        }

        public static void Stop()
        {
            _stopServerFlagSet = true;
            SetCpStopFlag(true);
            if (_tcpServer != null)
            {
                try
                {
                    _tcpServer.Stop();
                }
                catch (Exception ex)
                {
                    Logger.Log.Error("FimServer stopping.", ex);
                }
                finally
                {
                    // Cleared so that ListeningEndPoint returns null and a later start creates a
                    // new listener.
                    _tcpServer = null;
                }
            }
        }

        private static void Listen()
        {
            try
            {
                _startTheServerReturned = false;

                bool bOk = StartTheServer();
                if (!bOk)
                {
                    _isRunning = false;
                    _startTheServerReturned = true;
                    return;
                }

                Logger.Log.Debug("FIM Server Started.");
                _stopServerFlagSet = false;
                _isRunning = true;
                _startTheServerReturned = true;
                
                while (!_stopServerFlagSet)
                {
                    try
                    {
                        TcpClient client = _tcpServer.AcceptTcpClient();
                        client.NoDelay = true;
                        ConnectionProcessor cp = new ConnectionProcessor(client);
                        // The processor's thread is started before the processor is added to the
                        // list; it removes itself from the list when its loop ends.
                        cp.StartServingFimTransactions();
                        AddToActiveConnections(cp);
                    }
                    catch (SocketException exio)
                    {
                        // Interrupted comes from Stop closing the listener and ends the loop.
                        // Other socket errors are ignored, and accepting continues.
                        if (exio.SocketErrorCode == SocketError.Interrupted)
                        {
                            if (DebugOutputState.UseExtendedLog)
                            {
                                Logger.Log.Info("Fim Server interrupted OK?!:", exio);
                            }
                            return;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log.Error("Fim Server.", ex);
                Stop();
            }
            finally
            {
                // Reset on every exit, so a later start must set it to true again.
                _startTheServerReturned = false;
                _isRunning = false;
                Logger.Log.Debug("FIM Server Stopped");
            }
        }

        private static bool StartTheServer()
        {
            // An empty configured address fails startup before any parsing is attempted.
            if (GatewayRepositoryDeputy.Rep.GatewayLocalIP.Length == 0)
            {
                Logger.Log.Error("NO available IP Address configured for Fim Server.");
                return false;
            }
            IPAddress ip = null;
            Int32 iPort = 0;
            try
            {
                ip = IPAddress.Parse(GatewayRepositoryDeputy.Rep.GatewayLocalIP);
                iPort = Int32.Parse(GatewayRepositoryDeputy.Rep.GatewayClientPort);
            }
            catch (Exception ex)
            {
                Logger.Log.Error("The Gateway Repository contains wrong data.", ex);
                return false;
            }

            try
            {
                _tcpServer = new TcpListener(ip, iPort);
                bool bOk = false;
                // Makes 29 attempts to bind, waiting 10 seconds after each failure, about 290
                // seconds in all, which gives a port still held elsewhere time to be released.
                for (int i = 1; i < 30; i++)
                {
                    try
                    {
                        _tcpServer.Start();
                        bOk = true;
                        break;
                    }
                    catch (SocketException) // Address in use...
                    {
                        Thread.Sleep(10000);
                    }
                }
                if (!bOk)
                {
                    // Makes one last attempt without catching. If the address is still in use, the
                    // SocketException reaches the handler below and startup fails.
                    _tcpServer.Start();
                }
                // Clears stop flags left on existing connections by a previous Stop.
                SetCpStopFlag(false);
            }
            catch (SocketException ex)
            {
                Logger.Log.ErrorFormat("SocketErrorCode: {0}. Cannot start the FimServer. Address: \"{1}\" Port: {2}", ex.SocketErrorCode, ip.ToString(), iPort);
                Logger.Log.Error("Error starting FIM server", ex);
                return false;
            }
            catch (Exception ex)
            {
                Logger.Log.Error("Error starting FIM server", ex);
                return false;
            }
            // Called only after the listener has been bound.
            NimWorker.InitializeNim();
            return true;
        }

        private static void SetCpStopFlag(bool bStop)
        {
            // Uses GetActiveConnections, which also prunes closed connections from the list.
            foreach (ConnectionProcessor cp in GetActiveConnections())
            {
                if (cp != null && cp.Connected) { cp.SetStopFlag(bStop); }
            }
        }
    }
}
