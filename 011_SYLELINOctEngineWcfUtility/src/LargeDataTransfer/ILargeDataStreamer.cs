namespace SYLELIN.OctEngine.Wcf.Utility.LargeDataTransfer
{
    /// <summary>
    /// Moves the bytes of a block held by another depot (usually in another process) into a local buffer.
    /// </summary>
    public interface ILargeDataStreamer
    {
        bool TransferToBuffer(int dataId, byte[] destinationBuffer, int length);

        void CloseBuffer(int dataId);
    }
}
