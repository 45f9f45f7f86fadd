using System;

namespace System.Diagnostics
{
    /// <summary>
    /// Utility class for recording the execution time. 
    /// Instantiate at the beginning of a code block to measure, and call Dispose when done.
    /// </summary>
    public class ExecutionTimer : IDisposable
    {
        DateTime Start;
        string Text;
        public ExecutionTimer(string text)
        {
            // DateTime.Now has coarse resolution, so short blocks may report 0 or a step value.
            Start = DateTime.Now;
            Text = text;
        }

        public void Dispose()
        {
            
            // Elapsed milliseconds with four decimals, followed by the label, e.g. "12.5000 load".
            Trace.WriteLine(String.Format("{0:F4} {1}", 
                (DateTime.Now-Start).TotalMilliseconds, Text));
        }

    }
}
