/*
 * Holds shared constants for ports, retry timing and version strings, plus the text field
 * separator and the common data folder used across the gateway.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;


namespace Sylelin.Networking.Gateway
{
    public class CommonValues
    {
        public const string GatewayServiceVersion = "DICOM Gateway Service 3.6";
        public const string COMPATIBILITY_KEY = "DICOM Gateway Service 3.6";
        public const int DNS_INIT_DELAY = 5000;
        public const int DEFAULT_GATEWAY_PORT = 51000;
        /// <summary>
        /// With DEFAULT_GATEWAY_PORT at 51000, this span reaches 51010, which equals
        /// MIN_CONFIGURATOR_PORT.
        /// </summary>
        public const int ACCEPTED_PORT_RANGE = 10;  // gateway may changes port by as much as this range
        public const int MIN_CONFIGURATOR_PORT = 51010; // Allowed port for TCP query by UsbNetworkInterfaceConfigurator
        public const int MAX_CONFIFGURATOR_PORT = 51020; // Allowed port for TCP query by UsbNetworkInterfaceConfigurator
        public const int DEFAULT_BROADCAST_PORT = 51000; // TCP broadcast listener
        public const string GATEWAY_TEST_FOLDER = "GatewayTest";
        
        /// <summary>
        /// Together with DELAY_BETWEEN_ATTEMPTS this allows 30 tries 10000 ms apart, roughly 300
        /// seconds of waiting in all.
        /// </summary>
        public const int NUMBER_OF_ATTEMPTS_TO_OPEN_SERVER_SOCKET = 30;
        public const int DELAY_BETWEEN_ATTEMPTS = 10000;// every 10 seconds
        public const string GatewayErrorCodeExceptionKey = "GatewayErrorCode";

        private static readonly char[] FIELD_SEPARATORS = {'|'};
        public static char[] GatewayStringFieldSeparators
        {
            // The same array instance is returned on every call, so changing one of its elements
            // changes the separator for every user.
            get { return FIELD_SEPARATORS; }
        }

        /// <summary>
        /// Recomputed on each read from the executing assembly's file version resource: the shared
        /// application-data folder joined with that resource's company and product names.
        /// </summary>
        public static string CommonDataPath
        {
            get
            {
                Assembly assem = Assembly.GetExecutingAssembly();
                FileVersionInfo fileVersion = FileVersionInfo.GetVersionInfo(assem.Location);
                string rootPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                return Path.Combine(rootPath, fileVersion.CompanyName, fileVersion.ProductName);
            }
        }
    }
}
