/*
 * Publishes this device on the local network through DNS-SD and discovers peers the same way.
 * Announcing validates the device configuration XML, stops any earlier announcement, starts a REST
 * host that serves that XML, then registers a DNS-SD service on the host's port whose TXT record
 * carries a 'url' path. Browsing keeps one browser per registration type, whose callbacks chain
 * Browse, Resolve, QueryRecord and an HTTP download of the peer's auto-configuration, storing each
 * peer in a shared dictionary and raising ServiceFound or ServiceLost. The callbacks share the
 * services dictionary, the own announced name and the disposed flag, and each callback checks that
 * flag first. Dispose tears down the announcement handle, the REST host and every browser.
 */
namespace Sylelin.GenericDevice.AutoConfiguration
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;
    using System.Diagnostics.Contracts;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Text;
    using System.Threading;
    using System.Xml.Linq;
    using System.Xml.Serialization;

    using Apple.DNSSD;

    using Sylelin.GenericDevice.AutoConfiguration.Generated;

    /// <summary>
    /// Holds at most one current announcement (a REST host plus a DNS-SD registration) and any
    /// number of browsers. Callers start work with BeginAnnounce or BeginBrowse and read results
    /// through the events or GetResolvedServices.
    /// </summary>
    public class AutoConfigurationAnnouncer : IAutoConfigurationAnnouncer, IDisposable
    {
        /// <summary>
        /// One browse handle per registration type. BeginBrowse replaces and disposes an existing
        /// entry for the same type, and Dispose disposes all of them.
        /// </summary>
        private readonly ConcurrentDictionary<string, ServiceRef> dnsBrowsers;

        /// <summary>
        /// All DNS-SD calls go through this facade; the constructor always sets it to a
        /// DNSServiceFacade.
        /// </summary>
        private readonly IDNSServiceFacade dnsService;

        private readonly IAutoConfigurationLogger logger;

        /// <summary>
        /// Creates a fresh REST client for every auto-configuration download.
        /// </summary>
        private readonly Func<IRestClient> restClientFactory;

        /// <summary>
        /// Called with the fromPort and untilPort of an announcement; the announced port is read
        /// back from the host's Port.
        /// </summary>
        private readonly Func<int, int, IRestServiceHost> restServiceHostFactory;

        /// <summary>
        /// Discovered peers keyed by their DNS-SD full name. An entry is added on a browse Add
        /// reply, filled in by the resolve and query replies, and removed on a browse reply without
        /// Add. A second Add with the same full name replaces the earlier entry.
        /// </summary>
        private readonly ConcurrentDictionary<string, ServiceInfo> services;

        /// <summary>
        /// Name currently registered, or null. Browse replies carrying this name are ignored so the
        /// device doesn't discover itself. With EnforceUniqueServiceName it holds the time-stamped
        /// name.
        /// </summary>
        private string announcedServiceName;

        /// <summary>
        /// Local time the last announcement handle was disposed. default(DateTime) means none has
        /// been, and WaitForReannouncementDelay then skips waiting.
        /// </summary>
        private DateTime announcementStopped;

        /// <summary>
        /// Set only from OnRegisterReply and cleared by DisposeAnnouncer through
        /// Interlocked.Exchange, so a given handle is disposed by only one caller.
        /// </summary>
        private ServiceRef dnsAnnouncer;

        /// <summary>
        /// REST host serving the configuration for the current announcement; swapped out atomically
        /// in DisposeRestService.
        /// </summary>
        private IRestServiceHost restServiceHost;

        private bool isDisposed;

        /// <summary>
        /// Minimum time between stopping an announcement and registering the next one when the
        /// delay is respected. Left at zero, it produces no wait.
        /// </summary>
        private TimeSpan reannounceDelay;

        /// <summary>
        /// When true, each announcement appends a time stamp to the service name and skips the
        /// reannounce delay.
        /// </summary>
        private bool enforceUniqueServiceName;

        /// <summary>Announces and browses through DNS-SD (Apple.DNSSD), serving the device configuration over HTTP.</summary>
        public AutoConfigurationAnnouncer(IAutoConfigurationLogger logger)
        {
            // Only the logger is injected; the DNS facade, REST client factory and REST host
            // factory below are fixed implementations.
            Contract.Requires<ArgumentNullException>(logger != null);

            this.logger = logger;
            this.dnsService = new DNSServiceFacade();
            this.restClientFactory = () => new RestClient();
            this.restServiceHostFactory = RestServiceHost.Create;
            this.dnsBrowsers = new ConcurrentDictionary<string, ServiceRef>();
            this.services = new ConcurrentDictionary<string, ServiceInfo>();
        }

        /// <summary>
        /// Raised once per BeginAnnounce when its worker finishes. It carries any exception from
        /// InternalAnnounce as Error and the service name passed to BeginAnnounce as UserState.
        /// </summary>
        public event EventHandler<AsyncCompletedEventArgs> AnnouncementCompleted;

        /// <summary>
        /// Raised after a discovered peer's configuration has been downloaded and the peer has been
        /// marked resolved.
        /// </summary>
        public event EventHandler<ServiceEventArgs> ServiceFound;

        /// <summary>
        /// Raised when a browse reply without the Add flag removes a known peer from the services
        /// dictionary.
        /// </summary>
        public event EventHandler<ServiceEventArgs> ServiceLost;

        /// <summary>
        /// DNS-SD error codes mapped to names. They are used only by CreateAnnouncerException to
        /// append a readable name to exception messages.
        /// </summary>
        internal enum DNSServiceErrors
        {
            kDNSServiceErr_Unknown = -65537,
            kDNSServiceErr_NoSuchName = -65538,
            kDNSServiceErr_NoMemory = -65539,
            kDNSServiceErr_BadParam = -65540,
            kDNSServiceErr_BadReference = -65541,
            kDNSServiceErr_BadState = -65542,
            kDNSServiceErr_BadFlags = -65543,
            kDNSServiceErr_Unsupported = -65544,
            kDNSServiceErr_NotInitialized = -65545,
            kDNSServiceErr_AlreadyRegistered = -65547,
            kDNSServiceErr_NameConflict = -65548,
            kDNSServiceErr_Invalid = -65549,
            kDNSServiceErr_Firewall = -65550,
            kDNSServiceErr_Incompatible = -65551,
            kDNSServiceErr_BadInterfaceIndex = -65552,
            kDNSServiceErr_Refused = -65553,
            kDNSServiceErr_NoSuchRecord = -65554,
            kDNSServiceErr_NoAuth = -65555,
            kDNSServiceErr_NoSuchKey = -65556,
            kDNSServiceErr_NATTraversal = -65557,
            kDNSServiceErr_DoubleNAT = -65558,
            kDNSServiceErr_BadTime = -65559,
            kDNSServiceErr_BadSig = -65560,
            kDNSServiceErr_BadKey = -65561,
            kDNSServiceErr_Transient = -65562,
            kDNSServiceErr_ServiceNotRunning = -65563,
            kDNSServiceErr_NATPortMappingUnsupported = -65564,
            kDNSServiceErr_NATPortMappingDisabled = -65565,
            kDNSServiceErr_NoRouter = -65566,
            kDNSServiceErr_PollingMode = -65567,
            kDNSServiceErr_Timeout = -65568,
        }

        /// <summary>
        /// Set to true only by Dispose(true). Public methods that check it throw
        /// ObjectDisposedException, and the DNS-SD callbacks return early.
        /// </summary>
        public bool IsDisposed
        {
            get
            {
                return this.isDisposed;
            }

            private set
            {
                this.isDisposed = value;
            }
        }

        public TimeSpan ReannounceDelay
        {
            get
            {
                return this.reannounceDelay;
            }

            set
            {
                this.reannounceDelay = value;
            }
        }

        public bool EnforceUniqueServiceName
        {
            get
            {
                return this.enforceUniqueServiceName;
            }

            set
            {
                this.enforceUniqueServiceName = value;
            }
        }

        /// <summary>Announces this device, optionally respecting the reannouncement delay.</summary>
        [SuppressMessage("StyleCop.CSharp.DocumentationRules", "SA1611:ElementParametersMustBeDocumented", Justification = "Reviewed. Suppression is OK here.")]
        public void InternalAnnounce(
            string serviceName,
            string regType,
            int fromPort,
            int untilPort,
            Dictionary<string, string> txtRecord,
            XElement deviceConfiguration,
            bool respectReannounceDelay)
        {
            // Ports must lie in 1..65535 with fromPort not above untilPort, so a one-port range
            // such as 8080..8080 is accepted.
            Contract.Requires<ArgumentException>(!string.IsNullOrEmpty(serviceName));
            Contract.Requires<ArgumentException>(!string.IsNullOrEmpty(regType));
            Contract.Requires<ArgumentOutOfRangeException>(fromPort > 0, "The port number must be > 0");
#pragma warning disable 612
            Contract.Requires<ArgumentOutOfRangeException>(fromPort <= 65535, "The port number must be <= 65535");

            Contract.Requires<ArgumentOutOfRangeException>(untilPort > 0, "The port number must be > 0");
            Contract.Requires<ArgumentOutOfRangeException>(untilPort <= 65535, "The port number must be <= 65535");
#pragma warning restore 612
            Contract.Requires<ArgumentOutOfRangeException>(
                fromPort <= untilPort,
                "The fromPort parameter must be less or equal to untilPort parameter");
            Contract.Requires<ArgumentNullException>(deviceConfiguration != null);

            // A disposed instance throws here. When called through BeginAnnounce, that exception
            // reaches AnnouncementCompleted as Error.
            AssertNotDisposed();

            // Validation runs outside the try block and before anything is torn down. Invalid XML
            // therefore throws an AnnouncerException and leaves the current announcement running.
            this.ValidateAnnouncementParameters(deviceConfiguration);

            if (this.EnforceUniqueServiceName)
            {
                var logServiceName = serviceName;
                // For example, 'Scanner' becomes 'Scanner-14:05:09,123'. Only this local parameter
                // changes, so BeginAnnounce still reports the original name as UserState.
                serviceName = this.CreateUniqueServiceName(serviceName);

                this.logger.LogInfo("Enforcing unique service name, changed it from \"{0}\" to \"{1}\"", logServiceName, serviceName);
            }

            var sw = Stopwatch.StartNew();
            try
            {
                // Stopping first disposes the previous registration and REST host and, if a
                // registration handle existed, records announcementStopped. The reannounce wait
                // below is then measured from this moment.
                this.StopAnnouncement();

                this.logger.LogInfo("Announcing service {0}, regType {1} ...", serviceName, regType);

                // A null TXT record becomes an empty one. A caller's dictionary is used as is and
                // gains the 'url' key in StartRestService.
                txtRecord = txtRecord ?? new Dictionary<string, string>();
                // The REST host must start before registering, because the registered port comes
                // from restServiceHost.Port and the 'url' entry is added to txtRecord here.
                this.StartRestService(fromPort, untilPort, txtRecord, deviceConfiguration);

                if (this.EnforceUniqueServiceName)
                {
                    // no reannouncement delay needed, service has unique name
                    Thread.Sleep(200);
                }
                else if (respectReannounceDelay)
                {
                    // For example, with ReannounceDelay at 10 s and a previous announcement
                    // stopped just above, this sleeps roughly 10 s minus the REST start-up time.
                    this.WaitForReannouncementDelay();
                }

                this.RegisterService(serviceName, regType, this.restServiceHost.Port, txtRecord);
                // Recorded only after Register returns, so that OnBrowseReply drops replies for
                // this device's own name.
                this.announcedServiceName = serviceName;
                this.logger.LogInfo("Service {0} announced, time = {1}", serviceName, sw.Elapsed);
            }
            catch (Exception ex)
            {
                // On any failure both the registration handle and the REST host are released, so
                // no half-started announcement remains. The DNS-SD error name is appended to the
                // message when known.
                this.DisposeAnnouncer();
                this.DisposeRestService();
                this.logger.LogError("Failed to announce service {0}, {1}, time = {2}", serviceName, ex.Message, sw.Elapsed);
                throw CreateAnnouncerException("Failed to announce service ", ex);
            }
        }

        /// <summary>Announces this device.</summary>
        [Obsolete("This method does not wait the required 10sec for an reannouncement, use BeginAnnounce() instead.")]
        public void Announce(
            string serviceName,
            string regType,
            int fromPort,
            int untilPort,
            Dictionary<string, string> txtRecord,
            XElement deviceConfiguration)
        {
            Contract.Requires<ArgumentException>(!string.IsNullOrEmpty(serviceName));
            Contract.Requires<ArgumentException>(!string.IsNullOrEmpty(regType));
#pragma warning disable 612
            Contract.Requires<ArgumentOutOfRangeException>(fromPort > 0, "The port number must be > 0");
            Contract.Requires<ArgumentOutOfRangeException>(fromPort <= 65535, "The port number must be <= 65535");

            Contract.Requires<ArgumentOutOfRangeException>(untilPort > 0, "The port number must be > 0");
            Contract.Requires<ArgumentOutOfRangeException>(untilPort <= 65535, "The port number must be <= 65535");
#pragma warning restore 612
            Contract.Requires<ArgumentOutOfRangeException>(
                fromPort <= untilPort,
                "The fromPort parameter must be less or equal to untilPort parameter");
            Contract.Requires<ArgumentNullException>(deviceConfiguration != null);

            // Passes false for respectReannounceDelay, so re-announcing right after a stop
            // registers without waiting.
            this.InternalAnnounce(serviceName, regType, fromPort, untilPort, txtRecord, deviceConfiguration, false);
        }

        /// <summary>Announces this device.</summary>
        public void BeginAnnounce(
            string serviceName,
            string regType,
            int fromPort,
            int untilPort,
            Dictionary<string, string> txtRecord,
            XElement deviceConfiguration)
        {
            // These contracts run on the caller's thread. Everything after them, including the
            // disposed check and XML validation, runs on the worker and reports failure only
            // through AnnouncementCompleted.
            Contract.Requires<ArgumentException>(!string.IsNullOrEmpty(serviceName));
            Contract.Requires<ArgumentException>(!string.IsNullOrEmpty(regType));
#pragma warning disable 612
            Contract.Requires<ArgumentOutOfRangeException>(fromPort > 0, "The port number must be > 0");
            Contract.Requires<ArgumentOutOfRangeException>(fromPort <= 65535, "The port number must be <= 65535");

            Contract.Requires<ArgumentOutOfRangeException>(untilPort > 0, "The port number must be > 0");
            Contract.Requires<ArgumentOutOfRangeException>(untilPort <= 65535, "The port number must be <= 65535");
#pragma warning restore 612
            Contract.Requires<ArgumentOutOfRangeException>(
                fromPort <= untilPort,
                "The fromPort parameter must be less or equal to untilPort parameter");
            Contract.Requires<ArgumentNullException>(deviceConfiguration != null);

            // A new BackgroundWorker is created per call; DoWork runs InternalAnnounce on a
            // thread-pool thread and this method returns at once.
            var worker = new BackgroundWorker();
            worker.DoWork += (s, e) =>
                {
                    this.InternalAnnounce(serviceName, regType, fromPort, untilPort, txtRecord, deviceConfiguration, true);
                };

            worker.RunWorkerCompleted += (s, e) =>
                {
                    // e.Error holds the exception thrown by InternalAnnounce, or null on success.
                    this.InvokeAnnouncementCompleted(e.Error, e.Cancelled, serviceName);
                };

            worker.RunWorkerAsync();
        }

        /// <summary>Browse for the IP and port of AutoConfiguration web services that (may) identify itself as active client systems.</summary>
        public void BeginBrowse(string regType)
        {
            // Only null is rejected; an empty regType is passed to Browse unchanged.
            Contract.Requires<ArgumentNullException>(regType != null);

            this.AssertNotDisposed();

            try
            {
                this.logger.LogInfo("Browsing for {0} ...", regType);

                // http://stackoverflow.com/questions/11145202/why-dnsservicebrowse-in-avbrowsemd-cannot-find-any-services-that-advertise-them
                // hack: sending the DNSService Browse request again seems to solve this problem on Mac
                ServiceRef browser;
                // An existing browser for the same type is removed and disposed, and after a short
                // pause a new Browse request is issued. Calling BeginBrowse again is therefore how
                // a browse is restarted.
                if (this.dnsBrowsers.TryRemove(regType, out browser) && browser != null)
                {
                    browser.Dispose();
                }

                Thread.Sleep(100);

                browser = this.dnsService.Browse(
                    0,
                    0,
                    regType,
                    null,
                    this.OnBrowseReply);
                // The indexer overwrites any entry stored for this regType since the TryRemove
                // above.
                this.dnsBrowsers[regType] = browser;
            }
            catch (Exception ex)
            {
                this.logger.LogError("Failed to browse for regType '{0}', {1}", regType, ex.Message);
                throw CreateAnnouncerException("Failed to browse", ex);
            }
        }

        public IList<IServiceInfo> GetResolvedServices()
        {
            Contract.Ensures(Contract.Result<IList<IServiceInfo>>() != null);

            this.AssertNotDisposed();

            // Takes a snapshot: only entries that DownloadAutoConfigViaRestService has marked
            // resolved are copied into a new list, so later browse replies don't change the
            // returned list.
            var result = this.services
                .Where(kvp => kvp.Value.IsResolved)
                .Select(kvp => kvp.Value)
                .OfType<IServiceInfo>()
                .ToList();

            return result;
        }

        /// <summary>
        /// With nothing announced, both steps find null and do nothing, though announcedServiceName
        /// is still cleared.
        /// </summary>
        public void StopAnnouncement()
        {
            this.DisposeAnnouncer();
            this.DisposeRestService();
        }

        public void Dispose()
        {
            // Repeat calls find the handles already null and the dictionaries empty, and only set
            // IsDisposed again.
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual string CreateUniqueServiceName(string serviceName)
        {
            Contract.Requires<ArgumentException>(!string.IsNullOrEmpty(serviceName));
            Contract.Ensures(Contract.Result<string>() != null);

            // Local time of day to the millisecond, with a comma before the milliseconds. Two
            // names made from the same base differ only if they are created in different
            // milliseconds.
            var now = DateTime.Now.ToString("HH:mm:ss,fff", CultureInfo.InvariantCulture);
            var uniqueServiceName = serviceName + "-" + now;

            return uniqueServiceName;
        }

        protected virtual void Dispose(bool isDisposing)
        {
            if (isDisposing)
            {
                this.DisposeAnnouncer();
                this.DisposeRestService();

                // ToArray copies the handles before disposing, so the loop doesn't enumerate the
                // dictionary while it is disposing; the dictionary is cleared afterwards.
                foreach (var serviceRef in this.dnsBrowsers.Where(x => x.Value != null).Select(x => x.Value).ToArray())
                {
                    serviceRef.Dispose();
                }

                this.dnsBrowsers.Clear();
                this.services.Clear();
                // From here on the DNS-SD callbacks return on entry, so replies arriving after
                // disposal don't touch the cleared dictionaries.
                this.IsDisposed = true;
            }
        }

        /// <summary>
        /// Code Contracts invariants: the logger, DNS facade and REST host factory set in the
        /// constructor are never null.
        /// </summary>
        [ContractInvariantMethod]
        protected virtual void ObjectInvariant()
        {
            Contract.Invariant(this.logger != null);
            Contract.Invariant(this.dnsService != null);
            Contract.Invariant(this.restServiceHostFactory != null);
        }

        private static AnnouncerException CreateAnnouncerException(string message, Exception innerException)
        {
            Contract.Requires<ArgumentNullException>(innerException != null);
            Contract.Ensures(Contract.Result<AnnouncerException>() != null);

            // Only DNSServiceException codes listed in DNSServiceErrors add a name. For example,
            // err -65548 turns 'Failed to browse' into 'Failed to browse,
            // kDNSServiceErr_NameConflict', while an unlisted code such as -65546 leaves the
            // message unchanged.
            var exception = innerException as DNSServiceException;
            if (exception != null && Enum.IsDefined(typeof(DNSServiceErrors), exception.err))
            {
                message += ", " + (DNSServiceErrors)exception.err;
            }

            var result = new AnnouncerException(message, innerException);

            return result;
        }

        /// <summary>
        /// Formats bytes for debug logs. Null gives '&lt;null&gt;', an empty array gives
        /// '&lt;empty&gt;', and { 0x0A, 0xFF } gives 'x0A xFF ' with a trailing space.
        /// </summary>
        private static string AsString(byte[] bytes)
        {
            string result;
            if (bytes == null)
            {
                result = "<null>";
            }
            else if (bytes.Length == 0)
            {
                result = "<empty>";
            }
            else
            {
                var sb = new StringBuilder(128);
                foreach (var b in bytes)
                {
                    sb.AppendFormat("x{0:X2} ", b);
                }

                result = sb.ToString();
            }

            return result;
        }

        private void AssertNotDisposed()
        {
            if (this.IsDisposed)
            {
                throw new ObjectDisposedException("AutoConfigurationAnnouncer has been disposed already");
            }
        }

        private void DisposeAnnouncer()
        {
            // Interlocked.Exchange takes and clears the handle in one step, so concurrent stops
            // dispose it at most once.
            var announcer = Interlocked.Exchange(ref this.dnsAnnouncer, null);
            if (announcer != null)
            {
                this.logger.LogInfo("Stopping announcement...");
                announcer.Dispose();
                // Set only when a handle was actually disposed; if no register reply had stored a
                // handle, the previous stop time stays.
                this.announcementStopped = DateTime.Now;
            }

            // Cleared even when no handle existed, so replies carrying the old name are no longer
            // filtered out.
            this.announcedServiceName = null;
        }

        private void DisposeRestService()
        {
            var restHost = Interlocked.Exchange(ref this.restServiceHost, null);
            if (restHost != null)
            {
                this.logger.LogInfo("Stopping REST service...");
                restHost.Dispose();
            }
        }

        private bool DownloadAutoConfigViaRestService(
            ServiceInfo serviceInfo,
            IPAddress address,
            int port,
            IDictionary<string, string> txtRecord)
        {
            Contract.Requires<ArgumentNullException>(serviceInfo != null);
            Contract.Requires<ArgumentNullException>(txtRecord != null);

            // find URL inside payload
            string relativeUrl;
            // Without a non-empty 'url' TXT value there is nothing to download, and the peer stays
            // unresolved.
            if (!txtRecord.TryGetValue("url", out relativeUrl) || string.IsNullOrEmpty(relativeUrl))
            {
                this.logger.LogInfo("The TXTRecord of IP '{0}' does not contain a 'url' value", address);
                return false;
            }

            // fix relative URL (e.g. missing leading "/")
            if (!relativeUrl.StartsWith("/", StringComparison.OrdinalIgnoreCase))
            {
                // For example, 'Device/AutoConfig/DeviceConfiguration' becomes
                // '/Device/AutoConfig/DeviceConfiguration'.
                relativeUrl = '/' + relativeUrl;
            }

            // build & check URL to active client system
            string url = "http://" + address + ":" + port + relativeUrl;
            if (!Uri.IsWellFormedUriString(url, UriKind.Absolute))
            {
                this.logger.LogDebug("Skipping address '{0}', the resulting URL '{1}' is invalid", address, url);
                return false;
            }

            try
            {
                // access active client system, read & interpret its config
                var acsUri = new Uri(url, UriKind.Absolute);
                // A null result counts as a failure, the same as an exception, and leaves the
                // ServiceInfo untouched.
                var autoconfig = this.restClientFactory().TryDownloadAutoConfiguration(acsUri);

                if (autoconfig == null)
                {
                    this.logger.LogDebug("Failed to download autoconfiguration");
                    return false;
                }

                this.logger.LogDebug("Downloaded AutoConfiguration from {0}, \n{1}", acsUri, autoconfig);

                this.logger.LogInfo("Trying to resolve address '{0}' ...", address);
                // Reverse lookup of the address; when it fails, the address text itself becomes
                // the host name.
                var hostName = this.TryGetHostName(address) ?? address.ToString();
                this.logger.LogInfo("Using '{0}' as hostname", hostName);

                // on success, store gathered data inside service info
                serviceInfo.AutoConfiguration = autoconfig;
                serviceInfo.AutoConfigurationUri = acsUri;
                serviceInfo.Port = port;
                serviceInfo.TxtRecord = txtRecord;
                serviceInfo.IsResolved = true;
                serviceInfo.HostName = hostName;

                return true;
            }
            catch (Exception ex)
            {
                // Any exception is logged and reported as false, so a failing peer doesn't
                // propagate an error into the calling callback.
                this.logger.LogDebug("Failed to download AutoConfig from URL {0}, {1}", url, ex.Message);
                return false;
            }
        }

        private string TryGetHostName(IPAddress address)
        {
            Contract.Requires<ArgumentNullException>(address != null);

            string hostName;
            try
            {
                // Dns.GetHostEntry with an IPAddress does a reverse lookup; any exception becomes
                // null.
                var hostEntry = Dns.GetHostEntry(address);
                hostName = hostEntry == null ? null : hostEntry.HostName;
            }
            catch (Exception ex)
            {
                this.logger.LogDebug("Failed to resolve host name, {0}", ex.Message);
                hostName = null;
            }

            return hostName;
        }

        private void InvokeAnnouncementCompleted(Exception error, bool cancelled, string serviceName)
        {
            // The handler is copied to a local first, so an unsubscribe between the null check and
            // the call can't cause a NullReferenceException.
            var handler = this.AnnouncementCompleted;
            if (handler != null)
            {
                handler(this, new AsyncCompletedEventArgs(error, cancelled, serviceName));
            }
        }

        private void InvokeServiceLost(ServiceInfo serviceInfo)
        {
            Contract.Requires<ArgumentNullException>(serviceInfo != null, "service");
            // Called from OnBrowseReply, so subscribers run inside the DNS-SD browse callback.
            var handler = this.ServiceLost;
            if (handler != null)
            {
                handler(this, new ServiceEventArgs(serviceInfo));
            }
        }

        private void InvokeServiceResolved(ServiceInfo serviceInfo)
        {
            Contract.Requires<ArgumentNullException>(serviceInfo != null, "service");

            // Called from OnQueryRecordReply, so subscribers run inside the DNS-SD query callback
            // after the download.
            var handler = this.ServiceFound;
            if (handler != null)
            {
                handler(this, new ServiceEventArgs(serviceInfo));
            }
        }

        private void OnBrowseReply(
            ServiceRef sdref,
            ServiceFlags flags,
            int interfaceindex,
            ErrorCode errorcode,
            string servicename,
            string regtype,
            string domain)
        {
            // Replies arriving after Dispose are dropped before any logging or dictionary access.
            if (this.IsDisposed)
            {
                return;
            }

            this.logger.LogDebug("AutoConfigurationAnnouncer.OnBrowseReply");
            this.logger.LogDebug("  flags = " + flags);
            this.logger.LogDebug("  interfaceindex = " + interfaceindex);
            this.logger.LogDebug("  errorcode = " + errorcode);
            this.logger.LogDebug("  servicename = " + servicename);
            this.logger.LogDebug("  regtype = " + regtype);
            this.logger.LogDebug("  domain = " + domain);

            // ignore own announcement
            if (servicename == this.announcedServiceName)
            {
                return;
            }

            // Errored replies are dropped after the debug logging above, without touching the
            // dictionary.
            if (errorcode != ErrorCode.NoError)
            {
                return;
            }

            // With the Add flag the peer is stored and a resolve is started; without it, the reply
            // means the peer went away.
            if ((flags & ServiceFlags.Add) != 0)
            {
                // A null ServiceInfo is skipped without being stored or resolved.
                var serviceInfo = ServiceInfo.TryCreateService(servicename, regtype, domain, interfaceindex);
                if (serviceInfo != null)
                {
                    try
                    {
                        this.logger.LogInfo("Service found: service={0}, regtype={1}, domain={2}, fullname={3}", servicename, regtype, domain, serviceInfo.FullName);
                        // Stored before resolving so that OnResolveReply can find it by full name.
                        // A repeated Add replaces the entry together with any resolved data.
                        this.services[serviceInfo.FullName] = serviceInfo;

                        // minimal delay seems to be important, otherwise this will fail
                        Thread.Sleep(200);
                        // Resolve answers through OnResolveReply. A thrown exception is only
                        // logged, leaving the entry stored but unresolved.
                        this.dnsService.Resolve(0, interfaceindex, servicename, regtype, domain, this.OnResolveReply);
                    }
                    catch (Exception ex)
                    {
                        this.logger.LogError("Failed to resolve DNS service '{0}', \n{1} \n{2}", servicename, ex.Message, ex.InnerException);
                    }
                }
            }
            else
            {
                // unannounced
                var fullname = ServiceInfo.TryCreateFullName(servicename, regtype, domain);
                // The lost peer is looked up by the full name built from the reply's names. An
                // empty name or an unknown key raises nothing.
                if (!string.IsNullOrEmpty(fullname))
                {
                    this.logger.LogInfo("Service lost: service={0}, regtype={1}, domain={2}", servicename, regtype, domain);
                    ServiceInfo service;
                    if (this.services.TryRemove(fullname, out service) && service != null)
                    {
                        // ServiceLost fires for any stored entry, whether or not it was ever
                        // resolved.
                        this.InvokeServiceLost(service);
                    }
                }
            }
        }

        private void OnRegisterReply(
            ServiceRef sdref,
            ServiceFlags flags,
            ErrorCode errorcode,
            string name,
            string regtype,
            string domain)
        {
            if (this.IsDisposed)
            {
                return;
            }

            this.logger.LogDebug("AutoConfigurationAnnouncer.OnRegisterReply");
            this.logger.LogDebug("  flags = " + flags);
            this.logger.LogDebug("  errorcode = " + errorcode);
            this.logger.LogDebug("  name = " + name);
            this.logger.LogDebug("  regtype = " + regtype);
            this.logger.LogDebug("  domain = " + domain);

            // The handle from this reply becomes the announcement handle that DisposeAnnouncer
            // later disposes. Until the reply arrives, StopAnnouncement has no handle to dispose.
            this.dnsAnnouncer = sdref;
        }

        private void OnResolveReply(
            ServiceRef sdref,
            ServiceFlags serviceflags,
            int interfaceindex,
            ErrorCode errorcode,
            string fullname,
            string hostname,
            int port,
            byte[] txtrecord)
        {
            if (this.IsDisposed)
            {
                return;
            }

            this.logger.LogDebug("AutoConfigurationAnnouncer.OnResolveReply");
            this.logger.LogDebug("  serviceflags = " + serviceflags);
            this.logger.LogDebug("  interfaceindex = " + interfaceindex);
            this.logger.LogDebug("  errorcode = " + errorcode);
            this.logger.LogDebug("  fullname = " + fullname);
            this.logger.LogDebug("  hostname = " + hostname);
            this.logger.LogDebug("  port = " + port);
            this.logger.LogDebug("  txt record = " + Environment.NewLine + TXTRecordHelper.ToString(txtrecord));

            if (errorcode != ErrorCode.NoError)
            {
                this.logger.LogDebug("Got a ServiceResolved signal for '{0}', there are errors {1}", fullname, errorcode);

                // On error the resolve handle is disposed here, and the entry stays in services
                // without being resolved.
                if (sdref != null)
                {
                    sdref.Dispose();
                }

                return;
            }

            // DNS-SD escapes a space in full names as \032, and only that escape is undone before
            // the lookup. For example, 'My\032Device._x._tcp.local.' becomes 'My
            // Device._x._tcp.local.'.
            fullname = fullname.Replace("\\032", " ");
            ServiceInfo serviceInfo;
            if (!this.services.TryGetValue(fullname, out serviceInfo) || serviceInfo == null)
            {
                this.logger.LogDebug("Got a ServiceResolved signal for '{0}', but this service is unknown", fullname);
                return;
            }

            // TXT record, host name and port are stored now because OnQueryRecordReply finds the
            // entry by HostName and passes Port and TxtRecord on to the download.
            serviceInfo.TxtRecord = TXTRecordHelper.Convert(txtrecord);
            serviceInfo.HostName = hostname;
            serviceInfo.Port = port;

            // next step: resolve IP
            // wait for a short period or the resolve call will fail:
            Thread.Sleep(500);
            try
            {
                // Queries the host name through the facade with flags and interface 0; the reply
                // arrives in OnQueryRecordReply, where domain carries this host name.
                this.dnsService.QueryRecord(0, 0, hostname, this.OnQueryRecordReply);
            }
            catch (Exception ex)
            {
                this.logger.LogDebug("Exception  opccured {0}", ex.Message);
            }
        }

        private void OnQueryRecordReply(
            ServiceRef sdref,
            ServiceFlags serviceflags,
            int interfaceindex,
            ErrorCode errorcode,
            string domain,
            int rrtype,
            int rrclas,
            byte[] rData,
            int ttl)
        {
            if (this.IsDisposed)
            {
                return;
            }

            this.logger.LogDebug("AutoConfigurationAnnouncer.OnQueryRecordReply");
            this.logger.LogDebug("  flags = " + serviceflags);
            this.logger.LogDebug("  interfaceindex = " + interfaceindex);
            this.logger.LogDebug("  errorcode = " + errorcode);
            this.logger.LogDebug("  domain = " + domain);
            this.logger.LogDebug("  regtype = " + rrtype);
            this.logger.LogDebug("  regClass = " + rrclas);
            this.logger.LogDebug("  rData = " + AsString(rData));
            this.logger.LogDebug("  ttl = " + ttl);

            // Only error-free replies lead to an address lookup and download.
            if (errorcode == ErrorCode.NoError)
            {
                // The first four bytes of rData are read as a UInt32 in machine byte order and
                // handed to IPAddress as an IPv4 address. On a little-endian machine, bytes C0 A8
                // 01 0A give 192.168.1.10.
                var parsedIp = BitConverter.ToUInt32(rData, 0);
                var ip = new IPAddress(parsedIp);

                this.logger.LogDebug("  service ip = " + ip);

                // Takes the first stored entry whose HostName equals the queried name; if none
                // matches, the reply is dropped.
                var serviceInfo = this.services
                    .Where(kvp => kvp.Value != null && kvp.Value.HostName == domain)
                    .Select(kvp => kvp.Value)
                    .FirstOrDefault();
                if (serviceInfo == null)
                {
                    this.logger.LogDebug("Got a ServiceResolved signal for IP '{0}', but this service is unknown", ip.ToString());
                    return;
                }

                // complex results are not available directly - another request needed)
                try
                {
                    // Port and TxtRecord were filled in by OnResolveReply. ServiceFound is raised
                    // only when the download succeeded.
                    if (this.DownloadAutoConfigViaRestService(serviceInfo, ip, serviceInfo.Port, serviceInfo.TxtRecord))
                    {
                        this.InvokeServiceResolved(serviceInfo);
                    }
                }
                catch (Exception ex)
                {
                    this.logger.LogError("Failed to download AutoConfig for service {0}, {1}", domain, ex.Message);
                }

                // The query handle is disposed after the download attempt, whatever its outcome.
                if (sdref != null)
                {
                    sdref.Dispose();
                }
            }
        }

        private void RegisterService(
            string serviceName,
            string regType,
            int port,
            Dictionary<string, string> txtRecord)
        {
            this.logger.LogInfo("AutoConfigurationAnnouncer.RegisterService");
            this.logger.LogInfo("  serviceName = " + serviceName);
            this.logger.LogInfo("  RegType = " + regType);
            this.logger.LogInfo("  Domain = <null>");
            this.logger.LogInfo("  host = <null>");
            this.logger.LogInfo("  port = " + port);
            this.logger.LogInfo("  TXTRecord = " + Environment.NewLine + TXTRecordHelper.ToString(txtRecord));

            // A null conversion result registers the service without TXT bytes.
            var txtRecordBytes = TXTRecordHelper.TryConvert(txtRecord);

            // Flags 0, interface index 0 and null domain and host leave the choices to DNS-SD
            // defaults. The returned handle isn't kept; the announcement handle arrives through
            // OnRegisterReply.
            this.dnsService.Register(
                0,
                0,
                serviceName, // maybe null or empty
                regType,
                null,
                null, // maybe null or empty
                port,
                txtRecordBytes != null ? txtRecordBytes.GetBytes() : null,
                this.OnRegisterReply);

            this.logger.LogInfo("Registered mDNS Service " + serviceName);
        }

        private void StartRestService(int fromPort, int untilPort, Dictionary<string, string> txtRecord, XElement deviceConfiguration)
        {
            Contract.Requires<ArgumentOutOfRangeException>(fromPort > 0, "The port number must be > 0");
#pragma warning disable 612
            Contract.Requires<ArgumentOutOfRangeException>(fromPort <= 65535, "The port number must be <= 65535");

            Contract.Requires<ArgumentOutOfRangeException>(untilPort > 0, "The port number must be > 0");
            Contract.Requires<ArgumentOutOfRangeException>(untilPort <= 65535, "The port number must be <= 65535");
#pragma warning restore 612
            Contract.Requires<ArgumentOutOfRangeException>(fromPort <= untilPort, "The fromPort parameter must be less or equal to untilPort parameter");
            Contract.Requires<ArgumentNullException>(txtRecord != null);
            Contract.Requires<ArgumentNullException>(deviceConfiguration != null);

            this.logger.LogInfo("REST service starting...");

            // RestService keeps the configuration and logger in static properties, so they are
            // shared across the process and replaced by each announcement.
            RestService.DeviceConfigurationXml = deviceConfiguration;
            RestService.Logger = this.logger;

            // The factory receives the port range; the chosen port is read later from
            // restServiceHost.Port.
            this.restServiceHost = this.restServiceHostFactory(fromPort, untilPort);

            // announce REST service
            txtRecord["url"] = "/Device/AutoConfig/DeviceConfiguration";
            this.logger.LogInfo("REST service started, published configuration is:\n" + RestService.DeviceConfigurationXml);
        }

        private void ValidateAnnouncementParameters(XElement deviceConfigurationElement)
        {
            Contract.Requires<ArgumentNullException>(deviceConfigurationElement != null);

            // Roots with another name, or with any namespace, pass without checks; only an
            // unqualified 'deviceConfiguration' root is validated.
            if (deviceConfigurationElement.Name != "deviceConfiguration")
            {
                return;
            }

            // add deviceConfiguration type namespaces
            var deviceConfigurationXml = deviceConfigurationElement.ToString();
            // The namespaces are added by text replacement, which matches only a bare
            // '<deviceConfiguration>' opening tag; a root tag with attributes stays unchanged.
            deviceConfigurationXml = deviceConfigurationXml.Replace("<deviceConfiguration>", "<deviceConfiguration xmlns=\"http://schemas.vendor.example/autoconfig/2012/deviceConfiguration\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\">");
            
            // validate DeviceConfiguration against XSD types
            deviceConfiguration config;
            try
            {
                var xmlSerializer = new XmlSerializer(typeof(deviceConfiguration));
                using (var xmlReader = new StringReader(deviceConfigurationXml))
                {
                    // Deserializing into the generated deviceConfiguration type is the schema
                    // check, and any failure becomes an AnnouncerException with the cause as the
                    // inner exception. The deserialized copy serves only the checks below; the
                    // original element is what gets published.
                    config = (deviceConfiguration)xmlSerializer.Deserialize(xmlReader);
                }
            }
            catch (Exception ex)
            {
                throw new AnnouncerException("The given device configuration xml does not comply to the DeviceConfiguration XSD", ex);
            }

            // validate the range of values of more complex patterns
            if (config.dicomConfiguration == null)
            {
                throw new AnnouncerException("XML dicomConfiguration is missing");
            }

            // All problems are collected first, so a single exception lists every one. For
            // example, a 17-character applicationEntityTitle and an empty stationName give two
            // lines.
            var sb = new StringBuilder();
            if (string.IsNullOrEmpty(config.dicomConfiguration.applicationEntityTitle))
            {
                sb.AppendLine("dicomConfiguration.applicationEntityTitle is missing");
            }
            else if (config.dicomConfiguration.applicationEntityTitle.Length > 16)
            {
                sb.AppendLine("dicomConfiguration.applicationEntityTitle max length [16] exceeded");
            }

            if (string.IsNullOrEmpty(config.dicomConfiguration.stationName))
            {
                sb.AppendLine("dicomConfiguration.stationName is missing");
            }
            else if (config.dicomConfiguration.stationName.Length > 255)
            {
                sb.AppendLine("dicomConfiguration.stationName max length [255] exceeded");
            }

            if (config.dicomConfiguration.modality != null && config.dicomConfiguration.modality.Length > 255)
            {
                sb.AppendLine("dicomConfiguration.modality max length [255] exceeded");
            }

            if (config.dicomConfiguration.autoconfigUID != null && config.dicomConfiguration.autoconfigUID.Length > 255)
            {
                sb.AppendLine("dicomConfiguration.autoconfigUID max length [255] exceeded");
            }

            if (sb.Length > 0)
            {
                throw new AnnouncerException("Invalid XML: " + sb);
            }
        }

        private void WaitForReannouncementDelay()
        {
            // For example, with ReannounceDelay at 10 s and the last stop 3 s ago, this sleeps 7
            // s. At 9.97 s ago only 30 ms would remain, which is 50 ms or less, so there is no
            // sleep. A stop longer ago than the delay gives a negative value and no sleep either.
            if (this.announcementStopped != default(DateTime))
            {
                var timeSinceAnnouncementStopped = DateTime.Now - this.announcementStopped;
                var delay = this.ReannounceDelay - timeSinceAnnouncementStopped;
                if (delay.TotalMilliseconds > 50)
                {
                    this.logger.LogDebug("Reannouncement delay: " + delay);
                    Thread.Sleep(delay);
                }
            }
        }
    }
}
