/*
 * Record for one DNS-SD service. TryCreateService fills the browse fields and the derived full
 * name. Resolve results (host, port, TXT record, resolved flag) and the auto-configuration text
 * and URI are settable properties. TryCreateService returns null when the reply cannot form a full
 * name, so a ServiceInfo made through it always has a FullName.
 */
namespace Sylelin.GenericDevice.AutoConfiguration
{
    using System;
    using System.Collections.Generic;

    public class ServiceInfo : IServiceInfo
    {
        public string AutoConfiguration { get; set; }

        public Uri AutoConfigurationUri { get; set; }

        public string Domain { get; set; }

        public string FullName { get; set; }

        public string HostName { get; set; }

        public int InterfaceIndex { get; set; }

        public bool IsResolved { get; set; }

        public int Port { get; set; }

        public string RegType { get; set; }

        public string ServiceName { get; set; }

        public IDictionary<string, string> TxtRecord { get; set; }

        /// <summary>Returns null when no full name can be built from the browse reply.</summary>
        public static ServiceInfo TryCreateService(string serviceName, string regType, string domain, int interfaceIndex)
        {
            var fullName = TryCreateFullName(serviceName, regType, domain);
            if (fullName == null)
            {
                return null;
            }

            return new ServiceInfo { ServiceName = serviceName, RegType = regType, Domain = domain, InterfaceIndex = interfaceIndex, FullName = fullName };
        }

        /// <summary>The DNS-SD full name "name.regtype.domain." (e.g. "FORUM._czmforum._tcp.local."), or null.</summary>
        public static string TryCreateFullName(string serviceName, string regType, string domain)
        {
            // Service name and type are required; an empty or null domain is allowed and defaults
            // to local.
            if (string.IsNullOrEmpty(serviceName) || string.IsNullOrEmpty(regType))
            {
                return null;
            }

            // Dots at both ends of the type and the domain are trimmed, so exactly one dot
            // separates the parts. For example, ("Scanner", "._http._tcp.", "") gives
            // "Scanner._http._tcp.local.". The service name is used as it is.
            return serviceName + "." + regType.Trim('.') + "." + (string.IsNullOrEmpty(domain) ? "local" : domain.Trim('.')) + ".";
        }
    }
}
