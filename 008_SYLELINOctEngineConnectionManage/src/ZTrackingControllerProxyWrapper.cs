/*
 * Forwards each z-tracking controller operation to a remote service proxy managed through the base
 * wrapper. Every method follows the same three steps: it asks CheckConnection for a client proxy,
 * wraps the single remote call in a RemoteServiceCallDelegate lambda, and hands the proxy, the
 * lambda and its own method name to CallService. Methods with a result use the generic delegate
 * and return what CallService yields, while void operations use the non-generic form. The class
 * declares no fields of its own.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.ServiceModel;
using SYLELIN.OctEngine.Wcf.Services;
using SYLELIN.OctEngine.Wcf.Services.Contracts;
using SYLELIN.OctEngine.Wcf.Services.Data;
using SYLELIN.OctEngine.Wcf.Services.Data.EventTypes;

namespace SYLELIN.OctEngine.ConnectionManager
{
    /// <summary>
    /// Implements the same interface it wraps, so callers can use it wherever an
    /// IZTrackingControllerService is expected while every call passes through the base class's
    /// CheckConnection and CallService.
    /// </summary>
    internal class ZTrackingControllerProxyWrapper : BaseProxyWrapper<IZTrackingControllerService>, IZTrackingControllerService
    {
        /// <summary>
        /// Passes the binding code and the interface's name as a string to the base class; no other
        /// setup is done here.
        /// </summary>
        internal ZTrackingControllerProxyWrapper(BindingCode bindingCode)
            : base(bindingCode, "IZTrackingControllerService")
        {
        }

        public int GetAdjustmentThreshold()
        {
            // CheckConnection runs before the lambda is built, so the lambda captures the proxy
            // fetched for this call instead of looking it up again when it runs.
            var clientProxy = CheckConnection();
            // Building the lambda does not contact the service; the remote call happens only when
            // the delegate is invoked, which is left to CallService.
            RemoteServiceCallDelegate<int> caller = () => clientProxy.GetAdjustmentThreshold();
            // The method name is read at run time from a new StackFrame and passed along with the
            // proxy and delegate; here it yields "GetAdjustmentThreshold".
            return CallService(clientProxy, caller, new System.Diagnostics.StackFrame().GetMethod().Name);
        }

        public int GetAdjustmentWindowBottom()
        {
            var clientProxy = CheckConnection();
            RemoteServiceCallDelegate<int> caller = () => clientProxy.GetAdjustmentWindowBottom();
            return CallService(clientProxy, caller, new System.Diagnostics.StackFrame().GetMethod().Name);
        }

        public int GetAdjustmentWindowTop()
        {
            var clientProxy = CheckConnection();
            RemoteServiceCallDelegate<int> caller = () => clientProxy.GetAdjustmentWindowTop();
            return CallService(clientProxy, caller, new System.Diagnostics.StackFrame().GetMethod().Name);
        }

        /// <summary>
        /// Same pattern with a string result: the delegate's type argument fixes the type
        /// CallService hands back.
        /// </summary>
        public string GetAlgorithmVersion()
        {
            var clientProxy = CheckConnection();
            RemoteServiceCallDelegate<string> caller = () => clientProxy.GetAlgorithmVersion();
            return CallService(clientProxy, caller, new System.Diagnostics.StackFrame().GetMethod().Name);
        }

        public bool GetIgnoreZMovement()
        {
            var clientProxy = CheckConnection();
            RemoteServiceCallDelegate<bool> caller = () => clientProxy.GetIgnoreZMovement();
            return CallService(clientProxy, caller, new System.Diagnostics.StackFrame().GetMethod().Name);
        }

        public bool GetIsTracking()
        {
            var clientProxy = CheckConnection();
            RemoteServiceCallDelegate<bool> caller = () => clientProxy.GetIsTracking();
            return CallService(clientProxy, caller, new System.Diagnostics.StackFrame().GetMethod().Name);
        }

        /// <summary>
        /// The float getters differ only in the delegate's type argument.
        /// </summary>
        public float GetSensitivityFactor()
        {
            var clientProxy = CheckConnection();
            RemoteServiceCallDelegate<float> caller = () => clientProxy.GetSensitivityFactor();
            return CallService(clientProxy, caller, new System.Diagnostics.StackFrame().GetMethod().Name);
        }

        public float GetZArmCountsPerMicron()
        {
            var clientProxy = CheckConnection();
            RemoteServiceCallDelegate<float> caller = () => clientProxy.GetZArmCountsPerMicron();
            return CallService(clientProxy, caller, new System.Diagnostics.StackFrame().GetMethod().Name);
        }

        public int GetZArmSpeedMsPerStep()
        {
            var clientProxy = CheckConnection();
            RemoteServiceCallDelegate<int> caller = () => clientProxy.GetZArmSpeedMsPerStep();
            return CallService(clientProxy, caller, new System.Diagnostics.StackFrame().GetMethod().Name);
        }

        /// <summary>
        /// Void operations use the non-generic delegate, and nothing from CallService is returned
        /// to the caller.
        /// </summary>
        public void Pause()
        {
            var clientProxy = CheckConnection();
            RemoteServiceCallDelegate caller = () => clientProxy.Pause();
            CallService(clientProxy, caller, new System.Diagnostics.StackFrame().GetMethod().Name);
        }

        public void ResetDiagnostics()
        {
            var clientProxy = CheckConnection();
            RemoteServiceCallDelegate caller = () => clientProxy.ResetDiagnostics();
            CallService(clientProxy, caller, new System.Diagnostics.StackFrame().GetMethod().Name);
        }

        /// <summary>
        /// updateTarget is captured by the lambda and sent unchanged with the remote Resume call.
        /// </summary>
        public void Resume(bool updateTarget)
        {
            var clientProxy = CheckConnection();
            RemoteServiceCallDelegate caller = () => clientProxy.Resume(updateTarget);
            CallService(clientProxy, caller, new System.Diagnostics.StackFrame().GetMethod().Name);
        }

        /// <summary>
        /// Setters capture their argument in the lambda, so the value sent is the one passed in; no
        /// range check is made here.
        /// </summary>
        public void SetAdjustmentThreshold(int value)
        {
            var clientProxy = CheckConnection();
            RemoteServiceCallDelegate caller = () => clientProxy.SetAdjustmentThreshold(value);
            CallService(clientProxy, caller, new System.Diagnostics.StackFrame().GetMethod().Name);
        }

        public void SetAdjustmentWindowBottom(int value)
        {
            var clientProxy = CheckConnection();
            RemoteServiceCallDelegate caller = () => clientProxy.SetAdjustmentWindowBottom(value);
            CallService(clientProxy, caller, new System.Diagnostics.StackFrame().GetMethod().Name);
        }

        public void SetAdjustmentWindowTop(int value)
        {
            var clientProxy = CheckConnection();
            RemoteServiceCallDelegate caller = () => clientProxy.SetAdjustmentWindowTop(value);
            CallService(clientProxy, caller, new System.Diagnostics.StackFrame().GetMethod().Name);
        }

        public void SetIgnoreZMovement(bool value)
        {
            var clientProxy = CheckConnection();
            RemoteServiceCallDelegate caller = () => clientProxy.SetIgnoreZMovement(value);
            CallService(clientProxy, caller, new System.Diagnostics.StackFrame().GetMethod().Name);
        }

        /// <summary>
        /// The float is forwarded as given; any limits on the sensitivity factor are not enforced
        /// in this wrapper.
        /// </summary>
        public void SetSensitivityFactor(float sensitivityFactor)
        {
            var clientProxy = CheckConnection();
            RemoteServiceCallDelegate caller = () => clientProxy.SetSensitivityFactor(sensitivityFactor);
            CallService(clientProxy, caller, new System.Diagnostics.StackFrame().GetMethod().Name);
        }

        /// <summary>
        /// Sends a single frame number; the list-based variant at the end of the class sends
        /// several.
        /// </summary>
        public void SetTrackingFramesToUse(int frameToUseForTracking)
        {
            var clientProxy = CheckConnection();
            RemoteServiceCallDelegate caller = () => clientProxy.SetTrackingFramesToUse(frameToUseForTracking);
            CallService(clientProxy, caller, new System.Diagnostics.StackFrame().GetMethod().Name);
        }

        public void SetZArmCountsPerMicron(float value)
        {
            var clientProxy = CheckConnection();
            RemoteServiceCallDelegate caller = () => clientProxy.SetZArmCountsPerMicron(value);
            CallService(clientProxy, caller, new System.Diagnostics.StackFrame().GetMethod().Name);
        }

        public void SetZArmSpeeedMsPerStep(int value)
        {
            var clientProxy = CheckConnection();
            RemoteServiceCallDelegate caller = () => clientProxy.SetZArmSpeeedMsPerStep(value);
            CallService(clientProxy, caller, new System.Diagnostics.StackFrame().GetMethod().Name);
        }

        public void StartAlignmentTracking()
        {
            var clientProxy = CheckConnection();
            RemoteServiceCallDelegate caller = () => clientProxy.StartAlignmentTracking();
            CallService(clientProxy, caller, new System.Diagnostics.StackFrame().GetMethod().Name);
        }

        public void StopAlignmentTracking()
        {
            var clientProxy = CheckConnection();
            RemoteServiceCallDelegate caller = () => clientProxy.StopAlignmentTracking();
            CallService(clientProxy, caller, new System.Diagnostics.StackFrame().GetMethod().Name);
        }

        /// <summary>
        /// Both sessionId and eventType travel with the call, so the remote side learns which
        /// session wants which event type; UnsubscribeEvent mirrors this with the same pair.
        /// </summary>
        public void SubscribeEvent(int sessionId, ZTrackingControllerEventType eventType)
        {
            var clientProxy = CheckConnection();
            RemoteServiceCallDelegate caller = () => clientProxy.SubscribeEvent(sessionId, eventType);
            CallService(clientProxy, caller, new System.Diagnostics.StackFrame().GetMethod().Name);
        }

        public void UnsubscribeEvent(int sessionId, ZTrackingControllerEventType eventType)
        {
            var clientProxy = CheckConnection();
            RemoteServiceCallDelegate caller = () => clientProxy.UnsubscribeEvent(sessionId, eventType);
            CallService(clientProxy, caller, new System.Diagnostics.StackFrame().GetMethod().Name);
        }

        /// <summary>
        /// Takes no arguments; Resume can also request a target update through its flag.
        /// </summary>
        public void UpdateTarget()
        {
            var clientProxy = CheckConnection();
            RemoteServiceCallDelegate caller = () => clientProxy.UpdateTarget();
            CallService(clientProxy, caller, new System.Diagnostics.StackFrame().GetMethod().Name);
        }

        /// <summary>
        /// The list object itself is captured, not a copy, so any change made to it before the
        /// delegate runs would be seen by the remote call.
        /// </summary>
        public void SetTrackingFramesListToUse(List<int> framesToUseForTracking)
        {
            var clientProxy = CheckConnection();
            RemoteServiceCallDelegate caller = () => clientProxy.SetTrackingFramesListToUse(framesToUseForTracking);
            CallService(clientProxy, caller, new System.Diagnostics.StackFrame().GetMethod().Name);
        }
    }
}
