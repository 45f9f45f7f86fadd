/*
 * Routes trace output into the shared application logger as error entries, joining the text of a
 * Write call with the WriteLine that follows into one entry.
 */
using System.Diagnostics;

namespace SYLELIN.Utility.Logging
{
    public class Log4NetTraceSourceListener : TraceListener
    {
        private string _header = "";
        // Send messages to Log4Net category specified by log.

        public override void Write(string message)
        {
            _header = message;
        }

        public override void WriteLine(string message)
        {
            Logger.Log.Error(_header + message);
            _header = "";
        }
    }
}
