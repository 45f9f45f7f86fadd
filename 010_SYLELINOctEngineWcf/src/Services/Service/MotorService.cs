/*
 * Exposes motor devices as a WCF service. Each public operation turns a MotorInstanceId into an
 * IMotor through the shared InstanceIndex singleton, wraps the device call in a ServiceOperation
 * delegate, and passes that delegate to the inherited ExecuteOperation along with the calling
 * method's name. Lens operations first test whether the resolved motor also implements
 * IOcularLensMotor or ICornealLens. When it does not, they return a fixed default instead of
 * calling the device. Event subscriptions link a motor to the event listener of a session looked
 * up by id in SessionIndex. The class has no fields, so all state lives in those shared indexes
 * and in the devices.
 */
using System.Diagnostics;
using System.ServiceModel;
using SYLELIN.OctEngine.Wcf.Data;
using OctEngineServices.Server.EventListeners;
using SYLELIN.OctEngine.Core.Devices;
using SYLELIN.OctEngine.Wcf.Services.Contracts;

namespace SYLELIN.OctEngine.Wcf.Services.Service
{
    /// <summary>
    /// PerCall creates a fresh MotorService for each request, so calls from different clients can
    /// reach the same device at the same time. With IncludeExceptionDetailInFaults set to false,
    /// WCF leaves exception details out of the faults it sends to clients.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerCall, ConcurrencyMode = ConcurrencyMode.Multiple, Namespace = "http://devicehost.example/Motor/", IncludeExceptionDetailInFaults = false)]
    public class MotorService : BaseService, IMotorService
    {
        /// <summary>
        /// Passes the fixed service name to BaseService. Because instances are per call, this
        /// constructor runs once for every request.
        /// </summary>
        public MotorService()
            : base("MotorService")
        {
        }

        #region IMotorService Members

        public void FindHome(MotorInstanceId instanceId)
        {
            // The lookup and the device call sit inside the delegate rather than running directly,
            // so neither happens until ExecuteOperation invokes it.
            var serviceOperation = new ServiceOperation(delegate
            {
                IMotor instance = GetInstance(instanceId);
                instance.FindHome();
            });

            // The current method's name is read at runtime from a new StackFrame and passed along.
            // Each operation therefore reports its own name, such as "FindHome", without a string
            // literal.
            ExecuteOperation(serviceOperation, new StackFrame().GetMethod().Name);
        }

        public int GetDefault(MotorInstanceId instanceId)
        {
            // The generic ServiceOperation<int> carries the device's return value, and this method
            // returns ExecuteOperation's result to the client unchanged.
            var serviceOperation = new ServiceOperation<int>(delegate
            {
                IMotor instance = GetInstance(instanceId);
                return instance.GetDefault();
            });

            return ExecuteOperation(serviceOperation, new StackFrame().GetMethod().Name);
        }

        public int GetMaximum(MotorInstanceId instanceId)
        {
            var serviceOperation = new ServiceOperation<int>(delegate
            {
                IMotor instance = GetInstance(instanceId);
                return instance.GetMaximum();
            });

            return ExecuteOperation(serviceOperation, new StackFrame().GetMethod().Name);
        }

        public int GetMinimum(MotorInstanceId instanceId)
        {
            var serviceOperation = new ServiceOperation<int>(delegate
            {
                IMotor instance = GetInstance(instanceId);
                return instance.GetMinimum();
            });

            return ExecuteOperation(serviceOperation, new StackFrame().GetMethod().Name);
        }

        public int GetPosition(MotorInstanceId instanceId)
        {
            var serviceOperation = new ServiceOperation<int>(delegate
            {
                IMotor instance = GetInstance(instanceId);
                return instance.GetPosition();
            });

            return ExecuteOperation(serviceOperation, new StackFrame().GetMethod().Name);
        }

        public int GetPositionSetpoint(MotorInstanceId instanceId)
        {
            var serviceOperation = new ServiceOperation<int>(delegate
            {
                IMotor instance = GetInstance(instanceId);
                return instance.GetPositionSetpoint();
            });

            return ExecuteOperation(serviceOperation, new StackFrame().GetMethod().Name);
        }

        /// <summary>
        /// The step is forwarded as given. This layer checks neither sign nor range, so any bounds
        /// like those reported by GetMinimum and GetMaximum are left to the device.
        /// </summary>
        public void IncrementMinus(MotorInstanceId instanceId, int step)
        {
            var serviceOperation = new ServiceOperation(delegate
            {
                IMotor instance = GetInstance(instanceId);
                instance.IncrementMinus(step);
            });

            ExecuteOperation(serviceOperation, new StackFrame().GetMethod().Name);
        }

        public void IncrementPlus(MotorInstanceId instanceId, int step)
        {
            var serviceOperation = new ServiceOperation(delegate
            {
                IMotor instance = GetInstance(instanceId);
                instance.IncrementPlus(step);
            });

            ExecuteOperation(serviceOperation, new StackFrame().GetMethod().Name);
        }

        public void JogMinus(MotorInstanceId instanceId)
        {
            var serviceOperation = new ServiceOperation(delegate
            {
                IMotor instance = GetInstance(instanceId);
                instance.JogMinus();
            });

            ExecuteOperation(serviceOperation, new StackFrame().GetMethod().Name);
        }

        public void JogPlus(MotorInstanceId instanceId)
        {
            var serviceOperation = new ServiceOperation(delegate
            {
                IMotor instance = GetInstance(instanceId);
                instance.JogPlus();
            });

            ExecuteOperation(serviceOperation, new StackFrame().GetMethod().Name);
        }

        /// <summary>
        /// pos is forwarded without any comparison against the minimum or maximum values the
        /// service exposes.
        /// </summary>
        public void SetPosition(MotorInstanceId instanceId, int pos)
        {
            var serviceOperation = new ServiceOperation(delegate
            {
                IMotor instance = GetInstance(instanceId);
                instance.SetPosition(pos);
            });

            ExecuteOperation(serviceOperation, new StackFrame().GetMethod().Name);
        }

        /// <summary>
        /// The contract name is StopRemote, but the device call is IMotor.Stop.
        /// </summary>
        public void StopRemote(MotorInstanceId instanceId)
        {
            var serviceOperation = new ServiceOperation(delegate
            {
                IMotor instance = GetInstance(instanceId);
                instance.Stop();
            });

            ExecuteOperation(serviceOperation, new StackFrame().GetMethod().Name);
        }

        /// <summary>
        /// The result is the device's own return value, so this request stays open while the device
        /// waits, for up to timeoutms milliseconds.
        /// </summary>
        public bool WaitForMoveComplete(MotorInstanceId instanceId, int timeoutms)
        {
            var serviceOperation = new ServiceOperation<bool>(delegate
            {
                IMotor instance = GetInstance(instanceId);
                return instance.WaitForMoveComplete(timeoutms);
            });

            return ExecuteOperation(serviceOperation, new StackFrame().GetMethod().Name);
        }

        /// <summary>
        /// The status getters below read IMotor properties rather than calling methods, but they
        /// are still wrapped and named like every other operation.
        /// </summary>
        public bool GetIsHome(MotorInstanceId instanceId)
        {
            var serviceOperation = new ServiceOperation<bool>(delegate
            {
                IMotor instance = GetInstance(instanceId);
                return instance.IsHome;
            });

            return ExecuteOperation(serviceOperation, new StackFrame().GetMethod().Name);
        }

        public bool GetIsMoveComplete(MotorInstanceId instanceId)
        {
            var serviceOperation = new ServiceOperation<bool>(delegate
            {
                IMotor instance = GetInstance(instanceId);
                return instance.IsMoveComplete;
            });

            return ExecuteOperation(serviceOperation, new StackFrame().GetMethod().Name);
        }

        public bool GetIsMoving(MotorInstanceId instanceId)
        {
            var serviceOperation = new ServiceOperation<bool>(delegate
            {
                IMotor instance = GetInstance(instanceId);
                return instance.IsMoving;
            });

            return ExecuteOperation(serviceOperation, new StackFrame().GetMethod().Name);
        }

        public MotorType GetMotorType(MotorInstanceId instanceId)
        {
            var serviceOperation = new ServiceOperation<MotorType>(delegate
            {
                IMotor instance = GetInstance(instanceId);
                return instance.MotorType;
            });

            return ExecuteOperation(serviceOperation, new StackFrame().GetMethod().Name);
        }

        /// <summary>
        /// The session must already exist in SessionIndex under sessionId. The new
        /// MotorEventListener is given that session's EventListener, the motor, its id and the
        /// event type, and it is not assigned to anything here, so the subscription depends
        /// entirely on what its constructor does.
        /// </summary>
        public void SubscribeEvent(int sessionId, MotorInstanceId instanceId, MotorEventType eventType)
        {
            var serviceOperation = new ServiceOperation(delegate
            {
                Session session = SessionIndex.Instance.GetSession(sessionId);
                var instance = GetInstance(instanceId);
                new MotorEventListener(session.EventListener, instance, instanceId, eventType);
            });

            ExecuteOperation(serviceOperation, new StackFrame().GetMethod().Name);
        }

        public void UnsubscribeEvent(int sessionId, MotorInstanceId instanceId, MotorEventType eventType)
        {
            var serviceOperation = new ServiceOperation(delegate
            {
                Session session = SessionIndex.Instance.GetSession(sessionId);
                // Unsubscribing is keyed by InstanceType.Motor plus the integer values of the
                // instance id and the event type. It only matches a subscription made with the
                // same instanceId and eventType.
                session.EventListener.UnsubscribeEvent(InstanceType.Motor, (int) instanceId, (int) eventType);
            });

            ExecuteOperation(serviceOperation, new StackFrame().GetMethod().Name);
        }

        #endregion

        /// <summary>
        /// Every operation resolves its device here, using the enum's integer value as the key into
        /// InstanceIndex and requesting the IMotor type. Changing how instances are keyed therefore
        /// affects all operations at once.
        /// </summary>
        private static IMotor GetInstance(MotorInstanceId instanceId)
        {
            IMotor instance = InstanceIndex.Instance.GetInstance<IMotor>((int) instanceId);
            return instance;
        }

        #region IOcularLensMotorService Members

        /// <summary>
        /// If the motor is not an IOcularLensMotor, the client gets false instead of an error. The
        /// same false is returned whether the lock is disabled or the motor is of another kind.
        /// </summary>
        public bool GetLockEnable(MotorInstanceId instanceId)
        {
            var serviceOperation = new ServiceOperation<bool>(delegate
            {
                IMotor instance = GetInstance(instanceId);
                var olminstance = instance as IOcularLensMotor;
                if (olminstance == null)
                    return false;
                return olminstance.LockEnable;
            });

            return ExecuteOperation(serviceOperation, new StackFrame().GetMethod().Name);
        }


        /// <summary>
        /// A motor without ocular-lens support reports 0f. Such a motor gives 0f for both the
        /// maximum and the minimum diopter value.
        /// </summary>
        public float GetMaximumDiopters(MotorInstanceId instanceId)
        {
            var serviceOperation = new ServiceOperation<float>(delegate
            {
                IMotor instance = GetInstance(instanceId);
                var olminstance = instance as IOcularLensMotor;
                if (olminstance == null)
                    return 0f;

                return olminstance.MaximumDiopters;
            });

            return ExecuteOperation(serviceOperation, new StackFrame().GetMethod().Name);
        }

        public float GetMinimumDiopters(MotorInstanceId instanceId)
        {
            var serviceOperation = new ServiceOperation<float>(delegate
            {
                IMotor instance = GetInstance(instanceId);
                var olminstance = instance as IOcularLensMotor;
                if (olminstance == null)
                    return 0f;

                return olminstance.MinimumDiopters;
            });

            return ExecuteOperation(serviceOperation, new StackFrame().GetMethod().Name);
        }

        /// <summary>
        /// For a motor that is not an IOcularLensMotor, the request completes without touching the
        /// device and without telling the client that nothing moved.
        /// </summary>
        public void SetPositionDiopters(MotorInstanceId instanceId, float diopters)
        {
            var serviceOperation = new ServiceOperation(delegate
            {
                IMotor instance = GetInstance(instanceId);
                var olminstance = instance as IOcularLensMotor;
                if (olminstance == null)
                    return;

                olminstance.SetPositionDiopters(diopters);
            });

            ExecuteOperation(serviceOperation, new StackFrame().GetMethod().Name);
        }

        /// <summary>
        /// Returns the diopter target most recently requested, which can differ from
        /// GetPositionDiopters while the lens is still moving. A non-ocular motor gives 0f.
        /// </summary>
        public float GetPositionDioptersSetpoint(MotorInstanceId instanceId)
        {
            var serviceOperation = new ServiceOperation<float>(delegate
            {
                IMotor instance = GetInstance(instanceId);
                var olminstance = instance as IOcularLensMotor;
                if (olminstance == null)
                    return 0f;

                return olminstance.GetPositionDioptersSetpoint();
            });

            return ExecuteOperation(serviceOperation, new StackFrame().GetMethod().Name);
        }

        /// <summary>
        /// Returns the current diopter position, in contrast to the setpoint above. A non-ocular
        /// motor gives 0f here too.
        /// </summary>
        public float GetPositionDiopters(MotorInstanceId instanceId)
        {
            var serviceOperation = new ServiceOperation<float>(delegate
            {
                IMotor instance = GetInstance(instanceId);
                var olminstance = instance as IOcularLensMotor;
                if (olminstance == null)
                    return 0f;

                return olminstance.GetPositionDiopters();
            });

            return ExecuteOperation(serviceOperation, new StackFrame().GetMethod().Name);
        }

        /// <summary>
        /// offsetPositionAfterHome is passed through unchanged to the ocular-lens homing sequence.
        /// Motors without that interface skip the call silently, unlike FindHome, which works on
        /// any IMotor.
        /// </summary>
        public void DoHomingSequence(MotorInstanceId instanceId, int offsetPositionAfterHome)
        {
            var serviceOperation = new ServiceOperation(delegate
            {
                IMotor instance = GetInstance(instanceId);
                var olminstance = instance as IOcularLensMotor;
                if (olminstance == null)
                    return;

                olminstance.DoHomingSequence(offsetPositionAfterHome);
            });

            ExecuteOperation(serviceOperation, new StackFrame().GetMethod().Name);
        }

        #endregion

        #region ICornealLensMotorService Members

        /// <summary>
        /// For a motor that is not an ICornealLens, the reported position is LensPosition.Out. A
        /// client cannot tell that case apart from a corneal lens that really is out.
        /// </summary>
        public LensPosition GetLensPosition(MotorInstanceId instanceId)
        {
            var serviceOperation = new ServiceOperation<LensPosition>(delegate
            {
                var instance = GetInstance(instanceId);
                var icorneinstance = instance as ICornealLens;
                if (icorneinstance == null)
                    return LensPosition.Out;

                return icorneinstance.LensPosition;
            });

            return ExecuteOperation(serviceOperation, new StackFrame().GetMethod().Name);
        }


        /// <summary>
        /// PositionInSetpoint and PositionOutSetpoint are the configured positions for the two lens
        /// states. Both fall back to 0 when the motor is not an ICornealLens.
        /// </summary>
        public int GetPositionInSetpoint(MotorInstanceId instanceId)
        {
            var serviceOperation = new ServiceOperation<int>(delegate
            {
                var instance = GetInstance(instanceId);
               var icorneinstance  = instance as ICornealLens;
               if (icorneinstance == null)
                   return 0;

               return icorneinstance.PositionInSetpoint;
            });

            return ExecuteOperation(serviceOperation, new StackFrame().GetMethod().Name);
        }

        public int GetPositionOutSetpoint(MotorInstanceId instanceId)
        {
            var serviceOperation = new ServiceOperation<int>(delegate
            {
                var instance = GetInstance(instanceId);
                var icorneinstance = instance as ICornealLens;
                if (icorneinstance == null)
                    return 0;

                return icorneinstance.PositionOutSetpoint;
            });

            return ExecuteOperation(serviceOperation, new StackFrame().GetMethod().Name);
        }

        /// <summary>
        /// Uses the ICornealLens overload of SetPosition, which takes a LensPosition rather than
        /// the integer position used by the plain SetPosition operation. Non-corneal motors ignore
        /// the request.
        /// </summary>
        public void SetLensPosition(MotorInstanceId instanceId, LensPosition pos)
        {
            var serviceOperation = new ServiceOperation(delegate
            {
                var instance = GetInstance(instanceId);
                var icorneinstance = instance as ICornealLens;
                if (icorneinstance == null)
                    return;

                icorneinstance.SetPosition(pos);
            });

            ExecuteOperation(serviceOperation, new StackFrame().GetMethod().Name);
        }

        #endregion
    }
}
