namespace Sylelin.Networking.Gateway
{
    /// <summary>
    /// Status codes carried as strings in response messages. Negative values in -1xxx are
    /// client-to-service failures, -2xxx are raised by the service, and "0" means success.
    /// </summary>
    public class GatewayErrorCode
    {

        // Status DICOM_SUCCESS
        public const string STATUS_OK = "0";

        #region Client to Service Error

        // Gateway Timeout Error
        public const string GATEWAY_TIMEOUT_ERROR = "-1001";

        // Communication transaction has failed
        public const string COMMUNICATION_TRANSACTION_FAILED = "-1002";

        // Cannot connect to the gateway service
        public const string CANNOT_CONNECT_TO_SERVICE = "-1003";

        #endregion

        #region Gateway Service Error

        // failed to execute the command or else it is not processed at all.
        public const string COMMAND_FAILED = "-2000";

        // Unsupported command
        public const string UNSUPPORTED_COMMAND = "-2001";

        // NIM initialize error.
        public const string NIM_INIT_FAILURE = "-2002";

        // Service uses this code when no error code has been assigned.
        public const string ERROR_CODE_NOT_SET = "-2003";

        // Gateway service version does not match the gateway client's version.
        public const string INVALID_GATEWAY_VERSION = "-2004";

        // NIM execute error
        public const string NIM_EXECUTE_FAILURE = "-2005";

        // FIM server stopped
        public const string FIM_SERVER_STOPPED = "-2006";

        #endregion
    }
}
