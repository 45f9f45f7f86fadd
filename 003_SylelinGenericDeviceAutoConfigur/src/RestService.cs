namespace Sylelin.GenericDevice.AutoConfiguration
{
    using System.Xml.Linq;

    /// <summary>The REST service of the announced device: GET /Device/AutoConfig/DeviceConfiguration returns the device configuration XML.</summary>
    public static class RestService
    {
        public const string DeviceConfigurationPath = "/Device/AutoConfig/DeviceConfiguration";

        public static XElement DeviceConfigurationXml { get; set; }

        public static IAutoConfigurationLogger Logger { get; set; }

        /// <summary>Returns the XML for a GET of the path, or null for any other path.</summary>
        public static string Get(string path)
        {
            if (path.TrimEnd('/') != DeviceConfigurationPath)
            {
                return null;
            }

            var xml = DeviceConfigurationXml;
            if (Logger != null)
            {
                Logger.LogDebug("REST service: device configuration requested");
            }

            return xml == null ? null : xml.ToString();
        }
    }
}
