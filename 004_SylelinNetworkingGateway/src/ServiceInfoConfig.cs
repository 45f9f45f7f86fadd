/*
 * Describes the configuration side of a gateway service: the base identity, whether NIM is
 * running, the host name and a list of addresses. One constructor gathers the addresses locally
 * from the loopback constants and DnsInfo. The other rebuilds everything from the delimited string
 * that GetAsString writes, in which six fixed fields are followed by one field per address.
 */
namespace Sylelin.Networking.Gateway
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;
    using System.Net.Sockets;
    using System.Text;

    public class ServiceInfoConfig : ServiceInfoBase
    {
        /// <summary>
        /// Never null: both constructors create it before any other use.
        /// </summary>
        List<string> _ipAddresses;

        public ServiceInfoConfig(ServiceInfoBase baseInfo, bool nimIsRunning, DnsInfo dnsInfo)
            : base(baseInfo)
        {
            // initialize the IP addreess list
            this._ipAddresses = new List<string>();

            // add the IPv4 Loopback address
            this._ipAddresses.Add(IPAddress.Loopback.ToString());
            // if IPv6 is used, add the IPv6 Loopback address
            if (Socket.OSSupportsIPv6)
            {
                this._ipAddresses.Add(IPAddress.IPv6Loopback.ToString());
            }

            // get the IP addresses from DnsInfo
            IPAddress[] ipAddresses = dnsInfo.IPAddresses;
            // A null list from DnsInfo, after a failed lookup, leaves only the loopback entries.
            if (ipAddresses != null)
            {
                foreach (IPAddress ip in ipAddresses)
                {
                    this._ipAddresses.Add(ip.ToString());
                }
            }

            this.IpHostName = dnsInfo.HostName;
            this.NimIsRunning = nimIsRunning;
        }

        public ServiceInfoConfig(string serializedAsString)
        {
            this._ipAddresses = new List<string>();

            string[] deserializedFields = serializedAsString.Split(CommonValues.GatewayStringFieldSeparators);

            // Fewer than six fields blanks the identity and sets NimIsRunning to false, and the
            // address list stays empty.
            if (deserializedFields.Length < 6)
            {
                this.CompatibilityKey = this.Version = this.Name = this.AETitle = this.IpHostName = string.Empty;
                this.NimIsRunning = false;
                return;
            }

            this.CompatibilityKey = deserializedFields[0];
            this.Version = deserializedFields[1];
            this.Name = deserializedFields[2];
            this.AETitle = deserializedFields[3];
            // bool.Parse accepts True or False in any case and throws FormatException otherwise,
            // so a malformed fifth field aborts construction.
            this.NimIsRunning = bool.Parse(deserializedFields[4]);
            this.IpHostName = deserializedFields[5];
            if (deserializedFields.Length > 6)
            {
                for (int ipListIndex = 6; ipListIndex < deserializedFields.Length; ipListIndex++)
                {
                    this._ipAddresses.Add(deserializedFields[ipListIndex]);
                }
            }
        }

        public bool NimIsRunning { get; set; }
        public string IpHostName { get; set; }

        public string[] IPAddresses
        {
            get
            {
                return this._ipAddresses.ToArray();
            }
            set
            {
                // Appends to the existing list instead of replacing it, and null is ignored.
                if (value != null)
                {
                    foreach (string address in value)
                    {
                        this._ipAddresses.Add(address);
                    }
                }
            }
        }

        public override string GetAsString()
        {
            // NimIsRunning prints as True or False, the form that bool.Parse reads back in the
            // string constructor.
            StringBuilder sbInfo = new StringBuilder(string.Format("{0}|{1}|{2}|{3}|{4}|{5}", 
                this.CompatibilityKey, this.Version, this.Name, this.AETitle, this.NimIsRunning, this.IpHostName));

            foreach (string address in this._ipAddresses)
            {
                sbInfo.Append('|');
                sbInfo.Append(address);
            }

            return sbInfo.ToString();
        }

        public override string ToString()
        {
            // Human-readable form for logs: one summary line, then one IPAddress line per address.
            StringBuilder sbInfo = new StringBuilder(string.Format("CompatibilityKey = {0}; Assembly Version = {1}; Service Name = {2}, " +
                "AETitle = {3}, NimIsRunning = {4}, Host Name = {5}", this.CompatibilityKey, this.Version, this.Name, this.AETitle, 
                this.NimIsRunning, this.IpHostName));

            foreach (string address in this._ipAddresses)
            {
                sbInfo.AppendLine();
                sbInfo.Append("IPAddress: ");
                sbInfo.Append(address);
            }

            return sbInfo.ToString();
        }
    }
}
