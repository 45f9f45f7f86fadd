/*
 * Runs a background UDP responder. Start clears the shared stop flag and queues AnswerBroadcasts
 * on the thread pool. AnswerBroadcasts binds a socket on all interfaces and loops, receiving ASCII
 * datagrams and parsing each one as a ServiceInfoBase. When a request's compatibility key matches,
 * the reply combines GatewayService's base service info with FimServer's listening endpoint and
 * goes back to the sender. Stop only sets the flag that the loop checks between receives, so the
 * socket closes after the next datagram arrives.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

using SYLELIN.Utility.Logging;

namespace Sylelin.Networking.Gateway
{
    /// <summary>
    /// Simple UDP server, awaiting broadcasts and answering with a service descriptor string.
    /// </summary>
    class BroadcastServer
    {
        #region Private Fields

        /// <summary>
        /// Shared between the thread calling Start or Stop and the pool thread running the loop;
        /// volatile so the loop sees a write made on another thread.
        /// </summary>
        static volatile bool _stopMe = false;

        #endregion Private Fields

        #region Public Methods

        /// <summary>
        /// Starts the server.
        /// 
        /// Default port 51000.
        /// </summary>
        public static void Start()
        {
            Start(51000);
        }

        /// <summary>
        /// Starts the server at the given port.
        /// </summary>
        /// <param name="port">
        /// Default port 51000.
        /// </param>
        public static void Start(int port)
        {            
            // Cleared before queuing so that a restart after Stop runs the loop again instead of
            // exiting at once.
            _stopMe = false;
            // The port is boxed as the work-item state and unboxed with (int) in AnswerBroadcasts.
            // Start returns at once and binding happens on the pool thread, so a bind failure is
            // only logged and never reaches the caller.
            ThreadPool.QueueUserWorkItem(AnswerBroadcasts, port);
        }

        /// <summary>
        /// Stops the server.
        /// </summary>
        /// <remarks>
        /// This method requests a server shutdown. It is stopped with the next
        /// incoming broadcast request.
        /// </remarks>
        public static void Stop()
        {
            _stopMe = true;
        }
        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Awaits and answers incoming broadcasts in a loop.        
        /// </summary>
        /// <param name="port">Server listening port.</param>
        /// <remarks>
        /// The incoming messages must contain a <see cref="ServiceInfoBase"/> 
        /// string (as returned by <see cref="ServiceInfoBase.GetAsString"/>.
        /// </remarks>
        static void AnswerBroadcasts(Object port)
        {
            UdpClient udpClient = null;
            IPEndPoint remoteIP = null;
            try
            {
                remoteIP = new IPEndPoint(IPAddress.Any, (int)port);
                udpClient = new UdpClient();
                // ReuseAddress must be set before Bind to take effect; it allows the port to be
                // bound while another socket also uses it.
                udpClient.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, 1);
                udpClient.Client.Bind(remoteIP);
            }
            catch (Exception ex)
            {
                // Close the socket. If we don't, the GatewayService would not be able to restart as 
                // the port would be blocked.
                if (udpClient != null)
                {
                    udpClient.Close();
                }
                Logger.Log.Error("Cannot start broadcast Server at port " + port, ex);
                return;
            }
            Logger.Log.Debug("Broadcast Server Started.");
            while (!_stopMe)
            {
                try
                {
                    // Receive blocks until a datagram arrives and overwrites remoteIP with the
                    // sender's endpoint, which is where the answer is sent below.
                    string message = Encoding.ASCII.GetString(udpClient.Receive(ref remoteIP));
                    if (DebugOutputState.LogBroadcastRequests)
                    {
                        Logger.Log.InfoFormat("Received Broadcast: \"{0}\"", message);
                    }
                    
                    // Not using GatewayService.GetServiceInfoConfig here, we don't need all the
                    // config infos in a simple broadcast answer.                    
                    ServiceInfoBase requestInfo = new ServiceInfoBase(message);
                    // Datagrams with any other compatibility key get no reply and are otherwise
                    // ignored.
                    if (RequestIsValid(requestInfo))
                    {
                        ServiceInfoBase returnInfo = GatewayService.GetServiceInfoBase();                        
                        ServiceInfoClient serviceInfo = new ServiceInfoClient(returnInfo, FimServer.ListeningEndPoint);
                        byte[] sendBytes = Encoding.ASCII.GetBytes(serviceInfo.GetAsString());
                        udpClient.Send(sendBytes, sendBytes.Length, remoteIP);
                    }

                    // Restores the any-address endpoint for the next Receive, because the previous
                    // call replaced it with the sender's address.
                    remoteIP = new IPEndPoint(IPAddress.Any, (int)port);
                }
                catch (Exception ex)
                {
                    // A failure on one request is logged and the loop carries on with the next
                    // datagram.
                    Logger.Log.Error("Error answering broadcast request.", ex);
                }
            }
            // Reached only once _stopMe is seen as true, and the flag is checked once per received
            // datagram.
            udpClient.Close();
            Logger.Log.Debug("Broadcast Server Stopped.");           
        }

        /// <summary>
        /// Exact, case-sensitive comparison against a fixed key; every other value is rejected.
        /// </summary>
        static bool RequestIsValid(ServiceInfoBase info)
        {
            return info.CompatibilityKey == "DICOM Gateway Service 3.6";
        }

        #endregion Private Methods
    }
}
