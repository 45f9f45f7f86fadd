/*
 * Registers or removes the calling client's duplex callback channel with the event listener of a
 * given session. Both calls run through ExecuteOperation under their own method names, and the
 * session comes from the shared SessionIndex.
 */
using System.ServiceModel;

using SYLELIN.OctEngine.Wcf.Services.Contracts;
using SYLELIN.OctEngine.Wcf.Services.Contracts.Callbacks;
using System.Diagnostics;

namespace SYLELIN.OctEngine.Wcf.Services.Service
{
	[ServiceBehavior(InstanceContextMode = InstanceContextMode.PerCall,
		ConcurrencyMode = ConcurrencyMode.Multiple,
		IncludeExceptionDetailInFaults = false)]

	public class SessionEventService : BaseService, ISessionEventService
	{
		public SessionEventService() : base("SessionEventService") { }

		public void Subscribe(int sessionId)
		{
			var operation = new ServiceOperation(() =>
			{
				// The callback channel comes from the current operation context. It is the
				// connection of the client making this call, so each client subscribes only
				// itself.
				ISessionEventCallback connection = OperationContext.Current.GetCallbackChannel<ISessionEventCallback>();
				SessionIndex.Instance.GetSession(sessionId).EventListener.SubscribeEventCallback(connection);
			});

			ExecuteOperation(operation, new StackFrame().GetMethod().Name);
		}

		public void Unsubscribe(int sessionId)
		{
			var operation = new ServiceOperation(() =>
			{
				ISessionEventCallback connection = OperationContext.Current.GetCallbackChannel<ISessionEventCallback>();
				// The channel is taken from the call context again and not stored anywhere, so
				// removal relies on the listener recognising this channel as the one subscribed
				// earlier.
				SessionIndex.Instance.GetSession(sessionId).EventListener.UnsubscribeEventCallback(connection);
			});

			ExecuteOperation(operation, new StackFrame().GetMethod().Name);
		}
	}
}
