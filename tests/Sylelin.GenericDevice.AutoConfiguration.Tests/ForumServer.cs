/*
 * Starts ForumServer.exe from the test output folder as a child process on a free loopback port
 * and returns once its first output line has arrived. Dispose asks it to quit through standard
 * input, kills it after 5 s, and does nothing on a second call.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Sylelin.GenericDevice.AutoConfiguration.Tests
{
    /// <summary>Runs the FORUM stand-in (stubs/ForumServer) as its own process; Dispose stops it.</summary>
    class ForumServer : IDisposable
    {
        Process process;

        public int Port { get; private set; }

        /// <summary>Starts the stand-in on a free port of 127.0.0.1.</summary>
        public static ForumServer Start(string name)
        {
            var probe = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            probe.Start();
            // Binding port 0 lets the OS pick a free port; the probe stops so the server can bind
            // it.
            int port = ((System.Net.IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ForumServer.exe");
            // Under Mono the exe runs through the mono runtime, with its path as the first
            // argument.
            bool mono = Type.GetType("Mono.Runtime") != null;
            var info = new ProcessStartInfo(mono ? "mono" : exe, (mono ? "\"" + exe + "\" " : "") + "--port " + port + " --name \"" + name + "\"")
            {
                UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true,
            };
            var server = new ForumServer { process = Process.Start(info), Port = port };
            Assert.Contains("FORUM stand-in", server.process.StandardOutput.ReadLine());
            return server;
        }

        public void Dispose()
        {
            if (process == null)
                return;
            // Writing quit to standard input asks the process to end on its own before it is
            // killed.
            process.StandardInput.WriteLine("quit");
            if (!process.WaitForExit(5000))
                process.Kill();
            process.Dispose();
            process = null;
        }
    }
}
