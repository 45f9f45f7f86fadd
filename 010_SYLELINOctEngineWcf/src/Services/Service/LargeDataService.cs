/*
 * Hands the large data depot's blocks to clients, one service instance per call. A client reads a
 * block through GetTransferStream and then calls CloseTransferStream with the same id to remove it
 * from the depot. Both operations are wrapped in a ServiceOperation and run through the base
 * class's ExecuteOperation under the calling method's name.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.ServiceModel;
using SYLELIN.OctEngine.Wcf.Services.Contracts;
using SYLELIN.OctEngine.Wcf.Utility.LargeDataTransfer;

namespace SYLELIN.OctEngine.Wcf.Services.Service
{
    /// <summary>
    /// Streams the blocks of the host's large data depot (submitted by the other services, named by
    /// their manifests) to the client, which closes each id after reading it.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerCall, ConcurrencyMode = ConcurrencyMode.Multiple, IncludeExceptionDetailInFaults = false)]
    public class LargeDataService : BaseService, ILargeDataService
    {
        public LargeDataService()
            : base("LargeDataService")
        {
        }

        public Stream GetTransferStream(int dataId)
        {
            var operation = new ServiceOperation<Stream>(() =>
            {
                LargeDataBlock block = LargeDataManager.Instance.LargeDataDeliveryDepot.RetrieveData(dataId);
                // An id that was never submitted or was already removed gives null here and fails
                // the call.
                if (block == null)
                {
                    throw new InvalidOperationException("No large data block with id '" + dataId + "' (closed or expired).");
                }
                // The stream is read-only and covers only the block's first Length bytes. It wraps
                // the block's buffer without copying it.
                return new MemoryStream(block.Buffer, 0, block.Length, false);
            });
            return ExecuteOperation(operation, new StackFrame().GetMethod().Name);
        }

        public void CloseTransferStream(int dataId)
        {
            var operation = new ServiceOperation(() => LargeDataManager.Instance.LargeDataDeliveryDepot.RemoveData(dataId));
            ExecuteOperation(operation, new StackFrame().GetMethod().Name);
        }
    }
}
