/*
 * Obtains a temporary AE title and port for the gateway from a remote server over HTTP, and
 * decides from a registry value whether that temporary mode applies. IsTempAETMode reads the
 * registry once and caches the answer. GetTempAET sends one GET request naming this machine and
 * pulls the two values out of the reply by plain string matching, not by a JSON parser.
 */
namespace Sylelin.Networking.Gateway
{
    using System;
    using System.Net;
    using System.Windows.Forms;

    public static class FORUMAETitleProvider
    {
        /// <summary>
        /// Tri-state cache: null until the first read of IsTempAETMode, then fixed for the rest of
        /// the process.
        /// </summary>
        private static bool? _allowToCreateTempAET = null;
        public static bool IsTempAETMode
        {
            get
            {
                if (_allowToCreateTempAET == null)
                {
                    string cirrusMode = null;
                    try
                    {
                        Microsoft.Win32.RegistryKey rk = null;
                        // The 64-bit registry view is opened explicitly, so the same key is read
                        // whether the process is 32-bit or 64-bit.
                        rk = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, Microsoft.Win32.RegistryView.Registry64);
                        rk = rk.OpenSubKey(@"SOFTWARE\Carl Zenlelio Dranovel\Cirrus");
                        if (rk != null)
                            cirrusMode = rk.GetValue("Mode") as string;
                        // Only the exact, case-sensitive value "Review" enables temp mode. A
                        // missing key or value, any other text, or any exception leaves it false.
                        if (cirrusMode != null && cirrusMode == "Review")
                            _allowToCreateTempAET = true;
                        else
                            _allowToCreateTempAET = false;
                    }
                    catch
                    {
                        _allowToCreateTempAET = false;
                    }
                }

                return _allowToCreateTempAET ?? false;
            }
        }

        /// <summary>
        /// The out values default to an empty title and port 0, and true is returned only when both
        /// values are found and the port converts. newAET is assigned before the port is converted,
        /// so a non-numeric port returns false with newAET already filled.
        /// </summary>
        public static bool GetTempAET(string serverName, int serverPort, out string newAET, out int newPort)
        {
            bool RetVal = true;
            newAET = "";
            newPort = 0;

            try
            {
                string url = string.Format("http://{0}:{1}/plugin/v1_1/dicomConfiguration", serverName, serverPort);
                string response;

                using (var client = new WebClient())
                {
                    // Sends the local host name, not an IP address, in the pluginIPAdress query
                    // parameter.
                    client.QueryString.Add("pluginIPAdress", Dns.GetHostName());

                    response = client.DownloadString(url);
                }

                if (string.IsNullOrEmpty(response))
                    return false;
                
                var tempAeTitle = GetConfigValue(response, "pluginAETitle");
                var tempPort = GetConfigValue(response, "pluginPort");
                
                if (string.IsNullOrEmpty(tempAeTitle) || string.IsNullOrEmpty(tempPort))
                    return false;

                newAET = tempAeTitle;
                newPort = Convert.ToInt32(tempPort);
            }
            catch (WebException Exception)
            {
                // A connection failure is logged with a different message from other web errors,
                // such as an HTTP error status.
                if (Exception.Status == WebExceptionStatus.ConnectFailure)
                    SYLELIN.Utility.Logging.Logger.Log.Error("Unable to connect to FORUM Server", Exception);
                else
                    SYLELIN.Utility.Logging.Logger.Log.Error("DICOM Gateway is not configured to communicate to FORUM Server.", Exception);
                RetVal = false;
            }
            catch (Exception Exception)
            {
                SYLELIN.Utility.Logging.Logger.Log.Error("Error trying to connect to forum Server", Exception);
                RetVal = false;
            }

            return RetVal;
        }
        
        /// <summary>
        /// Cuts from the key to the next comma, or to the end of the text, then strips the key,
        /// quotes, colons and closing braces. For {"pluginAETitle":"GW1","pluginPort":"104"} and
        /// the key pluginPort, the slice is pluginPort":"104"}, which reduces to 104. A key found
        /// at index 0 counts as absent, and a value containing a comma or colon is cut short or
        /// altered.
        /// </summary>
        private static string GetConfigValue(String inputString, String searchString)
        {
            int tempIndex = inputString.IndexOf(searchString);

            if (tempIndex > 0)
            {

                int endIndex = inputString.IndexOf(',', tempIndex);
                if (endIndex < 0)
                {
                    endIndex = inputString.Length;
                }

                if (endIndex > 0 && endIndex - tempIndex > 0)
                {
                    inputString = inputString.Substring(tempIndex, endIndex - tempIndex);

                    String TempResponse = inputString.Replace(searchString, "");
                    TempResponse = TempResponse.Replace("\"", "");
                    TempResponse = TempResponse.Replace(":", "");
                    TempResponse = TempResponse.Replace("}", "");

                    return TempResponse;
                }
            }

            return String.Empty;
        }

    }
}
