/*
 * Tracks one configured service type and opens or closes a host for it. The constructor records a
 * ready or loading-error status, depending on whether the type was resolved. StartService opens
 * the host on a background thread so the caller is not blocked. The host is published to
 * ServiceHost only once it is open, and IsRunning depends on that property. StopService closes the
 * host, clears it and joins the start thread. The status strings are updated along the way and
 * reported through ApplicationStatus.
 */
using System;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Configuration;
using System.ServiceModel.Channels;
using System.Diagnostics;
using System.Threading;

namespace SYLELIN.OctEngine.Wcf.Utility
{
    /// <summary>
    /// This object maintains the status of a WCF service, and also loads the configuration file
    /// to determine current settings (like which port the service is running on).
    /// </summary>
    internal class WcfService
    {
        internal string ServiceName { get; set; }
        internal string StatusMessage { get; set; }
        internal string StatusMessageDetailed { get; set; }
        internal Type ServiceType { get; set; }
        internal WcfServiceHost ServiceHost { get; set; }
        internal string ConfigurationPath { get; set; }
        /// <summary>
        /// This is true only after the start thread has finished opening the host. While the host
        /// is still opening, IsRunning is false.
        /// </summary>
        internal bool IsRunning
        {
            get
            {
                return (ServiceHost != null);
            }
        }   

        internal WcfService(string serviceName, string configurationPath, Type serviceType)
        {
            ApplicationStatus.ReportGeneralStatus("Initializing service '" + serviceName + "' from: '" + configurationPath + "'");
            ServiceName = serviceName;
            ServiceType = serviceType;
            ConfigurationPath = configurationPath;
            ServiceHost = null;
            if (ServiceType == null)
            {
                StatusMessage = "Loading Error.";
                StatusMessageDetailed = "Check the configuration file at '" + ConfigurationPath + "' to make sure that the Dll containing '" + serviceName + "' is listed in the 'serviceDlls' section.";
            }
            else
            {
                StatusMessage = "Ready to run.";
                StatusMessageDetailed =  ServiceName + " loaded from configuration file '" + ConfigurationPath + ".";
            }
            ApplicationStatus.ReportGeneralStatus(StatusMessage);
        }

        internal void StartService()
        {
            lock (this)
            {
                // The alive-thread check stops a second start while a first one is still opening
                // its host, when IsRunning is not yet true.
                if (IsRunning || (serviceThread != null && serviceThread.IsAlive))
                {
                    return;
                }
                if (ServiceType == null)
                {
                    ApplicationStatus.ReportGeneralStatus("Service '" + ServiceName + "' is not loaded so it cannot be started.");
                    return;
                }
                serviceThread = new Thread(StartServiceThread);
                serviceThread.Start();
            }
        }

        Thread serviceThread;

        private void StartServiceThread()
        {
            try
            {
                WcfServiceHost host;
                // WcfServiceHost keeps the configuration path in a static field and reads it while
                // the host is being constructed. Setting the path and constructing the host under
                // the shared lock stops another service's start from swapping the path in between.
                // Open runs outside the lock, so the slow part does not hold up other services.
                lock (WcfServiceHost.SyncRoot)
                {
                    WcfServiceHost.SetConfigurationPath(ConfigurationPath);
                    host = new WcfServiceHost(ServiceType);
                }
                host.Open();
                StatusMessage = "Service Started.";
                StatusMessageDetailed = "Service Started with no errors.";
                // Publishing the host only after Open succeeds is what lets IsRunning mean
                // "opened". On an exception, ServiceHost stays null and the status holds the full
                // exception text.
                ServiceHost = host;
                ApplicationStatus.ReportGeneralStatus("Service '" + ServiceName + "' started.");
            }
            catch (Exception exc)
            {
                StatusMessage = "Error Starting Service.";
                ApplicationStatus.ReportGeneralStatus("Service '"+ServiceName + "' could not be started due to an exception.");
                ApplicationStatus.ReportException(exc, new StackFrame().GetMethod().Name);
                StatusMessageDetailed = exc.ToString();
                ServiceHost = null;
            }
        }

        internal void StopService()
        {
            lock (this)
            {
                if (!IsRunning)
                {
                    return;
                }
                ApplicationStatus.ReportGeneralStatus("Service '" + ServiceName + "' is stopping.");
                // Close waits at most 30 seconds for the host to shut down.
                ServiceHost.Close(new TimeSpan(0, 0, 0, 30, 0));
                ServiceHost = null;
                // The start thread ends right after publishing the host, so by the time IsRunning
                // is true, this join returns almost at once.
                serviceThread.Join();
                serviceThread = null;
                StatusMessage = "Service Stopped.";
                StatusMessageDetailed = "Service is stopped.";
                ApplicationStatus.ReportGeneralStatus("Service '" + ServiceName + "' is stopped.");
            }
        }
    }
}
