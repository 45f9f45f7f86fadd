/*
 * Runs the WCF service host executable for one test and gives clients channels to it, using
 * endpoint names from the client configuration. Because the host uses fixed ports, a loopback TCP
 * listener on a fixed port serves as a machine-wide lock. The constructor takes the lock first,
 * stops any host left running, then starts the host and polls Echo until it answers. Dispose stops
 * the host and only then releases the lock.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.Threading;
using SYLELIN.OctEngine.Wcf.Services.Contracts;
using SYLELIN.OctEngine.Wcf.Utility;
using SYLELIN.OctEngine.Wcf.Utility.CustomChannelFactory;

namespace SYLELIN.OctEngine.Wcf.Tests
{
    /// <summary>
    /// Starts SYLELIN.OctEngine.Wcf.Host.exe from the test folder and stops it again. The host's ports are fixed, so a
    /// machine-wide lock (a listening port) keeps the test projects that start it from running it at the same time.
    /// </summary>
    internal sealed class HostProcess : IDisposable
    {
        internal const string HostName = "SYLELIN.OctEngine.Wcf.Host.exe";
        internal const string ClientConfig = "SYLELIN.OctEngine.ConnectionManager.Client.config";
        /// <summary>
        /// Whichever process is listening on this loopback port holds the lock, and any other Start
        /// on it fails with SocketException.
        /// </summary>
        private const int LockPort = 48309;
        /// <summary>
        /// The lock is held for the whole lifetime of the object and is released in Dispose.
        /// </summary>
        private readonly TcpListener _lock;

        internal HostProcess() : this(true)
        {
        }

        internal HostProcess(bool start)
        {
            _lock = TakeLock();
            // A host left over from an earlier run is stopped first, even when start is false and
            // only the lock is wanted.
            WcfServiceHostManager.StopServiceHost(HostName);
            if (!start) return;
            WcfServiceHostManager.StartServiceHost(HostName);
            Stopwatch stopwatch = Stopwatch.StartNew();
            while (true)
            {
                try
                {
                    // A fresh channel is made on each attempt, so a faulted channel from an
                    // earlier attempt is never reused.
                    if (Channel<IDiagnosticService>().Echo(10) == 10) return;
                }
                catch (Exception) when (stopwatch.ElapsedMilliseconds < 60000)
                {
                    // The filter retries every 250 ms for up to 60 s; after that, the next catch
                    // stops the host, releases the lock and rethrows.
                    Thread.Sleep(250);
                }
                catch (Exception)
                {
                    Dispose();
                    throw;
                }
            }
        }

        internal static TcpListener TakeLock()
        {
            Stopwatch stopwatch = Stopwatch.StartNew();
            while (true)
            {
                // A new listener is made on each attempt, retried every 500 ms; after 15 minutes
                // the SocketException escapes to the caller.
                var listener = new TcpListener(IPAddress.Loopback, LockPort);
                try
                {
                    listener.Start();
                    return listener;
                }
                catch (SocketException) when (stopwatch.Elapsed < TimeSpan.FromMinutes(15))
                {
                    Thread.Sleep(500);
                }
            }
        }

        internal static T Channel<T>()
        {
            // The endpoint name is built from the contract name, so IDiagnosticService uses the
            // endpoint NetTcpBinding_IDiagnosticService.
            return new CustomChannelFactory<T>("NetTcpBinding_" + typeof(T).Name, ClientConfig).CreateChannel();
        }

        internal static T DuplexChannel<T>(object callback)
        {
            // Duplex channels route the host's calls back to the given callback object through the
            // InstanceContext.
            return new CustomDuplexChannelFactory<T>(new InstanceContext(callback), "NetTcpBinding_" + typeof(T).Name, ClientConfig).CreateChannel();
        }

        internal static bool IsRunning
        {
            get { return WcfServiceHostManager.IsServiceHostRunning(HostName); }
        }

        public void Dispose()
        {
            // The host is stopped before the lock is released, so the next holder never meets a
            // running host.
            WcfServiceHostManager.StopServiceHost(HostName);
            _lock.Stop();
        }
    }
}
