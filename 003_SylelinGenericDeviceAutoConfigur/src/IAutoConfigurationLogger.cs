/*
 * Logging sink for the auto-configuration code, with formatted debug, error and info calls and a
 * plain info message.
 */
namespace Sylelin.GenericDevice.AutoConfiguration
{
    public interface IAutoConfigurationLogger
    {
        void LogDebug(string format, params object[] args);

        void LogError(string format, params object[] args);

        void LogInfo(string format, params object[] args);

        void LogInfo(string message);
    }
}
