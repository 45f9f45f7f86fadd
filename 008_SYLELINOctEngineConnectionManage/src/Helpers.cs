using System;
using System.Diagnostics;

namespace SYLELIN.OctEngine.ConnectionManager
{
    public static class Helpers
    {
        public static void NotImplemented(Object source, string methodName)
        {
            // Uses the runtime type name of the source, so a null source throws before any message
            // is shown.
            NotImplemented(source.GetType().ToString(), methodName);
        }

        public static void NotImplemented(string sourceObjectName, string methodName)
        {
            var msg = "The application just called a method that has not been implemented in the WCF interface.";
            msg += "\n     " + sourceObjectName + "." + methodName + "\n";
            msg += "\nUnable to continue safely.  Terminating Application.";

            // The message box blocks until dismissed; shutdown and the exception only happen after
            // the user clicks OK.
            System.Windows.MessageBox.Show(msg, "SYLELIN.OctEngine.ConectionManager", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
            System.Windows.Application.Current.Shutdown();
            // Shutdown only queues the exit, so the throw stops the caller from carrying on with a
            // missing remote call.
            throw new NotImplementedException();
        }

        private static object syncRoot = new Object();
        private static PerformanceCounter _privateBytesCounter;

        public static long PrivateBytes()
        {
            // Double-checked creation: the outer test skips the lock once the counter exists, the
            // inner test stops two threads both creating one.
            if (_privateBytesCounter == null)
            {
                lock (syncRoot)
                {
                    if (_privateBytesCounter == null)
                    {
                        var process = Process.GetCurrentProcess();
                        _privateBytesCounter = new PerformanceCounter("Process", "Private Bytes", process.ProcessName);
                    }
                }
            }
            // Raw counter value in bytes; the counter is bound to the process name read at first
            // call.
            return _privateBytesCounter.RawValue;
        }
    }
}
