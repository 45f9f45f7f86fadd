/*
 * Exposes the image-settings service contract locally by forwarding each call to a remote client
 * that the base wrapper supplies. Every method follows the same three steps: CheckConnection
 * returns the client, a lambda captures that client and the arguments, and CallService runs the
 * lambda with the current method's name taken from a new StackFrame. Members that return a value
 * use the generic RemoteServiceCallDelegate<T> and hand back its result, while setters and event
 * subscriptions use the non-generic delegate. Because the class both derives from
 * BaseProxyWrapper<IImageSettingsService> and implements the interface, callers can use it
 * wherever the contract is expected.
 */
using System.Diagnostics;
using SYLELIN.OctEngine.Wcf.Data;
using SYLELIN.OctEngine.Wcf.Services.Contracts;
using SYLELIN.OctEngine.Wcf.Services.Data;

namespace SYLELIN.OctEngine.ConnectionManager
{
    internal class ImageSettingsProxyWrapper : BaseProxyWrapper<IImageSettingsService>, IImageSettingsService
    {
        /// <summary>
        /// The contract name goes to the base as a string literal next to the binding code; it
        /// names the same interface as the generic argument, and the compiler will not keep the two
        /// in step if either is renamed.
        /// </summary>
        internal ImageSettingsProxyWrapper(BindingCode bindingCode) : base(bindingCode, "IImageSettingsService")
        {
        }

        public double GetBrightnessColorMode(ImageSettingsInstanceId instanceId)
        {
            // The client is fetched before the lambda is built, so the closure and the first
            // argument of CallService refer to the same client object.
            IImageSettingsService client = CheckConnection();
            // Building the lambda does not contact the service; the remote call runs only when
            // CallService invokes the delegate.
            RemoteServiceCallDelegate<double> remoteServiceCall = () => { return client.GetBrightnessColorMode(instanceId); };
            // A StackFrame created with no arguments describes the current frame, so
            // GetMethod().Name yields this method's own name, here "GetBrightnessColorMode", and
            // that text is the label CallService receives.
            return CallService(client, remoteServiceCall, new StackFrame().GetMethod().Name);
        }

        public double GetBrightnessMono(ImageSettingsInstanceId instanceId)
        {
            IImageSettingsService client = CheckConnection();
            RemoteServiceCallDelegate<double> remoteServiceCall = () => { return client.GetBrightnessMono(instanceId); };
            return CallService(client, remoteServiceCall, new StackFrame().GetMethod().Name);
        }

        public double GetContrastColorMode(ImageSettingsInstanceId instanceId)
        {
            IImageSettingsService client = CheckConnection();
            RemoteServiceCallDelegate<double> remoteServiceCall = () => { return client.GetContrastColorMode(instanceId); };
            return CallService(client, remoteServiceCall, new StackFrame().GetMethod().Name);
        }

        public double GetContrastMono(ImageSettingsInstanceId instanceId)
        {
            IImageSettingsService client = CheckConnection();
            RemoteServiceCallDelegate<double> remoteServiceCall = () => { return client.GetContrastMono(instanceId); };
            return CallService(client, remoteServiceCall, new StackFrame().GetMethod().Name);
        }

        /// <summary>
        /// The millimetre getters return double and the micron getters return int, so the delegate
        /// type argument differs between them; each is a separate remote call, and nothing here
        /// converts one unit into the other.
        /// </summary>
        public double GetDepthMM(ImageSettingsInstanceId instanceId)
        {
            IImageSettingsService client = CheckConnection();
            RemoteServiceCallDelegate<double> remoteServiceCall = () => { return client.GetDepthMM(instanceId); };
            return CallService(client, remoteServiceCall, new StackFrame().GetMethod().Name);
        }

        public int GetDepthMicrons(ImageSettingsInstanceId instanceId)
        {
            IImageSettingsService client = CheckConnection();
            RemoteServiceCallDelegate<int> remoteServiceCall = () => { return client.GetDepthMicrons(instanceId); };
            return CallService(client, remoteServiceCall, new StackFrame().GetMethod().Name);
        }

        public double GetGamma(ImageSettingsInstanceId instanceId)
        {
            IImageSettingsService client = CheckConnection();
            RemoteServiceCallDelegate<double> remoteServiceCall = () => { return client.GetGamma(instanceId); };
            return CallService(client, remoteServiceCall, new StackFrame().GetMethod().Name);
        }

        public double GetHeightMM(ImageSettingsInstanceId instanceId)
        {
            IImageSettingsService client = CheckConnection();
            RemoteServiceCallDelegate<double> remoteServiceCall = () => { return client.GetHeightMM(instanceId); };
            return CallService(client, remoteServiceCall, new StackFrame().GetMethod().Name);
        }

        public int GetHeightMicrons(ImageSettingsInstanceId instanceId)
        {
            IImageSettingsService client = CheckConnection();
            RemoteServiceCallDelegate<int> remoteServiceCall = () => { return client.GetHeightMicrons(instanceId); };
            return CallService(client, remoteServiceCall, new StackFrame().GetMethod().Name);
        }

        public double GetWidthMM(ImageSettingsInstanceId instanceId)
        {
            IImageSettingsService client = CheckConnection();
            RemoteServiceCallDelegate<double> remoteServiceCall = () => { return client.GetWidthMM(instanceId); };
            return CallService(client, remoteServiceCall, new StackFrame().GetMethod().Name);
        }

        public int GetWidthMicrons(ImageSettingsInstanceId instanceId)
        {
            IImageSettingsService client = CheckConnection();
            RemoteServiceCallDelegate<int> remoteServiceCall = () => { return client.GetWidthMicrons(instanceId); };
            return CallService(client, remoteServiceCall, new StackFrame().GetMethod().Name);
        }

        /// <summary>
        /// The bool comes from the remote service for the given instance id; no local null test is
        /// made on instanceId itself.
        /// </summary>
        public bool IsNull(ImageSettingsInstanceId instanceId)
        {
            IImageSettingsService client = CheckConnection();
            RemoteServiceCallDelegate<bool> remoteServiceCall = () => { return client.IsNull(instanceId); };
            return CallService(client, remoteServiceCall, new StackFrame().GetMethod().Name);
        }

        /// <summary>
        /// The statement lambda returns nothing, so it fits the non-generic
        /// RemoteServiceCallDelegate form of CallService; it captures newValue as well as
        /// instanceId.
        /// </summary>
        public void SetBrightnessColorMode(ImageSettingsInstanceId instanceId, double newValue)
        {
            IImageSettingsService client = CheckConnection();
            RemoteServiceCallDelegate remoteServiceCall = () => { client.SetBrightnessColorMode(instanceId, newValue); };
            CallService(client, remoteServiceCall, new StackFrame().GetMethod().Name);
        }

        public void SetBrightnessMono(ImageSettingsInstanceId instanceId, double newValue)
        {
            IImageSettingsService client = CheckConnection();
            RemoteServiceCallDelegate remoteServiceCall = () => { client.SetBrightnessMono(instanceId, newValue); };
            CallService(client, remoteServiceCall, new StackFrame().GetMethod().Name);
        }

        public void SetContrastColorMode(ImageSettingsInstanceId instanceId, double newValue)
        {
            IImageSettingsService client = CheckConnection();
            RemoteServiceCallDelegate remoteServiceCall = () => { client.SetContrastColorMode(instanceId, newValue); };
            CallService(client, remoteServiceCall, new StackFrame().GetMethod().Name);
        }

        public void SetContrastMono(ImageSettingsInstanceId instanceId, double newValue)
        {
            IImageSettingsService client = CheckConnection();
            RemoteServiceCallDelegate remoteServiceCall = () => { client.SetContrastMono(instanceId, newValue); };
            CallService(client, remoteServiceCall, new StackFrame().GetMethod().Name);
        }

        /// <summary>
        /// Depth, height and width can only be set in millimetres here; the micron values have
        /// getters but no matching setters.
        /// </summary>
        public void SetDepthMM(ImageSettingsInstanceId instanceId, double newValue)
        {
            IImageSettingsService client = CheckConnection();
            RemoteServiceCallDelegate remoteServiceCall = () => { client.SetDepthMM(instanceId, newValue); };
            CallService(client, remoteServiceCall, new StackFrame().GetMethod().Name);
        }

        public void SetGamma(ImageSettingsInstanceId instanceId, double newValue)
        {
            IImageSettingsService client = CheckConnection();
            RemoteServiceCallDelegate remoteServiceCall = () => { client.SetGamma(instanceId, newValue); };
            CallService(client, remoteServiceCall, new StackFrame().GetMethod().Name);
        }

        public void SetHeightMM(ImageSettingsInstanceId instanceId, double newValue)
        {
            IImageSettingsService client = CheckConnection();
            RemoteServiceCallDelegate remoteServiceCall = () => { client.SetHeightMM(instanceId, newValue); };
            CallService(client, remoteServiceCall, new StackFrame().GetMethod().Name);
        }

        public void SetWidthMM(ImageSettingsInstanceId instanceId, double newValue)
        {
            IImageSettingsService client = CheckConnection();
            RemoteServiceCallDelegate remoteServiceCall = () => { client.SetWidthMM(instanceId, newValue); };
            CallService(client, remoteServiceCall, new StackFrame().GetMethod().Name);
        }

        /// <summary>
        /// The session id, instance id and event type are forwarded unchanged, and the wrapper
        /// keeps no local record of subscriptions, so undoing one is left entirely to
        /// UnsubscribeEvent and its own arguments.
        /// </summary>
        public void SubscribeEvent(int sessionId, ImageSettingsInstanceId instanceId, ImageSettingsEventType eventType)
        {
            IImageSettingsService client = CheckConnection();
            RemoteServiceCallDelegate remoteServiceCall = () => { client.SubscribeEvent(sessionId, instanceId, eventType); };
            CallService(client, remoteServiceCall, new StackFrame().GetMethod().Name);
        }

        /// <summary>
        /// Takes the same argument list as SubscribeEvent and goes through the same CheckConnection
        /// and CallService path.
        /// </summary>
        public void UnsubscribeEvent(int sessionId, ImageSettingsInstanceId instanceId, ImageSettingsEventType eventType)
        {
            IImageSettingsService client = CheckConnection();
            RemoteServiceCallDelegate remoteServiceCall = () => { client.UnsubscribeEvent(sessionId, instanceId, eventType); };
            CallService(client, remoteServiceCall, new StackFrame().GetMethod().Name);
        }
    }
}
