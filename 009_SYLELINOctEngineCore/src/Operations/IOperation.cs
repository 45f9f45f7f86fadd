/*
 * Declares the contract for automatic adjustments and the event data they raise. Started carries a
 * frame index, and Completed carries the outcome together with the exception of a failed run.
 * Start begins a run, Stop ends it and Reset undoes it.
 */
using System;

namespace SYLELIN.OctEngine.Core.Operations
{
    public enum OperationCompleteStatus { Success = 0, Failed, Stopped, NotSupported }

    public class OperationStartEventArgs : EventArgs
    {
        public OperationStartEventArgs(int autoPFrameIndex) { AutoPFrameIndex = autoPFrameIndex; }
        public int AutoPFrameIndex { get; private set; }
    }

    public class OperationCompleteEventArgs : EventArgs
    {
        public OperationCompleteEventArgs(OperationCompleteStatus status, Exception exception) { Status = status; Exception = exception; }
        public OperationCompleteStatus Status { get; private set; }
        /// <summary>
        /// Operation leaves this null when the status is Success or Stopped.
        /// </summary>
        public Exception Exception { get; private set; }
    }

    /// <summary>An automatic adjustment (focus, reference arm, polarization...) that runs over the devices.</summary>
    public interface IOperation
    {
        event EventHandler<OperationStartEventArgs> Started;
        event EventHandler<OperationCompleteEventArgs> Completed;
        bool IsSupported { get; }
        bool IsEnabled { get; }
        bool DoPostOperationSetup { get; set; }
        void Start();
        void Start(int minimumMotorPosition, int maximumMotorPosition);
        void Stop();
        void Reset();
    }
}
