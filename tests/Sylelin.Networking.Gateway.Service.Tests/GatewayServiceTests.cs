/*
 * Runs the gateway service end to end through GatewayProcess and talks to it over its two TCP
 * ports and its UDP discovery port. Port 51010 takes configurator commands, and 51000 takes FIM
 * connections and discovery datagrams. Any test that changes the stored configuration first reads
 * the original and writes it back in a finally block, because the repository file outlives the
 * process. Tests that need a partner start storescp on a free port, point the configuration at it,
 * and kill it in a finally block. Parallel runs are switched off, so only one service holds the
 * fixed ports at a time.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Xml.Linq;
using Sylelin.GenericDevice.AutoConfiguration;
using Sylelin.Networking.DicomConfiguration.Core;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Sylelin.Networking.Gateway.Service.Tests
{
    // Each test starts the service with mono-service (ports 51000/51010 are fixed) and stops it.
    [Collection("Gateway service")]
    public class GatewayServiceTests
    {
        /// <summary>
        /// XML namespace of the message elements that the relay test builds and reads; Element
        /// lookups match only when the names carry it.
        /// </summary>
        private static readonly XNamespace Msg = "http://www.dranovel.zenlelio.com/sylelin-xml/Message";

        [Fact]
        public void StartWritesConfigurationStartsNimAndListensUntilStopped()
        {
            DateTime startedAt;
            using (var service = new GatewayProcess())
            {
                startedAt = service.StartedAt;
                // Each file must have been written no earlier than the process start, which shows
                // the service wrote it on startup and did not leave an older copy.
                foreach (string file in new[] { "GatewayRepository.xml", "NimConfig.xml" })
                    Assert.True(File.GetLastWriteTime(Path.Combine(CommonValues.CommonDataPath, file)) >= startedAt, file);
                string info = null;
                // GET_SERVICE_INFO returns a pipe-separated string that ServiceInfoConfig parses;
                // status "0" is success.
                using (var client = new GatewayClient(51010))
                    Assert.Equal("0", client.Send(GatewayCommand.GET_SERVICE_INFO, ref info));
                Assert.True(new ServiceInfoConfig(info).NimIsRunning);
            }
            // Disposing the service must free both TCP ports. Binding the UDP port would throw
            // SocketException if the service still held it.
            Assert.False(GatewayProcess.IsListening(51000));
            Assert.False(GatewayProcess.IsListening(51010));
            using (var udp = new UdpClient(new IPEndPoint(IPAddress.Any, 51000))) { } // the UDP port is free again
        }

        [Fact]
        public void ConfigurationChannelServesTheConfiguratorCommands()
        {
            // The idle FIM client on 51000 is kept open only so that GET_ACTIVE_CONNECTIONS has an
            // entry to list.
            using (new GatewayProcess())
            using (new GatewayClient(51000)) // one FIM connection to be listed
            using (var client = new GatewayClient(51010))
            {
                string original = null;
                Assert.Equal("0", client.Send(GatewayCommand.GET_CONFIGURATION, ref original));
                // Only one field changes, so the round trip can be checked both in the reply and
                // in the file on disk.
                var changed = new GatewayRepository(original) { MwlAE = "CHANGED_MWL" };
                try
                {
                    string xml = changed.XmlContent;
                    Assert.Equal("0", client.Send(GatewayCommand.SET_CONFIGURATION, ref xml));
                    xml = null;
                    Assert.Equal("0", client.Send(GatewayCommand.GET_CONFIGURATION, ref xml));
                    Assert.Equal("CHANGED_MWL", new GatewayRepository(xml).MwlAE);
                    Assert.Contains(">CHANGED_MWL<", File.ReadAllText(Path.Combine(CommonValues.CommonDataPath, "GatewayRepository.xml")));
                }
                finally
                {
                    // Puts back the configuration read at the start even after a failed assertion;
                    // this status is not asserted.
                    string xml = original;
                    client.Send(GatewayCommand.SET_CONFIGURATION, ref xml);
                }

                // Six pipe-separated booleans, which is the count
                // UndocumentedSettings.SetFromString reads. The value must come back verbatim, and
                // is then reset to all False so later tests start from that state.
                string settings = "True|False|False|True|False|True";
                Assert.Equal("0", client.Send(GatewayCommand.SET_UNDOCUMENTED_SETTINGS, ref settings));
                settings = null;
                Assert.Equal("0", client.Send(GatewayCommand.GET_UNDOCUMENTED_SETTINGS, ref settings));
                Assert.Equal("True|False|False|True|False|True", settings);
                settings = "False|False|False|False|False|False";
                client.Send(GatewayCommand.SET_UNDOCUMENTED_SETTINGS, ref settings);

                string connections = null;
                Assert.Equal("0", client.Send(GatewayCommand.GET_ACTIVE_CONNECTIONS, ref connections));
                // The listing starts with the loopback address of the FIM client opened above.
                Assert.StartsWith("Client address: 127.0.0.1:", connections);

                // Three refusals: an unknown command name, a RUN_VERIFICATION payload that does
                // not match the compatibility key, and a request whose verification info is not
                // the local address, which is answered with the literal status InvalidClient.
                string data = "x";
                Assert.Equal(GatewayErrorCode.UNSUPPORTED_COMMAND, client.Send("NO_SUCH_COMMAND", ref data));
                data = "DICOM Gateway Service 4.0";
                Assert.Equal(GatewayErrorCode.INVALID_GATEWAY_VERSION, client.Send(GatewayCommand.RUN_VERIFICATION, ref data));
                data = null;
                byte[][] binary = null;
                Assert.Equal("InvalidClient", client.Send(GatewayCommand.GET_CONFIGURATION, ref data, ref binary, "192.0.2.1"));
            }
        }

        [Fact]
        public void VerificationReportsWhatTheStorageScpAcceptedAndPartnersThatAreDown()
        {
            // Two unused ports: storescp listens on one, and the other gets no listener, so the
            // MWL partner is unreachable.
            int storePort = FreePort(), downPort = FreePort();
            // storescp is given /tmp as its output folder and is killed in the outer finally, even
            // if the service fails to start.
            var storescp = Process.Start(new ProcessStartInfo("storescp", "-od /tmp " + storePort) { UseShellExecute = false });
            try
            {
                using (new GatewayProcess())
                using (var client = new GatewayClient(51010))
                {
                    string original = null;
                    client.Send(GatewayCommand.GET_CONFIGURATION, ref original);
                    var config = new GatewayRepository(original)
                    {
                        StorageIP = "127.0.0.1", StoragePort = storePort.ToString(), StorageAE = "STORE_SCP",
                        MwlIP = "127.0.0.1", MwlPort = downPort.ToString(), MwlAE = "MWL_SCP",
                    };
                    try
                    {
                        string xml = config.XmlContent;
                        Assert.Equal("0", client.Send(GatewayCommand.SET_CONFIGURATION, ref xml));
                        // RUN_VERIFICATION takes the compatibility key as its payload; the XML
                        // report of each partner replaces xml.
                        xml = CommonValues.COMPATIBILITY_KEY;
                        Assert.Equal("0", client.Send(GatewayCommand.RUN_VERIFICATION, ref xml));

                        var response = new VerificationResponseImpl(xml); // 022's reader of the answer
                        Assert.Equal("STORE_SCP", response.StorageProvider.Aet);
                        Assert.Null(response.StorageProvider.ErrorMessage);
                        // Single fails if this SOP class UID is absent or listed twice, and its
                        // transfer syntax UIDs must be exactly these two in this order.
                        ResultSequenceItem rawData = response.StorageProvider.AvailableServices.Single(a => a.Uid == "1.2.840.10008.5.1.4.1.1.66");
                        Assert.Equal(new[] { "1.2.840.10008.1.2", "1.2.840.10008.1.2.1" }, rawData.SyntaxItems.Select(t => t.Uid).ToArray());
                        // Nothing listens on the MWL port, so its entry carries the connection
                        // error text and no services.
                        Assert.Contains("java.net.ConnectException", response.MwlProvider.ErrorMessage);
                        Assert.Empty(response.MwlProvider.AvailableServices);
                    }
                    finally
                    {
                        string xml = original;
                        client.Send(GatewayCommand.SET_CONFIGURATION, ref xml);
                    }
                }
            }
            finally
            {
                storescp.Kill();
            }
        }

        [Fact]
        public void VerificationAnswersForEveryServiceWithTheReasonOfAPartnerThatAcceptsNoContext()
        {
            int port = FreePort();
            string profile = Path.GetTempFileName(); // storescp accepting only Verification, which the NIM does not propose
            // One transfer syntax, one presentation context that pairs it with Verification, and a
            // profile EchoOnly that storescp loads with -xf; the doubled backslash in C# writes a
            // single backslash to the file.
            File.WriteAllText(profile, "[[TransferSyntaxes]]\n[TS]\nTransferSyntax1 = LittleEndianImplicit\n[[PresentationContexts]]\n" +
                "[PC]\nPresentationContext1 = VerificationSOPClass\\TS\n[[Profiles]]\n[EchoOnly]\nPresentationContexts = PC\n");
            var storescp = Process.Start(new ProcessStartInfo("storescp", $"-xf {profile} EchoOnly -od /tmp {port}") { UseShellExecute = false });
            try
            {
                using (new GatewayProcess())
                using (var client = new GatewayClient(51010))
                {
                    string original = null;
                    client.Send(GatewayCommand.GET_CONFIGURATION, ref original);
                    // QueryIP is emptied, and only the storage partner points at storescp, which
                    // accepts none of the contexts proposed to it.
                    var config = new GatewayRepository(original) { StorageIP = "127.0.0.1", StoragePort = port.ToString(), QueryIP = "" };
                    try
                    {
                        string xml = config.XmlContent;
                        Assert.Equal("0", client.Send(GatewayCommand.SET_CONFIGURATION, ref xml));
                        xml = CommonValues.COMPATIBILITY_KEY;
                        Assert.Equal("0", client.Send(GatewayCommand.RUN_VERIFICATION, ref xml));

                        // the tool reads the error of every provider when none is available
                        var response = new VerificationResponse(new VerificationResponseImpl(xml));
                        Assert.All(response.Providers, p => Assert.NotNull(p.ErrorMessage));
                        // The storage error must be exactly this rejection text, taken from an
                        // A-ASSOCIATE-AC in which no context was accepted.
                        Assert.Equal("A-ASSOCIATE-AC: no presentation context accepted (abstract syntax not supported)", response.StorageProvider.ErrorMessage);
                    }
                    finally
                    {
                        string xml = original;
                        client.Send(GatewayCommand.SET_CONFIGURATION, ref xml);
                    }
                }
            }
            finally
            {
                storescp.Kill();
                File.Delete(profile);
            }
        }

        [Fact]
        public void LogMessageWritesTheUserLog()
        {
            string userLogs = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                "Sylelin.Networking.Gateway.Service", "Sylelin.Networking.Gateway.Service", "UserLogs");
            // Removing earlier logs means the later read finds only what this run wrote.
            if (Directory.Exists(userLogs))
                Directory.Delete(userLogs, true); // the service makes it
            // The GUID makes the message unique, so Contains cannot match text left by an earlier
            // run.
            string message = "User message " + Guid.NewGuid();
            using (new GatewayProcess())
            using (var client = new GatewayClient(51010))
            {
                string xml = message;
                Assert.Equal("0", client.Send(GatewayCommand.LOG_MESSAGE, ref xml));
            }
            // The log is read only after the service has been stopped by the using block.
            Assert.Contains(message, File.ReadAllText(Path.Combine(userLogs, "UserLog.txt")));
        }

        [Fact]
        public void FimRequestIsRelayedToTheNimAndItsAnswerComesBack()
        {
            // A minimal request: a header with the version, and a C-STORE command with message_id
            // 42, every element in the Msg namespace.
            string request = new XElement(Msg + "SYLELIN-XML",
                new XElement(Msg + "Header", new XElement(Msg + "sylelin_xml_version", "1.0")),
                new XElement(Msg + "Request", new XElement(Msg + "Command",
                    new XElement(Msg + "sylelin_command", "C-STORE"), new XElement(Msg + "message_id", "42")))).ToString();
            // Two sections with different content let the test check that both come back, in their
            // order.
            byte[][] binary = { new byte[] { 1, 2, 3 }, Encoding.ASCII.GetBytes("image") };
            using (new GatewayProcess())
            using (var fim = new GatewayClient(51000))
            {
                string xml = request;
                // GatewayCommand.NONE on the FIM port sends the payload on to the NIM; the NIM's
                // reply replaces xml and binary.
                Assert.Equal("0", fim.Send(GatewayCommand.NONE, ref xml, ref binary));
                XElement command = XElement.Parse(xml).Element(Msg + "Response").Element(Msg + "Command");
                Assert.Equal("C-STORE", (string)command.Element(Msg + "sylelin_command"));
                // The reply must name the request's message_id 42 in
                // message_id_being_responded_to.
                Assert.Equal("42", (string)command.Element(Msg + "message_id_being_responded_to"));
                Assert.Equal("image", Encoding.ASCII.GetString(binary[1]));
                Assert.Equal(new byte[] { 1, 2, 3 }, binary[0]);
            }
        }

        [Fact]
        public void DiscoveryAnswersOnlyTheCompatibilityKey()
        {
            using (new GatewayProcess())
            using (var udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                // A three-second timeout turns the absence of any second datagram into the
                // SocketException asserted at the end.
                udp.Client.ReceiveTimeout = 3000;
                var gateway = new IPEndPoint(IPAddress.Loopback, 51000);
                // This datagram's first pipe field names another service, so it must get no
                // answer.
                byte[] other = Encoding.ASCII.GetBytes("Other Service 1.0|1.0|Test|AE");
                udp.Send(other, other.Length, gateway);
                byte[] request = Encoding.ASCII.GetBytes("DICOM Gateway Service 3.6|1.0|Test|AE");
                udp.Send(request, request.Length, gateway);
                IPEndPoint from = null;
                // The reply is a ServiceInfoClient string that gives the compatibility key and the
                // FIM endpoint on 51000.
                var answer = new ServiceInfoClient(Encoding.ASCII.GetString(udp.Receive(ref from)));
                Assert.Equal(CommonValues.COMPATIBILITY_KEY, answer.CompatibilityKey);
                Assert.Equal(new IPEndPoint(IPAddress.Loopback, 51000), answer.GatewayEndPoint);
                Assert.Throws<SocketException>(() => udp.Receive(ref from)); // nothing for the other key
            }
        }

        [Fact]
        public void StartAnnouncesTheGatewayForAutoConfiguration()
        {
            using (new GatewayProcess())
            {
                // The announcement's AutoConfiguration text must contain the local NIM AE title
                // from the repository.
                string localAe = new GatewayRepository(false).LocalNimAE;
                var browser = new AutoConfigurationAnnouncer(new Logging());
                browser.BeginBrowse("_czmgd._tcp");
                IServiceInfo found = null;
                // WaitFor polls for up to 30 seconds. The assignment inside the lambda leaves the
                // match in found for the next assert, and entries without AutoConfiguration are
                // skipped.
                Assert.True(GatewayProcess.WaitFor(() => (found = browser.GetResolvedServices()
                    .FirstOrDefault(s => s.AutoConfiguration != null && s.AutoConfiguration.Contains(localAe))) != null, 30000));
                Assert.StartsWith("SYLELIN_", found.ServiceName);
            }
        }

        private static int FreePort()
        {
            // Port 0 makes the system choose an unused loopback port, and the listener is stopped
            // at once so the caller can bind that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}
