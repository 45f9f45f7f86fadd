/*
 * Forwards one fixation device event, chosen at construction, to the session. The constructor
 * subscribes either the enable-changed or the offset-changed handler, and OnDispose removes the
 * same one. The enable event reports a plain object. The offset event wraps its location in
 * LocationEventData. EventTypeId is the enum value cast to int, and InstanceId is fixed at 0.
 */
using System;
using SYLELIN.OctEngine.Core;
using SYLELIN.OctEngine.Core.Devices;
using SYLELIN.OctEngine.Wcf.Data;

namespace SYLELIN.OctEngine.Wcf.Services.EventListeners
{
    internal class FixationDeviceEventListener : BaseEventListener
    {
        FixationDeviceEventType _eventType;
        IFixationDevice _instance;

        internal FixationDeviceEventListener(SessionEventAgent sessionEventAgent, IFixationDevice instance, FixationDeviceEventType eventType)
            : base(sessionEventAgent, InstanceType.FixationDevice)
        {
            _eventType = eventType;
            _instance = instance;

            switch (_eventType)
            {
                case FixationDeviceEventType.FixationEnableChanged:
                    _instance.FixationEnableChanged += FixationEnableChanged;
                    break;
                case FixationDeviceEventType.FixationOffsetChanged:
                    _instance.FixationOffsetChanged += FixationOffsetChanged;
                    break;
                default:
                    // Any other event type throws after the base constructor has already
                    // registered this listener with the agent.
                    throw new NotImplementedException();
            }
        }

        private void Unsubscribe()
        {
            if (_instance != null)
            {
                switch (_eventType)
                {
                    case FixationDeviceEventType.FixationEnableChanged:
                        _instance.FixationEnableChanged -= FixationEnableChanged;
                        break;
                    case FixationDeviceEventType.FixationOffsetChanged:
                        _instance.FixationOffsetChanged -= FixationOffsetChanged;
                        break;
                }
            }

        }

        public void FixationEnableChanged(object sender, EventArgs args)
        {
            // The record carries a new plain object, not the enable state itself.
            ReportEvent();
        }

        public void FixationOffsetChanged(object sender, LocationEventArgs args)
        {
            // The location args are converted into a data contract so that they can be serialized
            // in the event record.
            LocationEventData eventData = new LocationEventData(args);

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
            // Clearing the reference makes a repeated Dispose skip unsubscribing.
            _instance = null;
        }
    }
}
