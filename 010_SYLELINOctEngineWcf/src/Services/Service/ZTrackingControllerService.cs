/*
 * Exposes the z-tracking controller of the running OCT engine as remote operations. Each public
 * method builds a ServiceOperation whose delegate casts OctManager.OctEngineController to
 * IOctHardwareController. It then reads or writes one member of its ZTrackingController or calls
 * one of its methods, and hands the operation with its own method name to the inherited
 * ExecuteOperation. This class holds no state: every call fetches the controller afresh. Event
 * subscriptions are stored against a session looked up in SessionIndex, so subscribe and
 * unsubscribe calls for the same session and event type pair up.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.ServiceModel;
using SYLELIN.OctEngine.Core;
using SYLELIN.OctEngine.Core.Controllers;
using SYLELIN.OctEngine.Wcf.Data;
using SYLELIN.OctEngine.Wcf.Services.Contracts;
using SYLELIN.OctEngine.Wcf.Services.Data.EventTypes;
using SYLELIN.OctEngine.Wcf.Services.EventListeners;

namespace SYLELIN.OctEngine.Wcf.Services.Service
{
    /// <summary>
    /// PerCall gives every request its own instance and Multiple lets requests overlap; nothing
    /// here serializes, for example, window top and bottom setters arriving together. Exception
    /// details are left out of faults sent to clients.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerCall, ConcurrencyMode = ConcurrencyMode.Multiple, IncludeExceptionDetailInFaults = false)]
    internal class ZTrackingControllerService : BaseService, IZTrackingControllerService
    {
        public ZTrackingControllerService()
            : base("ZTrackingControllerService")
        {
        }

        public bool GetIsTracking()
        {
            var operation = new ServiceOperation<bool>(() =>
            {
                // The explicit cast runs on every call and throws InvalidCastException if the
                // engine controller is not a hardware controller; because it sits inside the
                // delegate, that failure surfaces through ExecuteOperation.
                var controller = (IOctHardwareController)OctManager.OctEngineController;
                return controller.ZTrackingController.IsTracking;
            });
            // As in every method here, the name is read outside the delegate so it is the public
            // operation's name.
            return ExecuteOperation(operation, new StackFrame().GetMethod().Name);
        }
        
        /// <summary>
        /// Arm speed is in milliseconds per step; the matching setter is named
        /// SetZArmSpeeedMsPerStep.
        /// </summary>
        public int GetZArmSpeedMsPerStep()
        {
            var operation = new ServiceOperation<int>(() =>
                           {
                               var controller = (IOctHardwareController)OctManager.OctEngineController;
                               return controller.ZTrackingController.ZArmSpeedMsPerStep;
                           });
            return ExecuteOperation(operation, new StackFrame().GetMethod().Name);
        }

        public void SetZArmSpeeedMsPerStep(int value)
        {
            var operation = new ServiceOperation(() =>
                                            {
                                                var controller = (IOctHardwareController)OctManager.OctEngineController;
                                                // Written straight to the controller property with
                                                // no range check here, so zero or negative values
                                                // reach the controller as given.
                                                controller.ZTrackingController.ZArmSpeedMsPerStep = value;
                                            });
            ExecuteOperation(operation, new StackFrame().GetMethod().Name);
        }

        public int GetAdjustmentThreshold()
        {
            var operation = new ServiceOperation<int>(() =>
            {
                var controller = (IOctHardwareController)OctManager.OctEngineController;
                // Threshold and window values are plain ints passed to and from the controller
                // unchanged.
                return controller.ZTrackingController.AdjustmentThreshold;
            });
            return ExecuteOperation(operation, new StackFrame().GetMethod().Name);
        }

        public void SetAdjustmentThreshold(int value)
        {
            var operation = new ServiceOperation(() =>
            {
                var controller = (IOctHardwareController)OctManager.OctEngineController;
                controller.ZTrackingController.AdjustmentThreshold = value;
            });
            ExecuteOperation(operation, new StackFrame().GetMethod().Name);
        }

        public int GetAdjustmentWindowTop()
        {
            var operation = new ServiceOperation<int>(() =>
            {
                var controller = (IOctHardwareController)OctManager.OctEngineController;
                return controller.ZTrackingController.AdjustmentWindowTop;
            });
            return ExecuteOperation(operation, new StackFrame().GetMethod().Name);
        }

        public void SetAdjustmentWindowTop(int value)
        {
            var operation = new ServiceOperation(() =>
            {
                var controller = (IOctHardwareController)OctManager.OctEngineController;
                // No relation between AdjustmentWindowTop and AdjustmentWindowBottom is checked
                // here, so a client may set them in either order and to any values.
                controller.ZTrackingController.AdjustmentWindowTop = value;
            });
            ExecuteOperation(operation, new StackFrame().GetMethod().Name);
        }

        public int GetAdjustmentWindowBottom()
        {
            var operation = new ServiceOperation<int>(() =>
            {
                var controller = (IOctHardwareController)OctManager.OctEngineController;
                return controller.ZTrackingController.AdjustmentWindowBottom;
            });
            return ExecuteOperation(operation, new StackFrame().GetMethod().Name);
        }

        public void SetAdjustmentWindowBottom(int value)
        {
            var operation = new ServiceOperation(() =>
            {
                var controller = (IOctHardwareController)OctManager.OctEngineController;
                controller.ZTrackingController.AdjustmentWindowBottom = value;
            });
            ExecuteOperation(operation, new StackFrame().GetMethod().Name);
        }

        public string GetAlgorithmVersion()
        {
            var operation = new ServiceOperation<string>(() =>
            {
                var controller = (IOctHardwareController)OctManager.OctEngineController;
                // Returned as the controller reports it; this service has no matching setter.
                return controller.ZTrackingController.AlgorithmVersion;
            });
            return ExecuteOperation(operation, new StackFrame().GetMethod().Name);
        }

        public float GetZArmCountsPerMicron()
        {
            var operation = new ServiceOperation<float>(() =>
            {
                var controller = (IOctHardwareController)OctManager.OctEngineController;
                // The float counts-per-micron factor passes through unchanged in both directions.
                return controller.ZTrackingController.ZArmCountsPerMicron;
            });
            return ExecuteOperation(operation, new StackFrame().GetMethod().Name);
        }

        public void SetZArmCountsPerMicron(float value)
        {
            var operation = new ServiceOperation(() =>
            {
                var controller = (IOctHardwareController)OctManager.OctEngineController;
                controller.ZTrackingController.ZArmCountsPerMicron = value;
            });
            ExecuteOperation(operation, new StackFrame().GetMethod().Name);
        }

        public float GetSensitivityFactor()
        {
            var operation = new ServiceOperation<float>(() =>
            {
                var controller = (IOctHardwareController)OctManager.OctEngineController;
                // Read as a property, while SetSensitivityFactor further down goes through the
                // controller's SetSensitivityFactor method instead of assigning the property.
                return controller.ZTrackingController.SensitivityFactor;
            });
            return ExecuteOperation(operation, new StackFrame().GetMethod().Name);
        }

        public bool GetIgnoreZMovement()
        {
            var operation = new ServiceOperation<bool>(() =>
            {
                var controller = (IOctHardwareController)OctManager.OctEngineController;
                // IgnoreZMovement is read and written directly as a flag on the controller.
                return controller.ZTrackingController.IgnoreZMovement;
            });
            return ExecuteOperation(operation, new StackFrame().GetMethod().Name);
        }

        public void SetIgnoreZMovement(bool value)
        {
            var operation = new ServiceOperation(() =>
            {
                var controller = (IOctHardwareController)OctManager.OctEngineController;
                controller.ZTrackingController.IgnoreZMovement = value;
            });
            ExecuteOperation(operation, new StackFrame().GetMethod().Name);
        }

        public void StartAlignmentTracking()
        {
            var operation = new ServiceOperation(() =>
            {
                var controller = (IOctHardwareController)OctManager.OctEngineController;
                // Start and stop are forwarded without checking IsTracking first, so how repeated
                // starts or stops behave is decided by the controller.
                controller.ZTrackingController.StartAlignmentTracking();
            });
            ExecuteOperation(operation, new StackFrame().GetMethod().Name);
        }

        public void StopAlignmentTracking()
        {
            var operation = new ServiceOperation(() =>
                                                 {
                                                     var controller = (IOctHardwareController)OctManager.OctEngineController;
                                                     controller.ZTrackingController.StopAlignmentTracking();
                                                 });
            ExecuteOperation(operation, new StackFrame().GetMethod().Name);
        }

        public void Pause()
        {
            var operation = new ServiceOperation(() =>
                                                 {
                                                     var controller = (IOctHardwareController)OctManager.OctEngineController;
                                                     // Pause is forwarded as is; Resume below passes the
                                                     // client's updateTarget flag through to the
                                                     // controller.
                                                     controller.ZTrackingController.Pause();
                                                 });
            ExecuteOperation(operation, new StackFrame().GetMethod().Name);
        }

        public void Resume(bool updateTarget)
        {
            var operation = new ServiceOperation(() =>
                                                 {
                                                     var controller = (IOctHardwareController)OctManager.OctEngineController;
                                                     controller.ZTrackingController.Resume(updateTarget);
                                                 });
            ExecuteOperation(operation, new StackFrame().GetMethod().Name);
        }

        public void SetTrackingFramesToUse(int frameToUseForTracking)
        {
            var operation = new ServiceOperation(() =>
                                                 {
                                                     var controller = (IOctHardwareController)OctManager.OctEngineController;
                                                     // Uses the controller's int overload of
                                                     // SetTrackingFramesToUse, naming one frame.
                                                     controller.ZTrackingController.SetTrackingFramesToUse(frameToUseForTracking);
                                                 });
            ExecuteOperation(operation, new StackFrame().GetMethod().Name);            
        }

        public void SetTrackingFramesListToUse(List<int> framesToUseForTracking)                // Support for arbitrary "out of the frame set" tracking workflows.
        {
            var operation = new ServiceOperation(() =>
            {
                var controller = (IOctHardwareController)OctManager.OctEngineController;
                // Uses the list overload of the same controller method; this method passes on the
                // client's list without copying it.
                controller.ZTrackingController.SetTrackingFramesToUse ( framesToUseForTracking );
            });
            ExecuteOperation ( operation, new StackFrame ( ).GetMethod ( ).Name );
        }

        public void UpdateTarget()
        {
            var operation = new ServiceOperation(() =>
                                                 {
                                                     var controller = (IOctHardwareController)OctManager.OctEngineController;
                                                     // Asks the controller to update its tracking target
                                                     // at once, without pausing or resuming.
                                                     controller.ZTrackingController.UpdateTarget();
                                                 });
            ExecuteOperation(operation, new StackFrame().GetMethod().Name);            
        }

        public void SetSensitivityFactor(float sensitivityFactor)
        {
            var operation = new ServiceOperation(() =>
                                                 {
                                                     var controller = (IOctHardwareController)OctManager.OctEngineController;
                                                     controller.ZTrackingController.SetSensitivityFactor(sensitivityFactor);
                                                 });
            ExecuteOperation(operation, new StackFrame().GetMethod().Name);
        }

        public void ResetDiagnostics()
        {
            var operation = new ServiceOperation(() =>
                                                 {
                                                     var controller = (IOctHardwareController)OctManager.OctEngineController;
                                                     // Forwards a reset of the controller's diagnostics;
                                                     // no tracking setting is changed here.
                                                     controller.ZTrackingController.ResetDiagnostics();
                                                 });
            ExecuteOperation(operation, new StackFrame().GetMethod().Name);
        }

        public void SubscribeEvent(int sessionId, ZTrackingControllerEventType eventType)
        {
            var operation = new ServiceOperation(() =>
            {
                // The session id selects which client's event agent will receive the events.
                var session = SessionIndex.Instance.GetSession(sessionId);
                var controller = (IOctHardwareController)OctManager.OctEngineController;
                // The new listener is not stored by this method; it is given the session's event
                // agent, the controller and the event type, and UnsubscribeEvent finds it later
                // through the session.
                new ZTrackingControllerEventListener(session.EventListener, controller.ZTrackingController, eventType);
            });
            ExecuteOperation(operation, new StackFrame().GetMethod().Name);
        }

        public void UnsubscribeEvent(int sessionId, ZTrackingControllerEventType eventType)
        {
            var operation = new ServiceOperation(() =>
            {
                var session = SessionIndex.Instance.GetSession(sessionId);
                // The listener is matched by the ZTrackingController instance type, instance id 0
                // and the event type's integer value, so these three must agree with what the
                // subscribed listener reports.
                session.EventListener.UnsubscribeEvent(InstanceType.ZTrackingController, 0, (int)eventType);
            });
            ExecuteOperation(operation, new StackFrame().GetMethod().Name);
        }
    }
}
