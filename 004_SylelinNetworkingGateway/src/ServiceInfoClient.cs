/*
 * Extends the service identity with the endpoint a client uses to reach the gateway. The endpoint
 * is stored as strings and serialized as two extra delimited fields after the base four.
 * GatewayEndPoint parses those strings back into an IPEndPoint on every read.
 */
namespace Sylelin.Networking.Gateway
{
    using System;
    using System.Net;

    public class ServiceInfoClient : ServiceInfoBase, IGatewayServiceInfo
    {
        public ServiceInfoClient(ServiceInfoBase basicInfo, IPEndPoint endPoint)
            : base(basicInfo)
        {
            // A null endpoint leaves both strings empty, so IsClientConnectionAvailable later
            // reports false.
            if (endPoint != null)
            {
                this.GatewayPort = endPoint.Port.ToString();
                this.GatewayIpAddress = endPoint.Address.ToString();
            }
            else
            {
                this.GatewayPort = this.GatewayIpAddress = string.Empty;
            }
        }

        public ServiceInfoClient(string serializedAsString)
        {
            string[] deserializedFields = serializedAsString.Split(CommonValues.GatewayStringFieldSeparators);

            // Fewer than six fields blanks everything, so a four-field ServiceInfoBase string is
            // not accepted here.
            if (deserializedFields.Length < 6)
            {
                this.CompatibilityKey = this.Version = this.Name = this.AETitle = this.GatewayIpAddress = this.GatewayPort = string.Empty;
                return;
            }

            this.CompatibilityKey = deserializedFields[0];
            this.Version = deserializedFields[1];
            this.Name = deserializedFields[2];
            this.AETitle = deserializedFields[3];
            this.GatewayIpAddress = deserializedFields[4];
            this.GatewayPort = deserializedFields[5];
        }

        public string GatewayPort
        {
            get;
            set;
        }

        public string GatewayIpAddress
        { 
            get; 
            set;
        }

        public override string GetAsString()
        {
            return string.Format("{0}|{1}|{2}|{3}|{4}|{5}", this.CompatibilityKey, this.Version, this.Name, this.AETitle, this.GatewayIpAddress, this.GatewayPort);
        }
        
        public IPEndPoint GatewayEndPoint
        {
            get
            {
                IPAddress ipAddress = null;
                int port = -1;
                    
                if (!IPAddress.TryParse(this.GatewayIpAddress, out ipAddress))
                {
                    // this address signals a Gateway error that is not in the set IPv4 or IPv6
                    ipAddress = IPAddress.None;
                }
                // A non-numeric port becomes 0, but a number outside 0 to 65535 makes the
                // IPEndPoint constructor throw ArgumentOutOfRangeException.
                if (!int.TryParse(this.GatewayPort, out port))
                {
                    port = 0;
                }
                return new IPEndPoint(ipAddress, port);
            }
        }

        /// <summary>
        /// Convenience method to assess if the data provided indicates the corresponding Gateway service is available for a client socket connection.
        /// </summary>
        public bool IsClientConnectionAvailable
        {
            // Checks the address only, so a port of 0 still counts as available.
            get { return this.GatewayEndPoint.Address != IPAddress.None; }
        }

        /// <summary>
        /// Not written by GetAsString, so it is lost in a serialize-and-parse round trip.
        /// </summary>
        public IPEndPoint BroadcastResponseEndPoint { get; set; }
    }
}
