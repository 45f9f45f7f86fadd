/*
 * Maps WCF calls to one of three ImageSettings objects owned by the engine controller, chosen by
 * instance id. Every getter and setter goes through Get or Set, which wrap a lambda in a service
 * operation. GetInstance runs inside that lambda, so the settings object is looked up at call time
 * and an unknown id throws within ExecuteOperation. Subscribing pairs a new listener with the
 * session's event listener, and unsubscribing removes it by the same instance type and id.
 */
using System;
using System.Diagnostics;
using System.ServiceModel;
using SYLELIN.OctEngine.Core;
using SYLELIN.OctEngine.Wcf.Data;
using SYLELIN.OctEngine.Wcf.Services.Contracts;
using SYLELIN.OctEngine.Wcf.Services.Data;
using SYLELIN.OctEngine.Wcf.Services.Host;

namespace SYLELIN.OctEngine.Wcf.Services.Service
{
    /// <summary>
    /// Gets and sets the three image settings of the engine (OCT, LoReFo, fundus) by instance id.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerCall, ConcurrencyMode = ConcurrencyMode.Multiple, IncludeExceptionDetailInFaults = false)]
    public class ImageSettingsService : BaseService, IImageSettingsService
    {
        public ImageSettingsService()
            : base("ImageSettingsService")
        {
        }

        /// <summary>
        /// The method name is passed in rather than read here, so ExecuteOperation records the
        /// public method, such as GetGamma, and not Get.
        /// </summary>
        private T Get<T>(ImageSettingsInstanceId instanceId, Func<ImageSettings, T> getter, string methodName)
        {
            // The lookup and the read happen together inside the operation. If the settings object
            // is null, the getter throws NullReferenceException there.
            return ExecuteOperation(new ServiceOperation<T>(() => getter(GetInstance(instanceId))), methodName);
        }

        private void Set(ImageSettingsInstanceId instanceId, Action<ImageSettings> setter, string methodName)
        {
            // Writes go straight to the live settings object, and this class makes no range check
            // on the value.
            ExecuteOperation(new ServiceOperation(() => setter(GetInstance(instanceId))), methodName);
        }

        public bool IsNull(ImageSettingsInstanceId instanceId)
        {
            // Lets a client test whether the controller currently holds settings for this id,
            // since the getters and setters dereference the object.
            return ExecuteOperation(new ServiceOperation<bool>(() => GetInstance(instanceId) == null), new StackFrame().GetMethod().Name);
        }

        /// <summary>
        /// Each accessor below forwards one property. The StackFrame is created in the accessor
        /// itself, so the accessor's own name is the one recorded.
        /// </summary>
        public double GetBrightnessMono(ImageSettingsInstanceId instanceId) { return Get(instanceId, s => s.BrightnessMono, new StackFrame().GetMethod().Name); }
        public void SetBrightnessMono(ImageSettingsInstanceId instanceId, double newValue) { Set(instanceId, s => s.BrightnessMono = newValue, new StackFrame().GetMethod().Name); }
        public double GetContrastMono(ImageSettingsInstanceId instanceId) { return Get(instanceId, s => s.ContrastMono, new StackFrame().GetMethod().Name); }
        public void SetContrastMono(ImageSettingsInstanceId instanceId, double newValue) { Set(instanceId, s => s.ContrastMono = newValue, new StackFrame().GetMethod().Name); }
        public double GetContrastColorMode(ImageSettingsInstanceId instanceId) { return Get(instanceId, s => s.ContrastColorMode, new StackFrame().GetMethod().Name); }
        public void SetContrastColorMode(ImageSettingsInstanceId instanceId, double newValue) { Set(instanceId, s => s.ContrastColorMode = newValue, new StackFrame().GetMethod().Name); }
        public double GetBrightnessColorMode(ImageSettingsInstanceId instanceId) { return Get(instanceId, s => s.BrightnessColorMode, new StackFrame().GetMethod().Name); }
        public void SetBrightnessColorMode(ImageSettingsInstanceId instanceId, double newValue) { Set(instanceId, s => s.BrightnessColorMode = newValue, new StackFrame().GetMethod().Name); }
        public double GetGamma(ImageSettingsInstanceId instanceId) { return Get(instanceId, s => s.Gamma, new StackFrame().GetMethod().Name); }
        public void SetGamma(ImageSettingsInstanceId instanceId, double newValue) { Set(instanceId, s => s.Gamma = newValue, new StackFrame().GetMethod().Name); }
        public double GetHeightMM(ImageSettingsInstanceId instanceId) { return Get(instanceId, s => s.HeightMM, new StackFrame().GetMethod().Name); }
        public void SetHeightMM(ImageSettingsInstanceId instanceId, double newValue) { Set(instanceId, s => s.HeightMM = newValue, new StackFrame().GetMethod().Name); }
        public double GetWidthMM(ImageSettingsInstanceId instanceId) { return Get(instanceId, s => s.WidthMM, new StackFrame().GetMethod().Name); }
        public void SetWidthMM(ImageSettingsInstanceId instanceId, double newValue) { Set(instanceId, s => s.WidthMM = newValue, new StackFrame().GetMethod().Name); }
        public double GetDepthMM(ImageSettingsInstanceId instanceId) { return Get(instanceId, s => s.DepthMM, new StackFrame().GetMethod().Name); }
        public void SetDepthMM(ImageSettingsInstanceId instanceId, double newValue) { Set(instanceId, s => s.DepthMM = newValue, new StackFrame().GetMethod().Name); }
        /// <summary>
        /// The micron sizes can be read, but this class has no setters for them.
        /// </summary>
        public int GetHeightMicrons(ImageSettingsInstanceId instanceId) { return Get(instanceId, s => s.HeightMicrons, new StackFrame().GetMethod().Name); }
        public int GetWidthMicrons(ImageSettingsInstanceId instanceId) { return Get(instanceId, s => s.WidthMicrons, new StackFrame().GetMethod().Name); }
        public int GetDepthMicrons(ImageSettingsInstanceId instanceId) { return Get(instanceId, s => s.DepthMicrons, new StackFrame().GetMethod().Name); }

        public void SubscribeEvent(int sessionId, ImageSettingsInstanceId instanceId, ImageSettingsEventType eventType)
        {
            var operation = new ServiceOperation(() =>
            {
                Session session = SessionIndex.Instance.GetSession(sessionId);
                // The listener is built from the session's event listener, the settings object,
                // its id and the event type. This method keeps no reference to it.
                new ImageSettingsEventListener(session.EventListener, GetInstance(instanceId), instanceId, eventType);
            });
            ExecuteOperation(operation, new StackFrame().GetMethod().Name);
        }

        public void UnsubscribeEvent(int sessionId, ImageSettingsInstanceId instanceId, ImageSettingsEventType eventType)
        {
            var operation = new ServiceOperation(() =>
            {
                Session session = SessionIndex.Instance.GetSession(sessionId);
                // The instance id cast to int is the key, so unsubscribing matches a subscription
                // made for the same settings id.
                session.EventListener.UnsubscribeEvent(InstanceType.ImageSettings, (int)instanceId, (int)eventType);
            });
            ExecuteOperation(operation, new StackFrame().GetMethod().Name);
        }

        private static ImageSettings GetInstance(ImageSettingsInstanceId instanceId)
        {
            var controller = OctEngineHost.Instance.OctEngineController;
            // Each call reads the controller property anew, so if a settings object is replaced on
            // the controller, the next call picks up the new one.
            switch (instanceId)
            {
                case ImageSettingsInstanceId.OctImageSettings:
                    return controller.OctImageSettings;
                case ImageSettingsInstanceId.LoReFoImageSettings:
                    return controller.LoReFoImageSettings;
                case ImageSettingsInstanceId.FundusImageSettings:
                    return controller.FundusImageSettings;
                default:
                    // Any id outside the three cases is rejected, and the exception carries the
                    // parameter's name.
                    throw new ArgumentOutOfRangeException("instanceId");
            }
        }
    }
}
