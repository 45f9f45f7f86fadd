using System.ServiceModel;
using SYLELIN.OctEngine.Wcf.Data;

namespace SYLELIN.OctEngine.Wcf.Services.Contracts.Callbacks
{
    /// <summary>
    /// Every event reaches the client through this single operation as an EventRecord, whatever its
    /// source.
    /// </summary>
    public interface ISessionEventCallback
    {
        // One-way: Mono's NetTcp duplex cannot carry a callback that waits for a reply (the client cannot dispatch it
        // and the host times out); the host does not use a reply.
        [OperationContract(IsOneWay = true)]
        void ReportEvent(EventRecord eventRecord);
    }
}
