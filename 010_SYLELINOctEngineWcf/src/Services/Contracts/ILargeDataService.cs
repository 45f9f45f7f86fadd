/*
 * Declares a WCF contract that hands out a Stream for a data id and later closes it, using the
 * same id for both calls.
 */
using System.ServiceModel;
using System.IO;

namespace SYLELIN.OctEngine.Wcf.Services.Contracts
{
    [ServiceContract(SessionMode = SessionMode.Allowed)]
    public interface ILargeDataService
    {
        [OperationContract]
        Stream GetTransferStream(int dataId);

        [OperationContract]
        void CloseTransferStream(int dataId);
    }
}
