using System;
using System.Diagnostics;
using SYLELIN.OctEngine.Core;
using SYLELIN.OctEngine.Core.Operations;
using DataTypes = SYLELIN.OctEngine.Wcf.Data;
using System.ServiceModel;

namespace SYLELIN.OctEngine.ConnectionManager
{
    public class OperationClient : BaseClientInstance, IOperation
    {
        private DataTypes.OperationInstanceId _instanceId;

        /// <summary>
        /// Exposes the operation id as an int so the base class can match incoming event records to
        /// this instance.
        /// </summary>
        internal override int InstanceId
        {
            get { return (int)_instanceId; }
        }

        public OperationClient(ClientSession clientSession, DataTypes.OperationInstanceId instanceId)
            : base(clientSession, SYLELIN.OctEngine.Wcf.Data.InstanceType.Operation)
        {
            _instanceId = instanceId;
        }

        /// <summary>
        /// Only Completed and Started are handled. Any other event type is reported and then throws
        /// NotImplementedException.
        /// </summary>
        protected override void OnInstanceEvent(SYLELIN.OctEngine.Wcf.Data.EventRecord eventRecord)
        {
            DataTypes.OperationEventType eventType = (DataTypes.OperationEventType)eventRecord.EventType;
            switch (eventType)
            {
                case DataTypes.OperationEventType.Completed:
                    {
                        // Completed records carry exception-status data, while Started records
                        // carry data-event arguments; each is converted to its matching event
                        // argument type.
                        var args = eventRecord.ExceptionStatusEventDataArgs;
                        var eventArgs = args.ToOperationCompleteEventArgs();
                        if (_completedEvent != null)
                            _completedEvent(this, eventArgs);
                        break; 
                    }
                case DataTypes.OperationEventType.Started:
                    {
                        var args = eventRecord.DataEventDataArgs;
                        var eventArgs = args.ToOperationStartEventArgs();
                        if (_startedEvent != null)
                            _startedEvent(this, eventArgs);
                        break;
                    }
                default:
                    Helpers.NotImplemented(this, new StackFrame().GetMethod().Name);
                    throw new NotImplementedException();
            }
        }

        public event EventHandler<OperationCompleteEventArgs> Completed
        {
            add
            {
                // Only the first handler triggers the remote subscription, so the host holds one
                // subscription however many handlers are attached.
                if (_completedEvent == null)
                    ClientSession.OperationProxyWrapper.SubscribeEvent(ClientSession.SessionId, _instanceId,
                        DataTypes.OperationEventType.Completed);

                _completedEvent += value;
            }

            remove
            {
                // The host is unsubscribed only when this removal empties a list that was
                // non-empty. For example, with two handlers, removing the first makes no remote
                // call and removing the second unsubscribes. Removing from an empty list never
                // reaches the host.
                bool unsubscribe = true;
                if (_completedEvent == null)
                    unsubscribe = false;

                _completedEvent -= value;

                if (_completedEvent == null)
                    if (unsubscribe)
                        ClientSession.OperationProxyWrapper.UnsubscribeEvent(ClientSession.SessionId, _instanceId,
                            DataTypes.OperationEventType.Completed);
            }

        }
        public event EventHandler<OperationStartEventArgs> Started
        {
            add
            {
                if (_startedEvent == null)
                    ClientSession.OperationProxyWrapper.SubscribeEvent(ClientSession.SessionId, _instanceId,
                        DataTypes.OperationEventType.Started);

                _startedEvent += value;
            }

            remove
            {
                bool unsubscribe = true;
                if (_startedEvent == null)
                    unsubscribe = false;

                _startedEvent -= value;

                if (_startedEvent == null)
                    if (unsubscribe)
                        ClientSession.OperationProxyWrapper.UnsubscribeEvent(ClientSession.SessionId, _instanceId,
                            DataTypes.OperationEventType.Started);
            }

        }

        public bool IsEnabled
        {
            get 
            {
                // Each read is a separate remote call, with no value cached locally.
                return ClientSession.OperationProxyWrapper.GetIsEnabled(_instanceId);
            }
        }

        public bool IsSupported
        {
            get
            {
                return ClientSession.OperationProxyWrapper.GetIsSupported(_instanceId);
            }
        }

        public void Reset()
        {
            ClientSession.OperationProxyWrapper.Reset(_instanceId);
        }

        public void Start()
        {
            ClientSession.OperationProxyWrapper.Start(_instanceId);
        }

        public void Start(int minimumMotorPosition, int maximumMotorPosition)
        {
            // The two motor positions are passed to the host as the range the operation may use.
            ClientSession.OperationProxyWrapper.StartUsingRange(_instanceId, minimumMotorPosition, maximumMotorPosition);
        }

        public void Stop()
        {
            ClientSession.OperationProxyWrapper.StopRemote(_instanceId);
        }


        /// <summary>
        /// A null delegate here means the host has no subscription for this event on this instance.
        /// </summary>
        private event EventHandler<OperationCompleteEventArgs> _completedEvent;
        private event EventHandler<OperationStartEventArgs> _startedEvent;


        public bool DoPostOperationSetup
        {

            get
            {
                // Both accessors are remote calls; nothing is stored on the client.
                return ClientSession.OperationProxyWrapper.GetDoPostOperationSetup(_instanceId);
            }
            set
            {
                ClientSession.OperationProxyWrapper.SetDoPostOperationSetup(_instanceId, value);
            }
        }
    }
}
