/*
 * Hands out int session ids and takes them back in the event queries, in subscription listing and
 * in CloseSession, while Shutdown and SetOctEngineConfigurationPath take no session id.
 * GetEventsSinceTick takes a long tick count and returns an EventRecord array, the same record
 * type the duplex callback delivers.
 */
using System.ServiceModel;
using SYLELIN.OctEngine.Wcf.Data;
using SYLELIN.OctEngine.Wcf.Services.Data;
using SYLELIN.OctEngine.Wcf.Utility;

namespace SYLELIN.OctEngine.Wcf.Services.Contracts
{
    [ServiceContract(SessionMode = SessionMode.Allowed)]
    public interface ISessionService
    {
        [OperationContract]
        int GetSessionId();

        [OperationContract]
        EventRecord[] GetEventsSinceTick(int sessionId, long ticks);

        [OperationContract]
        void CloseSession(int sessionId);

        [OperationContract]
        void Shutdown();

        [OperationContract]
        void SetOctEngineConfigurationPath(string configurationPath);

        [OperationContract]
        EventListenerData[] GetSubscribedEvents(int sessionId);
    }
}
