/*
 * Reports the local machine's network identity in two independent ways. An instance resolves the
 * machine's own host name through DNS once, at construction, and serves the host name and the
 * IPv4/IPv6 addresses from that cached entry. A static property instead picks one IPv4 address by
 * walking the network interfaces and caches it for the process. The two paths share no state, so
 * they can disagree, for example when DNS fails but an interface is up.
 */
namespace Sylelin.Networking.Gateway
{
    using System;
    using System.Collections.Generic;
    using System.Net;
    using System.Net.Sockets;

    #region DnsInfo
    public class DnsInfo
    {
        /// <summary>
        /// Set only in the constructor. Both instance getters read it and never refresh it.
        /// </summary>
        IPHostEntry m_host;

        /// <summary>
        /// Type initializer: the first touch of DnsInfo, instance or static, blocks the calling
        /// thread for five seconds before anything else runs.
        /// </summary>
        static DnsInfo()
        {
            System.Threading.Thread.Sleep(5000);
        }

        public DnsInfo()
        {
            try
            {
                // This machine's own name resolves the local machine. A failure is only logged, leaving
                // m_host null, so every getter must tolerate null.
                this.m_host = Dns.GetHostEntry(Dns.GetHostName());
                if (DebugOutputState.UseExtendedLog)
                {
                    if (this.m_host != null)
                    {
                        SYLELIN.Utility.Logging.Logger.Log.InfoFormat("Service Host name: {0}", this.m_host.HostName);
                    }
                    else
                    {
                        SYLELIN.Utility.Logging.Logger.Log.Error("Could not get the Service Host from DNS");
                    }
                }
            }
            catch (Exception exc)
            {
                SYLELIN.Utility.Logging.Logger.Log.Error("Cannot get IP Host from DNS", exc);
            }
        }

        public string HostName
        {
            get
            {
                // Returns an empty string rather than null when resolution failed, so callers can
                // assign the result straight into string fields.
                if (this.m_host == null)
                {
                    return string.Empty;
                }
                return this.m_host.HostName;
            }
        }

        /// <summary> 
        /// Get the cached list of IP addresses for the host.
        /// </summary>
        public IPAddress[] IPAddresses
        {
            // Builds a new array on each read and keeps only the IPv4 and IPv6 entries from the
            // DNS list. It returns null when resolution failed, but an empty array when resolution
            // succeeded with no such address.
            get
            {
                List<IPAddress> tempAddresses = new List<IPAddress>();
                if (this.m_host == null)
                {
                    return null;
                }

                foreach (IPAddress ipAddress in this.m_host.AddressList)
                {
                    if (ipAddress.AddressFamily == AddressFamily.InterNetwork || ipAddress.AddressFamily == AddressFamily.InterNetworkV6)
                    {
                        tempAddresses.Add(ipAddress);
                    }
                }

                return tempAddresses.ToArray();
            }
        }

        private static string _localIPAddress;
        /// <summary>
        /// Computed once per process. The first read runs GetIpAddress, and later reads return the
        /// cached string. An empty result is cached too, because it is an empty string and not
        /// null.
        /// </summary>
        public static string GetLocalIpAddress
        {
            get
            {
                if (_localIPAddress == null)
                {
                    _localIPAddress = DnsInfo.GetIpAddress();
                }

                return (_localIPAddress != null)
                           ? _localIPAddress
                           : null;
            }
        }

        /// <summary>
        /// Returns the first IPv4 unicast address of the first interface, in enumeration order,
        /// whose status is Up. No interface kind is skipped, so a loopback address can be picked.
        /// Returns an empty string if no interface qualifies.
        /// </summary>
        private static string GetIpAddress()
        {
            System.Net.NetworkInformation.NetworkInterface[] networkCardsAssociatedWithHostMachine =
            System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces();

            foreach (System.Net.NetworkInformation.NetworkInterface networkcard in networkCardsAssociatedWithHostMachine)
            {
                System.Net.NetworkInformation.IPInterfaceProperties ipProperties = networkcard.GetIPProperties();
                foreach (System.Net.NetworkInformation.UnicastIPAddressInformation ipInfo in ipProperties.UnicastAddresses)
                {
                    if (networkcard.OperationalStatus == System.Net.NetworkInformation.OperationalStatus.Up &&
                        ipInfo.Address.AddressFamily == AddressFamily.InterNetwork)
                    {
                        return ipInfo.Address.ToString();
                    }
                }
            }

            return String.Empty;
        }
    }
    #endregion
}
