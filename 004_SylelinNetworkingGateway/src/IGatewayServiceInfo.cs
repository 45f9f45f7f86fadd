/*
 * Read-only gateway description: compatibility key, version, name, AE title, gateway and
 * broadcast-response endpoints, and client-connection availability.
 */
using System.Net;

namespace Sylelin.Networking.Gateway
{
    public interface IGatewayServiceInfo
    {
        string CompatibilityKey { get; }
        string Version { get; }
        string Name { get; }
        string AETitle { get; }
        IPEndPoint GatewayEndPoint { get; }
        bool IsClientConnectionAvailable { get; }
        IPEndPoint BroadcastResponseEndPoint { get; }
    }

}
