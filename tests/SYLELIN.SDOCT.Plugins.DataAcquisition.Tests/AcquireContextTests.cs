/*
 * Checks the calls that acquisition contexts make on their UI, and how they work with their
 * operation. RecordingUI logs each call as a string, so the exact order of the toggles can be
 * compared. The normal context turns scan selection off in SetupUI and back on in RestoreUI. It
 * passes its user message on to the operation, records a cancel, and raises the operation's
 * Completed event in CompleteAndDispose. The tracking context also toggles the navigation bar,
 * each time after scan selection.
 */
using System.Collections.Generic;
using SYLELIN.SDOCT.Acquisition.InfoModel;
using SYLELIN.SDOCT.Common.InfoModel;
using Xunit;

namespace SYLELIN.SDOCT.Plugins.DataAcquisition.Tests
{
    public class AcquireContextTests
    {
        class RecordingUI : IAcquisitionUI
        {
            public readonly List<string> Calls = new List<string>();
            public void EnableScanSelection(bool enable) { Calls.Add("scan " + enable); }
            public void EnableNavigationBar(bool enable) { Calls.Add("nav " + enable); }
        }

        [Fact]
        public void NormalContextTogglesScanSelectionPassesMessagesAndSeesACancel()
        {
            var ui = new RecordingUI();
            var operation = new ManualControlOperation();
            bool completed = false;
            operation.Completed += (s, e) => completed = true;
            var context = new NormalAcquisitionContext(ui, operation, new IrisImageFrame(), EyeSite.OD);
            context.SetupUI();
            context.SetUserMessage("Hold still");
            Assert.False(context.Canceled);
            context.Cancel();
            context.RestoreUI();
            context.CompleteAndDispose();
            // SetUserMessage, Cancel and CompleteAndDispose make no UI calls; only setup and
            // restore show up in the log.
            Assert.Equal(new[] { "scan False", "scan True" }, ui.Calls);
            Assert.Equal("Hold still", operation.UserMessage);
            Assert.True(context.Canceled);
            // CompleteAndDispose raised the operation's Completed event.
            Assert.True(completed);
        }

        [Fact]
        public void TrackingContextAlsoTogglesTheNavigationBar()
        {
            var ui = new RecordingUI();
            var context = new TrackingAcquisitionContext(ui, new AcquisitionDisplayState(), new IrisImageFrame(), EyeSite.OS);
            context.SetupUI();
            context.RestoreUI();
            Assert.Equal(new[] { "scan False", "nav False", "scan True", "nav True" }, ui.Calls);
        }
    }
}
