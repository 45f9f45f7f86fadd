using System;
using SYLELIN.OctEngine.Core.Devices;
using SYLELIN.OctEngine.Wcf.Data;

namespace OctEngineServices.Server.EventListeners
{
    /// <summary>
    /// A class to handle events from a Motor instance. This is a service-side class
    /// and it relays events to a client-side listener via a connection to a den on the service
    /// side referenced in the SessionEventAgent.
    /// </summary>
    internal class MotorEventListener : SYLELIN.OctEngine.Wcf.Services.BaseEventListener
    {
        private MotorEventType _eventType;
        private IMotor _instance;
        private MotorInstanceId _instanceId;

        /// <summary>
        /// Create an instance of the MotorEventListener class.
        /// </summary>
        /// <param name="sessionEventAgent"></param>
        /// <param name="instance"></param>
        /// <param name="instanceId"></param>
        /// <param name="eventType"></param>
        internal MotorEventListener(SYLELIN.OctEngine.Wcf.Services.SessionEventAgent sessionEventAgent, IMotor instance, MotorInstanceId instanceId, MotorEventType eventType)
              : base(sessionEventAgent, InstanceType.Motor)
        {
            _eventType = eventType;
            _instance = instance;
            _instanceId = instanceId;
            // Each listener serves exactly one event type, so a listener for an unsupported type
            // fails here in the constructor rather than sitting silent; a new MotorEventType needs
            // a case both here and in Unsubscribe.
            switch (_eventType)
            {
                case MotorEventType.MoveComplete:
                    _instance.MoveComplete += this.MoveComplete;
                    break;
                case MotorEventType.PositionChanged:
                    _instance.PositionChanged += this.PositionChanged;
                    break;
                default:
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// A method to unsubscribe the event listener from a Motor instance.
        /// </summary>
        private void Unsubscribe()
        {
            // _instance is cleared in OnDispose, so a second dispose returns here instead of
            // unsubscribing twice.
            if (_instance == null)
            {
                return;
            }
            // Removes the same handler that the constructor added for _eventType, so the motor no
            // longer holds a reference to this listener after disposal.
            switch (_eventType)
            {
                case MotorEventType.MoveComplete:
                    _instance.MoveComplete -= this.MoveComplete;
                    break;
                case MotorEventType.PositionChanged:
                    _instance.PositionChanged -= this.PositionChanged;
                    break;
            }
        }

        /// <summary>
        /// A method to handle a Motor Event type of MoveComplete and call ReportEvent in 
        /// the parent class to send the event information to the client listener.
        /// Clients listen via a seperate client-side connection to the service and poll for
        /// events. All these events are then routed to a single OctEngineClient method
        /// in the WcfClient project so an event listener can handle all the events.
        /// </summary>
        /// <param name="sender">The Motor sending the event.</param>
        /// <param name="args">&lt;MotorMoveCompleteEventArgs&gt; Additional event args. Includes a summary of the move operation,
        /// result status and exception if one happened.</param>
        private void MoveComplete(object sender, MotorMoveCompleteEventArgs args)
        {
            ExceptionStatusEventData eventDetail = new ExceptionStatusEventData((IMotor)sender, args);
            base.ReportEvent(eventDetail);
        }

        /// <summary>
        /// A method to handle a Motor Event type of PositionChanged and call ReportEvent in 
        /// the parent class to send the event information to the client listener.
        /// Clients listen via a seperate client-side connection to the service and poll for
        /// events. All these events are then routed to a single OctEngineClient method
        /// in the WcfClient project so an event listener can handle all the events.
        /// </summary>
        /// <param name="sender">The Motor sending the event.</param>
        /// <param name="args">&lt;MotorPositionEventArgs&gt; Additional event args. Includes the Current Position.</param>
        private void PositionChanged(object sender, MotorPositionEventArgs args)
        {
            // Only the position value is forwarded, not the sender, so clients tell motors apart
            // by InstanceId.
            base.ReportEvent(args.Position);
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
        /// Unsubscribe must run before _instance is cleared, because it needs the instance to
        /// detach the handlers.
        /// </summary>
        protected override void OnDispose()
        {
            Unsubscribe();
            _instance = null;
        }
    }
}
