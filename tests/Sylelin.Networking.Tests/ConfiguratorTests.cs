/*
 * Tests the configurator client against a live gateway: one test reads the configuration, rewrites
 * the partners, reads it back and checks the repository file, and another runs a verification with
 * a real storage SCP up and every other partner on an unused port. The rest check the error code
 * when no gateway listens, the Gateway endpoint round trip, and parsing of a hand-built
 * verification XML. Parallel runs are disabled for the whole assembly, since the gateway tests
 * share one service and one repository file.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using Sylelin.Networking.DicomConfiguration.Core;
using Sylelin.Networking.Gateway;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Sylelin.Networking.Tests
{
    public class ConfiguratorTests
    {
        /// <summary>Points every partner at 127.0.0.1, Storage at storagePort and the others at otherPort.</summary>
        internal static void SetPartners(IConfigurableData data, string storageAe, int storagePort, int otherPort)
        {
            data.StorageCommitSameAsStorage = data.QuerySameAsStorage = data.RetrieveSameAsStorage = false;
            data.StorageAE = storageAe;
            data.StorageIP = "127.0.0.1";
            data.StoragePort = storagePort;
            data.MwlAE = data.StorageCommitmentAE = data.QueryAE = data.RetrieveAE = "DOWN_SCP";
            data.MwlIP = data.StorageCommitmentIP = data.QueryIP = data.RetrieveIP = "127.0.0.1";
            data.MwlPort = data.StorageCommitmentPort = data.QueryPort = data.RetrievePort = otherPort;
        }

        [Fact]
        public void SetConfiguration_IsStoredByTheServiceAndReadBack()
        {
            using (new RunningGateway())
            {
                IConfigurableData data = ConfiguratorClientCommunicator.GetConfiguration();
                // The HHmmss suffix makes the AE title differ from one run to the next, so the
                // repository-file check below only passes if this run's write reached the file.
                SetPartners(data, "STORE_" + DateTime.Now.ToString("HHmmss"), 10400, 10401);
                data.Gateway = new IPEndPoint(IPAddress.Loopback, 51000);
                RunningGateway.Pause();
                ConfiguratorClientCommunicator.SetConfiguration(data);
                RunningGateway.Pause();

                IConfigurableData again = ConfiguratorClientCommunicator.GetConfiguration();
                Assert.Equal(data.StorageAE, again.StorageAE);
                Assert.Equal(10400, again.StoragePort);
                Assert.Equal(10401, again.QueryPort);
                Assert.Equal("127.0.0.1", again.GatewayLocalIP);
                Assert.Contains(data.StorageAE, File.ReadAllText(RunningGateway.RepositoryFile));
            }
        }

        [Fact]
        public void VerificationRunner_ReportsTheStorageScpAvailableAndPartnersThatAreDownUnavailable()
        {
            // Both ports are taken before anything starts; nothing ever listens on downPort, which
            // is what makes those partners unavailable.
            int storePort = RunningGateway.FreePort(), downPort = RunningGateway.FreePort();
            // The gateway is created first and the storage SCP second, and they are disposed in
            // reverse order.
            using (new RunningGateway())
            using (Child.StoreScp("STORE_SCP", storePort))
            {
                IConfigurableData data = ConfiguratorClientCommunicator.GetConfiguration();
                SetPartners(data, "STORE_SCP", storePort, downPort);
                RunningGateway.Pause();
                ConfiguratorClientCommunicator.SetConfiguration(data);
                RunningGateway.Pause();

                ServiceInfoConfig info;
                // The channel opened here must be closed; the finally block disconnects it even
                // when an assert throws.
                ConfiguratorClientCommunicator comm = ConfiguratorClientCommunicator.OpenConfigurationChannel(out info);
                try
                {
                    IVerificationResponse response = VerificationRunner.Execute(comm, 60);
                    // The command status is "0" while four partners are down, so per-partner
                    // availability is reported apart from the overall status.
                    Assert.Equal("0", response.Status);
                    Assert.True(response.StorageProviderAvailable);
                    Assert.Equal("STORE_SCP", response.StorageProvider.Aet);
                    IAbstractSyntax opt = response.StorageProvider.AbstractSyntaxes.Single(s => s.Uid == UidNamePair.UID_OPT_STORAGE);
                    Assert.Equal("Ophthalmic Tomography Image Storage", opt.Name);
                    Assert.Contains(opt.TransferSyntaxes, t => t.Name == "Implicit VR Little Endian");
                    // MWL, storage commitment, query and retrieve all point at downPort, so every
                    // one of these flags must be false.
                    Assert.False(response.MwlProviderAvailable || response.StorageCommitProviderAvailable || response.QueryProviderAvailable || response.RetrieveProviderAvailable);
                    Assert.False(string.IsNullOrEmpty(response.MwlProvider.ErrorMessage));
                }
                finally
                {
                    comm.DisconnectFromServer();
                }
            }
        }

        [Fact]
        public void VerificationRunner_WithoutAGateway_ThrowsWithTheConnectCode()
        {
            var comm = new ConfiguratorClientCommunicator(IPAddress.Loopback, RunningGateway.FreePort());
            // Assert.Throws requires the exact type Exception, not a subclass, and the gateway
            // error code travels in the exception's Data dictionary.
            var ex = Assert.Throws<Exception>(() => VerificationRunner.Execute(comm, 10));
            Assert.Equal("-1003", ex.Data["GatewayErrorCode"]);
        }

        [Fact]
        public void Gateway_SetsTheLocalIpAndPort()
        {
            // A bare ConfigurableData is used, so this round trip needs no running gateway.
            var data = new ConfigurableData();
            data.Gateway = new IPEndPoint(IPAddress.Parse("127.0.0.2"), 51001);
            Assert.Equal(new IPEndPoint(IPAddress.Parse("127.0.0.2"), 51001), data.Gateway);
        }

        [Fact]
        public void VerificationResponse_AcceptsEveryPpsManagerUid()
        {
            const string sio = "http://www.dranovel.zenlelio.com/sylelin-xml/StandardInformationObject";
            // Builds one result item per UID (MPPS, a literal UID and MPPS notification), each
            // listing Implicit VR Little Endian as its transfer syntax; all three must count as
            // available services.
            string items = string.Concat(new[] { UidNamePair.UID_MPPS, "1.2.840.10008.3.1.2.3.4", UidNamePair.UID_MPPS_NOTIFICATION }.Select(uid =>
                $"<sio:item><sio:uid>{uid}</sio:uid><sio:transfer_syntax_sequence><sio:item><sio:uid>{UidNamePair.UID_IMPLICIT_VR_LITTLE_ENDIAN}</sio:uid></sio:item></sio:transfer_syntax_sequence></sio:item>"));
            // A minimal message envelope with empty command fields and status 0, wrapping one
            // verification item whose service is "PPS-Manager".
            string xml = $"<msg:SYLELIN-XML xmlns:msg=\"http://www.dranovel.zenlelio.com/sylelin-xml/Message\" xmlns:sio=\"{sio}\"><msg:Header><msg:sylelin_xml_version>1.0</msg:sylelin_xml_version></msg:Header>"
                + "<msg:Response><msg:Command><msg:sylelin_command/><msg:message_id/><msg:message_id_being_responded_to/><msg:status>0</msg:status></msg:Command>"
                + $"<msg:Data><sio:verification_response_sequence><sio:item><sio:partner_aet>PPS</sio:partner_aet><sio:service>PPS-Manager</sio:service><sio:result_sequence>{items}</sio:result_sequence></sio:item></sio:verification_response_sequence></msg:Data></msg:Response></msg:SYLELIN-XML>";

            var response = new VerificationResponseImpl(xml);
            Assert.Equal(3, response.MppsProvider.AvailableServices.Length);
            Assert.Equal("PPS Manager", response.MppsProvider.ProviderName);
        }
    }
}
