/*
 * Carries an acquired-image event across a data contract by holding its timestamp and a
 * FrameDataData built with a LargeDataDeliveryDepot. The constructor copies event arguments in,
 * and the two ToAcquiredImageEventArgs overloads rebuild event arguments from the stored fields.
 */
using SYLELIN.OctEngine.Wcf.Utility.LargeDataTransfer;
using System.Runtime.Serialization;
using SYLELIN.OctEngine.Core;
using SYLELIN.OctEngine.Core.Devices;

// ReSharper disable InconsistentNaming
#pragma warning disable 1591

namespace SYLELIN.OctEngine.Wcf.Data
{
    [DataContract]
    public class FrameEventData
    {
        public FrameEventData( AcquiredImageEventArgs args, LargeDataDeliveryDepot largeDataDeliveryDepot )
        {
            Initialize( args, largeDataDeliveryDepot );
        }

        private void Initialize( AcquiredImageEventArgs args, LargeDataDeliveryDepot largeDataDeliveryDepot )
        {
            Timestamp = args.TimeStamp;
            // An existing FrameDataData is re-initialized in place rather than replaced, so a new
            // object is allocated only when none is set.
            if ( FrameData == null )
            {
                FrameData = new FrameDataData( args.FrameData, largeDataDeliveryDepot );
            }
            else
            {
                FrameData.Initialize( args.FrameData, largeDataDeliveryDepot );
            }
        }

        public AcquiredImageEventArgs ToAcquiredImageEventArgs( byte[] pixelDataDestinationBuffer )
        {
            var frameData         = FrameData.ToFrameData();
            // Overwrites whatever PixelData ToFrameData produced with the caller's buffer.
            frameData.PixelData = pixelDataDestinationBuffer;
            var args = new AcquiredImageEventArgs( frameData, Timestamp );
            return args;
        }

        /// <summary>
        /// Leaves PixelData as ToFrameData returns it.
        /// </summary>
        public AcquiredImageEventArgs ToAcquiredImageEventArgs()
        {
            var frameData = FrameData.ToFrameData();
            var args = new AcquiredImageEventArgs( frameData, Timestamp );
            return args;
        }

        /// <summary>
        /// Only these two properties take part in serialization.
        /// </summary>
        [DataMember]
        public FrameDataData FrameData { get; set; }
        [DataMember]
        public uint Timestamp { get; set; }
    }
}
