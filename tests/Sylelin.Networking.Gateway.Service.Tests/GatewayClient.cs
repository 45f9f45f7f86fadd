/*
 * Opens a loopback TCP connection to a gateway port, retrying while it is refused, and wraps the
 * stream in a DicomGatewayProtocol so that each Send writes one request and blocks for one reply.
 * The ref parameters carry the request payload in and the reply payload out, so callers reuse one
 * variable for both.
 */
using System;
using System.Net.Sockets;

namespace Sylelin.Networking.Gateway.Service.Tests
{
    /// <summary>A DicomGatewayProtocol client on 127.0.0.1, as the configurator and FIM use it.</summary>
    public sealed class GatewayClient : IDisposable
    {
        private TcpClient _client;
        private readonly DicomGatewayProtocol _protocol;

        public GatewayClient(int port)
        {
            // The config server serves one client at a time and listens again when it is done.
            for (int attempt = 0; ; attempt++)
            {
                _client = new TcpClient();
                try
                {
                    _client.Connect("127.0.0.1", port);
                    break;
                }
                catch (SocketException) when (attempt < 100)
                {
                    // Each failed client is closed before the loop makes a new one, so no socket
                    // stays open per attempt.
                    _client.Close();
                    System.Threading.Thread.Sleep(100);
                }
            }
            // With a 60-second receive timeout, a read on a gateway that never answers fails
            // instead of blocking the test forever.
            _client.ReceiveTimeout = 60000;
            _protocol = new DicomGatewayProtocol(_client.GetStream());
        }

        public string Send(string command, ref string xml, ref byte[][] binary, string verificationInfo = null)
        {
            // Without an explicit value the local address from DnsInfo.GetLocalIpAddress is sent;
            // the tests pass another address to get a rejection.
            _protocol.SendMessage(command, xml, binary, verificationInfo ?? DnsInfo.GetLocalIpAddress);
            string status, ignored;
            // When this succeeds, xml and binary hold the reply's payload and status holds the
            // reply's command field, such as "0".
            if (!_protocol.ReceiveMessage(out status, out xml, out binary, out ignored))
                throw new InvalidOperationException("The gateway closed the connection.");
            return status;
        }

        public string Send(string command, ref string xml)
        {
            byte[][] binary = null;
            return Send(command, ref xml, ref binary);
        }

        public void Dispose()
        {
            _client.Close();
        }
    }
}
