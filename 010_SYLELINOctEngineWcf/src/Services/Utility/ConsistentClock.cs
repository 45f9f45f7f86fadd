using System;
using System.Diagnostics;

namespace SYLELIN.OctEngine.Wcf.Services.Utility
{
    /// <summary>Singleton consistent clock class (all threads have the same sense of time).</summary>
    public sealed class ConsistentClock
    {
        /// <summary>Start time.</summary>
        private static DateTime _startTime;
        /// <summary>Stop watch object.</summary>
        private static volatile Stopwatch _stopWatch;
        /// <summary>Initialization lock.</summary>
        private static readonly object _initLock = new object();
        /// <summary>Adjustment.</summary>
        private static Int64 _adjustment;

        /// <summary>Private constructor.</summary>
        private ConsistentClock()
        {
        }

        /// <summary>Initializes object.</summary>
        private static void Initialize()
        {
            // Time comes from a start time plus stopwatch elapsed time, so later system clock
            // changes do not affect it.
            lock (_initLock)
            {
                if (_stopWatch != null)
                {
                    return;
                }
                Stopwatch stopWatch = new Stopwatch();
                stopWatch.Start();
                _startTime = DateTime.Now;
                _stopWatch = stopWatch;
            }
        }

        /// <summary>Gets current time.</summary>
        public static DateTime Now
        {
            get
            {
                // Initialized lazily on first use; this check is not locked.
                if (_stopWatch == null)
                {
                    Initialize();
                }
                // Adjustment is added in milliseconds, e.g. start 10:00:00.000, 1500 ms elapsed
                // and -35 adjustment gives 10:00:01.465.
                return _startTime.AddMilliseconds(_stopWatch.ElapsedMilliseconds + _adjustment);
            }
        }

        /// <summary>Gets current time ticks.</summary>
        public static Int64 Ticks
        {
            get
            {
                if (_stopWatch == null)
                {
                    Initialize();
                }
                // Returns elapsed milliseconds since start without the adjustment, despite the
                // name.
                return _stopWatch.ElapsedMilliseconds;
            }
        }

        /// <summary>Adjusts this clock by incrementing or decrementing time adjustment value.</summary>
        /// <param name="adjustment">Adjustment time in number of milliseconds.</param>
        public static void Adjust(Int64 adjustment)
        {
            // Adjustments add up, so calling twice with -35 shifts the clock by -70 ms.
            _adjustment += adjustment;
        }
    }
}
