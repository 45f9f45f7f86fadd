/*
 * Presents a remote fixation device as a local IFixationDevice. Commands and property reads are
 * forwarded to ClientSession.FixationDeviceProxyWrapper. Each of the two events is backed by a
 * private delegate, and its remote subscription is opened when the first handler is added and
 * closed when the last one is removed. Incoming EventRecord objects arrive through the
 * OnInstanceEvent override, which maps the event type to the matching delegate and raises it with
 * this instance as sender.
 */
using SYLELIN.OctEngine.Core;
using SYLELIN.OctEngine.Core.Devices;
using SYLELIN.OctEngine.Wcf.Data;
using System;
using System.Diagnostics;
using System.Windows;

namespace SYLELIN.OctEngine.ConnectionManager
{
    internal class FixationDeviceClient : BaseClientInstance, IFixationDevice
    {
        /// <summary>
        /// A null backing delegate means there are no local handlers and therefore no remote
        /// subscription for that event type.
        /// </summary>
        private event EventHandler<EventArgs> _fixationEnableChangedEvent;
        private event EventHandler<LocationEventArgs> _fixationOffsetChangedEvent;

        public FixationDeviceClient(ClientSession _clientSession)
            : base(_clientSession, InstanceType.FixationDevice)
        {
        }

        /// <summary>
        /// This value is fixed at 0 for every FixationDeviceClient, whatever session it was built
        /// with.
        /// </summary>
        internal override int InstanceId
        {
            get
            {
                return (0);
            }
        }

        protected override void OnInstanceEvent(EventRecord eventRecord)
        {
            // EventType is cast directly; any value other than the two handled cases reaches
            // default, which calls Helpers.NotImplemented and then throws NotImplementedException.
            FixationDeviceEventType fixationDeviceEventType = (FixationDeviceEventType)eventRecord.EventType;

            switch (fixationDeviceEventType)
            {
                case FixationDeviceEventType.FixationEnableChanged:
                    {
                        // The event is raised with fresh empty EventArgs; when no handler is
                        // attached, it is dropped.
                        if (_fixationEnableChangedEvent != null)
                            _fixationEnableChangedEvent(this, new EventArgs());
                        break;
                    }
                case FixationDeviceEventType.FixationOffsetChanged:
                    {
                        // The location payload is converted before the handler check, so the
                        // conversion runs even when nobody is listening.
                        var locationEventArgs = eventRecord.LocationEventDataArgs.ToLocationEventArgs();

                        if (_fixationOffsetChangedEvent != null)
                            _fixationOffsetChangedEvent(this, locationEventArgs);
                        break;
                    }
                default:
                    {
                        Helpers.NotImplemented(this, new StackFrame().GetMethod().Name);
                        throw new NotImplementedException();
                    }
            }
        }

        public void BacklightOff()
        {
            ClientSession.FixationDeviceProxyWrapper.BacklightOff();
        }

        public void BacklightOn()
        {
            ClientSession.FixationDeviceProxyWrapper.BacklightOn();
        }

        public event EventHandler<EventArgs> FixationEnableChanged
        {
            add
            {
                // Only the first handler triggers SubscribeEvent with the session id; later
                // handlers are only added locally, so there is one SubscribeEvent call per event
                // type no matter how many handlers are attached.
                if (_fixationEnableChangedEvent == null)
                    ClientSession.FixationDeviceProxyWrapper.SubscribeEvent(ClientSession.SessionId, FixationDeviceEventType.FixationEnableChanged);

                _fixationEnableChangedEvent += value;
            }
            remove
            {
                // Records whether any handler existed before removal, so removing a handler while
                // none are attached sends no UnsubscribeEvent.
                bool areEventsSubscribed = true;

                if (_fixationEnableChangedEvent == null)
                    areEventsSubscribed = false;

                _fixationEnableChangedEvent -= value;

                // Unsubscribes only when this removal emptied the list; for example, removing one
                // of two handlers keeps the remote subscription open.
                if (_fixationEnableChangedEvent == null)
                {
                    if (areEventsSubscribed == true)
                        ClientSession.FixationDeviceProxyWrapper.UnsubscribeEvent(ClientSession.SessionId, FixationDeviceEventType.FixationEnableChanged);
                }
            }
        }

        public event EventHandler<LocationEventArgs> FixationOffsetChanged
        {
            add
            {
                // Uses the same first-handler subscription rule as FixationEnableChanged, applied
                // to offset events.
                if (_fixationOffsetChangedEvent == null)
                    ClientSession.FixationDeviceProxyWrapper.SubscribeEvent(ClientSession.SessionId, FixationDeviceEventType.FixationOffsetChanged);

                _fixationOffsetChangedEvent += value;
            }
            remove
            {
                bool areEventsSubscribed = true;

                if (_fixationOffsetChangedEvent == null)
                    areEventsSubscribed = false;

                _fixationOffsetChangedEvent -= value;

                if (_fixationOffsetChangedEvent == null)
                {
                    if (areEventsSubscribed == true)
                        ClientSession.FixationDeviceProxyWrapper.UnsubscribeEvent(ClientSession.SessionId, FixationDeviceEventType.FixationOffsetChanged);
                }
            }
        }

        public bool IsOn
        {
            get
            {
                // Each read of these properties is a fresh call through the wrapper; no value is
                // cached locally.
                return (ClientSession.FixationDeviceProxyWrapper.GetIsOn());
            }
        }

        public Point LocationActual
        {
            get
            {
                return (ClientSession.FixationDeviceProxyWrapper.GetLocationActual());
            }
        }

        public Point LocationSetpoint
        {
            get
            {
                return (ClientSession.FixationDeviceProxyWrapper.GetLocationSetpoint());
            }
        }

        public bool LockEnable
        {
            get
            {
                return (ClientSession.FixationDeviceProxyWrapper.GetLockEnable());
            }
            set
            {
                // LockEnable can be read remotely, but an assignment throws.
                Helpers.NotImplemented(this, new StackFrame().GetMethod().Name);
                throw new NotImplementedException();
            }
        }

        public void Off(bool suppressChangeEvent)
        {
            ClientSession.FixationDeviceProxyWrapper.Off(suppressChangeEvent);
        }

        /// <summary>
        /// The parameterless Off passes true, so it suppresses the change event; call Off(false) to
        /// have the change reported.
        /// </summary>
        public void Off()
        {
            Off(true);
        }

        public void On()
        {
            // On is forwarded to the wrapper's OnRemote method.
            ClientSession.FixationDeviceProxyWrapper.OnRemote();
        }

        public Point SetLocationRelativeToFeaturePosition(Point featurePositionPercent)
        {
            // Returns whatever Point the wrapper reports after positioning relative to the given
            // feature position.
            return (ClientSession.FixationDeviceProxyWrapper.SetLocationRelativeToFeaturePosition(featurePositionPercent));
        }

        public void SlewToLocation(double xPercent, double yPercent, bool sendChangeEvent)
        {
            // The percent coordinates and the flag are passed through unchanged; here true means
            // send the change event, the opposite sense of the suppressChangeEvent flag on Off.
            ClientSession.FixationDeviceProxyWrapper.SlewToLocation(xPercent, yPercent, sendChangeEvent);
        }

        public bool IsFixationLEDs
        {
            get
            {
                // IsFixationLEDs is not available through this class, and reading it throws.
                Helpers.NotImplemented(this, new StackFrame().GetMethod().Name);
                throw new NotImplementedException();
            }
        }
    }
}
