/*
 * Exposes the iris illumination service contract locally by implementing IIrisIlluminationService
 * on BaseProxyWrapper<IIrisIlluminationService>. SetIntensity forwards one int to the service, and
 * each getter reads a single value and returns what CallService yields. Every member first takes a
 * client from CheckConnection, then hands CallService a deferred delegate and its own name.
 */
using System.Windows;
using System.Diagnostics;

using SYLELIN.OctEngine.Wcf.Data;
using SYLELIN.OctEngine.Wcf.Services.Contracts;

namespace SYLELIN.OctEngine.ConnectionManager
{
    internal class IrisIlluminationProxyWrapper : BaseProxyWrapper<IIrisIlluminationService>, IIrisIlluminationService
    {
        internal IrisIlluminationProxyWrapper(BindingCode bindingCode) : base(bindingCode, "IIrisIlluminationService") { }

        public void SetIntensity(int value)
        { 
            IIrisIlluminationService client = CheckConnection();
            // value is passed through unchanged. This method does not clamp it against
            // GetMinimumIntensity or GetMaximumIntensity, which are separate remote calls.
            RemoteServiceCallDelegate remoteServiceCall = () => client.SetIntensity(value);
            CallService(client, remoteServiceCall, new StackFrame().GetMethod().Name); 
        }


        public int GetCurrentIntensity()
        { 
            IIrisIlluminationService client = CheckConnection();
            // GetCurrentIntensity and GetIntensitySetpoint call different client members, so each
            // one is its own round through CheckConnection and CallService.
            RemoteServiceCallDelegate<int> remoteServiceCall = () => client.GetCurrentIntensity();
            return CallService(client, remoteServiceCall, new StackFrame().GetMethod().Name); 
        }


        public int GetIntensitySetpoint()
        { 
            IIrisIlluminationService client = CheckConnection();
            RemoteServiceCallDelegate<int> remoteServiceCall = () => client.GetIntensitySetpoint();
            return CallService(client, remoteServiceCall, new StackFrame().GetMethod().Name); 
        }


        public bool GetIsEnabled()
        { 
            IIrisIlluminationService client = CheckConnection();
            RemoteServiceCallDelegate<bool> remoteServiceCall = () => client.GetIsEnabled();
            return CallService(client, remoteServiceCall, new StackFrame().GetMethod().Name); 
        }


        public int GetMaximumIntensity()
        { 
            IIrisIlluminationService client = CheckConnection();
            RemoteServiceCallDelegate<int> remoteServiceCall = () => client.GetMaximumIntensity();
            return CallService(client, remoteServiceCall, new StackFrame().GetMethod().Name); 
        }


        public int GetMinimumIntensity()
        { 
            IIrisIlluminationService client = CheckConnection();
            RemoteServiceCallDelegate<int> remoteServiceCall = () => client.GetMinimumIntensity();
            return CallService(client, remoteServiceCall, new StackFrame().GetMethod().Name); 
        }


    }
}
