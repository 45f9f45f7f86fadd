using System;
using SYLELIN.OctEngine.Core.Operations;
using SYLELIN.OctEngine.Wcf.Data;

namespace SYLELIN.OctEngine.Wcf.Services.EventListeners
{
    /// <summary>
    /// A class to handle events from an Operation instance. This is a service-side class
    /// and it relays events to a client-side listener via a connection to a den on the service
    /// side referenced in the SessionEventAgent.
    /// </summary>
    internal class OperationEventListener : BaseEventListener
    {
        private int _instanceId;
        private IOperation _instance;
        private OperationEventType _eventType;
        
        internal OperationEventListener(SessionEventAgent sessionEventAgent, IOperation instance, OperationInstanceId instanceId, OperationEventType operationEventType)
            : base(sessionEventAgent, InstanceType.Operation)
        {
            _instanceId = (int)instanceId;
            _eventType = operationEventType;
            _instance = instance;
            // One listener per event type; unsupported types fail at construction, so a listener
            // never exists without a subscription.
            switch (_eventType)
            {
                case OperationEventType.Completed:
                    _instance.Completed += Completed;
                    break;
                case OperationEventType.Started:
                    _instance.Started += Started;
                    break;
                default:
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// A method to un-subscribe the event listener from the instance.
        /// </summary>
        private void Unsubscribe()
        {
            // _instance is null after OnDispose, so a repeated dispose does nothing here.
            if (_instance == null)
            {
                return;
            }

            switch (_eventType)
            {
                case OperationEventType.Completed:
                    _instance.Completed -= Completed;
                    break;
                case OperationEventType.Started:
                    _instance.Started -= Started;
                    break;
                // Not reachable for an instance built by the constructor, since the constructor
                // already rejects any other event type.
                default:
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// A method to handle an Event type of Completion and call ReportEvent in 
        /// the parent class to send the event information to the client listener.
        /// Clients listen via a seperate client-side connection to the service and poll for
        /// events. All these events are then routed to a single OctEngineClient method
        /// in the WcfClient project so an event listener can handle all the events.
        /// </summary>
        /// <param name="sender">The OperationInstance sending the event.</param>
        /// <param name="args">&lt;OperationCompleteEventArgs&gt; Additional event args. Includes a summary of the Operation 
        /// and the final result of the operation, including the exception caused if one happened.</param>
        private void Completed(object sender, OperationCompleteEventArgs args)
        {
            // Pass along the ExceptionStatus details as an object in addition to the operation summary.
            ExceptionStatusEventData eventDetail = new ExceptionStatusEventData((OperationCompleteEventArgs)args);
            base.ReportEvent(eventDetail);
        }

        /// <summary>
        /// A method to handle an Event type of Started and call ReportEvent in 
        /// the parent class to send the event information to the client listener.
        /// Clients listen via a seperate client-side connection to the service and poll for
        /// events. All these events are then routed to a single OctEngineClient method
        /// in the WcfClient project so an event listener can handle all the events.
        /// </summary>
        /// <param name="sender">The OperationInstance sending the event.</param>
        /// <param name="args">&lt;OperationStartEventArgs&gt; Additional event args of the started Operation.</param>
        private void Started(object sender, OperationStartEventArgs args)
        {
            DataEventData eventDetail = new DataEventData((OperationStartEventArgs)args);
            base.ReportEvent(eventDetail);
        }
        
        internal override int EventTypeId
        {
            get { return (int)_eventType; }
        }

        internal override int InstanceId
        {
            get { return (int)_instanceId; }
        }

        /// <summary>
        /// The handlers are detached first and the reference dropped afterwards, because
        /// Unsubscribe needs _instance to remove them.
        /// </summary>
        protected override void OnDispose()
        {
            Unsubscribe();
            _instance = null;
        }
    }
}
