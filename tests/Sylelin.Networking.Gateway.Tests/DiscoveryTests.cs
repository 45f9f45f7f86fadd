/*
 * Tests DNS-SD discovery in two ways. DiscoverForum announces a gateway that an
 * AutoConfigurationAnnouncer then browses for, and DiscoverForum also finds a running ForumServer,
 * from which FORUMAETitleProvider obtains a temporary AE title. Names and AE titles carry a random
 * GUID fragment, so a registration left behind by another run cannot match.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using Sylelin.GenericDevice.AutoConfiguration;
using Xunit;

namespace Sylelin.Networking.Gateway.Tests
{
    using ForumServer = Sylelin.GenericDevice.AutoConfiguration.Tests.ForumServer;

    public class DiscoveryTests
    {
        /// <summary>The DNS-SD stand-in's registrations of these tests (and the FORUM stand-ins they start) go to a folder
        /// of their own, which the services that other test projects announce on this machine do not reach.</summary>
        static DiscoveryTests()
        {
            // Setting this in the static constructor means it is in place before the first test
            // creates an announcer or a browser.
            Environment.SetEnvironmentVariable("APPLE_DNSSD_DIR", Path.Combine(Path.GetTempPath(), "Apple.DNSSD." + typeof(DiscoveryTests).Assembly.GetName().Name));
        }

        [Fact]
        public void AnnouncementOfTheGatewayIsSeenByABrowse()
        {
            // Eight hex digits of a GUID, upper-cased, give a unique title such as GW1A2B3C4D.
            string aet = "GW" + Guid.NewGuid().ToString("N").Substring(0, 8).ToUpperInvariant();
            var discover = new DiscoverForum();
            using (var browser = new AutoConfigurationAnnouncer(new Logging()))
            {
                discover.Announce("Gateway_" + aet, aet, "11113");
                browser.BeginBrowse("_czmgd._tcp");
                IServiceInfo found = null;
                // SpinUntil polls for up to 15 seconds until a resolved service's
                // AutoConfiguration mentions this title.
                Assert.True(SpinWait.SpinUntil(() => (found = browser.GetResolvedServices().FirstOrDefault(s => s.AutoConfiguration.Contains(aet))) != null, 15000));
                XElement dicom = XElement.Parse(found.AutoConfiguration).Element("dicomConfiguration");
                // The dicomConfiguration element must hold the announced title, station name and
                // port, plus the fixed modality OPT.
                Assert.Equal(new[] { aet, "Gateway_" + aet, "11113", "OPT" },
                    new[] { "applicationEntityTitle", "stationName", "port", "modality" }.Select(n => dicom.Element(n).Value));
                Assert.StartsWith("SYLELIN_", found.ServiceName);
                // The announced service port must fall between 24500 and 24504.
                Assert.InRange(found.Port, 24500, 24504);

                discover.StopAnnounce();
                // After StopAnnounce the service must leave the resolved list within five seconds.
                Assert.True(SpinWait.SpinUntil(() => browser.GetResolvedServices().All(s => s.FullName != found.FullName), 5000));
            }
        }

        [Fact]
        public void ForumIsFoundWithItsConfigurationAndGivesATempAE()
        {
            string name = "FORUM " + Guid.NewGuid().ToString("N").Substring(0, 8);
            ForumServer server;
            using (server = ForumServer.Start(name))
            {
                // ResolvedServicesDelay is set to 3000 before GetForumInfo is read, and Single
                // requires exactly one entry with this test's name.
                var discover = new DiscoverForum { ResolvedServicesDelay = 3000 };
                IServiceInfo forum = discover.GetForumInfo.Single(s => s.ServiceName == name);
                Assert.Equal("127.0.0.1", forum.AutoConfigurationUri.Host);
                Assert.Contains("<dicomStorageConfiguration><applicationEntityTitle>FORUMARCHIVE<", forum.AutoConfiguration);

                // A running ForumServer hands out a title starting with TMPAE and port 11113.
                Assert.True(FORUMAETitleProvider.GetTempAET("127.0.0.1", server.Port, out string aet, out int port));
                Assert.StartsWith("TMPAE", aet);
                Assert.Equal(11113, port);
            }

            // the FORUM is gone: no temp AE
            Assert.False(FORUMAETitleProvider.GetTempAET("127.0.0.1", server.Port, out string none, out int zero));
            Assert.Equal(new object[] { "", 0 }, new object[] { none, zero });
        }
    }
}
