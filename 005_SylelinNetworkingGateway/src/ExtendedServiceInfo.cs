/*
 * Pairs an auto-configuration service record with a configurator port and formats both for
 * display. Both values can be replaced after construction, and neither is checked.
 */
using Sylelin.GenericDevice.AutoConfiguration;

namespace Sylelin.Networking.Gateway
{
    public class ExtendedServiceInfo
    {
        private ServiceInfoConfig _serviceInfo;
        /// <summary>
        /// Stored as given, with no range check.
        /// </summary>
        private int _configuratorPort;

        public ExtendedServiceInfo(ServiceInfoConfig serviceInfo, int port)
        {
            _serviceInfo      = serviceInfo;
            _configuratorPort = port;
        }

        public int ConfiguratorPort
        {
            get
            {
                return _configuratorPort;
            }

            set
            {
                _configuratorPort = value;
            }
        }

        public ServiceInfoConfig ServiceInfo
        {
            get
            {
                return _serviceInfo;
            }

            set
            {
                _serviceInfo = value;
            }
        }

        /// <summary>
        /// Reads Name and AETitle from ServiceInfo, so a null ServiceInfo throws
        /// NullReferenceException here.
        /// </summary>
        public override string ToString()
        {
            return
                string.Format(
                    "Service: {0};  AE Titile: {1};  Configurator Port: {2}",
                    ServiceInfo.Name,
                    ServiceInfo.AETitle,
                    ConfiguratorPort);
        }
    }
}
