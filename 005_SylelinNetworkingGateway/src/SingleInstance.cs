using System;
using System.Threading;

namespace Sylelin.Networking.Gateway
{
    public static class SingleInstance
    {
        /// <summary>
        /// Both copies derive the same message number from the same string, so the broadcast is
        /// recognised by the first instance.
        /// </summary>
        public static readonly int _ShowFirstInstance =
            WindowApi.RegisterWindowMessage("WM_SHOWFIRSTINSTANCE|{0}", AssemblyGuid);

        private static Mutex mutex;

        public static bool Start()
        {
            bool onlyInstance = false;
            // The Global prefix makes the name visible across all sessions on the machine, so only
            // one copy runs machine-wide.
            string mutexName = String.Format("Global\\{0}", AssemblyGuid);

            // The mutex is initially owned and held in a static field so it stays alive for the
            // life of the process.
            mutex = new Mutex(true, mutexName, out onlyInstance);

            return onlyInstance;
        }


        public static void ShowFirstInstance()
        {
            // Broadcast to every top-level window; the running instance must watch for this
            // registered message to bring itself forward.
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
