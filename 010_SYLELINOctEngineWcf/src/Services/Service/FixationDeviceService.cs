/*
 * WCF service that exposes the engine's fixation device to clients. Each operation runs inside a
 * ServiceOperation through ExecuteOperation and calls OctEngineController.Fixation directly, with
 * no cast, resolving it from OctEngineHost.Instance on every call. Subscribing creates a
 * FixationDeviceEventListener attached to the device for the session. Unsubscribing instead calls
 * the session EventListener's UnsubscribeEvent with InstanceType.FixationDevice, 0 and the event
 * type's integer value.
 */
using SYLELIN.OctEngine.Wcf.Data;
using SYLELIN.OctEngine.Wcf.Services.Contracts;
using SYLELIN.OctEngine.Wcf.Services.EventListeners;
using SYLELIN.OctEngine.Wcf.Services.Host;
using System.Diagnostics;
using System.ServiceModel;
using System.Windows;

namespace SYLELIN.OctEngine.Wcf.Services.Service
{
    /// <summary>
    /// Per-call instancing with concurrent calls allowed, like the other services; no fields keep
    /// state between requests.
    /// </summary>
    [ServiceBehavior(
           InstanceContextMode = InstanceContextMode.PerCall,
           ConcurrencyMode = ConcurrencyMode.Multiple,
           IncludeExceptionDetailInFaults = false)]
    public class FixationDeviceService :
        BaseService,
        IFixationDeviceService
    {
        public FixationDeviceService() : base("FixationDeviceService")
        {
        }

        public void BacklightOff()
        {
            ServiceOperation serviceOperation = new ServiceOperation(
                () =>
                {
                    // Backlight on and off forward with no arguments.
                    OctEngineHost.Instance.OctEngineController.Fixation.BacklightOff();
                });

            ExecuteOperation(serviceOperation, new StackFrame().GetMethod().Name);
        }

        public void BacklightOn()
        {
            ServiceOperation serviceOperation = new ServiceOperation(
                () =>
                {
                    OctEngineHost.Instance.OctEngineController.Fixation.BacklightOn();
                });

            ExecuteOperation(serviceOperation, new StackFrame().GetMethod().Name);
        }

        public void Off(bool suppressChangeEvent)
        {
            ServiceOperation serviceOperation = new ServiceOperation(
                () =>
                {
                    // The client's suppressChangeEvent flag is passed through to Off unchanged.
                    OctEngineHost.Instance.OctEngineController.Fixation.Off(suppressChangeEvent);
                });

            ExecuteOperation(serviceOperation, new StackFrame().GetMethod().Name);
        }

        public void OnRemote()
        {
            ServiceOperation serviceOperation = new ServiceOperation(
                () =>
                {
                    // The remote entry point is named OnRemote but calls Fixation.On().
                    OctEngineHost.Instance.OctEngineController.Fixation.On();
                });

            ExecuteOperation(serviceOperation, new StackFrame().GetMethod().Name);
        }

        public Point SetLocationRelativeToFeaturePosition(Point featurePositionPercent)
        {
            ServiceOperation<Point> serviceOperation = new ServiceOperation<Point>(
                () =>
                {
                    // Point here is System.Windows.Point. The input and the returned point come
                    // from and go back to the fixation device unchanged.
                    return OctEngineHost.Instance.OctEngineController.Fixation.SetLocationRelativeToFeaturePosition(featurePositionPercent);
                });

            return ExecuteOperation(serviceOperation, new StackFrame().GetMethod().Name);
        }

        public void SlewToLocation(double xPercent, double yPercent, bool sendChangeEvent)
        {
            ServiceOperation serviceOperation = new ServiceOperation(
                () =>
                {
                    // The x and y percentages and the change-event flag are forwarded unchanged.
                    OctEngineHost.Instance.OctEngineController.Fixation.SlewToLocation(xPercent, yPercent, sendChangeEvent);
                });

            ExecuteOperation(serviceOperation, new StackFrame().GetMethod().Name);
        }

        public bool GetIsOn()
        {
            ServiceOperation<bool> serviceOperation = new ServiceOperation<bool>(
                () =>
                {
                    return OctEngineHost.Instance.OctEngineController.Fixation.IsOn;
                });

            return ExecuteOperation(serviceOperation, new StackFrame().GetMethod().Name);
        }

        public Point GetLocationActual()
        {
            ServiceOperation<Point> serviceOperation = new ServiceOperation<Point>(
                () =>
                {
                    // LocationActual and LocationSetpoint are separate properties, so the two
                    // getters can return different points.
                    return OctEngineHost.Instance.OctEngineController.Fixation.LocationActual;
                });

            return ExecuteOperation(serviceOperation, new StackFrame().GetMethod().Name);
        }

        public Point GetLocationSetpoint()
        {
            ServiceOperation<Point> serviceOperation = new ServiceOperation<Point>(
                () =>
                {
                    return OctEngineHost.Instance.OctEngineController.Fixation.LocationSetpoint;
                });

            return ExecuteOperation(serviceOperation, new StackFrame().GetMethod().Name);
        }

        public bool GetLockEnable()
        {
            ServiceOperation<bool> serviceOperation = new ServiceOperation<bool>(
                () =>
                {
                    // Reports the device's LockEnable flag.
                    return OctEngineHost.Instance.OctEngineController.Fixation.LockEnable;
                });

            return ExecuteOperation(serviceOperation, new StackFrame().GetMethod().Name);
        }

        public void SubscribeEvent(int sessionId, FixationDeviceEventType eventType)
        {
            ServiceOperation serviceOperation = new ServiceOperation(
                () =>
                {
                    Session session = SessionIndex.Instance.GetSession(sessionId);

                    // Like the firmware subscription, the listener is not stored and is kept alive
                    // by its own event subscription.
                    new FixationDeviceEventListener(
                        session.EventListener,
                        OctEngineHost.Instance.OctEngineController.Fixation,
                        eventType);
                });

            ExecuteOperation(serviceOperation, new StackFrame().GetMethod().Name);
        }

        public void UnsubscribeEvent(int sessionId, FixationDeviceEventType eventType)
        {
            ServiceOperation serviceOperation = new ServiceOperation(
                () =>
                {
                    Session session = SessionIndex.Instance.GetSession(sessionId);

                    // Removes the subscription by instance type, slot 0 and the event id on the
                    // session listener; this call does not touch the FixationDeviceEventListener
                    // object or detach its device handler.
                    session.EventListener.UnsubscribeEvent(InstanceType.FixationDevice, 0, (int)eventType);
                });

            ExecuteOperation(serviceOperation, new StackFrame().GetMethod().Name);
        }
    }
}
