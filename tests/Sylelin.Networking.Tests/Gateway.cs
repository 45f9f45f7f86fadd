using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Sylelin.Networking.Tests
{
    /// <summary>
    /// Runs the gateway service from the test output folder as README starts it (mono-service --no-daemon). The
    /// lock file is the one every gateway test uses, so only one gateway runs at a time on the machine; a lock
    /// left by a process that has ended is removed. Dispose puts back the GatewayRepository.xml that the service
    /// started with, then stops it with SIGTERM: both while it holds the lock, so no other test's gateway sees the file change.
    /// </summary>
    public sealed class RunningGateway : IDisposable
    {
        private const string LockFile = "/tmp/Sylelin.Networking.Gateway.Service.lock";
        public static readonly string BinDir = Path.GetDirectoryName(typeof(RunningGateway).Assembly.Location);
        public static readonly string RepositoryFile = Path.Combine(Gateway.CommonValues.CommonDataPath, "GatewayRepository.xml");
        private readonly Process _process;
        private readonly string _savedRepository;

        public RunningGateway()
        {
            var waited = Stopwatch.StartNew();
            while (true)
            {
                RemoveStaleLock();
                var info = new ProcessStartInfo("mono-service", $"--no-daemon -d:{BinDir} -l:{LockFile} {Path.Combine(BinDir, "Sylelin.Networking.Gateway.Service.exe")}")
                { UseShellExecute = false, WorkingDirectory = BinDir };
                info.EnvironmentVariables["MONO_IOMAP"] = "all";
                _process = Process.Start(info);
                if (WaitFor(() => _process.HasExited || (HoldsLock(_process.Id) && IsListening(51010)), 30000) && !_process.HasExited)
                {
                    _savedRepository = File.Exists(RepositoryFile) ? File.ReadAllText(RepositoryFile) : null;
                    // The configurator port serves one client at a time and is bound again after each; wait for an answer.
                    if (!WaitFor(Answers, 60000))
                        throw new TimeoutException("The gateway service does not answer.");
                    Pause();
                    return;
                }
                if (!_process.HasExited) _process.Kill();
                if (waited.Elapsed > TimeSpan.FromMinutes(6))
                    throw new TimeoutException("The gateway service did not start.");
                Thread.Sleep(1000);
            }
        }

        public void Dispose()
        {
            if (_savedRepository != null)
                File.WriteAllText(RepositoryFile, _savedRepository);
            if (!_process.HasExited)
                Process.Start("kill", "-TERM " + _process.Id).WaitForExit();
            if (!_process.WaitForExit(20000))
                _process.Kill();
        }

        private static bool Answers()
        {
            try
            {
                Gateway.ServiceInfoConfig info;
                Gateway.ConfiguratorClientCommunicator.OpenConfigurationChannel(out info).DisconnectFromServer();
                return true;
            }
            catch (Exception)
            {
                Thread.Sleep(400);
                return false;
            }
        }

        private static bool HoldsLock(int pid)
        {
            try
            {
                return File.ReadAllText(LockFile).Trim() == pid.ToString();
            }
            catch (IOException)
            {
                return false;
            }
        }

        private static void RemoveStaleLock()
        {
            try
            {
                int pid;
                if (File.Exists(LockFile) && int.TryParse(File.ReadAllText(LockFile).Trim(), out pid) && !Directory.Exists("/proc/" + pid))
                    File.Delete(LockFile);
            }
            catch (IOException)
            {
            }
        }

        /// <summary>The service binds its configurator port again a few ms after a client leaves.</summary>
        public static void Pause()
        {
            Thread.Sleep(500);
        }

        public static bool IsListening(int port)
        {
            try
            {
                using (var client = new TcpClient())
                {
                    client.Connect(IPAddress.Loopback, port);
                    return true;
                }
            }
            catch (SocketException)
            {
                return false;
            }
        }

        public static bool WaitFor(Func<bool> condition, int timeoutMs)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.ElapsedMilliseconds > timeoutMs)
                    return false;
                Thread.Sleep(100);
            }
            return true;
        }

        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }

    /// <summary>A child process (dcmtk storescp, the FORUM stand-in) that is killed on Dispose.</summary>
    public sealed class Child : IDisposable
    {
        private readonly Process _process;

        public Child(string file, string arguments, Func<bool> ready = null)
        {
            _process = Process.Start(new ProcessStartInfo(file, arguments) { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true });
            _process.OutputDataReceived += (s, e) => { };
            _process.BeginOutputReadLine();
            if (ready != null && !RunningGateway.WaitFor(ready, 20000))
                throw new TimeoutException(file + " did not start.");
        }

        public static Child StoreScp(string aet, int port)
        {
            return new Child("storescp", $"-aet {aet} {port}", () => RunningGateway.IsListening(port));
        }

        public void Dispose()
        {
            if (!_process.HasExited)
                _process.Kill();
            _process.WaitForExit(5000);
        }
    }
}
