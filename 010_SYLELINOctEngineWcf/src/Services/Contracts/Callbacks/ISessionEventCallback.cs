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
        [OperationContract]
        void ReportEvent(EventRecord eventRecord);
    }
}
