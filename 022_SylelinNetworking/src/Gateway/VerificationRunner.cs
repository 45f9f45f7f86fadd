using System;
using SYLELIN.Utility.Logging;
using Sylelin.Networking.DicomConfiguration.Core;

namespace Sylelin.Networking.Gateway
{
    /// <summary>
    /// Provides means to perform verification
    /// </summary>
    public static class VerificationRunner
    {
        /// <summary>
        /// Performs verification via ConfiguratorClientCommunicator's message exchange. 
        /// The underlying ConfiguratorClientCommunicator's StartTransaction method should be called
        /// before this method and FinishTransaction after this method.
        /// <paramref name="comm"/>Communicator that should be used to perform the command.
        /// <paramref name="timeout"/>Timeout for the operation in milliseconds.
        /// </summary>
        public static IVerificationResponse Execute(ConfiguratorClientCommunicator comm, int timeout)
        {
            const string command = "RUN_VERIFICATION";
            // Sent as the command payload; the same variable receives the reply through ref.
            const string dataIn = "DICOM Gateway Service 3.6";

            string dataOut = dataIn;
            byte[][] dataBytes = null;
            // dataOut is replaced by the gateway's XML reply when the call returns.
            string status = comm.PerformCommand(command, ref dataOut, ref dataBytes, timeout);

			// Status "0" with an empty reply is still treated as a failure.
			if ((status == "0") && (dataOut.Length > 0))
            {
                VerificationResponseImpl xmlVerifResponse = ParseVerification(dataOut);
                // ParseVerification returns null on a parse error, so the wrapper may hold null
                // and report status "-2003" with no providers.
                return new VerificationResponse(xmlVerifResponse);
            }
            else
            {
                var e = new Exception("Verification failed.");
                // The gateway status is attached so callers can tell failure causes apart from the
                // message alone.
                e.Data["GatewayErrorCode"] = status;
                throw e;
            }

        }

        /// <summary>
        /// Parses the Verification response received from SIO services.
        /// </summary>
        /// <param name="xmlVerifResponse">Response in xml format.</param>
        /// <returns>Parsed Verification response.</returns>
        private static VerificationResponseImpl ParseVerification(string xmlVerifResponse)
        {
            try
            {
                return new VerificationResponseImpl(xmlVerifResponse);
            }
            catch (Exception ex)
            {
                // Parse errors are logged and swallowed so a malformed reply yields an empty
                // result instead of an exception.
                Logger.Log.Error("Cannot Parse Verification Response.", ex);
                return null; 
            }
        }        
    }
}
