/*
 * Tests the OCT engine service host end to end, each test inside a HostProcess of its own. Clients
 * talk to the host over channels: events reach a session either by polling GetEventsSinceTick or
 * by being pushed to an EventCallback. Bulk pixel data comes through a separate streamed service
 * addressed by a manifest. Further tests cover the watchdog that stops the host after its client
 * process exits and the operation log the host writes.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using SYLELIN.OctEngine.Core;
using SYLELIN.OctEngine.Wcf.Data;
using SYLELIN.OctEngine.Wcf.Services.Contracts;
using SYLELIN.OctEngine.Wcf.Services.Contracts.Callbacks;
using SYLELIN.OctEngine.Wcf.Utility.LargeDataTransfer;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SYLELIN.OctEngine.Wcf.Tests
{
    /// <summary>
    /// Multiple concurrency and no synchronization context let callbacks run on WCF threads while
    /// the test thread blocks in TryTake.
    /// </summary>
    [CallbackBehavior(ConcurrencyMode = ConcurrencyMode.Multiple, UseSynchronizationContext = false)]
    public class EventCallback : ISessionEventCallback
    {
        /// <summary>
        /// The blocking collection lets the test wait for a pushed event with a timeout.
        /// </summary>
        internal readonly BlockingCollection<EventRecord> Events = new BlockingCollection<EventRecord>();

        public void ReportEvent(EventRecord eventRecord)
        {
            Events.Add(eventRecord);
        }
    }

    /// <summary>The jobs of the OCT engine service host, each against a host process of its own.</summary>
    public class HostTests
    {
        /// <summary>
        /// Asks again from tick 0 every 100 ms, so events recorded before the call also match, and
        /// returns null after 20 s.
        /// </summary>
        private static EventRecord Poll(ISessionService sessions, int sessionId, Func<EventRecord, bool> match)
        {
            Stopwatch stopwatch = Stopwatch.StartNew();
            while (stopwatch.ElapsedMilliseconds < 20000)
            {
                EventRecord found = sessions.GetEventsSinceTick(sessionId, 0).FirstOrDefault(match);
                if (found != null) return found;
                Thread.Sleep(100);
            }
            return null;
        }

        /// <summary>
        /// The manifest gives the data id and the byte count; Read may return fewer bytes than
        /// asked, so the loop continues until the buffer is full or the stream ends.
        /// </summary>
        private static byte[] Fetch(LargeDataManifest manifest)
        {
            ILargeDataService largeData = HostProcess.Channel<ILargeDataService>();
            var bytes = new byte[manifest.DataBytes];
            using (Stream stream = largeData.GetTransferStream(manifest.DataId))
            {
                int offset = 0, read;
                while (offset < bytes.Length && (read = stream.Read(bytes, offset, bytes.Length - offset)) > 0) offset += read;
                Assert.Equal(bytes.Length, offset);
            }
            // a channel that carried a streamed reply cannot carry another request under Mono
            HostProcess.Channel<ILargeDataService>().CloseTransferStream(manifest.DataId);
            return bytes;
        }

        [Fact]
        public void EveryServiceAnswers()
        {
            using (new HostProcess())
            {
                IDiagnosticService diagnostic = HostProcess.Channel<IDiagnosticService>();
                Assert.Equal(42, diagnostic.Echo(42));
                Assert.InRange(diagnostic.Ping(DateTime.Now), -999, 999);

                // every endpoint of the client configuration accepts a connection
                foreach (Type contract in typeof(IDiagnosticService).Assembly.GetTypes().Where(type => type.Namespace == typeof(IDiagnosticService).Namespace && type.IsInterface))
                {
                    // The session event contract is duplex and needs a callback; every other
                    // contract goes through the non-public static Channel<T>, reached by
                    // reflection.
                    object channel = contract == typeof(ISessionEventService)
                        ? HostProcess.DuplexChannel<ISessionEventService>(new EventCallback())
                        : typeof(HostProcess).GetMethod("Channel", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).MakeGenericMethod(contract).Invoke(null, null);
                    ((IClientChannel)channel).Open();
                    ((IClientChannel)channel).Abort();
                }
            }
        }

        [Fact]
        public void MotorEventReachesSessionsByPollingAndByCallback()
        {
            using (new HostProcess())
            {
                // The controller is initialized first, so the motor calls below have a working
                // engine behind them.
                HostProcess.Channel<IAcquisitionControllerService>().Initialize();
                ISessionService sessions = HostProcess.Channel<ISessionService>();
                int polledSession = sessions.GetSessionId();
                // Two sessions are used: one is polled and one receives pushed callbacks, so both
                // delivery paths are checked on the same move.
                int pushedSession = sessions.GetSessionId();
                var callback = new EventCallback();
                HostProcess.DuplexChannel<ISessionEventService>(callback).Subscribe(pushedSession);

                IMotorService motors = HostProcess.Channel<IMotorService>();
                // Subscriptions belong to a session, so each session subscribes on its own.
                motors.SubscribeEvent(polledSession, MotorInstanceId.ReferenceArm, MotorEventType.MoveComplete);
                motors.SubscribeEvent(pushedSession, MotorInstanceId.ReferenceArm, MotorEventType.MoveComplete);
                // The target lies between the current position and the minimum; at 30000 with a
                // minimum of 0, it is 15001.
                int target = (motors.GetPosition(MotorInstanceId.ReferenceArm) + motors.GetMinimum(MotorInstanceId.ReferenceArm)) / 2 + 1;
                motors.SetPosition(MotorInstanceId.ReferenceArm, target);

                // A record is matched by instance type, motor id and event type, the last two sent
                // as integers.
                Func<EventRecord, bool> isMoveComplete = record => record.InstanceType == InstanceType.Motor
                    && record.InstanceId == (int)MotorInstanceId.ReferenceArm && record.EventType == (int)MotorEventType.MoveComplete;
                EventRecord pushed;
                Assert.True(callback.Events.TryTake(out pushed, 20000));
                Assert.True(isMoveComplete(pushed));
                Assert.NotNull(Poll(sessions, polledSession, isMoveComplete));
                // The position is compared only after the move has completed.
                Assert.True(motors.WaitForMoveComplete(MotorInstanceId.ReferenceArm, 10000));
                Assert.Equal(target, motors.GetPosition(MotorInstanceId.ReferenceArm));
            }
        }

        [Fact]
        public void AcquiredFramesComeThroughTheLargeDataStream()
        {
            using (new HostProcess())
            {
                IAcquisitionControllerService acquisition = HostProcess.Channel<IAcquisitionControllerService>();
                ISessionService sessions = HostProcess.Channel<ISessionService>();
                acquisition.Initialize();
                int session = sessions.GetSessionId();
                acquisition.SubscribeEvent(session, AcquisitionControllerEventType.AcquireComplete);
                acquisition.SetScanType(PatternType.Line, false);
                acquisition.Start();
                acquisition.Acquire();
                // The scan data is read only after AcquireComplete has been seen through polling.
                Assert.NotNull(Poll(sessions, session, record => record.InstanceType == InstanceType.Controller && record.EventType == (int)AcquisitionControllerEventType.AcquireComplete));

                IScanDataService scans = HostProcess.Channel<IScanDataService>();
                const ScanDataInstanceId raster = ScanDataInstanceId.AcquisitionDataOctDataRasterScanData;
                Assert.False(scans.IsNull(0, raster));
                int frameLength = scans.GetFrameWidth(0, raster) * scans.GetFrameHeight(0, raster);
                int frames = scans.GetNumberOfFrames(0, raster);
                // The whole raster comes through one stream, so its length must equal the frame
                // count times the bytes per frame.
                byte[] pixels = Fetch(scans.GetPixelData(0, raster));
                Assert.Equal(frames * frameLength, pixels.Length);
                Assert.Contains(pixels, value => value != 0);
                foreach (int frame in new[] { 0, frames - 1 })
                {
                    FrameDataData frameData = scans.GetFrameData(0, raster, frame);
                    // A frame's pixels travel only through its manifest, never inline in the
                    // reply.
                    Assert.Null(frameData.PixelData);
                    // The first and last frames must match their slices of the whole raster.
                    Assert.Equal(pixels.Skip(frame * frameLength).Take(frameLength), Fetch(frameData.LargeDataManifest));
                }
            }
        }

        [Fact]
        public void WatchdogStopsTheHostWhenTheClientEnds()
        {
            // The sleep binary is copied under its own name, so the watchdog can follow a process
            // of that name; it runs for 2 seconds.
            string client = Path.Combine(Path.GetTempPath(), "octwdclient");
            File.Copy("/bin/sleep", client, true);
            using (new HostProcess())
            {
                using (Process clientProcess = Process.Start(client, "2"))
                {
                    // The watchdog is started while the client process is still alive.
                    HostProcess.Channel<IDiagnosticService>().StartWatchdog("octwdclient");
                    clientProcess.WaitForExit();
                }
                // The host is still running right after the client exits, and it must stop within
                // 45 s.
                Assert.True(HostProcess.IsRunning);
                Stopwatch stopwatch = Stopwatch.StartNew();
                while (HostProcess.IsRunning && stopwatch.ElapsedMilliseconds < 45000) Thread.Sleep(500);
                Assert.False(HostProcess.IsRunning);
            }
        }

        [Fact]
        public void StatusLogWritesTheConfiguredFields()
        {
            // The log is read from the test folder, which the host is started from.
            string logFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "OctEngineOperationLog.csv");
            using (new HostProcess())
            {
                IDiagnosticService diagnostic = HostProcess.Channel<IDiagnosticService>();
                for (int i = 0; i < 3; i++) diagnostic.Echo(i);
                // The pause gives the host time to write its entries, and the file is read only
                // after the host has been stopped.
                Thread.Sleep(1000);
            }
            string[] lines = File.ReadAllLines(logFile);
            // The header row ends with the service, operation and duration columns, and each Echo
            // call adds a row for DiagnosticService.
            Assert.EndsWith("serviceName,operationName,duration", lines[0]);
            Assert.Contains(lines, line => line.Contains("DiagnosticService,Echo,"));
        }
    }
}
