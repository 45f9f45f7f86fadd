using System;
using System.Diagnostics;
using SYLELIN.OctEngine.Wcf.Services.Contracts;

namespace SYLELIN.OctEngine.ConnectionManager
{
    /// <summary>
    /// Proxy wrapper for IDiagnostic service.
    /// </summary>
    class DiagnosticProxyWrapper : BaseProxyWrapper<IDiagnosticService>, IDiagnosticService
    {
        #region Constructor
        /// <summary>
        /// Initializes a new instance of the DiagnosticProxyWrapper class.
        /// </summary>
        /// <param name="bindingCode">Service binding code.</param>
        internal DiagnosticProxyWrapper(BindingCode bindingCode)
            : base(bindingCode, "IDiagnosticService")
        {
        }
        #endregion

        #region IDiagnosticService Members
        /// <summary>
        /// Gets the server side time.
        /// </summary>
        /// <returns>Server side date/time.</returns>
        public DateTime Now()
        {
            IDiagnosticService client = this.CheckConnection();

            RemoteServiceCallDelegate<DateTime> serviceCall = delegate()
            {
                // The returned time is the server's clock, so comparing it with the client clock
                // shows the offset between the two machines.
                return client.Now();
            };

            StackFrame stackFrame = new StackFrame();
            return CallService(client, serviceCall, stackFrame.GetMethod().Name);
        }
        
        /// <summary>
        /// Sends a Ping with the client time to the service.
        /// </summary>
        /// <param name="clientTime">Client side time.</param>
        /// <returns>The service's ping result.</returns>
        public int Ping(DateTime clientTime)
        {
            IDiagnosticService client = this.CheckConnection();

            RemoteServiceCallDelegate<int> serviceCall = delegate()
            {
                // The client time is sent with the request so the service can relate it to its own
                // clock; the meaning of the int result is left to the service.
                return client.Ping(clientTime);
            };

            StackFrame stackFrame = new StackFrame();
            return CallService(client, serviceCall, stackFrame.GetMethod().Name);
        }

        /// <summary>
        /// Echoes the passed parameter back.
        /// </summary>
        /// <param name="echo">The value to echo back.</param>
        /// <returns>the value that was passed.</returns>
        public int Echo(int echo)
        {
            IDiagnosticService client = this.CheckConnection();

            RemoteServiceCallDelegate<int> serviceCall = delegate()
            {
                // A returned value equal to the argument shows the round trip through CallService
                // carried the data intact.
                return client.Echo(echo);
            };

            StackFrame stackFrame = new StackFrame();
            return CallService(client, serviceCall, stackFrame.GetMethod().Name);
        }

        /// <summary>
        /// Synchronizes the service side clock using machine clock of the client.
        /// </summary>
        /// <param name="clientAddress">The network address of the client.</param>
        public void SynchronizeClock(string clientAddress)
        {
            IDiagnosticService client = this.CheckConnection();

            RemoteServiceCallDelegate serviceCall = delegate()
            {
                // The client address is forwarded as given; the service uses it to reach the
                // client machine's clock.
                client.SynchronizeClock(clientAddress);
            };

            StackFrame stackFrame = new StackFrame();
            CallService(client, serviceCall, stackFrame.GetMethod().Name);
        }

        /// <summary>
        /// Pauses the service side process for some number of milliseconds
        /// </summary>
        /// <param name="milliseconds">The number of milliseconds to delay.</param>
        /// <returns>The service's delay result.</returns>
        public int Delay(int milliseconds)
        {
            IDiagnosticService client = this.CheckConnection();

            RemoteServiceCallDelegate<int> serviceCall = delegate()
            {
                // The call returns only after the service finishes the pause, so long delays hold
                // this call open for the whole time.
                return client.Delay(milliseconds);
            };

            StackFrame stackFrame = new StackFrame();
            return CallService(client, serviceCall, stackFrame.GetMethod().Name);
        }

        /// <summary>
        /// Starts a watchdog service side process that will monitor the specified client process.
        /// </summary>
        /// <param name="clientProcessName">The name of the process the watchdog is monitoring.</param>
        public void StartWatchdog(string clientProcessName)
        {
            IDiagnosticService client = this.CheckConnection();

            RemoteServiceCallDelegate serviceCall = delegate()
            {
                // The process name is passed as given and names the client process the
                // service-side watchdog is meant to monitor.
                client.StartWatchdog(clientProcessName);
            };

            StackFrame stackFrame = new StackFrame();
            CallService(client, serviceCall, stackFrame.GetMethod().Name);
        }

        /// <summary>
        /// Stops the service and shuts down the service side process.
        /// </summary>
        public void StopOrphanedService()
        {
            IDiagnosticService client = this.CheckConnection();

            RemoteServiceCallDelegate serviceCall = delegate()
            {
                // This call shuts down the service process, so later calls through this wrapper
                // depend on the connection check to detect the lost service.
                client.StopOrphanedService();
            };

            StackFrame stackFrame = new StackFrame();
            CallService(client, serviceCall, stackFrame.GetMethod().Name);
        }
        #endregion
    }
}
