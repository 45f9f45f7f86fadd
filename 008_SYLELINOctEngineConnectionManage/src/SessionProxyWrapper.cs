/*
 * Forwards ISessionService operations to a remote client obtained through CheckConnection. Each
 * call runs as a delegate passed to CallService together with the method's own name.
 * GetEventsSinceTick, CloseSession and GetSubscribedEvents take a session id, while Shutdown and
 * SetOctEngineConfigurationPath do not, and GetSessionId takes no arguments.
 */
using System;
using System.Diagnostics;
using System.ServiceModel;
using SYLELIN.OctEngine.Wcf.Data;
using SYLELIN.OctEngine.Wcf.Services.Contracts;
using SYLELIN.OctEngine.Wcf.Services.Data;

namespace SYLELIN.OctEngine.ConnectionManager
{
    internal class SessionProxyWrapper : BaseProxyWrapper<ISessionService>, ISessionService
    {
        internal SessionProxyWrapper(BindingCode bindingCode)
            : base(bindingCode, "ISessionService")
        {}
        
        public int GetSessionId()
        {
            ISessionService client = CheckConnection();
            RemoteServiceCallDelegate<int> call = () =>
            {
                return client.GetSessionId();
            };
            return CallService(client, call, new StackFrame().GetMethod().Name);
        }
        
        /// <summary>
        /// ticks is forwarded as a long without conversion, so the caller must pass a value in
        /// whatever tick unit the service expects; the returned EventRecord array comes back
        /// unchanged.
        /// </summary>
        public EventRecord[] GetEventsSinceTick(int sessionId, long ticks)
        {
            ISessionService client = CheckConnection();
            RemoteServiceCallDelegate<EventRecord[]> call = () =>
            {
                return client.GetEventsSinceTick(sessionId, ticks);
            };
            return CallService(client, call, new StackFrame().GetMethod().Name);
        }
        
        public void CloseSession(int sessionId)
        {
            ISessionService client = CheckConnection();
            RemoteServiceCallDelegate call = () =>
            {
                client.CloseSession(sessionId);
            };
            CallService(client, call, new StackFrame().GetMethod().Name);
        }
        
        /// <summary>
        /// Unlike CloseSession, Shutdown carries no session id, so nothing in this call ties it to
        /// a single session.
        /// </summary>
        public void Shutdown()
        {
            ISessionService client = CheckConnection();
            RemoteServiceCallDelegate call = () =>
            {
                client.Shutdown();
            };
            CallService(client, call, new StackFrame().GetMethod().Name);
        }
        
        /// <summary>
        /// The configuration path string is forwarded as given, with no check or normalising in
        /// this wrapper.
        /// </summary>
        public void SetOctEngineConfigurationPath(String configurationPath)
        {
            ISessionService client = CheckConnection();
            RemoteServiceCallDelegate call = () =>
            {
                client.SetOctEngineConfigurationPath(configurationPath);
            };
            CallService(client, call, new StackFrame().GetMethod().Name);
        }
        
        /// <summary>
        /// The service's EventListenerData array for the given session is returned as it is.
        /// </summary>
        public EventListenerData[] GetSubscribedEvents(int sessionId)
        {
            ISessionService client = CheckConnection();
            RemoteServiceCallDelegate<EventListenerData[]> call = () =>
            {
                return client.GetSubscribedEvents(sessionId);
            };
            return CallService(client, call, new StackFrame().GetMethod().Name);
        }
    }
}
