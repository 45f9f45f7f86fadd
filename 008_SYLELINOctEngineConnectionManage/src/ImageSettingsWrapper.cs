/*
 * Implements ImageSettings for the client by sending every property read and write to
 * ClientSession.ImageSettingsProxyWrapper with the instance id it was built with. No values are
 * held locally, so each access is a remote call. SubscribeEvents registers this session for five
 * change events of that instance: colour and mono brightness and contrast, plus gamma.
 * UnsubscribeEvents removes those five and swallows any failure. When an event arrives, RaiseEvent
 * maps its type to the matching On...Changed method of the base class. Depth, height and width
 * have no events here, and their micron forms are read-only.
 */
using System;
using SYLELIN.OctEngine.Core;
using SYLELIN.OctEngine.Wcf.Data;
using SYLELIN.OctEngine.Wcf.Services;
using SYLELIN.OctEngine.Wcf.Services.Data;

namespace SYLELIN.OctEngine.ConnectionManager
{
    /// <summary>
    /// Provides the overridden implementation to an ImageSettings object but because all corresponding objects on the server and client owns a contained instance of this
    /// then the contained instance will receive all calls to get/set membervariables, which this class will "forward" to the actual server instance
    /// it was created against.
    /// </summary>
    internal class ImageSettingsWrapper : ImageSettings
    {
        /// <summary>
        /// The session and the instance id are fixed at construction and used by every member.
        /// </summary>
        private ClientSession _clientSession;
        private ImageSettingsInstanceId _instanceId;
        /// <summary>
        /// Set only after all five subscriptions succeed, and cleared only after all five
        /// unsubscriptions succeed. It is separate from the flag ImageSettingsClient keeps.
        /// </summary>
        private bool _isMonitoringEvents;

        internal ImageSettingsWrapper(ClientSession clientSession, ImageSettingsInstanceId instanceId)
        {
            _clientSession = clientSession;
            _instanceId = instanceId;
        }

        public override double BrightnessColorMode
        {
            get
            {
                return _clientSession.ImageSettingsProxyWrapper.GetBrightnessColorMode(_instanceId);
            }
            set
            {
                _clientSession.ImageSettingsProxyWrapper.SetBrightnessColorMode(_instanceId, value);
            }
        }

        public override double ContrastColorMode
        {
            get
            {
                return _clientSession.ImageSettingsProxyWrapper.GetContrastColorMode(_instanceId);
            }
            set
            {
                _clientSession.ImageSettingsProxyWrapper.SetContrastColorMode(_instanceId, value);
            }
        }

        /// <summary>
        /// Read-only: the micron values have getters only, while the matching MM values can also be
        /// set.
        /// </summary>
        public override int DepthMicrons
        {
            get
            {
                return _clientSession.ImageSettingsProxyWrapper.GetDepthMicrons(_instanceId);
            }
        }

        public override double BrightnessMono
        {
            get
            {
                return _clientSession.ImageSettingsProxyWrapper.GetBrightnessMono(_instanceId);
            }
            set
            {
                _clientSession.ImageSettingsProxyWrapper.SetBrightnessMono(_instanceId, value);
            }
        }

        public override double ContrastMono
        {
            get
            {
                return _clientSession.ImageSettingsProxyWrapper.GetContrastMono(_instanceId);
            }
            set
            {
                _clientSession.ImageSettingsProxyWrapper.SetContrastMono(_instanceId, value);
            }
        }

        public override double DepthMM
        {
            get
            {
                return _clientSession.ImageSettingsProxyWrapper.GetDepthMM(_instanceId);
            }
            set
            {
                _clientSession.ImageSettingsProxyWrapper.SetDepthMM(_instanceId, value);
            }
        }

        public override double Gamma
        {
            get
            {
                return _clientSession.ImageSettingsProxyWrapper.GetGamma(_instanceId);
            }
            set
            {
                _clientSession.ImageSettingsProxyWrapper.SetGamma(_instanceId, value);
            }
        }

        public override int HeightMicrons
        {
            get
            {
                return _clientSession.ImageSettingsProxyWrapper.GetHeightMicrons(_instanceId);
            }
        }

        public override double HeightMM
        {
            get
            {
                return _clientSession.ImageSettingsProxyWrapper.GetHeightMM(_instanceId);
            }
            set
            {
                _clientSession.ImageSettingsProxyWrapper.SetHeightMM(_instanceId, value);
            }
        }

        public override int WidthMicrons
        {
            get
            {
                return _clientSession.ImageSettingsProxyWrapper.GetWidthMicrons(_instanceId);
            }
        }

        public override double WidthMM
        {
            get
            {
                return _clientSession.ImageSettingsProxyWrapper.GetWidthMM(_instanceId);
            }
            set
            {
                _clientSession.ImageSettingsProxyWrapper.SetWidthMM(_instanceId, value);
            }
        }


        /// <summary>
        /// If already subscribed, the existing subscriptions are removed first, so a repeat call
        /// takes down the earlier set before adding it again.
        /// </summary>
        public void SubscribeEvents()
        {
            if (_isMonitoringEvents)
            {
                UnsubscribeEvents();
            }

            // Subscriptions are keyed by the session id. If any call throws, the exception
            // propagates and _isMonitoringEvents is not set to true, even though earlier calls in
            // the sequence may already have registered.
            _clientSession.ImageSettingsProxyWrapper.SubscribeEvent(this._clientSession.SessionId, this._instanceId, ImageSettingsEventType.BrightnessColorChanged);
            _clientSession.ImageSettingsProxyWrapper.SubscribeEvent(this._clientSession.SessionId, this._instanceId, ImageSettingsEventType.BrightnessMonoChanged);
            _clientSession.ImageSettingsProxyWrapper.SubscribeEvent(this._clientSession.SessionId, this._instanceId, ImageSettingsEventType.ContrastColorChanged);
            _clientSession.ImageSettingsProxyWrapper.SubscribeEvent(this._clientSession.SessionId, this._instanceId, ImageSettingsEventType.ContrastMonoChanged);
            _clientSession.ImageSettingsProxyWrapper.SubscribeEvent(this._clientSession.SessionId, this._instanceId, ImageSettingsEventType.GammaChanged);

            _isMonitoringEvents = true;

        }

        /// <summary>
        /// Failures from the proxy calls are caught and never rethrown. When one happens,
        /// _isMonitoringEvents keeps its old value, so a later SubscribeEvents tries to unsubscribe
        /// again first.
        /// </summary>
        public void UnsubscribeEvents()
        {
            try
            {
                _clientSession.ImageSettingsProxyWrapper.UnsubscribeEvent(this._clientSession.SessionId, this._instanceId, ImageSettingsEventType.BrightnessColorChanged);
                _clientSession.ImageSettingsProxyWrapper.UnsubscribeEvent(this._clientSession.SessionId, this._instanceId, ImageSettingsEventType.BrightnessMonoChanged);
                _clientSession.ImageSettingsProxyWrapper.UnsubscribeEvent(this._clientSession.SessionId, this._instanceId, ImageSettingsEventType.ContrastColorChanged);
                _clientSession.ImageSettingsProxyWrapper.UnsubscribeEvent(this._clientSession.SessionId, this._instanceId, ImageSettingsEventType.ContrastMonoChanged);
                _clientSession.ImageSettingsProxyWrapper.UnsubscribeEvent(this._clientSession.SessionId, this._instanceId, ImageSettingsEventType.GammaChanged);

                _isMonitoringEvents = false;
            }
            catch (Exception)
            {
                // fail silently, if we cant unsubscribe - unfortunately, we might already be dead so there isnt much we can do here - but we shouldnt blow up
            }
        }

        /// <summary>
        /// Only the five subscribed event types are dispatched, each to its own On...Changed method
        /// with the args unchanged. Any other value falls through the switch and no event is
        /// raised.
        /// </summary>
        internal void RaiseEvent(ImageSettingsEventType eventType, DataChangedEventArgs<double> args)
        {
            switch (eventType)
            {
                case ImageSettingsEventType.BrightnessColorChanged:
                    this.OnBrightnessColorChanged(args);
                    break;
                case ImageSettingsEventType.BrightnessMonoChanged:
                    this.OnBrightnessMonoChanged(args);
                    break;
                case ImageSettingsEventType.ContrastColorChanged:
                    this.OnContrastColorChanged(args);
                    break;
                case ImageSettingsEventType.ContrastMonoChanged:
                    this.OnContrastMonoChanged(args);
                    break;
                case ImageSettingsEventType.GammaChanged:
                    this.OnGammaChanged(args);
                    break;
            }
        }


    }
}
