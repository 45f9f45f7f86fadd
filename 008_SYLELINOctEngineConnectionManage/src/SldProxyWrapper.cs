/*
 * Implements ISldService on the client by wrapping each operation in a delegate and passing it to
 * CallService from BaseProxyWrapper. Each method first gets the service port from CheckConnection.
 * It then builds a closure that captures that port and the arguments, and hands CallService the
 * port, the closure and its own method name. Getters use the generic RemoteServiceCallDelegate<T>,
 * so CallService returns the typed result; commands and setters use the non-generic form. The
 * constructor passes the binding code and the contract name to the base.
 */
using System.ServiceModel.Security;

// services
using SYLELIN.OctEngine.Wcf.Services;
using SYLELIN.OctEngine.Wcf.Services.Contracts;

// data
using SYLELIN.OctEngine.Wcf.Data;

namespace SYLELIN.OctEngine.ConnectionManager
{
    internal class SldProxyWrapper : BaseProxyWrapper<ISldService>, ISldService
    {
        internal SldProxyWrapper(BindingCode bindingCode)
            : base(bindingCode, "ISldService")
        { }

        public void Off(SldInstanceId instanceId)
        {
            // CheckConnection runs before the delegate exists. Anything it throws surfaces before
            // CallService is reached, and the delegate uses the port obtained here.
            ISldService port = CheckConnection();
            RemoteServiceCallDelegate serviceCall = delegate
            {
                port.Off(instanceId);
            };
            // StackFrame with no arguments names the current method, so CallService receives Off.
            // Each method below passes its own name the same way.
            CallService(port, serviceCall, new System.Diagnostics.StackFrame().GetMethod().Name);            
        }

        public void OnRemote(SldInstanceId instanceId)
        {
            ISldService port = CheckConnection();
            RemoteServiceCallDelegate serviceCall = delegate
            {
                // This is the port operation that SldClient.On reaches.
                port.OnRemote(instanceId);
            };
            CallService(port, serviceCall, new System.Diagnostics.StackFrame().GetMethod().Name);
        }

        public void SetCurrent(SldInstanceId instanceId, double current)
        {
            ISldService port = CheckConnection();
            RemoteServiceCallDelegate serviceCall = delegate
            {
                // The closure reads instanceId and current from the parameters, which are not
                // changed, so the port gets the caller's values.
                port.SetCurrent(instanceId, current);
            };
            CallService(port, serviceCall, new System.Diagnostics.StackFrame().GetMethod().Name);
        }

        public double GetCurrentActual(SldInstanceId instanceId)
        {
            ISldService port = CheckConnection();
            // The generic delegate returns the port's double, which CallService hands back as this
            // method's result.
            RemoteServiceCallDelegate<double> serviceCall = delegate
            {
                return port.GetCurrentActual(instanceId);
            };
            return CallService(port, serviceCall, new System.Diagnostics.StackFrame().GetMethod().Name);
        }

        public double GetCurrentSetpoint(SldInstanceId instanceId)
        {
            ISldService port = CheckConnection();
            RemoteServiceCallDelegate<double> serviceCall = delegate
            {
                return port.GetCurrentSetpoint(instanceId);
            };
            return CallService(port, serviceCall, new System.Diagnostics.StackFrame().GetMethod().Name);
        }

        public bool GetEnable(SldInstanceId instanceId)
        {
            ISldService port = CheckConnection();
            RemoteServiceCallDelegate<bool> serviceCall = delegate
            {
                // Paired with SetEnable below. The two are separate remote calls, with nothing
                // stored between them.
                return port.GetEnable(instanceId);
            };
            return CallService(port, serviceCall, new System.Diagnostics.StackFrame().GetMethod().Name);
        }

        public void SetEnable(SldInstanceId instanceId, bool enable)
        {
            ISldService port = CheckConnection();
            RemoteServiceCallDelegate serviceCall = delegate
            {
                port.SetEnable(instanceId, enable);
            };
            CallService(port, serviceCall, new System.Diagnostics.StackFrame().GetMethod().Name);
        }

        public bool GetIsSafetyDisableJumperRemoved(SldInstanceId instanceId)
        {
            ISldService port = CheckConnection();
            RemoteServiceCallDelegate<bool> serviceCall = delegate
            {
                return port.GetIsSafetyDisableJumperRemoved(instanceId);
            };
            // Returns whatever CallService yields for the bool delegate; this method adds no
            // default of its own.
            return CallService(port, serviceCall, new System.Diagnostics.StackFrame().GetMethod().Name);
        }

        public double GetPower(SldInstanceId instanceId)
        {
            ISldService port = CheckConnection();
            RemoteServiceCallDelegate<double> serviceCall = delegate
            {
                return port.GetPower(instanceId);
            };
            return CallService(port, serviceCall, new System.Diagnostics.StackFrame().GetMethod().Name);
        }

        public bool GetSldOff(SldInstanceId instanceId)
        {
            ISldService port = CheckConnection();
            RemoteServiceCallDelegate<bool> serviceCall = delegate
            {
                return port.GetSldOff(instanceId);
            };
            return CallService(port, serviceCall, new System.Diagnostics.StackFrame().GetMethod().Name);
        }

        public bool GetSldSafe(SldInstanceId instanceId)
        {
            ISldService port = CheckConnection();
            RemoteServiceCallDelegate<bool> serviceCall = delegate
            {
                return port.GetSldSafe(instanceId);
            };
            return CallService(port, serviceCall, new System.Diagnostics.StackFrame().GetMethod().Name);
        }

        public double GetTemperature(SldInstanceId instanceId)
        {
            ISldService port = CheckConnection();
            RemoteServiceCallDelegate<double> serviceCall = delegate
            {
                return port.GetTemperature(instanceId);
            };
            // The last operation follows the same steps: port from CheckConnection, then the
            // closure, then CallService with the name GetTemperature.
            return CallService(port, serviceCall, new System.Diagnostics.StackFrame().GetMethod().Name);
        }
    }
}
