using System;
using System.Diagnostics;

namespace SYLELIN.SDOCT.CorecoTracking
{
    /// <summary>
    /// The high resolution performance counter, read through the framework's Stopwatch so that it runs on every platform.
    /// </summary>
    internal static class NativeMethods
    {
        internal static bool QueryPerformanceCounter(out Int64 lpPerformanceCount)
        {
            lpPerformanceCount = Stopwatch.GetTimestamp();
            return true;
        }

        internal static bool QueryPerformanceFrequency(out Int64 lpFrequency)
        {
            lpFrequency = Stopwatch.Frequency;
            return true;
        }
    }
}
