/*
 * Tests two parts of the WCF utility library inside this process, without a host. One part is the
 * status aggregates that StatusManager builds from submitted reports, served by StatusService. The
 * other is LargeDataDeliveryDepot, with its count limit, its expiry of blocks and retrieval
 * through a streamer that fails.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using SYLELIN.OctEngine.Wcf.Utility;
using SYLELIN.OctEngine.Wcf.Utility.LargeDataTransfer;
using SYLELIN.OctEngine.Wcf.Utility.Service;
using Xunit;

namespace SYLELIN.OctEngine.Wcf.Tests
{
    /// <summary>The status aggregates and the large data depot the host rests on, in this process.</summary>
    public class UtilityTests
    {
        /// <summary>
        /// Its TransferToBuffer always reports failure, which makes a streamed retrieval return
        /// null.
        /// </summary>
        private sealed class FailingStreamer : ILargeDataStreamer
        {
            public bool TransferToBuffer(int dataId, byte[] destinationBuffer, int length) { return false; }
            public void CloseBuffer(int dataId) { }
        }

        [Fact]
        public void StatusServiceReturnsTheConfiguredAggregates()
        {
            // StatusManager's BackgroundWorker loops for the life of the process; it must not take one of the test
            // framework's synchronization-context threads.
            SynchronizationContext.SetSynchronizationContext(null);
            StatusManager.Instance.LoadConfiguration(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "StatusTest.config"));
            // The testCount, testAverage and testMaximum aggregates come from these four reports:
            // the count is 4, the average is (10 + 20 + 30 + 60) / 4 = 30 and the maximum is 60.
            foreach (double duration in new[] { 10.0, 20.0, 30.0, 60.0 })
            {
                StatusReport report = ApplicationStatus.OpenStatusReport("testLog");
                // a report that leaves a field out is logged too
                if (duration != 30.0) report.Report("name", "call");
                report.Report("duration", duration);
                report.Submit();
            }
            // Submitted reports are handled on the background worker, so the test waits before
            // reading the aggregates.
            Thread.Sleep(700);

            var aggregates = new StatusService().GetStatusAggregates("Test").ToDictionary(aggregate => aggregate.Name, aggregate => aggregate.Value);
            Assert.Equal("4", aggregates["testCount"]);
            Assert.Equal("30", aggregates["testAverage"]);
            Assert.Equal("60", aggregates["testMaximum"]);
            // An unknown group gives an empty result rather than an error.
            Assert.Empty(new StatusService().GetStatusAggregates("NoSuchGroup"));
            Assert.Equal("testLog", new StatusService().GetLogLayout("testLog").Heading);
        }

        [Fact]
        public void DepotIsFullWhileMaxDataCountLiveBlocksAreHeld()
        {
            // Only blocks submitted with an expiry count toward MaxDataCount. Here that means
            // first and second, while kept is submitted without one.
            var depot = new LargeDataDeliveryDepot { MaxDataCount = 2 };
            // The cast to byte wraps, so 255 is followed by 0, and the array repeats every 256
            // bytes.
            var data = Enumerable.Range(0, 100000).Select(i => (byte)i).ToArray();
            LargeDataManifest kept = depot.SubmitData(data, 5000, 0, false);
            LargeDataManifest first = depot.SubmitData(data, data.Length, 0, false, 60000);
            Assert.False(depot.IsFull);
            LargeDataManifest second = depot.SubmitData(data, data.Length, 0, false, 60000);
            Assert.True(depot.IsFull);

            // data that does not expire is always kept; taking a live block away makes room again
            Assert.Equal(5000, depot.RetrieveData(kept.DataId).Length);
            // The returned Buffer can be longer than the data, so only the first data.Length bytes
            // are compared.
            Assert.Equal(data, depot.RetrieveData(second.DataId).Buffer.Take(data.Length));
            depot.RemoveData(first.DataId);
            Assert.False(depot.IsFull);
        }

        [Fact]
        public void DepotDropsExpiredBlocksAndFailedRetrievals()
        {
            var depot = new LargeDataDeliveryDepot();
            // The 20 ms sleep lets this block's expiry of 1 lapse before RemoveExpiredBlocks runs,
            // while the block submitted without an expiry stays.
            LargeDataManifest expiring = depot.SubmitData(new byte[10], 10, 0, false, 1);
            LargeDataManifest kept = depot.SubmitData(new byte[10], 10, 0, false);
            Thread.Sleep(20);
            depot.RemoveExpiredBlocks();
            Assert.Null(depot.RetrieveData(expiring.DataId));
            Assert.NotNull(depot.RetrieveData(kept.DataId));

            Assert.Null(depot.RetrieveData(new FailingStreamer(), kept, 0, false));
        }
    }
}
