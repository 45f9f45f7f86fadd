namespace Sylelin.Networking.Gateway
{
    /// <summary>
    /// Command names exchanged between gateway clients and the service. They are matched as exact
    /// strings, so renaming a value breaks compatibility with the other side.
    /// </summary>
    public class GatewayCommand
    {
        #region Common Command

        // No Command Available
        public const string NONE = "";

        // ECHO Command
        public const string ECHO = "ECHO";

        // LOG_MESSAGE
        public const string LOG_MESSAGE = "LOG_MESSAGE";

        #endregion

        #region Gateway Service Command

        // Get DICOM Gateway Configuration
        public const string GET_CONFIGURATION = "GET_CONFIGURATION";

        // Set DICOM Gateway Configuration
        public const string SET_CONFIGURATION = "SET_CONFIGURATION";

        // Run Verification
        public const string RUN_VERIFICATION = "RUN_VERIFICATION";

        // Get Service Information
        public const string GET_SERVICE_INFO = "GET_SERVICE_INFO";

        // Get Active Connections
        public const string GET_ACTIVE_CONNECTIONS = "GET_ACTIVE_CONNECTIONS";

        // Get Undocumented Settings
        public const string GET_UNDOCUMENTED_SETTINGS = "GET_UNDOCUMENTED_SETTINGS";

        // Set Undocumented Settings
        public const string SET_UNDOCUMENTED_SETTINGS = "SET_UNDOCUMENTED_SETTINGS";

        // Start transmitting identifying broadcast for Auto Configuration
        public const string ANNOUNCE_AUTOCONFIG = "ANNOUNCE_AUTOCONFIG";

        // Stop transmitting identifying broadcast for Auto Configuration
        public const string STOP_ANNOUNCE_AUTOCONFIG = "STOP_ANNOUNCE_AUTOCONFIG";
        #endregion
    }
}
