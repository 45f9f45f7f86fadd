using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceModel.Configuration;

namespace SYLELIN.OctEngine.Wcf.Utility
{
    /// <summary>
    /// Knows the services of the host (from its configuration: the 'serviceDlls' section names the
    /// assemblies, system.serviceModel/services the service types) and starts, finds and stops
    /// service host processes. Processes are found by assembly name, which is also the process
    /// name of a managed program under Mono.
    /// </summary>
    public sealed class WcfServiceHostManager
    {
        private static readonly WcfServiceHostManager _instance = new WcfServiceHostManager();
        private List<WcfService> _services;

        private WcfServiceHostManager()
        {
        }

        public static WcfServiceHostManager Instance
        {
            get { return _instance; }
        }

        internal IEnumerable<WcfService> GetServices()
        {
            lock (this)
            {
                if (_services == null)
                {
                    _services = LoadServices(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile);
                }
                return _services;
            }
        }

        private static List<WcfService> LoadServices(string configurationPath)
        {
            var fileMap = new ExeConfigurationFileMap { ExeConfigFilename = configurationPath };
            System.Configuration.Configuration configuration = ConfigurationManager.OpenMappedExeConfiguration(fileMap, ConfigurationUserLevel.None);

            var assemblies = new List<Assembly>();
            var serviceDlls = configuration.GetSection("serviceDlls") as AppSettingsSection;
            if (serviceDlls != null)
            {
                foreach (string dll in serviceDlls.Settings.AllKeys)
                {
                    assemblies.Add(Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, dll)));
                }
            }

            var services = new List<WcfService>();
            ServiceModelSectionGroup serviceModel = ServiceModelSectionGroup.GetSectionGroup(configuration);
            foreach (ServiceElement serviceElement in serviceModel.Services.Services)
            {
                Type serviceType = assemblies.Select(assembly => assembly.GetType(serviceElement.Name)).FirstOrDefault(type => type != null);
                string serviceName = serviceElement.Name.Substring(serviceElement.Name.LastIndexOf('.') + 1);
                services.Add(new WcfService(serviceName, configurationPath, serviceType));
            }
            return services;
        }

        private static string ToProcessName(string name)
        {
            return name.EndsWith(".exe", StringComparison.OrdinalIgnoreCase) ? name.Substring(0, name.Length - 4) : name;
        }

        private static Process[] FindProcesses(string name)
        {
            string processName = ToProcessName(name);
            int currentId = Process.GetCurrentProcess().Id;
            return Process.GetProcesses().Where(process => process.Id != currentId && IsProcessOf(process, processName)).ToArray();
        }

        /// <summary>
        /// A managed program under Mono shows as "mono" (or "mono-sgen") to other processes; its name is
        /// then the file name of the assembly that mono runs (the first argument that is not an option).
        /// </summary>
        private static bool IsProcessOf(Process process, string processName)
        {
            try
            {
                if (string.Equals(process.ProcessName, processName, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
                string commandLinePath = "/proc/" + process.Id + "/cmdline";
                if (!process.ProcessName.StartsWith("mono", StringComparison.OrdinalIgnoreCase) || !File.Exists(commandLinePath))
                {
                    return false;
                }
                string program = File.ReadAllText(commandLinePath).Split('\0').Skip(1).FirstOrDefault(argument => !argument.StartsWith("-", StringComparison.Ordinal));
                return program != null && string.Equals(ToProcessName(Path.GetFileName(program)), processName, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                // the process has gone meanwhile, or is not ours to read
                return false;
            }
        }

        public static bool IsServiceHostRunning(string processName)
        {
            return FindProcesses(processName).Any(process => !process.HasExited);
        }

        /// <summary>
        /// Starts the host program found beside this assembly's application (under Mono through the mono runtime).
        /// </summary>
        public static void StartServiceHost(string executableName)
        {
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, executableName);
            bool isMono = Type.GetType("Mono.Runtime") != null;
            var startInfo = isMono ? new ProcessStartInfo("mono", "\"" + path + "\"") : new ProcessStartInfo(path);
            startInfo.UseShellExecute = false;
            startInfo.WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory;
            ApplicationStatus.ReportGeneralStatus("Starting service host '" + path + "'.");
            Process.Start(startInfo);
        }

        public static void StopServiceHost(string executableName)
        {
            foreach (Process process in FindProcesses(executableName))
            {
                try
                {
                    process.Kill();
                    process.WaitForExit(10000);
                }
                catch (InvalidOperationException)
                {
                    // already gone
                }
            }
        }

        /// <summary>
        /// Ends the current (host) process at once.
        /// </summary>
        public static void Abort()
        {
            ApplicationStatus.ReportGeneralStatus("Service host is aborting.");
            Process.GetCurrentProcess().Kill();
        }
    }
}
