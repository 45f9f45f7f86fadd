using System.Diagnostics;
using SYLELIN.OctEngine.Wcf.Data;
using SYLELIN.OctEngine.Wcf.Services.Contracts;
using SYLELIN.OctEngine.Core.Devices;

namespace SYLELIN.OctEngine.ConnectionManager
{
    /// <summary>
    /// Proxy wrapper for IChinrestService service.
    /// </summary>
    class ChinrestProxyWrapper : BaseProxyWrapper<IChinrestService>, IChinrestService
    {
        #region Constructor
        /// <summary>
        /// Initializes a new instance of the ChinrestProxyWrapper class.
        /// </summary>
        /// <param name="bindingCode">Service binding code.</param>
        internal ChinrestProxyWrapper(BindingCode bindingCode)
            : base(bindingCode, "IChinrestService")
        {
        }
        #endregion

        #region IChinrestService Members
        /// <summary>
        /// Finds the chin rest service's home position.
        /// </summary>
        public void FindHome()
        {
            // As with every wrapper here, the connection is checked before the homing request is
            // built or sent.
            IChinrestService client = this.CheckConnection();

            RemoteServiceCallDelegate serviceCall = delegate()
            {
                // This call only requests homing; GetIsHoming is the way to poll whether homing is
                // still in progress.
                client.FindHome();
            };

            StackFrame stackFrame = new StackFrame();
            // The method name comes from the current stack frame, so renaming this method changes
            // the name recorded for the call.
            CallService(client, serviceCall, stackFrame.GetMethod().Name);
        }

        /// <summary>
        /// Starts moving chinrest in specified direction.
        /// </summary>
        /// <param name="direction">Direction to start moving chin rest in.</param>
        public void Jog(ChinrestDirection direction)
        {
            IChinrestService client = this.CheckConnection();

            RemoteServiceCallDelegate serviceCall = delegate()
            {
                // Jog starts motion in the given direction; StopRemote is the call that ends it.
                client.Jog(direction);
            };

            StackFrame stackFrame = new StackFrame();
            CallService(client, serviceCall, stackFrame.GetMethod().Name);
        }

        /// <summary>
        /// Move chinrest by incremental number of counts.
        /// </summary>
        /// <param name="direction">Direction to start moving chin rest in.</param>
        /// <param name="counts">Number of counts to move.</param>
        public void MoveIncremental(ChinrestDirection direction, int counts)
        {
            IChinrestService client = this.CheckConnection();

            RemoteServiceCallDelegate serviceCall = delegate()
            {
                // The counts are forwarded without a sign or range check, so the direction and the
                // count limits are left to the service.
                client.MoveIncremental(direction, counts);
            };

            StackFrame stackFrame = new StackFrame();
            CallService(client, serviceCall, stackFrame.GetMethod().Name);
        }
 
        /// <summary>
        /// Move to coordinates in millimeters
        /// </summary>
        /// <param name="x">x millimenters</param>
        /// <param name="y">y millimenters</param>
        /// <param name="z">z millimenters</param>
        public void MoveTo(float x, float y, float z, bool wait)
        {
            IChinrestService client = this.CheckConnection();

            RemoteServiceCallDelegate serviceCall = delegate()
            {
                // The wait flag is passed through, so whether this call blocks until the move ends
                // depends on the service honouring it.
                client.MoveTo(x,y,z,wait);
            };

            StackFrame stackFrame = new StackFrame();
            CallService(client, serviceCall, stackFrame.GetMethod().Name);
        }

        /// <summary>
        /// Stop chinrest remote.
        /// </summary>
        public void StopRemote()
        {
            IChinrestService client = this.CheckConnection();

            RemoteServiceCallDelegate serviceCall = delegate()
            {
                // The stop request goes through the same connection check as other calls, so it
                // cannot be sent while that check fails.
                client.StopRemote();
            };

            StackFrame stackFrame = new StackFrame();
            CallService(client, serviceCall, stackFrame.GetMethod().Name);
        }

        /// <summary>
        /// Gets whether eye sensors are blocked or not.
        /// </summary>
        /// <returns>Eye sensors status.</returns>
        public EyeSensor GetEyeSensorStatus()
        {
            IChinrestService client = this.CheckConnection();

            RemoteServiceCallDelegate<EyeSensor> serviceCall = delegate()
            {
                // The sensor status is returned as the EyeSensor type defined in the device layer.
                return client.GetEyeSensorStatus(); 
            };

            StackFrame stackFrame = new StackFrame();
            return CallService(client, serviceCall, stackFrame.GetMethod().Name);
        }

        /// <summary>
        /// Gets whether the chin rest is currently going back to its home position.
        /// </summary>
        /// <returns>Whether the chin rest is currently going back to its home position.</returns>
        public bool GetIsHoming()
        {
            IChinrestService client = this.CheckConnection();

            RemoteServiceCallDelegate<bool> serviceCall = delegate()
            {
                return client.GetIsHoming();
            };

            StackFrame stackFrame = new StackFrame();
            return CallService(client, serviceCall, stackFrame.GetMethod().Name);
        }

        /// <summary>
        /// Gets whether the chin rest is currently moving.
        /// </summary>
        /// <returns>Whether the chin rest is currently moving.</returns>
        public bool GetIsMoving()
        {
            IChinrestService client = this.CheckConnection();

            RemoteServiceCallDelegate<bool> serviceCall = delegate()
            {
                // This value is only a snapshot of motion at the moment of the remote call.
                return client.GetIsMoving();
            };

            StackFrame stackFrame = new StackFrame();
            return CallService(client, serviceCall, stackFrame.GetMethod().Name);
        }

        /// <summary>
        /// Subscribes client to limit switch state changes event notification.
        /// </summary>
        /// <param name="sessionId">Client session id.</param>
        /// <param name="eventType">Event to subscribe for.</param>
        public void SubscribeEvent(int sessionId, ChinrestEventType eventType)
        {
            IChinrestService client = this.CheckConnection();

            RemoteServiceCallDelegate serviceCall = delegate()
            {
                // The session id identifies which client receives the event notifications; it is
                // forwarded without any local check.
                client.SubscribeEvent(sessionId, eventType);
            };

            StackFrame stackFrame = new StackFrame();
            CallService(client, serviceCall, stackFrame.GetMethod().Name);
        }

        /// <summary>
        /// Unsubscribes client from limit switch state changes event notification.
        /// </summary>
        /// <param name="sessionId">Client session id.</param>
        /// <param name="eventType">Event to unsubscribe from.</param>
        public void UnsubscribeEvent(int sessionId, ChinrestEventType eventType)
        {
            IChinrestService client = this.CheckConnection();

            RemoteServiceCallDelegate serviceCall = delegate()
            {
                // Unsubscribing needs the same session id and event type that were used to
                // subscribe.
                client.UnsubscribeEvent(sessionId, eventType);
            };

            StackFrame stackFrame = new StackFrame();
            CallService(client, serviceCall, stackFrame.GetMethod().Name);
        }
        #endregion
    }
}
