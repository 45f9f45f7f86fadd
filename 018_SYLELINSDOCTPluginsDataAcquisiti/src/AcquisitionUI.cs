using System;

namespace SYLELIN.SDOCT.Plugins.DataAcquisition
{
    /// <summary>The parts of the host's acquisition screen that the plug-in switches on and off while it scans.</summary>
    public interface IAcquisitionUI
    {
        void EnableScanSelection(bool enable);

        void EnableNavigationBar(bool enable);
    }

    /// <summary>
    /// An acquisition the operator controls by hand: it shows the operator the plug-in's messages
    /// until it is completed.
    /// </summary>
    public class ManualControlOperation : IDisposable
    {
        public event EventHandler<string> UserMessageChanged;
        public event EventHandler Completed;

        public string UserMessage { get; private set; }
        public bool IsCompleted { get; private set; }

        public void SetUserMessage(string message)
        {
            UserMessage = message;
            var handler = UserMessageChanged;
            if (handler != null) handler(this, message);
        }

        /// <summary>Completes the operation, releases it and clears the caller's reference to it.</summary>
        public static void CompleteAndDispose(ref ManualControlOperation operation)
        {
            if (operation == null) return;
            operation.IsCompleted = true;
            var handler = operation.Completed;
            if (handler != null) handler(operation, EventArgs.Empty);
            operation.Dispose();
            operation = null;
        }

        public void Dispose()
        {
            UserMessageChanged = null;
            Completed = null;
        }
    }

    /// <summary>What the acquisition screen shows during a tracked acquisition.</summary>
    public class AcquisitionDisplayState
    {
    }
}
