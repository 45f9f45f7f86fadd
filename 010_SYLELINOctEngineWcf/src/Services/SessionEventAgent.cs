/*
 * Holds one client session's event listeners and delivers the events they raise. Each event is
 * pushed through a registered callback or, when none is registered, queued in a history that the
 * client polls. Listeners are added by RegisterEventListener, found by instance type, instance id
 * and event type, and removed and disposed on unsubscribe or Dispose. For events marked droppable,
 * a per-key tally of deliveries in progress caps how many can be inside the callback at once.
 * Events over that cap lose their large data blocks and are not sent.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using SYLELIN.OctEngine.Wcf.Data;
using SYLELIN.OctEngine.Wcf.Services.Contracts.Callbacks;
using SYLELIN.OctEngine.Wcf.Services.Data;
using SYLELIN.OctEngine.Wcf.Services.Server.Host;
using SYLELIN.OctEngine.Wcf.Utility;
using SYLELIN.OctEngine.Wcf.Services.Host;

namespace SYLELIN.OctEngine.Wcf.Services
{
    internal class SessionEventAgent : IDisposable
    {
        private List<EventRecord> _eventHistory = new List<EventRecord>();
        private List<BaseEventListener> _eventListeners = new List<BaseEventListener>();
        private ISessionEventCallback _sessionCallback;
        /// <summary>
        /// Count of callback deliveries in progress per key InstanceId * 10000 + EventType; for
        /// instance 3 and event type 7 the key is 30007.
        /// </summary>
        private Dictionary<int, int> _activeEventTally = new Dictionary<int, int>();

        internal bool IsUsingCallbacks
        {
            get
            {
                return (_sessionCallback != null);
            }
        }

        /// <summary>
        /// Without a callback the event is kept in the history, for the client to poll with
        /// GetEventsSinceTick; with one it is pushed to the client.
        /// </summary>
        internal void ReportEvent(EventRecord eventRecord)
        {
            var sw = new Stopwatch();
            sw.Start();
            // Read once, so a client that unsubscribes meanwhile does not leave a null callback below.
            ISessionEventCallback sessionCallback = _sessionCallback;

            if (sessionCallback == null)
            {
                lock (_eventHistory)
                {
                    _eventHistory.Add(eventRecord);
                }
            }
            else
            {
                if ( eventRecord.CanDropThisEvent )
                {
                    // TrackActiveEvents returns the count before incrementing, so a result above 4
                    // means five deliveries for this key are already in progress. This sixth one
                    // undoes its increment and is dropped without reaching the client; a result of
                    // 4 still goes through and raises the count to 5.
                    var activeEvents = TrackActiveEvents ( eventRecord, false );
                    if ( activeEvents > 4 )
                    {
                        TrackActiveEvents( eventRecord, true );
                        eventRecord.DropLargeDataBlocks( new LocalLargeDataStreamer() );
                        // Returning here also skips the timing report at the end of the method.
                        return;
                    }
                }

                try
                {
                    sessionCallback.ReportEvent(eventRecord);
                }
                catch ( Exception ex )
                {
                    // Any failure of the callback drops the event's large data blocks; for an
                    // event that may not be dropped the failure is reported and the host is shut
                    // down, and the exception is then reported as dropped.
                    eventRecord.DropLargeDataBlocks( new LocalLargeDataStreamer() );
                    if ( !eventRecord.CanDropThisEvent )
                    {
                        ApplicationStatus.ReportException(ex, "ReportEvent {" + eventRecord.ToDescription() + "} exception making client callback.");
                        ApplicationStatus.ReportGeneralStatus("Shutting down due to unhandled exception in event handler.");
                        OctEngineHost.Shutdown(true);                    
                    }
                    ApplicationStatus.ReportException(ex, "ReportEvent {" + eventRecord.ToDescription() + "} exception making client callback. Dropped." );                    
                }

                if ( eventRecord.CanDropThisEvent )
                {
                    // Undoes the increment made before the call once delivery has finished or
                    // failed, so the tally counts only deliveries still in progress; non-droppable
                    // events are never counted.
                    TrackActiveEvents( eventRecord, true );
                }
            }
            sw.Stop();
            // The elapsed time includes the client callback, so a slow client shows up here;
            // queued events are timed too.
            Helpers.ReportCallback(eventRecord, sw.ElapsedMilliseconds);
        }

        internal void RegisterEventListener(BaseEventListener eventListener)
        {
            lock (_eventListeners)
            {
                _eventListeners.Add(eventListener);
            }
        }

        internal T GetEventListener<T>(InstanceType instanceType, int instanceId, int eventType) where T : BaseEventListener
        {
            lock (_eventListeners)
            {
                // Only the first listener matching all three keys is used, and the as cast yields
                // null both when none matches and when the match is not a T.
                IEnumerable<BaseEventListener> listeners = _eventListeners.Where(eventListener => eventListener.InstanceType == instanceType && eventListener.InstanceId == instanceId && eventListener.EventTypeId == eventType);
                BaseEventListener listener = listeners.FirstOrDefault();
                return listener as T;
            }
        }

        internal Collection<T> GetEventListeners<T>() where  T : BaseEventListener
        {
            var listeners = new Collection<T>();

            lock (_eventListeners)
            {
                foreach (var listener in _eventListeners)
                {
                    if (listener is T)
                    {
                        listeners.Add((T)listener);
                    }
                }
            }
            return listeners;
        }

        internal void UnsubscribeEvent(InstanceType instanceType, int instanceId, int eventType)
        {
            lock (_eventListeners)
            {
                // GetEventListener takes the same lock again; a C# lock is reentrant on one
                // thread, so this does not block.
                var eventListener = GetEventListener<BaseEventListener>(instanceType, instanceId, eventType);
                if (eventListener == null)
                {
                    return;
                }
                _eventListeners.Remove(eventListener);
                eventListener.Dispose();
            }
        }

        /// <summary>
        /// Returns the events newer than ticks in history order and deletes those at or before it.
        /// Returned events stay queued until a later call passes a tick at or past theirs: with
        /// history ticks 10, 20, 30 and ticks 20, the result is [30] and 10 and 20 are removed.
        /// </summary>
        internal List<EventRecord> GetEventsSinceTick(long ticks)
        {
            List<EventRecord> events;

            lock (_eventHistory)
            {
                events = new List<EventRecord>();
                var oldEvents = new List<EventRecord>();

                foreach (EventRecord eventRecord in _eventHistory)
                {
                    if (eventRecord.Ticks <= ticks)
                    {
                        oldEvents.Add(eventRecord);
                        continue;
                    }
                    events.Add(eventRecord);
                }

                foreach (EventRecord oldEvent in oldEvents)
                {
                    _eventHistory.Remove(oldEvent);
                }
            }
            return events;
        }

        internal void SubscribeEventCallback(ISessionEventCallback sessionEventCallback)
        {
            // A second subscription replaces the first callback; from then on ReportEvent pushes
            // instead of queuing, and events already in the history stay there for polling.
            _sessionCallback = sessionEventCallback;
        }

        internal void UnsubscribeEventCallback(ISessionEventCallback sessionEventCallback)
        {
            // The argument is not compared: whatever callback is set is cleared, and later events
            // go to the history.
            _sessionCallback = null;
        }

        internal int TrackActiveEvents ( EventRecord eventRecord, bool deactivate )
        {
            lock ( _activeEventTally )
            {
                // Returns the tally before the change, as the postfix operators do; a key seen for
                // the first time starts at 0, and deactivate lowers it by one.
                var keyId = eventRecord.InstanceId * 10000 + eventRecord.EventType;
                if ( !_activeEventTally.ContainsKey( keyId ) )
                {
                    _activeEventTally.Add( keyId, 0 );
                }
                if ( deactivate )
                {
                    return _activeEventTally[ keyId ]--;
                }
                return _activeEventTally[ keyId ]++;
            }
        }

        internal EventListenerData[] GetSubscribedEvents()
        {
            var listData = new List<EventListenerData>();
            // Produces one EventListenerData per listener, in the order they were registered.
            foreach (var eventListener in _eventListeners)
            {
                listData.Add(eventListener.ToEventListnerData());
            }
            return listData.ToArray();
        }

        public void Dispose()
        {
            // Disposes every listener and empties listeners and history; clearing the callback
            // makes any later ReportEvent fall back to queuing.
            foreach (BaseEventListener listener in _eventListeners)
            {
                listener.Dispose();
            }
            _eventListeners.Clear();
            _eventHistory.Clear();
            _sessionCallback = null;
        }
    }
}
