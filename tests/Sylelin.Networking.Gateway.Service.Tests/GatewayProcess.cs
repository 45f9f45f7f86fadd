using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;

namespace Sylelin.Networking.Gateway.Service.Tests
{
    /// <summary>
    /// Runs the gateway service from this test's output folder the way README starts it:
    /// mono-service --no-daemon -d:&lt;dir&gt; -l:/tmp/Sylelin.Networking.Gateway.Service.lock &lt;exe&gt;.
    /// The shared lock file lets only one gateway run on the machine: while another holds it,
    /// mono-service ends at once and the start is tried again. Dispose stops it with SIGTERM.
    /// </summary>
    public sealed class GatewayProcess : IDisposable
    {
        public const string LockFile = "/tmp/Sylelin.Networking.Gateway.Service.lock";
        public static readonly string BinDir = AppDomain.CurrentDomain.BaseDirectory;
        private readonly Process _process;

        public DateTime StartedAt { get; }

        public GatewayProcess()
        {
            Stopwatch waited = Stopwatch.StartNew();
            while (true)
            {
                StartedAt = DateTime.Now.AddSeconds(-1);
                var info = new ProcessStartInfo("mono-service",
                    $"--no-daemon -d:{BinDir} -l:{LockFile} {Path.Combine(BinDir, "Sylelin.Networking.Gateway.Service.exe")}")
                { UseShellExecute = false, WorkingDirectory = BinDir };
                info.EnvironmentVariables["MONO_IOMAP"] = "all";
                _process = Process.Start(info);
                if (WaitFor(() => _process.HasExited || OwnsLock() && IsListening(51010), 30000) && !_process.HasExited)
                    break;
                if (waited.Elapsed > TimeSpan.FromMinutes(5))
                {
                    Dispose();
                    throw new TimeoutException("The gateway service did not start.");
                }
                Thread.Sleep(1000); // another gateway holds the lock file
            }
            if (!WaitFor(() => IsListening(51000), 30000))
            {
                Dispose();
                throw new TimeoutException("The FIM server did not start.");
            }
            // The config server stops listening while it serves the probe; a client that connects
            // in that moment is reset, so let it listen again first.
            Thread.Sleep(500);
        }

        public void Dispose()
        {
            if (!_process.HasExited)
                Process.Start("kill", "-TERM " + _process.Id).WaitForExit();
            if (!_process.WaitForExit(20000))
                _process.Kill();
            _process.WaitForExit();
        }

        public bool HasExited => _process.HasExited;

        // mono-service writes its process id into the lock file it holds.
        private bool OwnsLock()
        {
            try
            {
                return File.ReadAllText(LockFile).Trim() == _process.Id.ToString();
            }
            catch (IOException)
            {
                return false;
            }
        }

        public static bool IsListening(int port)
        {
            try
            {
                using (var client = new TcpClient())
                {
                    client.Connect("127.0.0.1", port);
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
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.ElapsedMilliseconds > timeoutMs)
                    return false;
                Thread.Sleep(100);
            }
            return true;
        }
    }
}
