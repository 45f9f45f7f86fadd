namespace Sylelin.GenericDevice.AutoConfiguration
{
    using System;
    using System.Collections.Generic;
    using System.Xml.Linq;

    public interface IAutoConfigurationAnnouncer
    {
        TimeSpan ReannounceDelay { get; set; }

        /// <summary>Announces the device in the background; the REST host takes the first free port of fromPort..untilPort.</summary>
        void BeginAnnounce(string serviceName, string regType, int fromPort, int untilPort, Dictionary<string, string> txtRecord, XElement deviceConfiguration);

        void StopAnnouncement();

        void BeginBrowse(string regType);

        IList<IServiceInfo> GetResolvedServices();
    }
}
