/*
 * Forwards iris illumination reads and intensity writes to the engine controller's device over
 * WCF. Each method wraps one property read or call in a service operation and passes it to
 * ExecuteOperation, with its own name taken from the stack frame. GetInstance resolves the device
 * inside the operation, so nothing is kept between the per-call service instances.
 */
using System.Diagnostics;
using System.ServiceModel;
using SYLELIN.OctEngine.Core.Devices;
using SYLELIN.OctEngine.Wcf.Services.Contracts;
using SYLELIN.OctEngine.Wcf.Services.Host;

namespace SYLELIN.OctEngine.Wcf.Services.Service
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerCall, ConcurrencyMode = ConcurrencyMode.Multiple, IncludeExceptionDetailInFaults = false)]
    public class IrisIlluminationService : BaseService, IIrisIlluminationService
    {
        public IrisIlluminationService()
            : base("IrisIlluminationService")
        {
        }

        public void SetIntensity(int value)
        {
            // The value goes to the device unchanged; this class does not check it against the
            // minimum or maximum intensity.
            var operation = new ServiceOperation(() => GetInstance().SetIntensity(value));
            ExecuteOperation(operation, new StackFrame().GetMethod().Name);
        }

        public int GetCurrentIntensity()
        {
            // CurrentIntensity and IntensitySetpoint are two separate device properties, each read
            // by its own call.
            var operation = new ServiceOperation<int>(() => GetInstance().CurrentIntensity);
            return ExecuteOperation(operation, new StackFrame().GetMethod().Name);
        }

        public int GetIntensitySetpoint()
        {
            var operation = new ServiceOperation<int>(() => GetInstance().IntensitySetpoint);
            return ExecuteOperation(operation, new StackFrame().GetMethod().Name);
        }

        public bool GetIsEnabled()
        {
            var operation = new ServiceOperation<bool>(() => GetInstance().IsEnabled);
            return ExecuteOperation(operation, new StackFrame().GetMethod().Name);
        }

        public int GetMaximumIntensity()
        {
            var operation = new ServiceOperation<int>(() => GetInstance().MaximumIntensity);
            return ExecuteOperation(operation, new StackFrame().GetMethod().Name);
        }

        public int GetMinimumIntensity()
        {
            var operation = new ServiceOperation<int>(() => GetInstance().MinimumIntensity);
            return ExecuteOperation(operation, new StackFrame().GetMethod().Name);
        }

        private static IIrisIllumination GetInstance()
        {
            return OctEngineHost.Instance.OctEngineController.IrisIllumination;
        }
    }
}
