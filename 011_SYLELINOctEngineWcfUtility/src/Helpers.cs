/*
 * Process-level utilities for the status service: parsing configuration and command-line text into
 * types and AggregateCode values, locating the library's own folder, reading an integer from the
 * machine registry, and measuring or forcing memory use. The parsing methods rely on the string
 * extensions in ExtensionMethods. The only shared state is a lazily created performance counter
 * guarded by a lock.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using Microsoft.Win32;
using SYLELIN.OctEngine.Wcf.Utility.Service;

namespace SYLELIN.OctEngine.Wcf.Utility
{


    internal static class Helpers
    {
        #region Private Member Variables

        /// <summary>
        /// Lock object used only to create the private-bytes counter once across threads.
        /// </summary>
        private static object _syncRoot = new object();
        private static PerformanceCounter _privateBytesCounter;

        #endregion

        #region Internal Static Methods

        /// <summary>
        /// Matching ignores case and surrounding spaces; any name other than double, int or string
        /// returns null, so callers must check the result.
        /// </summary>
        internal static Type ConfigurationTypeToType(string configurationType)
        {
            switch (configurationType.ToUpperInvariant().Trim())
            {
                case "DOUBLE": return typeof(double);
                case "INT": return typeof(int);
                case "STRING": return typeof(string);
                default: return null;
            }
        }

        /// <summary>
        /// Matching ignores case and surrounding spaces; both the LASTREQUENCYPERSECOND and
        /// LASTFREQUENCYPERSECOND spellings map to LastFrequencyPerSecond.
        /// </summary>
        internal static AggregateCode StringToAggregateCode(string aggregate)
        {
            switch (aggregate.ToUpperInvariant().Trim())
            {
                case "TOTAL": return AggregateCode.Total;
                case "AVERAGE": return AggregateCode.Average;
                case "MEANFREQUENCYPERSECOND": return AggregateCode.MeanFrequencyPerSecond;
                case "MEANINTERVAL": return AggregateCode.MeanInterval;
                case "LASTVALUE": return AggregateCode.LastValue;
                case "LASTREQUENCYPERSECOND": return AggregateCode.LastFrequencyPerSecond;
                case "LASTFREQUENCYPERSECOND": return AggregateCode.LastFrequencyPerSecond;
                case "COUNT": return AggregateCode.Count;
                case "MAXIMUM": return AggregateCode.MaximumValue;
                case "MINIMUM": return AggregateCode.MinimumValue;
                // Unrecognised names fall back to LastValue instead of failing, so a misspelt
                // aggregate in configuration is silently read as LastValue.
                default: return AggregateCode.LastValue;
            }
        }

        /// <summary>
        /// Finds a switch of the form /name:value, comparing the name case-insensitively; for
        /// example, "/Port:8080" with argumentName "port" returns "8080", and the first matching
        /// switch wins.
        /// </summary>
        internal static string GetCommandLineArgument(string argumentName, string defaultValue)
        {
            string[] args = Environment.GetCommandLineArgs();

            foreach (string e in args)
            {
                if (e.Left(1) == "/" && e.LeftOfFirst(":").ToUpper(CultureInfo.InvariantCulture) == "/" + argumentName.ToUpper(CultureInfo.InvariantCulture))
                {
                    // Everything after the first colon is returned, so "/path:C:\x" yields "C:\x";
                    // a bare switch such as "/port" with no colon matches but returns an empty
                    // string rather than the default.
                    return e.RightOfFirst(":");
                }
            }
            return defaultValue;
        }


        internal static string GetCurrentLibraryPath()
        {
            Assembly executingAssembly = Assembly.GetAssembly(typeof(Helpers));
            string location = executingAssembly.CodeBase;
            if (location.Left(8) == "file:///")
            {
                location = location.Right(location.Length - 8);
            }
            return Path.GetDirectoryName(location);
        }

        /// <summary>
        /// Returns true on every call.
        /// </summary>
        internal static bool IsAdministrator()
        {
            return true;
        }

        /// <summary>
        /// Reads HKEY_LOCAL_MACHINE\Software\companyName\applicationName\valueName; a missing key
        /// or value at any level returns the default.
        /// </summary>
        internal static int ReadRegistryValue(string companyName, string applicationName, string valueName, int defaultValue)
        {
            RegistryKey key = Registry.LocalMachine;
            RegistryKey softwareKey = key.OpenSubKey("Software", false);
            if (softwareKey == null)
            {
                return defaultValue;
            }

            RegistryKey companyKey = softwareKey.OpenSubKey(companyName);
            if (companyKey == null)
            {
                return defaultValue;
            }

            RegistryKey appKey = companyKey.OpenSubKey(applicationName);
            if (appKey == null)
            {
                return defaultValue;
            }

            object value = appKey.GetValue(valueName);
            if (value == null)
            {
                return defaultValue;
            }
            // A stored value that cannot be cast or parsed as an integer also falls back to the
            // default.
            try
            {
                return Convert.ToInt32(value, CultureInfo.InvariantCulture);
            }
            catch (InvalidCastException)
            {
                return defaultValue;
            }
            catch (FormatException)
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// Returns the raw Private Bytes counter value for the current process, creating the
        /// counter on first call.
        /// </summary>
        public static long PrivateBytes()
        {
            // initialize the performance counter if necessary
            if (_privateBytesCounter == null)
            {
                // Double-checked locking: the second null test stops two threads that both saw
                // null from creating two counters.
                lock (_syncRoot)
                {
                    if (_privateBytesCounter == null)
                    {
                        Process p = Process.GetCurrentProcess();
                        _privateBytesCounter = new PerformanceCounter("Process", "Private Bytes", p.ProcessName);
                    }
                }
            }

            return _privateBytesCounter.RawValue;
        }



        /// <summary>
        /// Forces a blocking collection of every generation and then waits for finalizers; objects
        /// released only by those finalizers stay until a later collection.
        /// </summary>
        public static void GarbageCollectAllHeaps()
        {
            GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced);

            GC.WaitForPendingFinalizers();
        }

        #endregion

		}
}
