#pragma warning disable 1591

using SYLELIN.OctEngine.Wcf.Data;

namespace SYLELIN.OctEngine.ConnectionManager
{
    /// <summary>
    /// A base class for clients that represent a server-side instance of a service.
    /// </summary>
    public abstract class BaseClientInstance
    {
        private readonly InstanceType _instanceType;
        private ClientSession _clientSession;

        /// <summary>
        /// Creates a client-side representation of a component.
        /// </summary>
        /// <param name="clientSession">The clientSession that owns this service.</param>
        /// <param name="instanceType">The type of this service.</param>
        public BaseClientInstance(ClientSession clientSession, InstanceType instanceType)
        {
            _instanceType = instanceType;
            this.ChangeClientSession(clientSession);
        }

        /// <summary>
        /// Returns the InstanceType of this instance.
        /// </summary>
        internal InstanceType InstanceType { get { return _instanceType; } }

        /// <summary>
        /// The ClientSession that holds this client-side instance. 
        /// </summary>
        protected ClientSession ClientSession { get { return _clientSession; } }

        internal abstract int InstanceId { get; }
        
        /// <summary>
        /// Called when the client side receives a new event from the logging framework.
        /// </summary>
        /// <param name="eventRecord">The data representing the log entry.</param>
        protected abstract void OnInstanceEvent(EventRecord eventRecord);
        
        /// <summary>
        /// Events are dropped unless both the instance type and the instance id match this client.
        /// </summary>
        internal void ProcessEventLogEntry(EventRecord eventRecord)
        {
            if (eventRecord.InstanceType != _instanceType)
                return;

            if (eventRecord.InstanceId != this.InstanceId)
                return;

            this.OnInstanceEvent(eventRecord);
        }

        /// <summary>
        /// Registers this instance with the new session; the old session is not told about the
        /// change.
        /// </summary>
        internal void ChangeClientSession(ClientSession clientSession)
        {
            _clientSession = clientSession;
            // The constructor calls this, so registration happens before a derived constructor
            // body runs.
            _clientSession.RegisterClientInstance(this);
        }
    }
}
#pragma warning restore 1591
