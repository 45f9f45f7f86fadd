/*
 * Contract for announcing a station by name, AE title and port, listing discovered services, and
 * setting two delays.
 */
using Sylelin.GenericDevice.AutoConfiguration;
using System.Collections.Generic;

namespace Sylelin.Networking.Gateway
{
    public interface IDiscoverForum
    {
        void Announce(string stationName, string aeTitle, string port);
        IList<IServiceInfo> GetForumInfo { get; }
        int BrowseDelay { get; set; }
        int ResolvedServicesDelay { get; set; }
    }
}
