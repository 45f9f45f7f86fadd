/*
 * Forwards one chinrest event, chosen at construction, to the session. The constructor subscribes
 * the matching handler. Each handler wraps the event args in a data contract and calls
 * ReportEvent. OnDispose detaches the same handler. EventTypeId is the enum value cast to int, and
 * InstanceId is fixed at 0.
 */
using System;
using SYLELIN.OctEngine.Core;
using SYLELIN.OctEngine.Core.Controllers;
using SYLELIN.OctEngine.Core.Devices;
using SYLELIN.OctEngine.Wcf.Data;

namespace SYLELIN.OctEngine.Wcf.Services.EventListeners
{
    internal class ChinrestEventListener : BaseEventListener
    {
        ChinrestEventType _eventType;
        IChinrest _instance;

        internal ChinrestEventListener(SessionEventAgent sessionEventAgent, IChinrest instance, ChinrestEventType eventType)
            : base(sessionEventAgent, InstanceType.Chinrest)
        {
            _eventType = eventType;
            _instance = instance;

            switch (_eventType)
            {
                case ChinrestEventType.EyeSensorStatusChanged:
                    _instance.EyeSensorStatusChanged += EyeSensorStatusChanged;
					break;
                case ChinrestEventType.HomeComplete:
                    _instance.HomeComplete += HomeComplete;
					break;
                default:
                    // Any other event type throws here, after the base constructor has already
                    // registered this listener with the agent.
                    throw new NotImplementedException();
            }
        }

        private void Unsubscribe()
        {
            if (_instance != null)
            {
                // This mirrors the subscribe switch. No default is needed because the constructor
                // rejects every other type.
                switch (_eventType)
                {
                    case ChinrestEventType.EyeSensorStatusChanged:
                        _instance.EyeSensorStatusChanged -= EyeSensorStatusChanged;
                        break;
                    case ChinrestEventType.HomeComplete:
                        _instance.HomeComplete -= HomeComplete;
                        break;
                }
            }

        }

        public void EyeSensorStatusChanged(object sender, DataChangedEventArgs<EyeSensor> args)
        {
            DataChangedEventData<EyeSensor> eventData =
                new DataChangedEventData<EyeSensor>(args);

            ReportEvent(eventData);
        }

        public void HomeComplete(object sender, MotorMoveCompleteEventArgs args)
        {
            ExceptionStatusEventData eventData =
                new ExceptionStatusEventData((IMotor)sender, args);

            ReportEvent(eventData);
        }

        internal override int EventTypeId
        {
            get { return ((int)_eventType); }
        }

        internal override int InstanceId
        {
            get { return 0; }
        }

        protected override void OnDispose()
        {
            Unsubscribe();
            // With the reference cleared, a second Dispose finds _instance null and unsubscribes
            // nothing.
            _instance = null;
        }
    }
}
