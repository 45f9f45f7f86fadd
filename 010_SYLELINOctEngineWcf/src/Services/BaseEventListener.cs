/*
 * Base for server-side objects that each listen to one device event and forward it to a session as
 * an EventRecord. The constructor registers the listener with the SessionEventAgent at once.
 * Subclasses then subscribe to their device event and call ReportEvent. ReportEvent stamps each
 * record with the subclass's EventTypeId and InstanceId, the instance type, and clock readings.
 * Dispose runs the subclass's OnDispose before dropping the agent reference, so subclasses detach
 * from their device while the agent is still set.
 */
using System;
using System.ComponentModel;
using SYLELIN.OctEngine.Wcf.Data;
using SYLELIN.OctEngine.Wcf.Services.Data;

namespace SYLELIN.OctEngine.Wcf.Services
{
    internal abstract class BaseEventListener : IDisposable
    {
        /// <summary>
        /// Dispose sets this to null, so ReportEvent must not run after disposal.
        /// </summary>
        protected SessionEventAgent _sessionEventAgent;
        protected InstanceType _instanceType;

        #region Constructor(s)

        internal BaseEventListener(SessionEventAgent sessionEventAgent, InstanceType instanceType)
        {
            _sessionEventAgent = sessionEventAgent;
            _instanceType = instanceType;

            // This runs before the subclass constructor body, so the listener is registered before
            // the subclass has stored its event type or subscribed to the device.
            _sessionEventAgent.RegisterEventListener(this);
        }

        #endregion

        #region Method(s)

        protected void ReportEvent()
        {
            ReportEvent(false);
        }

        protected void ReportEvent(object eventArgs)
        {
            ReportEvent(eventArgs, false, false);
        }

        /// <summary>
        /// The overloads that take no argument send a new plain object, so the record's argument is
        /// non-null. Any flag left out defaults to false.
        /// </summary>
        protected void ReportEvent(bool raiseEventOnNewThread)
        {
            ReportEvent(new object(), raiseEventOnNewThread, false);
        }

        protected void ReportEvent(bool raiseEventOnNewThread, bool reportEventFromNewServerThread)
        {
            ReportEvent(new object(), raiseEventOnNewThread, reportEventFromNewServerThread);
        }

        protected void ReportEvent(object eventArgs, bool raiseEventOnNewClientThread)
        {
            ReportEvent(eventArgs, raiseEventOnNewClientThread, false);
        }

        /// <summary>
        /// raiseEventOnNewClientThread is only stored in the record. reportEventFromNewServerThread
        /// decides whether this thread or a BackgroundWorker hands the record to the agent.
        /// </summary>
        protected void ReportEvent(object eventArgs, bool raiseEventOnNewClientThread, bool reportEventFromNewServerThread)
        {
            // Ticks and TimeSent are two separate clock reads, so they can differ by the time
            // between the calls.
            long ticks = Utility.ConsistentClock.Ticks;
            // Each event gets a fresh record: a one-way callback may still be sending the previous one.
            EventRecord eventRecord = new EventRecord();

            eventRecord.EventType = this.EventTypeId;
            eventRecord.InstanceId = this.InstanceId;
            eventRecord.InstanceType = _instanceType;
            eventRecord.RaiseEventOnNewThread = raiseEventOnNewClientThread;
            eventRecord.Ticks = ticks;
            eventRecord.TimeSent = Utility.ConsistentClock.Now;
            eventRecord.SetEventArgument(eventArgs);

            if (!reportEventFromNewServerThread)
            {
                _sessionEventAgent.ReportEvent(eventRecord);
            }
            else
            {
                // The report runs on a thread-pool thread, so the caller returns without waiting.
                // Records sent this way may reach the agent out of order relative to each other.
                BackgroundWorker worker = new BackgroundWorker();
                worker.DoWork += delegate(object s, DoWorkEventArgs e)
                {
                    _sessionEventAgent.ReportEvent(eventRecord);
                };

                // The worker disposes itself once the report call has finished, whether or not it
                // threw.
                worker.RunWorkerCompleted += delegate(object s, RunWorkerCompletedEventArgs e)
                {
                    worker.Dispose();
                };

                worker.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Returns a summary of this listener with its event type, instance id and instance type,
        /// without the agent.
        /// </summary>
        internal EventListenerData ToEventListnerData()
        {
            EventListenerData result = new EventListenerData()
            {
                EventTypeId = this.EventTypeId,
                InstanceId = this.InstanceId,
                InstanceType = _instanceType
            };

            return result;
        }

        #endregion

        #region Properties & Events

        internal InstanceType InstanceType
        {
            get { return _instanceType; }
        }

        internal abstract int InstanceId { get; }

        internal abstract int EventTypeId { get; }

        #endregion

        #region IDisposable Members
        protected abstract void OnDispose();

        public void Dispose()
        {
            OnDispose();

            _sessionEventAgent = null;
        }

        #endregion
    }
}
