/*
 * Event-argument types the engine raises for acquisition and processing results, data changes,
 * locations and reconstructed OCT frames. Each one only carries values set through its constructor
 * or properties and does no work of its own.
 */
using System;

namespace SYLELIN.OctEngine.Core
{
    public class AcquireCompleteEventArgs : EventArgs
    {
        /// <summary>
        /// Status and Exception stay settable, unlike in ProcessingCompleteEventArgs, so a handler
        /// can change what later handlers of the same event see.
        /// </summary>
        public AcquireCompleteEventArgs(AcquireCompleteStatus status, Exception exception) { Status = status; Exception = exception; }
        public AcquireCompleteStatus Status { get; set; }
        public Exception Exception { get; set; }
    }

    public class ProcessingCompleteEventArgs : EventArgs
    {
        public ProcessingCompleteEventArgs(ProcessingCompleteStatus status, Exception exception, int algorithmVersion)
        { Status = status; Exception = exception; AlgorithmVersion = algorithmVersion; }
        public ProcessingCompleteStatus Status { get; private set; }
        public Exception Exception { get; private set; }
        public int AlgorithmVersion { get; private set; }
    }

    public class DataChangedEventArgs<T> : EventArgs
    {
        /// <summary>
        /// ImageSettings raises these with the value before and after a change, and builds one only
        /// when the two differ.
        /// </summary>
        public DataChangedEventArgs(T oldValue, T newValue) { OldValue = oldValue; NewValue = newValue; }
        public T OldValue { get; private set; }
        public T NewValue { get; private set; }
    }

    public class DataEventArgs : EventArgs
    {
        public DataEventArgs() { }
        /// <summary>
        /// Neither constructor sets AcquisitionId; it stays null until assigned.
        /// </summary>
        public DataEventArgs(string name, object value) { Name = name; Value = value; }
        public string Name { get; set; }
        public object Value { get; set; }
        public string AcquisitionId { get; set; }
    }

    public class LocationEventArgs : EventArgs
    {
        public LocationEventArgs(System.Windows.Point location) { Location = location; }
        public System.Windows.Point Location { get; private set; }
    }

    /// <summary>A reconstructed OCT frame (B-scan) as delivered by the OCT camera.</summary>
    public class FrameReconstructedEventArgs : EventArgs
    {
        /// <summary>
        /// The frame array is stored as given, not copied, so the receiver shares the sender's
        /// buffer.
        /// </summary>
        public FrameReconstructedEventArgs(int frameWidth, int frameHeight, int sliceIndex, byte[] frame, double timeStamp, int frameType)
        { FrameWidth = frameWidth; FrameHeight = frameHeight; SliceIndex = sliceIndex; Frame = frame; TimeStamp = timeStamp; FrameType = frameType; }
        public int FrameWidth { get; private set; }
        public int FrameHeight { get; private set; }
        public int SliceIndex { get; private set; }
        public byte[] Frame { get; private set; }
        public double TimeStamp { get; private set; }
        public int FrameType { get; private set; }
    }
}
