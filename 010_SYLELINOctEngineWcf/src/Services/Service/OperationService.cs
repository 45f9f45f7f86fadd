using System.Diagnostics;
using System.ServiceModel;
using SYLELIN.OctEngine.Core.Operations;
using SYLELIN.OctEngine.Wcf.Data;
using SYLELIN.OctEngine.Wcf.Services.Contracts;
using SYLELIN.OctEngine.Wcf.Services.EventListeners;

namespace SYLELIN.OctEngine.Wcf.Services.Service
{
    /// <summary>The operation service.</summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerCall, ConcurrencyMode = ConcurrencyMode.Multiple, IncludeExceptionDetailInFaults = false)]
    public class OperationService : BaseService, IOperationService
    {
        #region Constructor

        /// <summary>Constructor.</summary>
        public OperationService() : base("OperationService")
        {
        }

        #endregion

        #region IOperationService interface implementation

        /// <summary>Starts operation.</summary>
        /// <param name="instanceId">Operation instance id.</param>
        public void Start(OperationInstanceId instanceId)
        {
            // Each call is wrapped in a delegate so the base class can run it inside
            // ExecuteOperation, which receives the method name for reporting.
            ServiceOperation serviceOperation = delegate
            {
                IOperation operation = GetInstance(instanceId);
                operation.Start();
            };
            // The method name comes from a new stack frame at run time, so renaming this method
            // changes the name ExecuteOperation receives.
            ExecuteOperation(serviceOperation, new StackFrame().GetMethod().Name);
        }

        /// <summary>Starts operation using range of motor position values.</summary>
        /// <param name="instanceId">Operation instance id.</param>
        /// <param name="minimumMotorPosition">Minimum motor position.</param>
        /// <param name="maximumMotorPosition">Maximum motor position.</param>
        public void StartUsingRange(OperationInstanceId instanceId, int minimumMotorPosition, int maximumMotorPosition)
        {
            // The range is passed straight to the operation; this method does not check that the
            // minimum is below the maximum.
            ServiceOperation serviceOperation = delegate
            {
                IOperation operation = GetInstance(instanceId);
                operation.Start(minimumMotorPosition, maximumMotorPosition);
            };
            ExecuteOperation(serviceOperation, new StackFrame().GetMethod().Name);
        }

        /// <summary>Stops operation.</summary>
        /// <param name="instanceId">Operation instance id.</param>
        public void StopRemote(OperationInstanceId instanceId)
        {
            // Named StopRemote rather than Stop; the contract method name is what clients call.
            ServiceOperation serviceOperation = delegate
            {
                IOperation operation = GetInstance(instanceId);
                operation.Stop();
            };
            ExecuteOperation(serviceOperation, new StackFrame().GetMethod().Name);
        }

        /// <summary>Resets operation.</summary>
        /// <param name="instanceId">Operation instance id.</param>
        public void Reset(OperationInstanceId instanceId)
        {
            ServiceOperation serviceOperation = delegate
            {
                IOperation operation = GetInstance(instanceId);
                operation.Reset();
            };
            ExecuteOperation(serviceOperation, new StackFrame().GetMethod().Name);
        }

        /// <summary>Gets value indicating whether operation is supported by this hardware configuration.</summary>
        /// <param name="instanceId">Operation instance id.</param>
        /// <returns>Boolean value.</returns>
        public bool GetIsSupported(OperationInstanceId instanceId)
        {
            // The generic form returns the delegate's result through ExecuteOperation to the
            // caller.
            ServiceOperation<bool> serviceOperation = delegate
            {
                IOperation operation = GetInstance(instanceId);
                bool isSupported = operation.IsSupported;
                return isSupported;
            };
            return ExecuteOperation(serviceOperation, new StackFrame().GetMethod().Name);
        }

        /// <summary>Gets value indicating whether operation is enabled.</summary>
        /// <param name="instanceId">Operation instance id.</param>
        /// <returns>Boolean value.</returns>
        public bool GetIsEnabled(OperationInstanceId instanceId)
        {
            ServiceOperation<bool> serviceOperation = delegate
            {
                IOperation operation = GetInstance(instanceId);
                bool isEnabled = operation.IsEnabled;
                return isEnabled;
            };
            return ExecuteOperation(serviceOperation, new StackFrame().GetMethod().Name);
        }

        /// <summary>Gets value indicating whether post operation setup is enabled.</summary>
        /// <param name="instanceId">Operation instance id.</param>
        /// <returns>Boolean value.</returns>
        public bool GetDoPostOperationSetup(OperationInstanceId instanceId)
        {
            ServiceOperation<bool> serviceOperation = delegate
            {
                IOperation operation = GetInstance(instanceId);
                bool doPostOperationSetup = operation.DoPostOperationSetup;
                return doPostOperationSetup;
            };
            return ExecuteOperation(serviceOperation, new StackFrame().GetMethod().Name);
        }

        /// <summary>Sets value indicating whether post operation setup is enabled.</summary>
        /// <param name="instanceId">Operation instance id.</param>
        /// <param name="doPostOperationSetup">Post operation setup value.</param>
        public void SetDoPostOperationSetup(OperationInstanceId instanceId, bool doPostOperationSetup)
        {
            ServiceOperation serviceOperation = delegate
            {
                IOperation operation = GetInstance(instanceId);
                operation.DoPostOperationSetup = doPostOperationSetup;
            };
            ExecuteOperation(serviceOperation, new StackFrame().GetMethod().Name);
        }

        /// <summary>Subscribes operation event.</summary>
        /// <param name="sessionId">Session id.</param>
        /// <param name="instanceId">Operation instance id.</param>
        /// <param name="operationEventType">Operation event type.</param>
        public void SubscribeEvent(int sessionId, OperationInstanceId instanceId, OperationEventType operationEventType)
        {
            // Subscribing needs both the session, for its event agent, and the operation instance
            // that raises the events.
            ServiceOperation serviceOperation = delegate
            {
                // Looking up the session also refreshes its idle time stamp.
                Session session = SessionIndex.Instance.GetSession(sessionId);
                IOperation operation = GetInstance(instanceId);
                // The listener is created and not kept here, so its constructor is expected to
                // hook itself to the session's event agent and the operation.
                new OperationEventListener(session.EventListener, operation, instanceId, operationEventType);
            };
            ExecuteOperation(serviceOperation, new StackFrame().GetMethod().Name);
        }

        /// <summary>Unsubscribes operation event.</summary>
        /// <param name="sessionId">Session id.</param>
        /// <param name="instanceId">Operation instance id.</param>
        /// <param name="operationEventType">Operation event type.</param>
        public void UnsubscribeEvent(int sessionId, OperationInstanceId instanceId, OperationEventType operationEventType)
        {
            // Unsubscribing goes through the session's event agent only and never resolves the
            // operation instance.
            ServiceOperation serviceOperation = delegate
            {
                Session session = SessionIndex.Instance.GetSession(sessionId);
                // The agent keys subscriptions by instance type plus the integer values of the
                // instance id and event type.
                session.EventListener.UnsubscribeEvent(InstanceType.Operation, (int)instanceId, (int)operationEventType);
            };
            ExecuteOperation(serviceOperation, new StackFrame().GetMethod().Name);
        }

        #endregion

        #region Private methods

        /// <summary>Retrieves operation instance.</summary>
        /// <param name="instanceId">Operation instance id.</param>
        /// <returns>IOperation object.</returns>
        private static IOperation GetInstance(OperationInstanceId instanceId)
        {
            // The enum value is the integer key in the instance index, e.g. AutoFocus is 10.
            IOperation instance = InstanceIndex.Instance.GetInstance<IOperation>((int)instanceId);
            return instance;
        }

        #endregion
    }
}
