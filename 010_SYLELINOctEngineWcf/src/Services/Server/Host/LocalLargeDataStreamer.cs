/*
 * Serves the large-data streamer contract in-process, working directly on the single delivery
 * depot owned by LargeDataManager.
 */
using System;

using SYLELIN.OctEngine.Wcf.Services.Service;
using SYLELIN.OctEngine.Wcf.Utility.LargeDataTransfer;

namespace SYLELIN.OctEngine.Wcf.Services.Server.Host
{
	class LocalLargeDataStreamer : ILargeDataStreamer
	{
		#region ILargeDataStreamer Members

		/// <summary>
		/// Closing a buffer discards its data from that depot.
		/// </summary>
		public void CloseBuffer( int dataId )
		{
			LargeDataManager.Instance.LargeDataDeliveryDepot.RemoveData( dataId );
		}

		public bool TransferToBuffer( int dataId, byte[] destinationBuffer, int length )
		{
			throw new NotImplementedException();
		}

		#endregion
	}
}
