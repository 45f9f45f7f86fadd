/*
 * Measures elapsed time with the performance counter. Construction records a start count and the
 * counter frequency, and Start resets the start count. Each Get call converts the ticks since then
 * into seconds, milliseconds or microseconds.
 */
using System;

namespace SYLELIN.SDOCT.CorecoTracking
{
    internal class HiResStopWatch
    {
        private Int64 mStartCount;
        private Int64 mSystemFrequency;

        internal HiResStopWatch()
        {
            Start();
            NativeMethods.QueryPerformanceFrequency(out mSystemFrequency);

        }
        internal void Start()
        {
            NativeMethods.QueryPerformanceCounter(out mStartCount);
        }
        internal double GetTime()
        {
            Int64 StopCount;
            NativeMethods.QueryPerformanceCounter(out StopCount);
            // Ticks divided by ticks per second gives seconds; for example, 5000 ticks at 10000
            // per second gives 0.5.
            return (double)(StopCount - mStartCount) / (double)mSystemFrequency;

        }
        internal double GetTimeMS()
        {
            return (GetTime() * 1000);
        }
        internal double GetTimeUS()
        {
            return (GetTimeMS() * 1000);
        }


    }
}
