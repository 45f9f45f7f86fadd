/*
 * Manages the client side of sessions. It creates and closes sessions in the shared SessionIndex,
 * hands out events recorded since a tick, lists subscribed events and shuts the index down. A
 * client calls GetSessionId first and passes the returned id to the other methods. Each method
 * except SetOctEngineConfigurationPath runs through ExecuteOperation under its own name.
 */
using System.Linq;
using System.ServiceModel;
using System.Diagnostics;

using SYLELIN.OctEngine.Core;
using SYLELIN.OctEngine.Wcf.Services.Contracts;
using SYLELIN.OctEngine.Wcf.Services.Contracts.Callbacks;
using SYLELIN.OctEngine.Wcf.Services.Host;
using SYLELIN.OctEngine.Wcf.Utility;
using SYLELIN.OctEngine.Wcf.Data;

namespace SYLELIN.OctEngine.Wcf.Services.Service
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerCall,
        ConcurrencyMode = ConcurrencyMode.Multiple,
        IncludeExceptionDetailInFaults = false)]
    public class SessionService : BaseService, ISessionService
    {
        public SessionService() : base("SessionService") { }

        public void SetOctEngineConfigurationPath(string configurationPath)
        {
            // Writes the static ConfigurationPath on OctEngineHost directly, outside any
            // ServiceOperation. Every later use of the host sees the new value.
            OctEngineHost.ConfigurationPath = configurationPath;
        }

        public int GetSessionId() 
        {
            // The status is reported before the session is created, so it is logged even if
            // creation fails.
            ApplicationStatus.ReportGeneralStatus("start client up");

            var operation = new ServiceOperation<int>(() => { return SessionIndex.Instance.CreateSession().SessionId; });
            return ExecuteOperation(operation, new StackFrame().GetMethod().Name);
        }

        public void CloseSession(int sessionId) 
        {
            var operation = new ServiceOperation(() => { SessionIndex.Instance.CloseSession(sessionId); });
            ExecuteOperation(operation, new StackFrame().GetMethod().Name);
        }
        
		public EventRecord[] GetEventsSinceTick(int sessionId, long ticks)
        {
            // The listener's events after the given tick are copied into an array, so the reply
            // carries a fixed snapshot.
            var operation = new ServiceOperation<EventRecord[]>(() => { return SessionIndex.Instance.GetSession(sessionId).EventListener.GetEventsSinceTick(ticks).ToArray(); });
            return ExecuteOperation(operation, new StackFrame().GetMethod().Name);
        }

        public Services.Data.EventListenerData[] GetSubscribedEvents(int sessionId)
        {
            var operation = new ServiceOperation<Services.Data.EventListenerData[]>(() => { return SessionIndex.Instance.GetSession(sessionId).EventListener.GetSubscribedEvents(); });
            return ExecuteOperation(operation, new StackFrame().GetMethod().Name);
        }

        public void Shutdown()
        {
            var operation = new ServiceOperation(() => {
            	ApplicationStatus.ReportGeneralStatus("Shutting down SYLELIN.OctEngine.Wcf.Services");
            	// The status is reported first, then SessionIndex shuts down, all inside one
            	// operation.
            	SessionIndex.Instance.Shutdown();
            });
            ExecuteOperation(operation, new StackFrame().GetMethod().Name);
        }
    }
}
