/*
 * Gives local callers the fixation device service contract by implementing IFixationDeviceService
 * over BaseProxyWrapper<IFixationDeviceService>. Each member obtains a client through
 * CheckConnection and builds a parameterless delegate that calls the same-named member on that
 * client with the caller's arguments. It then passes the client, the delegate and its own name to
 * CallService. Point- and bool-returning members use the generic delegate and return CallService's
 * result, and the rest use the non-generic one. The class declares no fields of its own.
 */
using System.Windows;
using System.Diagnostics;

using SYLELIN.OctEngine.Wcf.Data;
using SYLELIN.OctEngine.Wcf.Services.Contracts;

namespace SYLELIN.OctEngine.ConnectionManager
{
    internal class FixationDeviceProxyWrapper : BaseProxyWrapper<IFixationDeviceService>, IFixationDeviceService
    {
        /// <summary>
        /// The contract name is a literal equal to the interface name, so renaming the interface
        /// leaves this string unchanged.
        /// </summary>
        internal FixationDeviceProxyWrapper(BindingCode bindingCode) : base(bindingCode, "IFixationDeviceService") { }

        public void BacklightOff()
        { 
            IFixationDeviceService client = CheckConnection();
            RemoteServiceCallDelegate remoteServiceCall = () => client.BacklightOff();
            CallService(client, remoteServiceCall, new StackFrame().GetMethod().Name); 
        }


        public void BacklightOn()
        { 
            IFixationDeviceService client = CheckConnection();
            RemoteServiceCallDelegate remoteServiceCall = () => client.BacklightOn();
            CallService(client, remoteServiceCall, new StackFrame().GetMethod().Name); 
        }


        public void Off(bool suppressChangeEvent)
        { 
            IFixationDeviceService client = CheckConnection();
            // suppressChangeEvent is captured and forwarded as is. This method adds no logic of
            // its own about whether a change event fires.
            RemoteServiceCallDelegate remoteServiceCall = () => client.Off(suppressChangeEvent);
            CallService(client, remoteServiceCall, new StackFrame().GetMethod().Name); 
        }


        public void OnRemote()
        { 
            IFixationDeviceService client = CheckConnection();
            RemoteServiceCallDelegate remoteServiceCall = () => client.OnRemote();
            CallService(client, remoteServiceCall, new StackFrame().GetMethod().Name); 
        }


        public Point SetLocationRelativeToFeaturePosition(Point featurePositionPercent)
        { 
            IFixationDeviceService client = CheckConnection();
            // System.Windows.Point is a struct, so the lambda holds its own copy of
            // featurePositionPercent. The Point the service returns is handed back through
            // CallService.
            RemoteServiceCallDelegate<Point> remoteServiceCall = () => client.SetLocationRelativeToFeaturePosition(featurePositionPercent);
            return CallService(client, remoteServiceCall, new StackFrame().GetMethod().Name); 
        }


        public void SlewToLocation(double xPercent, double yPercent, bool sendChangeEvent)
        { 
            IFixationDeviceService client = CheckConnection();
            // xPercent, yPercent and sendChangeEvent are forwarded without any range check in this
            // method.
            RemoteServiceCallDelegate remoteServiceCall = () => client.SlewToLocation(xPercent, yPercent, sendChangeEvent);
            CallService(client, remoteServiceCall, new StackFrame().GetMethod().Name); 
        }


        public bool GetIsOn()
        { 
            IFixationDeviceService client = CheckConnection();
            RemoteServiceCallDelegate<bool> remoteServiceCall = () => client.GetIsOn();
            return CallService(client, remoteServiceCall, new StackFrame().GetMethod().Name); 
        }


        public Point GetLocationActual()
        { 
            IFixationDeviceService client = CheckConnection();
            // GetLocationActual and GetLocationSetpoint are separate remote calls. They differ
            // only in which client member the delegate calls and in the name passed.
            RemoteServiceCallDelegate<Point> remoteServiceCall = () => client.GetLocationActual();
            return CallService(client, remoteServiceCall, new StackFrame().GetMethod().Name); 
        }


        public Point GetLocationSetpoint()
        { 
            IFixationDeviceService client = CheckConnection();
            RemoteServiceCallDelegate<Point> remoteServiceCall = () => client.GetLocationSetpoint();
            return CallService(client, remoteServiceCall, new StackFrame().GetMethod().Name); 
        }


        public bool GetLockEnable()
        { 
            IFixationDeviceService client = CheckConnection();
            RemoteServiceCallDelegate<bool> remoteServiceCall = () => client.GetLockEnable();
            return CallService(client, remoteServiceCall, new StackFrame().GetMethod().Name); 
        }


        public void SubscribeEvent(int sessionId, FixationDeviceEventType eventType)
        { 
            IFixationDeviceService client = CheckConnection();
            // SubscribeEvent and UnsubscribeEvent take the same two parameters and differ only in
            // the client member invoked.
            RemoteServiceCallDelegate remoteServiceCall = () => client.SubscribeEvent(sessionId, eventType);
            CallService(client, remoteServiceCall, new StackFrame().GetMethod().Name); 
        }


        public void UnsubscribeEvent(int sessionId, FixationDeviceEventType eventType)
        { 
            IFixationDeviceService client = CheckConnection();
            RemoteServiceCallDelegate remoteServiceCall = () => client.UnsubscribeEvent(sessionId, eventType);
            CallService(client, remoteServiceCall, new StackFrame().GetMethod().Name); 
        }


    }
}
