/*
 * Moves one frame of pixel data, either inline in PixelData or, when a LargeDataDeliveryDepot is
 * given, as a LargeDataManifest whose bytes the receiver pulls separately. The sender uses the
 * constructor or Initialize. The receiver calls ToFrameData with a streamer and a buffer, which
 * fetches the bytes named by the manifest before building the FrameData.
 */
using System.Runtime.Serialization;
using SYLELIN.OctEngine.Core;
using SYLELIN.OctEngine.Wcf.Utility.LargeDataTransfer;

namespace SYLELIN.OctEngine.Wcf.Data
{
    [DataContract]
    public class FrameDataData
    {
        #region Constructors
        
        public FrameDataData()
        {
            Frame = 0;
            Height = 0;
            Width = 0;
            // An empty array rather than null, so ToFrameData on a default instance still has
            // pixel data to pass.
            PixelData = new byte[0];
        }

        public FrameDataData(FrameData frameData, LargeDataDeliveryDepot largeDataDeliveryDepot)
        {
            Initialize(frameData, largeDataDeliveryDepot);
        }

        internal void Initialize(FrameData frameData, LargeDataDeliveryDepot largeDataDeliveryDepot)
        {
            Frame = frameData.Frame;
            Height = frameData.Height;
            Width = frameData.Width;

            if (largeDataDeliveryDepot == null)
            {
                PixelData = frameData.PixelData;
            }
            else
            {
                largeDataDeliveryDepot.RemoveExpiredBlocks();
                // The byte count is Width * Height, one byte per pixel, so 512 x 496 gives 253952.
                // PixelData is not set on this path, so only the manifest carries the pixels.
                LargeDataManifest = largeDataDeliveryDepot.SubmitData(frameData.PixelData, Width * Height, 40000, false, 2000);
            }
        }
        #endregion

        public FrameData ToFrameData(ILargeDataStreamer largeDataStreamer, byte[] pixelDataDestinationBuffer)
        {
            if (LargeDataManifest != null)
            {
                var totalBytes = Height * Width;
                // Reads the smaller of the frame size and the manifest size: a 253952-byte frame
                // with 200000 bytes in the manifest transfers 200000. The caller's buffer then
                // becomes this object's PixelData.
                if (LargeDataManifest.DataBytes < totalBytes)
                {
                    totalBytes = LargeDataManifest.DataBytes;
                }
                largeDataStreamer.TransferToBuffer(LargeDataManifest.DataId, pixelDataDestinationBuffer, totalBytes);
                PixelData = pixelDataDestinationBuffer;
            }
            return ToFrameData();
        }

        public FrameData ToFrameData()
        {
            var frameData = new FrameData(Width, Height, Frame, PixelData) {PixelData = PixelData};
            return frameData;
        }


        [DataMember]
        public int Frame { get; set; }

        [DataMember]
        public int Height { get; set; }

        [DataMember]
        public byte[] PixelData { get; set; }

        [DataMember]
        public int Width { get; set; }

        #region LargeDataDelivery

        [DataMember]
        public LargeDataManifest LargeDataManifest { get; set; }

        #endregion
    }
}
