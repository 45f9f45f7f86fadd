namespace Sylelin.GenericDevice.AutoConfiguration
{
    using System;
    using System.Collections.Generic;

    /// <summary>A DNS-SD service found by a browse; once resolved it holds its downloaded autoconfiguration.</summary>
    public interface IServiceInfo
    {
        string AutoConfiguration { get; }

        Uri AutoConfigurationUri { get; }

        string Domain { get; }

        string FullName { get; }

        string HostName { get; }

        int InterfaceIndex { get; }

        bool IsResolved { get; }

        int Port { get; }

        string RegType { get; }

        string ServiceName { get; }

        IDictionary<string, string> TxtRecord { get; }
    }
}
