/*
 * Exposes remote operations on SLD devices, each addressed by an SldInstanceId. Every public
 * method builds a ServiceOperation whose delegate resolves the device through GetInstance and then
 * reads or writes one member of it. It hands that operation, with its own method name, to the
 * inherited ExecuteOperation, whose result the getters return. Nothing is kept between calls: the
 * devices live in the shared InstanceIndex, so a value set by one call is seen by later calls on
 * the same id.
 */
using System.Diagnostics;
using System.ServiceModel;
using SYLELIN.OctEngine.Wcf.Data;
using SYLELIN.OctEngine.Wcf.Services.Contracts;

namespace SYLELIN.OctEngine.Wcf.Services.Service
{
    /// <summary>
    /// PerCall gives every request its own SldService object and Multiple lets requests overlap, so
    /// nothing in this class serializes two calls on the same device; exception details are left
    /// out of faults sent to clients.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerCall, ConcurrencyMode = ConcurrencyMode.Multiple, IncludeExceptionDetailInFaults = false)]
    public class SldService : BaseService, ISldService
    {
        public SldService()
            : base("SldService")
        {

        }

        /// <summary>
        /// The device is looked up inside the delegate, so a failure to resolve the id happens
        /// while ExecuteOperation is running the operation, not before it.
        /// </summary>
        public void Off(SldInstanceId instanceId)
        {
            var operation = new ServiceOperation(() =>
            {
                var instance = GetInstance(instanceId);
                instance.Off();
            });
            // The name is taken here, outside the delegate, so it is that of the public operation
            // (here "Off") rather than that of the delegate's own method.
            ExecuteOperation(operation, new StackFrame().GetMethod().Name);
        }

        /// <summary>
        /// Turns the device on through its On method; the operation name passed along is
        /// "OnRemote".
        /// </summary>
        public void OnRemote(SldInstanceId instanceId)
        {
            var operation = new ServiceOperation(() =>
            {
                var instance = GetInstance(instanceId);
                instance.On();
            });
            ExecuteOperation(operation, new StackFrame().GetMethod().Name);
        }

        /// <summary>
        /// The requested current goes to the device unchanged; no range check is made here.
        /// </summary>
        public void SetCurrent(SldInstanceId instanceId, double current)
        {
            var operation = new ServiceOperation(() =>
            {
                var instance = GetInstance(instanceId);
                instance.SetCurrent(current);
            });
            ExecuteOperation(operation, new StackFrame().GetMethod().Name);
        }

        /// <summary>
        /// Reads the device's CurrentActual value, whereas GetCurrentSetpoint below reads
        /// CurrentSetPoint.
        /// </summary>
        public double GetCurrentActual(SldInstanceId instanceId)
        {
            var operation = new ServiceOperation<double>(() =>
            {
                var instance = GetInstance(instanceId);
                return instance.CurrentActual;
            });
            return ExecuteOperation(operation, new StackFrame().GetMethod().Name);
        }

        public double GetCurrentSetpoint(SldInstanceId instanceId)
        {
            var operation = new ServiceOperation<double>(() =>
            {
                var instance = GetInstance(instanceId);
                return instance.CurrentSetPoint;
            });
            return ExecuteOperation(operation, new StackFrame().GetMethod().Name);
        }

        public bool GetEnable(SldInstanceId instanceId)
        {
            var operation = new ServiceOperation<bool>(() =>
            {
                var instance = GetInstance(instanceId);
                return instance.Enable;
            });
            return ExecuteOperation(operation, new StackFrame().GetMethod().Name);
        }

        public void SetEnable(SldInstanceId instanceId, bool enable)
        {
            var operation = new ServiceOperation(() =>
            {
                var instance = GetInstance(instanceId);
                instance.Enable = enable;
            });
            ExecuteOperation(operation, new StackFrame().GetMethod().Name);
        }

        public bool GetIsSafetyDisableJumperRemoved(SldInstanceId instanceId)
        {
            var operation = new ServiceOperation<bool>(() =>
            {
                var instance = GetInstance(instanceId);
                return instance.IsSafetyDisableJumperRemoved;
            });
            return ExecuteOperation(operation, new StackFrame().GetMethod().Name);
        }

        public double GetPower(SldInstanceId instanceId)
        {
            var operation = new ServiceOperation<double>(() =>
            {
                var instance = GetInstance(instanceId);
                return instance.Power;
            });
            return ExecuteOperation(operation, new StackFrame().GetMethod().Name);
        }

        public bool GetSldOff(SldInstanceId instanceId)
        {
            var operation = new ServiceOperation<bool>(() =>
            {
                var instance = GetInstance(instanceId);
                return instance.SldOff;
            });
            return ExecuteOperation(operation, new StackFrame().GetMethod().Name);
        }

        public bool GetSldSafe(SldInstanceId instanceId)
        {
            var operation = new ServiceOperation<bool>(() =>
            {
                var instance = GetInstance(instanceId);
                return instance.SldSafe;
            });
            return ExecuteOperation(operation, new StackFrame().GetMethod().Name);
        }

        public double GetTemperature(SldInstanceId instanceId)
        {
            var operation = new ServiceOperation<double>(() =>
            {
                var instance = GetInstance(instanceId);
                return instance.Temperature;
            });
            return ExecuteOperation(operation, new StackFrame().GetMethod().Name);
        }

        /// <summary>
        /// Casts the enum id to int to key the shared InstanceIndex and asks for the instance as
        /// ISld; the result is returned without a null check here.
        /// </summary>
        private Core.Devices.ISld GetInstance(SldInstanceId instanceId)
        {
            var instance = InstanceIndex.Instance.GetInstance<Core.Devices.ISld>((int)instanceId);
            return instance;
        }        
    }
}
