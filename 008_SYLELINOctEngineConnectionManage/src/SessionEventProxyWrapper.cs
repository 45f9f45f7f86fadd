/*
 * Wraps ISessionEventService and supplies a WCF InstanceContext holding a
 * ClientSessionEventCallback for the stored ClientSession, which is the form duplex channels use
 * to receive calls from the service. Subscribe and Unsubscribe forward a session id through the
 * same CheckConnection and CallService steps as the other wrappers.
 */
using System;
using System.Diagnostics;
using System.ServiceModel;
using SYLELIN.OctEngine.Wcf.Services.Contracts;

namespace SYLELIN.OctEngine.ConnectionManager
{
    internal class SessionEventProxyWrapper : BaseProxyWrapper<ISessionEventService>, ISessionEventService
    {
        private ClientSession _clientSession;

        internal SessionEventProxyWrapper(BindingCode bindingCode, ClientSession clientSession)
            : base(bindingCode, "ISessionEventService")
        {
            _clientSession = clientSession;
        }

        /// <summary>
        /// Each call creates a new callback object, but every one of them wraps the single
        /// ClientSession given to the constructor.
        /// </summary>
        protected override InstanceContext GetInstanceContext()
        {
            ClientSessionEventCallback callback = new ClientSessionEventCallback(_clientSession);
            return new InstanceContext(callback);
        }
        
        public void Subscribe(int sessionId)
        {
            ISessionEventService client = CheckConnection();
            RemoteServiceCallDelegate call = () =>
            {
                client.Subscribe(sessionId);
            };
            CallService(client, call, new StackFrame().GetMethod().Name);
        }
        
        public void Unsubscribe(int sessionId)
        {
            ISessionEventService client = CheckConnection();
            RemoteServiceCallDelegate call = () =>
            {
                client.Unsubscribe(sessionId);
            };
            CallService(client, call, new StackFrame().GetMethod().Name);
        }
    }
}
