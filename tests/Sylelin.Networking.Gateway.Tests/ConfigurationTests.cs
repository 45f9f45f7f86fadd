/*
 * Tests the configuration types without a running service: GatewayRepository's XML round trip
 * through a file and the contents of its template, GatewayGeneralResponse's settable properties,
 * the pipe-separated strings of ServiceInfoClient and ServiceInfoConfig, and the static
 * UndocumentedSettings. Objects are built from the embedded template or from literals. The
 * temporary file and the static settings are restored in finally blocks.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Xunit;

namespace Sylelin.Networking.Gateway.Tests
{
    public class ConfigurationTests
    {
        [Fact]
        public void RepositoryXmlRoundTrip()
        {
            // The template's defaults are loopback for the gateway and for every partner, with
            // client port 51000.
            GatewayRepository repository = GatewayRepository.CreateFromResourceTemplate();
            Assert.Equal("127.0.0.1", repository.GatewayLocalIP);
            Assert.Equal("51000", repository.GatewayClientPort);
            Assert.All(new[] { repository.MwlIP, repository.StorageIP, repository.StorageCommitmentIP, repository.QueryIP, repository.RetrieveIP, repository.PPSManagerIP },
                ip => Assert.Equal("127.0.0.1", ip));

            repository.StorageAE = "ARCHIVE";
            repository.StoragePort = "11119";
            repository.QuerySameAsStorage = false;
            repository.DisableTempAET = true;
            repository.DisableExtendedNegotiation = true;
            string file = Path.GetTempFileName();
            try
            {
                // Save returns true on success. Reloading from the file's text must give identical
                // XmlContent and all five changed values.
                Assert.True(repository.Save(file));
                var copy = new GatewayRepository(File.ReadAllText(file));
                Assert.Equal(repository.XmlContent, copy.XmlContent);
                Assert.Equal(new object[] { "ARCHIVE", "11119", false, true, true },
                    new object[] { copy.StorageAE, copy.StoragePort, copy.QuerySameAsStorage, copy.DisableTempAET, copy.DisableExtendedNegotiation });
            }
            finally
            {
                File.Delete(file);
            }

            // a boolean field with another value than true/false/1/0 is refused
            repository.XmlContent = repository.XmlContent.Replace("<nim:querySameAsStorage>false<", "<nim:querySameAsStorage>yes<");
            // With the text yes, the getter throws a plain Exception, and Assert.Throws accepts
            // only that exact type.
            Assert.Throws<Exception>(() => repository.QuerySameAsStorage);
        }

        [Fact]
        public void TemplatesHoldEveryFieldTheirXPathsAddress()
        {
            // GetDomValue answers "" for a missing node: every string field of the templates must be there
            GatewayRepository repository = GatewayRepository.CreateFromResourceTemplate();
            // Reflection visits every public string property except XmlContent, which is the whole
            // document, and each one must be non-empty.
            foreach (PropertyInfo p in typeof(GatewayRepository).GetProperties().Where(p => p.PropertyType == typeof(string) && p.Name != "XmlContent"))
                Assert.False(string.IsNullOrEmpty((string)p.GetValue(repository)), p.Name);

            var response = new GatewayGeneralResponse();
            // Each writable property gets a value built from its own name and is read back, so a
            // getter and setter that address different nodes fail. For example, Status becomes
            // v-Status, which the next assert finds in the serialized XML.
            foreach (PropertyInfo p in typeof(GatewayGeneralResponse).GetProperties().Where(p => p.CanWrite))
            {
                p.SetValue(response, "v-" + p.Name);
                Assert.Equal("v-" + p.Name, p.GetValue(response));
            }

            Assert.Contains("<msg:status>v-Status</msg:status>", response.SylelinXmlData);
        }

        [Fact]
        public void ServiceInfoStringsRoundTrip()
        {
            // A client built from a service info and an endpoint must survive GetAsString and a
            // parse back.
            var client = new ServiceInfoClient(new ServiceInfoBase("3.6.0.0", "DICOM Gateway 3.6") { AETitle = "GW" }, new System.Net.IPEndPoint(System.Net.IPAddress.Loopback, 51000));
            var parsed = new ServiceInfoClient(client.GetAsString());
            Assert.Equal(CommonValues.COMPATIBILITY_KEY, parsed.CompatibilityKey);
            Assert.Equal("GW", parsed.AETitle);
            Assert.Equal(client.GatewayEndPoint, parsed.GatewayEndPoint);
            Assert.True(parsed.IsClientConnectionAvailable);
            // A non-IP address field makes the connection unavailable, and a string of only three
            // fields gives an empty compatibility key instead of throwing.
            Assert.False(new ServiceInfoClient("key|3.6|name|AE|not-an-ip|51000").IsClientConnectionAvailable);
            Assert.Equal("", new ServiceInfoClient("key|3.6|name").CompatibilityKey);

            // The fifth field is read as NimIsRunning and every field after the sixth goes to
            // IPAddresses; GetAsString must rebuild the string exactly.
            var config = new ServiceInfoConfig("DICOM Gateway Service 3.6|3.6.0.0|DICOM Gateway 3.6|GW|True|vm|127.0.0.1|::1");
            Assert.True(config.NimIsRunning);
            Assert.Equal(new[] { "127.0.0.1", "::1" }, config.IPAddresses);
            Assert.Equal("DICOM Gateway Service 3.6|3.6.0.0|DICOM Gateway 3.6|GW|True|vm|127.0.0.1|::1", config.GetAsString());
            // A fifth field that is not a boolean throws FormatException.
            Assert.Throws<FormatException>(() => new ServiceInfoConfig("k|v|n|AE|maybe|host"));
        }

        [Fact]
        public void UndocumentedSettingsRoundTrip()
        {
            try
            {
                // SetFromString writes static state that DebugOutputState and UndocumentedSettings
                // share, so the finally block resets all six to False for other tests.
                UndocumentedSettings.SetFromString("True|False|True|False|True|True");
                Assert.True(DebugOutputState.DumpRequest && DebugOutputState.LogBroadcastRequests && UndocumentedSettings.RestrictConcurrency);
                Assert.Equal("True|False|True|False|True|True", UndocumentedSettings.GetAsString());
                // With fewer than six fields the parse indexes past the end and throws
                // IndexOutOfRangeException.
                Assert.Throws<IndexOutOfRangeException>(() => UndocumentedSettings.SetFromString("True|False"));
            }
            finally
            {
                UndocumentedSettings.SetFromString("False|False|False|False|False|False");
            }
        }
    }
}
