/*
 * Links a fixation device to a session's event listener for one event type and, when notified,
 * writes the received values to debug output. Unlike the firmware listener, the constructor
 * attaches only the single device event picked by a switch on the requested type. Types that no
 * case matches attach nothing. The handlers shown here check IsCallbackNotified and then only call
 * Debug.WriteLine. They never call into eventListener.
 */
using System.Diagnostics;
using SYLELIN.OctEngine.Core.Controllers;
using SYLELIN.OctEngine.Wcf.Data;
using SYLELIN.OctEngine.Wcf.Services.Log;

namespace SYLELIN.OctEngine.Wcf.Services.EventListeners
{
    public partial class FixationDeviceEventListener
    {
        /// <summary>
        /// Session listener passed in by the service; the handlers here keep it but do not call it.
        /// </summary>
        private EventListener eventListener;
        private IFixationDevice fixationDevice;
        /// <summary>
        /// Decides which single device event SubscribeToFixationDeviceEvents attaches to.
        /// </summary>
        private FixationDeviceEventType eventType;

        public FixationDeviceEventListener(
            EventListener eventListener,
            IFixationDevice fixationDevice,
            FixationDeviceEventType eventType)
        {
            this.eventListener = eventListener;
            this.fixationDevice = fixationDevice;
            this.eventType = eventType;

            // Subscribing in the constructor means a new instance is attached as soon as it
            // exists, and the device's event keeps it reachable afterwards.
            SubscribeToFixationDeviceEvents();
        }

        private void SubscribeToFixationDeviceEvents()
        {
            // Only the matched case attaches a handler; any other enum value leaves the instance
            // subscribed to nothing.
            switch (eventType)
            {
                case FixationDeviceEventType.LocationChanged:
                    this.fixationDevice.LocationChanged += LocationChangedEventHandler;
                    break;

                case FixationDeviceEventType.LockEnableChanged:
                    this.fixationDevice.LocationChanged += LocationChangedEventHandler;
                    break;

                // IsOnChanged attaches to the device's OnChanged event.
                case FixationDeviceEventType.IsOnChanged:
                    this.fixationDevice.OnChanged += IsOnChangedEventHandler;
                    break;
            }
        }

        private void IsOnChangedEventHandler(bool value)
        {
            // Debug.WriteLine is conditional on the DEBUG symbol, so in release builds these
            // handlers do nothing even when IsCallbackNotified is true.
            if (IsCallbackNotified)
            {
                Debug.WriteLine("FixationDeviceEventListener::CutPictureEventHandler: " + value.ToString());
            }
        }

        /// <summary>
        /// Logs the location data through its ToString.
        /// </summary>
        private void LocationChangedEventHandler(FixationLocationData value)
        {
            if (IsCallbackNotified)
            {
                Debug.WriteLine("FixationDeviceEventListener::LocationEventHandler: " + value.ToString());
            }
        }

        private void LockEnableChangedEventHandler(bool value)
        {
            if (IsCallbackNotified)
            {
                Debug.WriteLine("FixationDeviceEventListener::CutPictureEventHandler: " + value.ToString());
            }
        }
    }
}
