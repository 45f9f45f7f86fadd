using System;
using System.Diagnostics;
using System.Globalization;

namespace SYLELIN.OctEngine.Wcf.Utility
{
    /// <summary>
    /// The one place where the service host and its clients report what they do: general status and
    /// exceptions go to the trace listeners (the host's configuration sends them to the console), debug
    /// timing data only when debug logging is switched on, and status reports to the StatusManager logs.
    /// </summary>
    public static class ApplicationStatus
    {
        private static volatile bool _isDebugLoggingEnabled;

        public static void ReportGeneralStatus(string message)
        {
            Trace.WriteLine(DateTime.Now.ToString("HH:mm:ss.fff", CultureInfo.InvariantCulture) + " " + message);
        }

        public static void ReportException(Exception exception, string context)
        {
            ReportGeneralStatus("Exception in " + context + ": " + exception);
        }

        /// <summary>
        /// Switches debug data on when the registry value HKLM\Software\company\application\valueName is not zero.
        /// </summary>
        public static void EnableDebugLogging(string companyName, string applicationName, string valueName)
        {
            try
            {
                _isDebugLoggingEnabled = Helpers.ReadRegistryValue(companyName, applicationName, valueName, 0) != 0;
            }
            catch (Exception)
            {
                _isDebugLoggingEnabled = false;
            }
        }

        public static void ReportDebugData(string category, string subCategory, string name, double milliseconds)
        {
            ReportDebugData(category, subCategory, name, milliseconds, null);
        }

        public static void ReportDebugData(string category, string subCategory, string name, double milliseconds, object value)
        {
            ReportDebugData("", category, subCategory, name, milliseconds, value);
        }

        public static void ReportDebugData(string detail, string category, string subCategory, string name, double milliseconds, object value)
        {
            if (!_isDebugLoggingEnabled)
            {
                return;
            }
            ReportGeneralStatus(category + "|" + subCategory + "|" + name + "|" + milliseconds.ToString(CultureInfo.InvariantCulture) + " ms|" + value + "|" + detail);
        }

        public static StatusReport OpenStatusReport(string logName)
        {
            return StatusManager.Instance.OpenStatusReport(logName);
        }
    }
}
