/*
 * Relays IOperationService calls to the remote client obtained from the BaseProxyWrapper base. The
 * calls cover starting, ranged starting, stopping, resetting, support and enabled queries, the
 * post-operation-setup flag, and event subscription. Each method calls CheckConnection and
 * captures the returned client and its arguments in an anonymous delegate. It then passes the
 * client, the delegate and its own name, read from the current stack frame, to CallService.
 * Result-bearing methods use the generic delegate and return CallService's value; no state is kept
 * in this class.
 */
namespace SYLELIN.OctEngine.ConnectionManager
{
    using SYLELIN.OctEngine.Wcf.Services.Contracts;
    using System.ServiceModel;
    using SYLELIN.OctEngine.Wcf.Data;
    using System.Diagnostics;

    /// <summary>
    /// Implementing the contract while deriving from the base over it lets callers treat this
    /// wrapper as an IOperationService.
    /// </summary>
    internal class OperationProxyWrapper : BaseProxyWrapper<IOperationService>, IOperationService
    {
        #region Constructors

        /// <summary>
        /// The base receives the binding code and the contract name "IOperationService" as a
        /// string.
        /// </summary>
        internal OperationProxyWrapper(BindingCode bindingCode) : base(bindingCode, "IOperationService")
        {
            
        }

        #endregion

        #region IOperationService Members

        /// <summary>
        /// The OperationInstanceId is captured by the delegate and reaches the remote Start only
        /// when CallService invokes it.
        /// </summary>
        public void Start(OperationInstanceId instanceId)
        {
            IOperationService client = CheckConnection();
            RemoteServiceCallDelegate remoteServiceCall = delegate
            {
                client.Start(instanceId);
            };

            CallService(client, remoteServiceCall, new StackFrame().GetMethod().Name);
        }

        /// <summary>
        /// The minimum and maximum motor positions are forwarded unchecked; nothing here enforces
        /// minimum &lt;= maximum.
        /// </summary>
        public void StartUsingRange(OperationInstanceId instanceId, int minimumMotorPosition,
                                                      int maximumMotorPosition)
        {
            IOperationService client = CheckConnection();
            RemoteServiceCallDelegate remoteServiceCall = delegate
            {
                client.StartUsingRange(instanceId, minimumMotorPosition, maximumMotorPosition);
            };

            CallService(client, remoteServiceCall, new StackFrame().GetMethod().Name);
        }

        public void StopRemote(OperationInstanceId instanceId)
        {
            IOperationService client = CheckConnection();
                                    CheckConnection();
            RemoteServiceCallDelegate remoteServiceCall = delegate
            {
                client.StopRemote(instanceId);
            };

            CallService(client, remoteServiceCall, new StackFrame().GetMethod().Name);
        }

        public void Reset(OperationInstanceId instanceId)
        {
            IOperationService client = CheckConnection();
                                    CheckConnection();
            RemoteServiceCallDelegate remoteServiceCall = delegate
            {
                client.Reset(instanceId);
            };

            CallService(client, remoteServiceCall, new StackFrame().GetMethod().Name);
        }

        /// <summary>
        /// The bool comes back from CallService through the generic delegate.
        /// </summary>
        public bool GetIsSupported(OperationInstanceId instanceId)
        {
            IOperationService client = CheckConnection();
                                    CheckConnection();
            RemoteServiceCallDelegate<bool> remoteServiceCall = delegate
            {
                return client.GetIsSupported(instanceId);
            };

            return CallService(client, remoteServiceCall, new StackFrame().GetMethod().Name);
        }

        public bool GetIsEnabled(OperationInstanceId instanceId)
        {
            IOperationService client = CheckConnection();
            RemoteServiceCallDelegate<bool> remoteServiceCall = delegate
            {
                return client.GetIsEnabled(instanceId);
            };

            return CallService(client, remoteServiceCall, new StackFrame().GetMethod().Name);
        }

        /// <summary>
        /// This reads the flag that SetDoPostOperationSetup below writes for the same instance id.
        /// </summary>
        public bool GetDoPostOperationSetup(OperationInstanceId instanceId)
        {
            IOperationService client = CheckConnection();
            RemoteServiceCallDelegate<bool> remoteServiceCall = delegate
            {
                return client.GetDoPostOperationSetup(instanceId);
            };

            return CallService(client, remoteServiceCall, new StackFrame().GetMethod().Name);
        }

        public void SetDoPostOperationSetup(OperationInstanceId instanceId, bool doPostOperationSetup)
        {
            IOperationService client = CheckConnection();
            RemoteServiceCallDelegate remoteServiceCall = delegate
            {
                client.SetDoPostOperationSetup(instanceId, doPostOperationSetup);
            };

            CallService(client, remoteServiceCall, new StackFrame().GetMethod().Name);
        }

        /// <summary>
        /// SubscribeEvent and UnsubscribeEvent take the same three values, session id, instance id
        /// and event type, and forward them unchanged.
        /// </summary>
        public void SubscribeEvent(int sessionId, OperationInstanceId instanceId, OperationEventType operationEventType)
        {
            IOperationService client = CheckConnection();
            RemoteServiceCallDelegate remoteServiceCall = delegate
            {
                client.SubscribeEvent(sessionId, instanceId, operationEventType);
            };

            CallService(client, remoteServiceCall, new StackFrame().GetMethod().Name);
        }

        public void UnsubscribeEvent(int sessionId, OperationInstanceId instanceId, OperationEventType operationEventType)
        {
            IOperationService client = CheckConnection();
            RemoteServiceCallDelegate remoteServiceCall = delegate
            {
                client.UnsubscribeEvent(sessionId, instanceId, operationEventType);
            };

            CallService(client, remoteServiceCall, new StackFrame().GetMethod().Name);
        }

        #endregion

    }
}
