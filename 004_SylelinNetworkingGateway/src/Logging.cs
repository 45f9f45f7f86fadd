/*
 * Adapts the auto-configuration logger interface to the shared SYLELIN logger, formatting each
 * message before handing it over.
 */
namespace Sylelin.Networking.Gateway
{
    #region AutoConfigurationLogger
    /// <summary>
    /// This class is an implementation of AutoConfigurationLogger that uses the 
    /// logging capabilities of SYLELIN.Utility
    /// </summary>
    public class Logging : Sylelin.GenericDevice.AutoConfiguration.IAutoConfigurationLogger
    {
        public void LogDebug(string format, params object[] args)
        {
            // string.Format throws FormatException when the format names placeholders that args
            // does not cover.
            string message = string.Format(format, args);
            SYLELIN.Utility.Logging.Logger.Log.Debug(message);
        }

        public void LogError(string format, params object[] args)
        {
            string message = string.Format(format, args);
            SYLELIN.Utility.Logging.Logger.Log.Error(message);
        }

        public void LogInfo(string format, params object[] args)
        {
            string message = string.Format(format, args);
            SYLELIN.Utility.Logging.Logger.Log.Info(message);
        }

        /// <summary>
        /// Passes the text through unformatted, so braces in the message need no escaping. A call
        /// with only a string binds to this overload.
        /// </summary>
        public void LogInfo(string message)
        {
            SYLELIN.Utility.Logging.Logger.Log.Info(message);
        }
    }
    #endregion
}
