/*
 * Exposes the motor service contract on the client side by forwarding every IMotorService member
 * to a proxy supplied by the base wrapper. Each method first gets the proxy from CheckConnection,
 * wraps the matching proxy call in a lambda, and hands both to CallService along with its own
 * method name. That name is read from a new StackFrame rather than written as a literal. Members
 * with no result pass a statement lambda that returns nothing, and value-returning members pass a
 * lambda whose result CallService hands back. The class declares no fields, so any connection
 * state lives in the base class.
 */
using System.IO.Ports;
using SYLELIN.OctEngine.Core.Devices;
using SYLELIN.OctEngine.Core.Lasers;
using System.Diagnostics;
using SYLELIN.OctEngine.Wcf.Data;
using SYLELIN.OctEngine.Wcf.Services.Contracts;
using SYLELIN.OctEngine.Wcf.Utility;

namespace SYLELIN.OctEngine.ConnectionManager
{
    /// <summary>
    /// Both derives from the generic base over IMotorService and implements IMotorService itself,
    /// so callers can use the wrapper wherever the contract is expected while every call detours
    /// through the base class's connection and call helpers.
    /// </summary>
    class MotorProxyWrapper : BaseProxyWrapper<IMotorService>, IMotorService
    {
        /// <summary>
        /// Internal, so only code in this assembly can build the wrapper; the binding code and the
        /// literal contract name "IMotorService" go to the base constructor unchanged, and no other
        /// setup happens here.
        /// </summary>
        internal MotorProxyWrapper(BindingCode bindingCode) : base(bindingCode, "IMotorService")
        {
        }

        /// <summary>
        /// Every member below repeats this pattern. The proxy is taken from CheckConnection before
        /// anything else, and the lambda captures that same proxy and the arguments. CallService
        /// decides when, or whether, the lambda runs. The name argument here evaluates to
        /// "FindHome", the current method's name.
        /// </summary>
        public void FindHome(MotorInstanceId instanceId)
        {
            var proxy = CheckConnection();
            CallService(proxy, () => { proxy.FindHome(instanceId); }, new StackFrame().GetMethod().Name);
        }

        public int GetDefault(MotorInstanceId instanceId)
        {
            var proxy = CheckConnection();
            // Value-returning form: the int from the proxy call becomes CallService's result, and
            // that result is returned to the caller as is.
            return CallService(proxy, () => { return proxy.GetDefault(instanceId); }, new StackFrame().GetMethod().Name);
        }

        public int GetMaximum(MotorInstanceId instanceId)
        {
            var proxy = CheckConnection();
            return CallService(proxy, () => { return proxy.GetMaximum(instanceId); }, new StackFrame().GetMethod().Name);
        }

        public int GetMinimum(MotorInstanceId instanceId)
        {
            var proxy = CheckConnection();
            return CallService(proxy, () => { return proxy.GetMinimum(instanceId); }, new StackFrame().GetMethod().Name);
        }

        public int GetPosition(MotorInstanceId instanceId)
        {
            var proxy = CheckConnection();
            return CallService(proxy, () => { return proxy.GetPosition(instanceId); }, new StackFrame().GetMethod().Name);
        }

        public int GetPositionSetpoint(MotorInstanceId instanceId)
        {
            var proxy = CheckConnection();
            return CallService(proxy, () => { return proxy.GetPositionSetpoint(instanceId); }, new StackFrame().GetMethod().Name);
        }

        /// <summary>
        /// The step is passed through as given, with no sign or range check here, so a zero or
        /// negative step reaches the service unchanged.
        /// </summary>
        public void IncrementMinus(MotorInstanceId instanceId, int step)
        {
            var proxy = CheckConnection();
            CallService(proxy, () => { proxy.IncrementMinus(instanceId, step); }, new StackFrame().GetMethod().Name);
        }

        public void IncrementPlus(MotorInstanceId instanceId, int step)
        {
            var proxy = CheckConnection();
            CallService(proxy, () => { proxy.IncrementPlus(instanceId, step); }, new StackFrame().GetMethod().Name);
        }

        public void JogMinus(MotorInstanceId instanceId)
        {
            var proxy = CheckConnection();
            CallService(proxy, () => { proxy.JogMinus(instanceId); }, new StackFrame().GetMethod().Name);
        }

        public void JogPlus(MotorInstanceId instanceId)
        {
            var proxy = CheckConnection();
            CallService(proxy, () => { proxy.JogPlus(instanceId); }, new StackFrame().GetMethod().Name);
        }

        public void SetPosition(MotorInstanceId instanceId, int pos)
        {
            var proxy = CheckConnection();
            CallService(proxy, () => { proxy.SetPosition(instanceId, pos); }, new StackFrame().GetMethod().Name);
        }

        public void StopRemote(MotorInstanceId instanceId)
        {
            var proxy = CheckConnection();
            CallService(proxy, () => { proxy.StopRemote(instanceId); }, new StackFrame().GetMethod().Name);
        }

        /// <summary>
        /// The millisecond timeout is forwarded unchanged, and the bool from the service is
        /// returned untouched. The wrapper adds no timing of its own, so how long this blocks
        /// depends entirely on the proxy call made inside CallService.
        /// </summary>
        public bool WaitForMoveComplete(MotorInstanceId instanceId, int timeoutms)
        {
            var proxy = CheckConnection();
            return CallService(proxy, () => { return proxy.WaitForMoveComplete(instanceId, timeoutms); }, new StackFrame().GetMethod().Name);
        }

        public bool GetIsHome(MotorInstanceId instanceId)
        {
            var proxy = CheckConnection();
            return CallService(proxy, () => { return proxy.GetIsHome(instanceId); }, new StackFrame().GetMethod().Name);
        }

        public bool GetIsMoveComplete(MotorInstanceId instanceId)
        {
            var proxy = CheckConnection();
            return CallService(proxy, () => { return proxy.GetIsMoveComplete(instanceId); }, new StackFrame().GetMethod().Name);
        }

        public bool GetIsMoving(MotorInstanceId instanceId)
        {
            var proxy = CheckConnection();
            return CallService(proxy, () => { return proxy.GetIsMoving(instanceId); }, new StackFrame().GetMethod().Name);
        }

        public MotorType GetMotorType(MotorInstanceId instanceId)
        {
            var proxy = CheckConnection();
            return CallService(proxy, () => { return proxy.GetMotorType(instanceId); }, new StackFrame().GetMethod().Name);
        }

        /// <summary>
        /// The session id and event type go to the service as given. Subscribe and unsubscribe are
        /// separate calls, and nothing here records which subscriptions exist, so pairing them is
        /// left to the caller.
        /// </summary>
        public void SubscribeEvent(int sessionId, MotorInstanceId instanceId, MotorEventType eventType)
        {
            var proxy = CheckConnection();
            CallService(proxy, () => { proxy.SubscribeEvent(sessionId, instanceId, eventType); }, new StackFrame().GetMethod().Name);
        }

        public void UnsubscribeEvent(int sessionId, MotorInstanceId instanceId, MotorEventType eventType)
        {
            var proxy = CheckConnection();
            CallService(proxy, () => { proxy.UnsubscribeEvent(sessionId, instanceId, eventType); }, new StackFrame().GetMethod().Name);
        }

        /// <summary>
        /// The offset after homing travels as a single int next to the instance id; this method
        /// gets no result back.
        /// </summary>
        public void DoHomingSequence(MotorInstanceId instanceId, int offsetPositionAfterHome)
        {
            var proxy = CheckConnection();
            CallService(proxy, () => { proxy.DoHomingSequence(instanceId, offsetPositionAfterHome); }, new StackFrame().GetMethod().Name);
        }

        public LensPosition GetLensPosition(MotorInstanceId instanceId)
        {
            var proxy = CheckConnection();
            return CallService(proxy, () => { return proxy.GetLensPosition(instanceId); }, new StackFrame().GetMethod().Name);
        }

        public bool GetLockEnable(MotorInstanceId instanceId)
        {
            var proxy = CheckConnection();
            return CallService(proxy, () => { return proxy.GetLockEnable(instanceId); }, new StackFrame().GetMethod().Name);
        }

        /// <summary>
        /// The diopter getters return float, unlike the int positions above; the wrapper does no
        /// conversion between the two units.
        /// </summary>
        public float GetMaximumDiopters(MotorInstanceId instanceId)
        {
            var proxy = CheckConnection();
            return CallService(proxy, () => { return proxy.GetMaximumDiopters(instanceId); }, new StackFrame().GetMethod().Name);
        }

        public float GetMinimumDiopters(MotorInstanceId instanceId)
        {
            var proxy = CheckConnection();
            return CallService(proxy, () => { return proxy.GetMinimumDiopters(instanceId); }, new StackFrame().GetMethod().Name);
        }

        public float GetPositionDiopters(MotorInstanceId instanceId)
        {
            var proxy = CheckConnection();
            return CallService(proxy, () => { return proxy.GetPositionDiopters(instanceId); }, new StackFrame().GetMethod().Name);
        }

        public float GetPositionDioptersSetpoint(MotorInstanceId instanceId)
        {
            var proxy = CheckConnection();
            return CallService(proxy, () => { return proxy.GetPositionDioptersSetpoint(instanceId); }, new StackFrame().GetMethod().Name);
        }

        /// <summary>
        /// The in and out setpoints are fetched by separate calls, each checking the connection
        /// again. Reading both therefore takes two round trips, with no guarantee they reflect the
        /// same moment.
        /// </summary>
        public int GetPositionInSetpoint(MotorInstanceId instanceId)
        {
            var proxy = CheckConnection();
            return CallService(proxy, () => { return proxy.GetPositionInSetpoint(instanceId); }, new StackFrame().GetMethod().Name);
        }

        public int GetPositionOutSetpoint(MotorInstanceId instanceId)
        {
            var proxy = CheckConnection();
            return CallService(proxy, () => { return proxy.GetPositionOutSetpoint(instanceId); }, new StackFrame().GetMethod().Name);
        }

        /// <summary>
        /// The closing setters use the no-result form: the LensPosition or float diopter value is
        /// captured by the lambda and passed to the proxy without validation.
        /// </summary>
        public void SetLensPosition(MotorInstanceId instanceId, LensPosition pos)
        {
            var proxy = CheckConnection();
            CallService(proxy, () => { proxy.SetLensPosition(instanceId, pos); }, new StackFrame().GetMethod().Name);
        }

        public void SetPositionDiopters(MotorInstanceId instanceId, float diopters)
        {
            var proxy = CheckConnection();
            CallService(proxy, () => { proxy.SetPositionDiopters(instanceId, diopters); }, new StackFrame().GetMethod().Name);
        }
    }
}
