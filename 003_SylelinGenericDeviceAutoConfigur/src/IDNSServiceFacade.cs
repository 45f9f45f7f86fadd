namespace Sylelin.GenericDevice.AutoConfiguration
{
    using Apple.DNSSD;

    /// <summary>The DNS-SD (Bonjour) calls the announcer makes.</summary>
    public interface IDNSServiceFacade
    {
        ServiceRef Register(ServiceFlags flags, int interfaceIndex, string name, string regType, string domain, string host, int port, byte[] txtRecord, DNSService.RegisterReply callback);

        ServiceRef Browse(ServiceFlags flags, int interfaceIndex, string regType, string domain, DNSService.BrowseReply callback);

        ServiceRef Resolve(ServiceFlags flags, int interfaceIndex, string name, string regType, string domain, DNSService.ResolveReply callback);

        /// <summary>Queries the A record (IPv4 address) of a host name.</summary>
        ServiceRef QueryRecord(ServiceFlags flags, int interfaceIndex, string fullName, DNSService.QueryRecordReply callback);
    }
}
