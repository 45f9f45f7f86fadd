/*
 * Tests DicomGatewayProtocol's framing over a real loopback socket pair and over a MemoryStream.
 * The cases cover a message that goes both ways with binary sections and non-ASCII text, the exact
 * byte layout, and how ReceiveMessage treats streams that end early. SocketPair connects a
 * TcpClient to a one-shot listener, so each case gets a fresh pair of connected NetworkStreams.
 * CloseClient half-closes the client, which lets the server see end of stream.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Xunit;

namespace Sylelin.Networking.Gateway.Tests
{
    public class ProtocolTests
    {
        [Fact]
        public void MessageCrossesTheSocketBothWaysWithItsBinarySections()
        {
            // A 200000-byte section with a repeating 0 to 255 pattern checks that a long section
            // arrives whole and in order, next to an empty one.
            byte[] big = Enumerable.Range(0, 200000).Select(i => (byte)i).ToArray();
            using (var pair = new SocketPair())
            {
                new DicomGatewayProtocol(pair.Client).SendMessage(GatewayCommand.SET_CONFIGURATION, "<x>ä</x>", new[] { big, new byte[0] }, "127.0.0.1");
                var server = new DicomGatewayProtocol(pair.Server);
                Assert.True(server.ReceiveMessage(out string command, out string xml, out byte[][] bin, out string verification));
                Assert.Equal(GatewayCommand.SET_CONFIGURATION, command);
                Assert.Equal("<x>ä</x>", xml);
                Assert.Equal(new[] { big, new byte[0] }, bin);
                Assert.Equal("127.0.0.1", verification);

                // the answer carries the status code in the command field; no sections is a null array
                server.SendMessage(GatewayErrorCode.STATUS_OK, (string)null, null, null);
                Assert.True(new DicomGatewayProtocol(pair.Client).ReceiveMessage(out command, out xml, out bin, out verification));
                // The null xml arrives as an empty string and so does the null verification, while
                // the null section array stays null.
                Assert.Equal(new object[] { "0", "", null, "" }, new object[] { command, xml, bin, verification });
            }
        }

        [Fact]
        public void FramingIsLittleEndianLengthsAndUtf8()
        {
            var stream = new MemoryStream();
            // The instance's own stream is null here; this overload writes to the MemoryStream it
            // is given.
            new DicomGatewayProtocol(null).SendMessage(stream, "ECHO", "é", new[] { new byte[] { 7 } }, "v");
            // Order: command length and bytes, xml length and its UTF-8 bytes, section count, each
            // section's length and bytes, then verification length and bytes, with every length
            // four bytes little-endian.
            byte[] expected = { 4, 0, 0, 0, (byte)'E', (byte)'C', (byte)'H', (byte)'O', 2, 0, 0, 0, 0xC3, 0xA9, 1, 0, 0, 0, 1, 0, 0, 0, 7, 1, 0, 0, 0, (byte)'v' };
            Assert.Equal(expected, stream.ToArray());
        }

        [Fact]
        public void BrokenStreamsAreRefused()
        {
            // closed before a command: no message
            using (var pair = new SocketPair())
            {
                pair.CloseClient();
                Assert.False(new DicomGatewayProtocol(pair.Server).ReceiveMessage(out string c, out string x, out byte[][] b, out string v));
            }

            // a negative section size, a section cut short, and binary data that ends after the first of two rows
            byte[] oneOfTwoRows = Frame(4).Concat(Encoding.UTF8.GetBytes("ECHO")).Concat(Frame(0)).Concat(Frame(2)).Concat(Frame(1)).Concat(new byte[] { 7 }).ToArray();
            // Each wire ends early, whether after a negative length or with ten bytes announced
            // and only two sent; ReceiveMessage must throw instead of returning false.
            foreach (byte[] wire in new[] { Frame(-5), Frame(10).Concat(new byte[] { 1, 2 }).ToArray(), oneOfTwoRows })
            {
                using (var pair = new SocketPair())
                {
                    pair.Client.Write(wire, 0, wire.Length);
                    pair.CloseClient();
                    Assert.ThrowsAny<Exception>(() => new DicomGatewayProtocol(pair.Server).ReceiveMessage(out string c, out string x, out byte[][] b, out string v));
                }
            }

            // a message without verification info still arrives, with empty verification info
            using (var pair = new SocketPair())
            {
                // The bytes stop after the zero row count, so the verification field is absent
                // altogether.
                byte[] wire = Frame(4).Concat(Encoding.UTF8.GetBytes("ECHO")).Concat(Frame(0)).Concat(Frame(0)).ToArray();
                pair.Client.Write(wire, 0, wire.Length);
                pair.CloseClient();
                Assert.True(new DicomGatewayProtocol(pair.Server).ReceiveMessage(out string c, out string x, out byte[][] b, out string v));
                Assert.Equal("ECHO", c);
                Assert.Equal("", v);
            }
        }

        /// <summary>
        /// BitConverter.GetBytes writes in host byte order, which on a little-endian machine
        /// matches the protocol's length format.
        /// </summary>
        static byte[] Frame(int length) => BitConverter.GetBytes(length);

        sealed class SocketPair : IDisposable
        {
            /// <summary>
            /// accepted is the server end returned by the listener; client is the end that
            /// connects.
            /// </summary>
            readonly TcpClient client = new TcpClient(), accepted;

            public SocketPair()
            {
                var listener = new TcpListener(IPAddress.Loopback, 0);
                listener.Start();
                client.Connect(IPAddress.Loopback, ((IPEndPoint)listener.LocalEndpoint).Port);
                accepted = listener.AcceptTcpClient();
                listener.Stop();
                // Ten-second timeouts make a stalled read fail with an exception instead of
                // hanging the test.
                accepted.ReceiveTimeout = client.ReceiveTimeout = 10000;
                Client = client.GetStream();
                Server = accepted.GetStream();
            }

            public NetworkStream Client { get; }
            public NetworkStream Server { get; }

            /// <summary>
            /// Only the send direction is shut down, so the server reads end of stream while both
            /// sockets stay open until Dispose.
            /// </summary>
            public void CloseClient() => client.Client.Shutdown(SocketShutdown.Send);

            public void Dispose()
            {
                client.Close();
                accepted.Close();
            }
        }
    }
}
