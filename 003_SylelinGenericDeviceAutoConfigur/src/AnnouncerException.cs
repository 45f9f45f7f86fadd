/*
 * Exception for failures of the auto-configuration announcer. RestServiceHost.Create throws it
 * when no port in its range opens, and wraps the last start error.
 */
namespace Sylelin.GenericDevice.AutoConfiguration
{
    using System;

    public class AnnouncerException : Exception
    {
        public AnnouncerException(string message)
            : base(message)
        {
        }

        public AnnouncerException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
