/*
 * Reports calls to members the WCF interface does not implement and then throws, detects a WPF
 * host without referencing WPF directly, and measures the process's private bytes through one
 * lazily created performance counter.
 */
using System;
using System.Diagnostics;

namespace SYLELIN.OctEngine.ConnectionManager
{
    public static class Helpers
    {
        public static void NotImplemented(Object source, string methodName)
        {
            // Uses the runtime type name of source, so a null source fails here with
            // NullReferenceException before any message is built.
            NotImplemented(source.GetType().ToString(), methodName);
        }

        public static void NotImplemented(string sourceObjectName, string methodName)
        {
            var msg = "The application just called a method that has not been implemented in the WCF interface.";
            msg += "\n     " + sourceObjectName + "." + methodName + "\n";
            msg += "\nUnable to continue safely.  Terminating Application.";

            if (IsWpfApplication())
            {
                ShowMessageAndShutdown(msg);
            }
            else
            {
                // No WPF application (always so under Mono, which has no WPF): the message goes to the error output.
                Console.Error.WriteLine(msg);
            }
            // Thrown in both branches, so the caller never returns normally, even after Shutdown
            // has been requested.
            throw new NotImplementedException();
        }

        /// <summary>
        /// Kept out of line so the WPF types are resolved only when this runs, which happens only
        /// after IsWpfApplication has returned true.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void ShowMessageAndShutdown(string msg)
        {
            System.Windows.MessageBox.Show(msg, "SYLELIN.OctEngine.ConectionManager", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
            System.Windows.Application.Current.Shutdown();
        }

        /// <summary>
        /// True inside a WPF application. Where WPF itself is missing (Mono), the method that reads
        /// Application.Current cannot even be compiled, which counts as "no WPF application".
        /// </summary>
        internal static bool IsWpfApplication()
        {
            try
            {
                return GetWpfApplicationDispatcher() != null;
            }
            catch (System.IO.FileNotFoundException)
            {
                return false;
            }
            catch (TypeLoadException)
            {
                return false;
            }
        }

        /// <summary>
        /// Kept out of line so a missing WPF assembly surfaces when this method is compiled, inside
        /// IsWpfApplication's try, rather than when its caller is compiled.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static System.Windows.Threading.Dispatcher GetWpfApplicationDispatcher()
        {
            // Null when the process has no WPF Application object, such as in a console host.
            return System.Windows.Application.Current == null ? null : System.Windows.Application.Current.Dispatcher;
        }

        private static object syncRoot = new Object();
        private static PerformanceCounter _privateBytesCounter;

        public static long PrivateBytes()
        {
            if (_privateBytesCounter == null)
            {
                lock (syncRoot)
                {
                    // Checked again under the lock so that two first callers racing past the outer
                    // check create only one counter.
                    if (_privateBytesCounter == null)
                    {
                        var process = Process.GetCurrentProcess();
                        _privateBytesCounter = new PerformanceCounter("Process", "Private Bytes", process.ProcessName);
                    }
                }
            }
            // Reads the counter's current raw value on each call; no earlier sample is reused.
            return _privateBytesCounter.RawValue;
        }
    }
}
