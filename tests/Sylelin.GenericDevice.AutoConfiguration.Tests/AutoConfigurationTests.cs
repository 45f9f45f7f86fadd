/*
 * Tests AutoConfigurationAnnouncer, which announces a device's configuration XML over DNS-SD with
 * a REST host and browses for others. The announce tests build the XML with
 * DeviceConfigurationBuilder, announce it on FromPort or FromPort + 1 and wait for a browser to
 * resolve it. They then check the port, the served XML, the TXT record and removal after
 * StopAnnouncement. Other tests check argument and schema refusal, resolving and downloading from
 * a FORUM service, and TXT record encoding.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using System.Xml.Linq;
using Xunit;

namespace Sylelin.GenericDevice.AutoConfiguration.Tests
{
    public class AutoConfigurationTests
    {
        /// <summary>
        /// The service type used both for announcing and for browsing in these tests.
        /// </summary>
        const string DeviceType = "_czmgd._tcp";
        /// <summary>
        /// The first port of the announce range. A second announcement on the same machine is
        /// expected to take FromPort + 1.
        /// </summary>
        const int FromPort = 24610;

        /// <summary>The DNS-SD stand-in's registrations of these tests (and the FORUM stand-ins they start) go to a folder
        /// of their own, which the services that other test projects announce on this machine do not reach.</summary>
        static AutoConfigurationTests()
        {
            Environment.SetEnvironmentVariable("APPLE_DNSSD_DIR", Path.Combine(Path.GetTempPath(), "Apple.DNSSD." + typeof(AutoConfigurationTests).Assembly.GetName().Name));
        }

        [Fact]
        public void AnnounceServesTheBuiltXml_SecondAnnounceTakesNextPort_StopRemovesIt()
        {
            // Random names keep these services apart from any left from earlier runs.
            string first = "DEV " + Guid.NewGuid().ToString("N"), second = "DEV " + Guid.NewGuid().ToString("N");
            XElement xml = Configuration("STATION1", "DEVAE1");
            var record = new Dictionary<string, string>(); // both announcements take the same TXT record
            using (var announcer1 = new AutoConfigurationAnnouncer(new TestLogger()))
            using (var announcer2 = new AutoConfigurationAnnouncer(new TestLogger()))
            using (var browser = new AutoConfigurationAnnouncer(new TestLogger()))
            {
                Assert.Null(Announce(announcer1, first, xml, record));
                browser.BeginBrowse(DeviceType);
                IServiceInfo found1 = WaitFor(browser, first);
                Assert.Equal(FromPort, found1.Port);
                Assert.True(XNode.DeepEquals(xml, XElement.Parse(found1.AutoConfiguration)));
                // The record passed in is empty, yet the resolved service carries a url entry, so
                // the announcer adds it.
                Assert.Equal("/Device/AutoConfig/DeviceConfiguration", found1.TxtRecord["url"]);

                Assert.Null(Announce(announcer2, second, xml, record));
                Assert.Equal(FromPort + 1, WaitFor(browser, second).Port);

                announcer1.StopAnnouncement();
                Assert.True(SpinWait.SpinUntil(() => browser.GetResolvedServices().All(s => s.ServiceName != first), 5000));
                // Once the announcement has stopped, the download from its old URI returns null.
                Assert.Null(new RestClient().TryDownloadAutoConfiguration(found1.AutoConfigurationUri));
                Assert.Contains(browser.GetResolvedServices(), s => s.ServiceName == second);
            }
        }

        [Fact]
        public void AnnounceRefusesWhatTheContractsAndTheSchemaRefuse()
        {
            using (var announcer = new AutoConfigurationAnnouncer(new TestLogger()))
            {
                // An empty name, a start port above the end port and null XML are refused
                // synchronously, each with its own argument exception.
                Assert.Throws<ArgumentException>(() => announcer.BeginAnnounce("", DeviceType, FromPort, FromPort, null, Configuration("S", "AE")));
                Assert.Throws<ArgumentOutOfRangeException>(() => announcer.BeginAnnounce("DEV", DeviceType, FromPort + 1, FromPort, null, Configuration("S", "AE")));
                Assert.Throws<ArgumentNullException>(() => announcer.BeginAnnounce("DEV", DeviceType, FromPort, FromPort, null, null));

                // an AE title longer than 16 characters fails the validation, and nothing stays announced
                Exception error = Announce(announcer, "DEV " + Guid.NewGuid(), Configuration("S", "AE_TITLE_TOO_LONG_"));
                Assert.IsType<AnnouncerException>(error);
                Assert.Contains("applicationEntityTitle max length", error.Message);
                var listener = new TcpListener(System.Net.IPAddress.Any, FromPort);
                // ReuseAddress lets the bind succeed while an old connection on the port waits to
                // close, so only a live listener would make Start throw.
                listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                listener.Start(); // the REST host was not left running
                listener.Stop();
            }
        }

        [Fact]
        public void BrowseFindsTheForumResolvesItAndDownloadsItsAutoconfiguration_AndLosesItWhenItStops()
        {
            string name = "FORUM " + Guid.NewGuid().ToString("N").Substring(0, 8);
            using (var forum = ForumServer.Start(name))
            using (var browser = new AutoConfigurationAnnouncer(new TestLogger()))
            {
                browser.BeginBrowse("_czmforum._tcp");
                IServiceInfo info = WaitFor(browser, name);
                Assert.Equal(forum.Port, info.Port);
                // The download URI is built from the loopback address, the resolved port and the
                // forum configuration path.
                Assert.Equal("http://127.0.0.1:" + forum.Port + "/rest/autoconfig/forumConfiguration", info.AutoConfigurationUri.AbsoluteUri);
                Assert.Equal(name + "._czmforum._tcp.local.", info.FullName);
                Assert.Equal("FORUMARCHIVE", XElement.Parse(info.AutoConfiguration).Descendants("dicomStorageConfiguration").Single().Element("applicationEntityTitle").Value);

                forum.Dispose();
                Assert.True(SpinWait.SpinUntil(() => browser.GetResolvedServices().All(s => s.ServiceName != name), 5000));
            }
        }

        [Fact]
        public void TxtRecordRoundTrip()
        {
            // The empty value must come back as "", which is a different result from a key with no
            // value, which reads as null.
            var record = new Dictionary<string, string> { { "url", "/Device/AutoConfig/DeviceConfiguration" }, { "txtvers", "1" }, { "empty", "" } };
            byte[] bytes = TXTRecordHelper.TryConvert(record).GetBytes();
            Assert.Equal(record, TXTRecordHelper.Convert(bytes));
            Assert.Contains("url=/Device/AutoConfig/DeviceConfiguration", TXTRecordHelper.ToString(bytes));
        }

        [Fact]
        public void TxtRecordRules()
        {
            Assert.Null(TXTRecordHelper.TryConvert(new Dictionary<string, string> { { "a=b", "c" } }));
            // Key, '=' and value must fit in one length byte. With "long" that is 4 + 1 + 251 =
            // 256, one over 255, while 250 gives exactly 255.
            Assert.Null(TXTRecordHelper.TryConvert(new Dictionary<string, string> { { "long", new string('x', 251) } }));
            Assert.NotNull(TXTRecordHelper.TryConvert(new Dictionary<string, string> { { "long", new string('x', 250) } }));

            // a key without '=' has no value, a repeated key keeps its first value, a truncated item is dropped
            byte[] bytes = { 4, (byte)'f', (byte)'l', (byte)'a', (byte)'g', 3, (byte)'k', (byte)'=', (byte)'1', 3, (byte)'k', (byte)'=', (byte)'2', 9, (byte)'x' };
            // Each item starts with its length byte. 4 gives "flag", 3 gives "k=1" and 3 gives
            // "k=2". The 9 has only one byte after it, so it is dropped. That leaves two keys.
            IDictionary<string, string> parsed = TXTRecordHelper.Convert(bytes);
            Assert.Equal(2, parsed.Count);
            Assert.Null(parsed["flag"]);
            Assert.Equal("1", parsed["k"]);
            Assert.Empty(TXTRecordHelper.Convert(null));
        }

        static XElement Configuration(string station, string aet)
        {
            var builder = new DeviceConfigurationBuilder();
            builder.AddDicomConfiguration(station, aet, 11113, "OPT");
            builder.AddMetaInformation("Gateway", "3.6.0.0", "SERIAL");
            return builder.BuildDeviceConfigurationXml();
        }

        /// <summary>Announces on FromPort..FromPort+1 and returns the error of the background announcement.</summary>
        static Exception Announce(AutoConfigurationAnnouncer announcer, string name, XElement xml, Dictionary<string, string> txtRecord = null)
        {
            // Waits up to 10 seconds for AnnouncementCompleted and returns its Error, which is
            // null on success. The handler is removed afterwards so a later announcement on the
            // same announcer does not set this event.
            var done = new ManualResetEventSlim();
            Exception error = null;
            EventHandler<AsyncCompletedEventArgs> handler = (s, e) => { error = e.Error; done.Set(); };
            announcer.AnnouncementCompleted += handler;
            announcer.BeginAnnounce(name, DeviceType, FromPort, FromPort + 1, txtRecord, xml);
            Assert.True(done.Wait(10000));
            announcer.AnnouncementCompleted -= handler;
            return error;
        }

        static IServiceInfo WaitFor(AutoConfigurationAnnouncer browser, string name)
        {
            IServiceInfo found = null;
            // The predicate stores the match in found as it checks, so the service seen when the
            // wait ends is the one returned.
            Assert.True(SpinWait.SpinUntil(() => (found = browser.GetResolvedServices().FirstOrDefault(s => s.ServiceName == name)) != null, 10000), name + " not resolved");
            return found;
        }
    }

    /// <summary>Formats like the product's loggers do, so a bad format string fails the test.</summary>
    class TestLogger : IAutoConfigurationLogger
    {
        /// <summary>
        /// string.Format throws FormatException when the format and arguments do not match, which
        /// makes the calling test fail.
        /// </summary>
        public void LogDebug(string format, params object[] args) => Console.WriteLine(string.Format(format, args));
        public void LogError(string format, params object[] args) => Console.WriteLine(string.Format(format, args));
        public void LogInfo(string format, params object[] args) => Console.WriteLine(string.Format(format, args));
        public void LogInfo(string message) => Console.WriteLine(message);
    }
}
