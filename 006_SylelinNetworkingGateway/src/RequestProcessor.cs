/*
 * Dispatches one gateway request by its command string and always answers with a GatewayResponse:
 * STATUS_OK with data, or an error code with a response header. A request without a command is
 * forwarded to the NIM, but only while the FIM server runs. The other commands read or change the
 * repository, the undocumented settings, the user log or the auto-configuration announcement. An
 * exception from any command is logged and returned as COMMAND_FAILED, so ProcessRequest does not
 * pass it on.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Xml;
using LUCSharp;
using SYLELIN.Utility.Logging;

namespace Sylelin.Networking.Gateway
{
    /// <summary>
    /// Answers the requests of one connection. The gateway commands (GatewayCommand) are served
    /// here; a request without a command (GatewayCommand.NONE) is a FIM request and goes to the
    /// NIM. The response command carries a GatewayErrorCode; null would close the connection.
    /// </summary>
    internal class RequestProcessor
    {
        // SYLELIN-XML request that makes the NIM verify its configured DICOM partners.
        private const string VERIFICATION_REQUEST =
            "<msg:SYLELIN-XML xmlns:msg=\"http://www.dranovel.zenlelio.com/sylelin-xml/Message\">" +
            "<msg:Header><msg:sylelin_xml_version>1.0</msg:sylelin_xml_version></msg:Header>" +
            "<msg:Request><msg:Command><msg:sylelin_command>VERIFICATION</msg:sylelin_command>" +
            "<msg:message_id>1</msg:message_id></msg:Command></msg:Request></msg:SYLELIN-XML>";

        public GatewayResponse ProcessRequest(string command, string xml, byte[][] binary)
        {
            try
            {
                // The repository is fetched for every request, including commands that do not use
                // it, so a failure here also ends as COMMAND_FAILED.
                GatewayRepository repository = GatewayRepositoryDeputy.Rep;
                switch (command)
                {
                    case GatewayCommand.NONE:
                        // Forwarding is refused while the FIM server is stopped, whatever the
                        // state of the NIM.
                        if (!FimServer.IsRunning)
                        {
                            return Error(GatewayErrorCode.FIM_SERVER_STOPPED, "The FIM server is stopped.");
                        }
                        return ExecuteOnNim(xml, binary);
                    case GatewayCommand.ECHO:
                        // Echo sends the request's XML and binary parts back unchanged.
                        return new GatewayResponse(GatewayErrorCode.STATUS_OK, xml, binary);
                    case GatewayCommand.LOG_MESSAGE:
                        LogcommandLogger.LogUserMessage(xml);
                        return Ok(null);
                    case GatewayCommand.GET_SERVICE_INFO:
                        return Ok(GatewayService.GetServiceInfoConfig().GetAsString());
                    case GatewayCommand.GET_CONFIGURATION:
                        return Ok(repository.XmlContent);
                    case GatewayCommand.SET_CONFIGURATION:
                        return SetConfiguration(repository, xml);
                    case GatewayCommand.RUN_VERIFICATION:
                        // Verification runs only when the XML payload equals the compatibility
                        // key. Any other payload gets INVALID_GATEWAY_VERSION, with the received
                        // payload in the message.
                        if (xml != CommonValues.COMPATIBILITY_KEY)
                        {
                            return Error(GatewayErrorCode.INVALID_GATEWAY_VERSION, "Verification requested for " + xml);
                        }
                        // The fixed VERIFICATION request, with no binary parts, goes through the
                        // same NIM path as forwarded requests.
                        return ExecuteOnNim(VERIFICATION_REQUEST, null);
                    case GatewayCommand.GET_ACTIVE_CONNECTIONS:
                        // Connections are joined with '|'. With no connections the data is an
                        // empty string.
                        return Ok(string.Join("|", FimServer.GetActiveConnections().Select(c => c.ToString())));
                    case GatewayCommand.GET_UNDOCUMENTED_SETTINGS:
                        return Ok(UndocumentedSettings.GetAsString());
                    case GatewayCommand.SET_UNDOCUMENTED_SETTINGS:
                        UndocumentedSettings.SetFromString(xml);
                        return Ok(null);
                    case GatewayCommand.ANNOUNCE_AUTOCONFIG:
                        // Announces the local NIM's AE title and port as they stand in the
                        // repository at this moment.
                        GatewayService.AnnounceAutoConfig(repository.LocalNimAE, repository.LocalNimPort);
                        return Ok(null);
                    case GatewayCommand.STOP_ANNOUNCE_AUTOCONFIG:
                        GatewayService.StopAnnounce();
                        return Ok(null);
                    default:
                        return Error(GatewayErrorCode.UNSUPPORTED_COMMAND, "Unsupported command: " + command);
                }
            }
            catch (Exception ex)
            {
                Logger.Log.Error("Command failed: " + command, ex);
                // The exception message becomes the error comment the client receives.
                return Error(GatewayErrorCode.COMMAND_FAILED, ex.Message);
            }
        }

        private static GatewayResponse Ok(string data)
        {
            // Success carrying text data only. Null data is used for commands that return nothing.
            return new GatewayResponse(GatewayErrorCode.STATUS_OK, data, null);
        }

        /// <summary>
        /// The error travels as the status code plus a response header whose error comment says why.
        /// </summary>
        private static GatewayResponse Error(string code, string message)
        {
            // Every error is logged here, so callers of Error do not log it again.
            Logger.Log.ErrorFormat("Gateway error {0}: {1}", code, message);
            GatewayGeneralResponse header = new GatewayGeneralResponse();
            header.Status = code;
            header.ErrorComment = message;
            // The response carries the code, the header XML and the message; the header's Status
            // repeats the code.
            return new GatewayResponse(code, header.SylelinXmlData, null, -1, message);
        }

        private static GatewayResponse ExecuteOnNim(string xml, byte[][] binary)
        {
            // Checked first, so a stopped NIM gives NIM_INIT_FAILURE instead of a call to Execute.
            if (!NimWorker.NimIsRunning)
            {
                return Error(GatewayErrorCode.NIM_INIT_FAILURE, "The NIM is not running.");
            }
            NIMResponse nimResponse = NimWorker.Execute(new NimRequest(xml, binary));
            // Any nonzero NIM error code becomes NIM_EXECUTE_FAILURE with the NIM's message. Zero
            // passes the whole NIMResponse back.
            if (nimResponse.ErrorCode != 0)
            {
                return Error(GatewayErrorCode.NIM_EXECUTE_FAILURE, nimResponse.ErrorMessage);
            }
            return new GatewayResponse(GatewayErrorCode.STATUS_OK, nimResponse);
        }

        /// <summary>
        /// Stores the configuration, rebuilds the NIM working configuration and restarts the NIM
        /// (with the FIM server when its address or port changed) so that the new values apply.
        /// </summary>
        private static GatewayResponse SetConfiguration(GatewayRepository repository, string xml)
        {
            // LoadXml throws on malformed input; ProcessRequest turns that into COMMAND_FAILED
            // before anything in the repository changes.
            new XmlDocument().LoadXml(xml); // a malformed document must not replace the repository
            // The FIM endpoint is captured before the new XML is applied, so that afterwards the
            // code can tell whether the address or the port changed.
            string fimEndPoint = repository.GatewayLocalIP + ":" + repository.GatewayClientPort;
            repository.XmlContent = xml;
            // CreateWorkingConfig runs only after Save succeeds. Either one returning false gives
            // COMMAND_FAILED.
            if (!repository.Save() || !repository.CreateWorkingConfig())
            {
                return Error(GatewayErrorCode.COMMAND_FAILED, "Cannot save the configuration.");
            }
            // When the endpoint is the same, only the NIM is restarted.
            if (fimEndPoint == repository.GatewayLocalIP + ":" + repository.GatewayClientPort)
            {
                NimWorker.RestartNim();
                return Ok(null);
            }
            // When the endpoint changed, the FIM server is stopped and polled every 50 ms for up
            // to 5 seconds before Start. After 5 seconds Start is called even if the server still
            // reports running.
            FimServer.Stop();
            Stopwatch wait = Stopwatch.StartNew();
            while (FimServer.IsRunning && wait.ElapsedMilliseconds < 5000)
            {
                Thread.Sleep(50);
            }
            FimServer.Start();
            return Ok(null);
        }
    }
}
