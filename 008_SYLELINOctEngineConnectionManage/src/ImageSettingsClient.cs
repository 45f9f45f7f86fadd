/*
 * Binds one server ImageSettings instance, chosen by ImageSettingsInstanceId, to a client session
 * and routes its change events to a local ImageSettingsWrapper. An incoming event record is turned
 * into an ImageSettingsEventType and a DataChangedEventArgs<double>, then handed to the wrapper,
 * which raises the matching event. IsNull drives the server subscription: it subscribes the first
 * time the instance is found to exist and unsubscribes once the instance is reported null. Dispose
 * unsubscribes if needed and drops the wrapper.
 */
using System;
using SYLELIN.OctEngine.Core;
using SYLELIN.OctEngine.Wcf.Data;

namespace SYLELIN.OctEngine.ConnectionManager
{

    /// <summary>
    /// Container class that contains a stateful wrapper around the ImageSettings object, this class also holds the ImageSettings instance identifier
    /// </summary>
    internal class ImageSettingsClient : BaseClientInstance, IDisposable
    {
        private ImageSettingsWrapper _imageSettingsWrapper;
        private ImageSettingsInstanceId _instanceId;
        /// <summary>
        /// Records whether IsNull has subscribed the wrapper's events, so repeated IsNull calls
        /// neither subscribe nor unsubscribe again.
        /// </summary>
        private bool _isMonitoringEvents;

        public ImageSettingsClient(ClientSession clientSession, ImageSettingsInstanceId instanceId)
            : base(clientSession, InstanceType.ImageSettings)
        {
            _instanceId = instanceId;
            _imageSettingsWrapper = new ImageSettingsWrapper(clientSession, instanceId);
        }

        internal override int InstanceId
        {
            get
            {
                // The enum value itself serves as the numeric instance id.
                return (int)_instanceId;
            }
        }

        protected override void OnInstanceEvent(EventRecord eventRecord)
        {
            // The raw event type is cast to ImageSettingsEventType. RaiseEvent ignores any value
            // outside the five it handles.
            SYLELIN.OctEngine.Wcf.Services.Data.ImageSettingsEventType eventType = (Wcf.Services.Data.ImageSettingsEventType)eventRecord.EventType;
            DataChangedEventArgs<double> args = eventRecord.DoubleDataChangedEventDataArgs.ToDataChangedEventArgs();
            _imageSettingsWrapper.RaiseEvent(eventType, args);
        }

        public ImageSettingsWrapper ImageSettings
        {
            get
            {
                return _imageSettingsWrapper;
            }
        }


        /// <summary>
        /// For example: the first call with the server instance present subscribes and returns
        /// false. Later calls while it is present return false without subscribing again. The first
        /// call after it turns null unsubscribes and returns true.
        /// </summary>
        public bool IsNull()
        {
            if (this.ClientSession.ImageSettingsProxyWrapper.IsNull(_instanceId))
            {
                if (_isMonitoringEvents)
                {
                    _imageSettingsWrapper.UnsubscribeEvents();
                    _isMonitoringEvents = false;
                }
                return true;
            }
            else
            {
                if (!_isMonitoringEvents)
                {
                    _imageSettingsWrapper.SubscribeEvents();
                    _isMonitoringEvents = true;
                }
                return false;
            }
        }

        /// <summary>
        /// After Dispose, the ImageSettings property returns null. A second Dispose does nothing,
        /// because the wrapper is already null.
        /// </summary>
        public void Dispose()
        {            
            if (this._imageSettingsWrapper != null)
            {
                if (_isMonitoringEvents)
                {
                    _imageSettingsWrapper.UnsubscribeEvents();
                }
                _imageSettingsWrapper = null;
            }
        }
    }
}
