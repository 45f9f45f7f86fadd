/*
 * Static wrappers that tag each message with a power-meter severity prefix and send it to
 * Tracer.traceln. The exception overloads append only ex.Message, so stack traces and inner
 * exceptions are not written.
 */
namespace SYLELIN.SDOCT.Calibration.PowerMeter
{
    using System;
    using SYLELIN.SDOCT.Calibration.CommonUtils;

    public class Logger
    {
        public class Log
        {
            public static void Info(string message)
            {
                Tracer.traceln("Power Meter Info: " + message);
            }
            public static void Error(string message)
            {
                Tracer.traceln("Power Meter Error: " + message);
            }
            /// <summary>
            /// ex must not be null, because its Message is read directly.
            /// </summary>
            public static void Error(string message, Exception ex)
            {
                Tracer.traceln("Power Meter Error: " + message + " ,Exception: " + ex.Message);
            }
            public static void Warn(string message)
            {
                Tracer.traceln("Power Meter Warning: " + message);
            }
            public static void Warn(string message, Exception ex)
            {
                Tracer.traceln("Power Meter Warning: " + message + " ,Exception: " + ex.Message);
            }
        }
    }
}
