/*
 * Serves one configurator client at a time on the loopback interface, using the first free port
 * from 51010 to 51020. Start runs Listen on a background thread. Listen opens a listener, accepts
 * one client, stops the listener and serves that client's transactions on the same thread. It then
 * opens a new listener and waits again. Stop sets the shared stop flag, tells the current
 * connection to stop and stops the listener so that a blocked accept ends.
 */
using System;
using System.Net.Sockets;
using System.Net;
using System.Threading;
using LUCSharp;
using SYLELIN.Utility.Logging;

namespace Sylelin.Networking.Gateway
{
    internal class ConfigServer
    {
        /// <summary>
        /// Volatile because Stop reads it from another thread; it holds each newly accepted
        /// connection and is reset to null only in Listen's final cleanup.
        /// </summary>
        private static volatile ConnectionProcessor _activeConnection;
        private static Thread _serverThread;
        private static volatile bool _stopServerFlagSet = false;
        private static TcpListener _tcpServer;
        /// <summary>
        /// Holds the port of the last listener that was started; it is used only for logging.
        /// </summary>
        private static int _port = 51010;

        public static ConnectionProcessor ActiveConnection { get { return _activeConnection; } }

        public static void Start()
        {
            _serverThread = new Thread(Listen);
            _serverThread.IsBackground = true;
            _serverThread.Start();
        }

        public static void Stop()
        {
            _stopServerFlagSet = true;
            // Connected turns false once the connection has cleaned up, so a finished connection
            // is not signalled.
            if (_activeConnection != null && _activeConnection.Connected)
            {
                _activeConnection.SetStopFlag(true);
            }
            if (_tcpServer != null)
            {
                try
                {
                    // Stopping the listener interrupts a blocking AcceptTcpClient in Listen, which
                    // then throws a SocketException with code Interrupted.
                    _tcpServer.Stop();
                }
                catch (Exception ex)
                {
                    if (DebugOutputState.UseExtendedLog)
                    {
                        Logger.Log.Error("ConfigServer is stopping.", ex);
                    }
                }
            }
        }

        private static void Listen()
        {
            try
            {
                // Cleared here so that a server started again after Stop runs its loop.
                _stopServerFlagSet = false;
                while (!_stopServerFlagSet)
                {
                    if (!StartTheServer())
                    {
                        Logger.Log.Error("Failed to start Configurator Server.");
                        return;
                    }
                    Logger.Log.DebugFormat("Configurator Server Started at port {0}", _port);

                    try
                    {
                        // Blocks until a client connects. The listener is stopped right after, so
                        // no second client can connect while this one is served. ServeTransactions
                        // runs on this thread until the connection ends, and the loop then starts
                        // a fresh listener.
                        TcpClient client = _tcpServer.AcceptTcpClient();
                        _tcpServer.Stop();
                        client.NoDelay = true;
                        _activeConnection = new ConnectionProcessor(client);
                        _activeConnection.ServeTransactions();
                    }
                    catch (SocketException ex)
                    {
                        // Interrupted is the expected result of Stop. Other socket errors are
                        // logged, and the loop retries with a new listener.
                        if (ex.SocketErrorCode == SocketError.Interrupted)
                        {
                            if (DebugOutputState.UseExtendedLog)
                            {
                                Logger.Log.Info("ConfigServer has been interrupted OK?!", ex);
                            }
                        }
                        else
                        {
                            Logger.Log.Info("ConfigServer unexpected failure.", ex);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log.Error("ConfigServer Listening.", ex);
                Stop();
            }
            finally
            {
                if (_activeConnection != null && _activeConnection.Connected)
                {
                    _activeConnection.EmergencyCleanUp();
                    _activeConnection = null;
                }

                if (DebugOutputState.UseExtendedLog)
                {
                    Logger.Log.Debug("Config Server Stopped");
                }
            }
        }

        private static bool StartTheServer()
        {
            // Tries ports 51010 through 51020 in turn and keeps the first that binds; for example,
            // if 51010 and 51011 are taken, _port ends as 51012. Returns false after all eleven
            // ports fail.
            for (int i = 51010; i <= 51020; i++)
            {
                _tcpServer = new TcpListener(IPAddress.Loopback, i);
                try
                {
                    _port = i;
                    _tcpServer.Start();
                    return true;
                }
                catch (SocketException ex)
                {
                    if (DebugOutputState.UseExtendedLog)
                    {
                        Logger.Log.Error("Cannot start Config Server at port " + i, ex);
                    }
                    continue;
                }
            }
            return false;
        }
    }
}
