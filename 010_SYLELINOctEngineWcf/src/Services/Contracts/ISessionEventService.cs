/*
 * Its CallbackContract means it needs a duplex binding, over which the host can call
 * ISessionEventCallback.ReportEvent for a subscribed session id.
 */
using System.ServiceModel;
using SYLELIN.OctEngine.Wcf.Services.Contracts.Callbacks;

namespace SYLELIN.OctEngine.Wcf.Services.Contracts
{
    [ServiceContract(CallbackContract = typeof(ISessionEventCallback))]
    public interface ISessionEventService
    {
        [OperationContract]
        void Subscribe(int sessionId);

        [OperationContract]
        void Unsubscribe(int sessionId);
    }
}
