using System;
using System.Runtime.InteropServices;

namespace Sylelin.Networking.Gateway
{
    public static class WindowApi
    {
        /// <summary>
        /// Window handle value that addresses every top-level window when posting.
        /// </summary>
        public const int _BroadCast = 0xffff;
        public const int _SWShowNormal = 1;

        [DllImport("user32")]
        public static extern int RegisterWindowMessage(string message);

        [DllImport("user32")]
        public static extern bool PostMessage(IntPtr hwnd, int msg, IntPtr wparam, IntPtr lparam);

        [DllImport("user32.dll")]
        public static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        [DllImport("user32.dll")]
        public static extern bool SetForegroundWindow(IntPtr hWnd);

        /// <summary>
        /// Formats the name before registering, so identical arguments always yield the same
        /// message number.
        /// </summary>
        public static int RegisterWindowMessage(string format, params object[] args)
        {
            string message = String.Format(format, args);
            return RegisterWindowMessage(message);
        }

        public static void ShowToFront(IntPtr window)
        {
            // Mono's WinForms does not learn from the window system that a hidden form is shown again,
            // so the form itself is made visible first.
            System.Windows.Forms.Control.FromHandle(window)?.Show();
            // Restores a minimized window before activating it; SetForegroundWindow alone does not
            // un-minimize.
            ShowWindow(window, _SWShowNormal);
            SetForegroundWindow(window);
        }
    }
}
