/*
 * Instance wrapper over the static DNSService calls of Apple's DNS-SD binding, so code can depend
 * on IDNSServiceFacade instead of the static API. Each method passes its arguments straight
 * through and returns the ServiceRef of the operation it started. Replies arrive later on the
 * callback that was passed in.
 */
namespace Sylelin.GenericDevice.AutoConfiguration
{
    using Apple.DNSSD;

    public class DNSServiceFacade : IDNSServiceFacade
    {
        private const int RRTypeA = 1;

        private const int RRClassIN = 1;

        public ServiceRef Register(ServiceFlags flags, int interfaceIndex, string name, string regType, string domain, string host, int port, byte[] txtRecord, DNSService.RegisterReply callback)
        {
            return DNSService.Register(flags, interfaceIndex, name, regType, domain, host, port, txtRecord, callback);
        }

        public ServiceRef Browse(ServiceFlags flags, int interfaceIndex, string regType, string domain, DNSService.BrowseReply callback)
        {
            return DNSService.Browse(flags, interfaceIndex, regType, domain, callback);
        }

        public ServiceRef Resolve(ServiceFlags flags, int interfaceIndex, string name, string regType, string domain, DNSService.ResolveReply callback)
        {
            return DNSService.Resolve(flags, interfaceIndex, name, regType, domain, callback);
        }

        public ServiceRef QueryRecord(ServiceFlags flags, int interfaceIndex, string fullName, DNSService.QueryRecordReply callback)
        {
            // Only address records are asked for: record type A (IPv4) in class IN. The callback
            // therefore receives the host addresses of fullName.
            return DNSService.QueryRecord(flags, interfaceIndex, fullName, RRTypeA, RRClassIN, callback);
        }
    }
}
