/*
 * Keeps one copy running per machine with a named mutex requested as owned, plus a file lock under
 * Mono. A later copy broadcasts a registered message asking the first to show itself.
 */
using System;
using System.Threading;

namespace Sylelin.Networking.Gateway
{
    public static class SingleInstance
    {
        /// <summary>
        /// Registered from the same fixed name in every process, so all copies get the same message
        /// id.
        /// </summary>
        public static readonly int _ShowFirstInstance =
            WindowApi.RegisterWindowMessage("WM_SHOWFIRSTINSTANCE|{0}", AssemblyGuid);

        private static Mutex mutex;

        public static bool Start()
        {
            bool onlyInstance = false;
            // The Global prefix puts the name in the machine-wide namespace on Windows.
            string mutexName = String.Format("Global\\{0}", AssemblyGuid);

            mutex = new Mutex(true, mutexName, out onlyInstance);

            // Mono keeps named mutexes inside one process, so there the machine-wide claim is also an
            // exclusive lock on a file, held until the process ends.
            if (onlyInstance && Type.GetType("Mono.Runtime") != null)
            {
                int fd = open(System.IO.Path.Combine(System.IO.Path.GetTempPath(), AssemblyGuid + ".lock"), 66 /* O_RDWR|O_CREAT */, 438 /* 0666 */);
                // If the lock file cannot be opened, the mutex result stands; otherwise a later
                // process fails the non-blocking lock.
                onlyInstance = fd < 0 || flock(fd, 6 /* LOCK_EX|LOCK_NB */) == 0;
            }

            return onlyInstance;
        }

        [System.Runtime.InteropServices.DllImport("libc")]
        private static extern int open(string path, int flags, int mode);

        [System.Runtime.InteropServices.DllImport("libc")]
        private static extern int flock(int fd, int operation);


        public static void ShowFirstInstance()
        {
            WindowApi.PostMessage((IntPtr) WindowApi._BroadCast, _ShowFirstInstance, IntPtr.Zero, IntPtr.Zero);
        }

        public static void Stop()
        {
            mutex.ReleaseMutex();
        }

        public static string AssemblyGuid
        {
            get { return "DICOM Gateway Service 3.6"; }
        }
    }
}
