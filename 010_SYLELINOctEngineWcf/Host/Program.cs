using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using SYLELIN.OctEngine.Wcf.Utility;

namespace SYLELIN.OctEngine.Wcf.Host
{
    /// <summary>
    /// The OCT engine service host, SYLELIN.OctEngine.Wcf.Host.exe (the name 008's OctManager starts and looks for).
    /// It loads the status logging of StatusLog.config, creates a WcfService for each service of its own configuration
    /// file, opens them and runs until it is stopped (Ctrl+C or the "/tray" icon's menu, or killed by the client or by its
    /// watchdog). The engine
    /// itself starts on the first call that needs it.
    /// </summary>
    internal static class Program
    {
        private static readonly ManualResetEvent _stop = new ManualResetEvent(false);

        [STAThread] // the tray menu's WPF windows need a single-threaded apartment
        private static int Main()
        {
            string directory = AppDomain.CurrentDomain.BaseDirectory;
            StatusManager.Instance.LoadConfiguration(Path.Combine(directory, "StatusLog.config"));

            List<WcfService> services = WcfServiceHostManager.Instance.GetServices().ToList();
            // Each service opens on its own thread; under Mono, opening them all at once can freeze the runtime, so each
            // one has opened or failed before the next starts.
            Stopwatch stopwatch = Stopwatch.StartNew();
            foreach (WcfService service in services)
            {
                service.StartService();
                while (!service.IsRunning && service.StatusMessage == "Ready to run." && stopwatch.ElapsedMilliseconds < 60000)
                {
                    Thread.Sleep(10);
                }
            }

            List<WcfService> failed = services.Where(service => !service.IsRunning).ToList();
            foreach (WcfService service in failed)
            {
                ApplicationStatus.ReportGeneralStatus(service.ServiceName + ": " + service.StatusMessage + " " + service.StatusMessageDetailed);
                Console.Error.WriteLine(service.ServiceName + ": " + service.StatusMessage + " " + service.StatusMessageDetailed);
            }
            if (failed.Count > 0)
            {
                return 1;
            }
            // Under Mono each service's NetTcp listener holds a pool thread while it waits for a connection, which
            // leaves none for the engine's timers (motor steps) while a client polls for events.
            ThreadPool.SetMinThreads(64, 64);
            ApplicationStatus.ReportGeneralStatus("OCT engine service host is running " + services.Count + " services.");
            Console.WriteLine("OCT engine service host is running " + services.Count + " services (log: SYLELIN.OctEngine.Wcf.Host.log).");

            if (Helpers.GetCommandLineArgument("tray", null) != null)
            {
                // "/tray": a tray icon whose menu opens the WPF service and status windows (Windows only: Mono has no
                // WPF) and stops the host (needs a display).
                var trayMenu = new SystemTrayMenu(SystemIcons.Application, "OCT Engine Service Host");
                trayMenu.AddMenuItem("Services", (sender, e) => { DisplayManager.Instance.RegisterWpfDispatcher(System.Windows.Threading.Dispatcher.CurrentDispatcher); DisplayManager.Instance.ShowServiceWindow(); });
                trayMenu.AddMenuItem("Status viewer", (sender, e) => { DisplayManager.Instance.RegisterWpfDispatcher(System.Windows.Threading.Dispatcher.CurrentDispatcher); DisplayManager.Instance.ShowStatusViewerWindow(); });
                trayMenu.AddMenuItem("Stop service host", (sender, e) => Application.Exit());
                Application.Run(trayMenu);
            }
            else
            {
                Console.CancelKeyPress += (sender, e) => { e.Cancel = true; _stop.Set(); };
                _stop.WaitOne();
            }

            foreach (WcfService service in services)
            {
                service.StopService();
            }
            return 0;
        }
    }
}
