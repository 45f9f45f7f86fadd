using System;
using System.Diagnostics;

// Logger and LogEntryType sit in SYLELIN.OctEngine so that the engine (SYLELIN.OctEngine.Core.*) and the connection
// manager (SYLELIN.OctEngine.ConnectionManager) find them as members of an enclosing namespace, while code outside
// SYLELIN.OctEngine that imports SYLELIN.OctEngine.Core together with SYLELIN.Utility.Logging keeps that Logger.
namespace SYLELIN.OctEngine
{
    public enum LogEntryType { Info, Warning, Critical }

    /// <summary>The engine's log: entries go to the trace listeners as "time type source.method: message".</summary>
    public static class Logger
    {
        public static void Log(object source, LogEntryType entryType, string method, string message)
        {
            string name = source == null ? "" : source as string ?? source.GetType().Name;
            Trace.WriteLine(DateTime.Now.ToString("HH:mm:ss.fff") + " " + entryType + " " + name + "." + method + ": " + message);
        }
    }

}

namespace SYLELIN.OctEngine.Core
{
    /// <summary>Tracing of the engine's steps, filtered by Level.</summary>
    public static class OctTracing
    {
        static OctTracing() { Level = TraceLevel.Warning; }

        public static TraceLevel Level { get; set; }

        public static void WriteLine(TraceLevel level, string message)
        {
            if (level <= Level && level != TraceLevel.Off) Trace.WriteLine("OCT " + level + ": " + message);
        }
    }
}
