namespace SYLELIN.SDOCT.Calibration.CommonUtils
{
    using System.Diagnostics;

    /// <summary>
    /// Trace output shared by the calibration tools: one line per message on the trace listeners.
    /// </summary>
    public static class Tracer
    {
        public static void traceln(string message)
        {
            Trace.WriteLine(message);
        }
    }
}
