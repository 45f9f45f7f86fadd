/*
 * Presents the firmware controller service to local callers by implementing
 * IFirmwareControllerService on top of BaseProxyWrapper<IFirmwareControllerService>, so an
 * instance can stand wherever that contract is expected. Every member follows one pattern. It
 * takes a client from CheckConnection, wraps the matching client call in a parameterless delegate,
 * and hands CallService the client, the delegate and the current method's name. Void members use
 * RemoteServiceCallDelegate and return nothing, while value members use the generic delegate and
 * return whatever CallService yields. The class declares no fields of its own.
 */
using System.Windows;
using System.Diagnostics;

using SYLELIN.OctEngine.Wcf.Data;
using SYLELIN.OctEngine.Wcf.Services.Contracts;

namespace SYLELIN.OctEngine.ConnectionManager
{
    internal class FirmwareControllerProxyWrapper : BaseProxyWrapper<IFirmwareControllerService>, IFirmwareControllerService
    {
        /// <summary>
        /// The binding code and the contract name both go to the base constructor. The name is a
        /// string literal spelled the same as the interface, not derived from it, so it would not
        /// follow a rename of the interface.
        /// </summary>
        internal FirmwareControllerProxyWrapper(BindingCode bindingCode) : base(bindingCode, "IFirmwareControllerService") { }

        public void Enable(bool enable1)
        { 
            // CheckConnection must run before the delegate is built, because the lambda captures
            // this local. CallService also receives the same client instance.
            IFirmwareControllerService client = CheckConnection();
            // The lambda captures client and enable1 rather than calling Enable now. Nothing
            // reaches the service on this line; the call runs only if and when the delegate is
            // invoked.
            RemoteServiceCallDelegate remoteServiceCall = () => client.Enable(enable1);
            // new StackFrame().GetMethod().Name resolves to the method that creates the frame,
            // here "Enable". That name goes in as CallService's third argument, and every member
            // repeats this step with its own name.
            CallService(client, remoteServiceCall, new StackFrame().GetMethod().Name); 
        }


        public void StartPing()
        { 
            IFirmwareControllerService client = CheckConnection();
            RemoteServiceCallDelegate remoteServiceCall = () => client.StartPing();
            CallService(client, remoteServiceCall, new StackFrame().GetMethod().Name); 
        }


        public void StopPing()
        { 
            IFirmwareControllerService client = CheckConnection();
            RemoteServiceCallDelegate remoteServiceCall = () => client.StopPing();
            CallService(client, remoteServiceCall, new StackFrame().GetMethod().Name); 
        }


        public void StopPingingOnly()
        { 
            IFirmwareControllerService client = CheckConnection();
            RemoteServiceCallDelegate remoteServiceCall = () => client.StopPingingOnly();
            CallService(client, remoteServiceCall, new StackFrame().GetMethod().Name); 
        }


        public FirmwareCalibrationData GetCalibrationValues()
        { 
            IFirmwareControllerService client = CheckConnection();
            RemoteServiceCallDelegate<FirmwareCalibrationData> remoteServiceCall = () => client.GetCalibrationValues();
            // The generic delegate returns the service's FirmwareCalibrationData, and
            // CallService's return value is handed straight back. The value-returning members
            // below share this shape.
            return CallService(client, remoteServiceCall, new StackFrame().GetMethod().Name); 
        }


        public string GetFirmwareVersion()
        { 
            IFirmwareControllerService client = CheckConnection();
            RemoteServiceCallDelegate<string> remoteServiceCall = () => client.GetFirmwareVersion();
            return CallService(client, remoteServiceCall, new StackFrame().GetMethod().Name); 
        }


        public string GetFpgaVersion()
        { 
            IFirmwareControllerService client = CheckConnection();
            RemoteServiceCallDelegate<string> remoteServiceCall = () => client.GetFpgaVersion();
            return CallService(client, remoteServiceCall, new StackFrame().GetMethod().Name); 
        }


        public bool GetIsInitialized()
        { 
            IFirmwareControllerService client = CheckConnection();
            RemoteServiceCallDelegate<bool> remoteServiceCall = () => client.GetIsInitialized();
            return CallService(client, remoteServiceCall, new StackFrame().GetMethod().Name); 
        }


        public bool GetIsNull()
        { 
            IFirmwareControllerService client = CheckConnection();
            RemoteServiceCallDelegate<bool> remoteServiceCall = () => client.GetIsNull();
            return CallService(client, remoteServiceCall, new StackFrame().GetMethod().Name); 
        }


        public void SubscribeEvent(int sessionId, FirmwareControllerEventType eventType)
        { 
            IFirmwareControllerService client = CheckConnection();
            // sessionId and eventType are captured unchanged, so the client member receives
            // exactly what the caller passed. UnsubscribeEvent below takes the same pair and
            // differs only in the client member it calls.
            RemoteServiceCallDelegate remoteServiceCall = () => client.SubscribeEvent(sessionId, eventType);
            CallService(client, remoteServiceCall, new StackFrame().GetMethod().Name); 
        }


        public void UnsubscribeEvent(int sessionId, FirmwareControllerEventType eventType)
        { 
            IFirmwareControllerService client = CheckConnection();
            RemoteServiceCallDelegate remoteServiceCall = () => client.UnsubscribeEvent(sessionId, eventType);
            CallService(client, remoteServiceCall, new StackFrame().GetMethod().Name); 
        }


        public float? GetFixationFOVScaleY()
        { 
            IFirmwareControllerService client = CheckConnection();
            RemoteServiceCallDelegate<float?> remoteServiceCall = () => client.GetFixationFOVScaleY();
            // No default is substituted here when the nullable result is null; the value from
            // CallService is returned as it is.
            return CallService(client, remoteServiceCall, new StackFrame().GetMethod().Name); 
        }


        public string GetFirmwareSelfTestError()
        { 
            IFirmwareControllerService client = CheckConnection();
            RemoteServiceCallDelegate<string> remoteServiceCall = () => client.GetFirmwareSelfTestError();
            return CallService(client, remoteServiceCall, new StackFrame().GetMethod().Name); 
        }


        public string GetFirmwareSelfTestWarning()
        { 
            IFirmwareControllerService client = CheckConnection();
            RemoteServiceCallDelegate<string> remoteServiceCall = () => client.GetFirmwareSelfTestWarning();
            return CallService(client, remoteServiceCall, new StackFrame().GetMethod().Name); 
        }


        public float? GetFixationFOVScaleX()
        { 
            IFirmwareControllerService client = CheckConnection();
            RemoteServiceCallDelegate<float?> remoteServiceCall = () => client.GetFixationFOVScaleX();
            // The X scale getter follows the same path as the Y getter. The order of members in
            // this class has no effect on how calls are made.
            return CallService(client, remoteServiceCall, new StackFrame().GetMethod().Name); 
        }


    }
}
