/*
 * Receives session events pushed over a WCF duplex callback and hands each one to the
 * ClientSession on a chosen thread. ReportEvent queues every record to the thread pool.
 * ProcessEvent then either drops a droppable record because too many are already active, or moves
 * the record's large data blocks into the session's delivery depot and dispatches a handler
 * through CallbackThreadManager. Droppable records are counted through
 * ClientSession.TrackActiveEvents. Every path that finishes one, whether it was delivered, dropped
 * or failed, calls TrackActiveEvents again with true and disposes the record, and any failure ends
 * in OnUnhandledCallbackFailure.
 */
using System;
using System.Diagnostics;
using System.ServiceModel;
using SYLELIN.OctEngine.Core;
using SYLELIN.OctEngine.Wcf.Data;
using SYLELIN.OctEngine.Wcf.Services;
using SYLELIN.OctEngine.Wcf.Services.Contracts.Callbacks;
using SYLELIN.OctEngine.Wcf.Services.Utility;
using SYLELIN.OctEngine.Wcf.Utility;
using SYLELIN.OctEngine.Wcf.Utility.LargeDataTransfer;

namespace SYLELIN.OctEngine.ConnectionManager
{
    /// <summary>
    /// Multiple concurrency with no synchronization context lets callbacks arrive on any thread at
    /// the same time, so the shared ClientSession is reached from several threads at once.
    /// </summary>
    [CallbackBehavior(
            ConcurrencyMode = ConcurrencyMode.Multiple,
            UseSynchronizationContext = false,
            IncludeExceptionDetailInFaults = true)]
    internal class ClientSessionEventCallback : ISessionEventCallback
    {
        /// <summary>
        /// Shared by every callback, and also handed to each RemoteLargeDataStreamer this class
        /// creates.
        /// </summary>
        private ClientSession _clientSession;

        public ClientSessionEventCallback(ClientSession clientSession)
        {
            _clientSession = clientSession;
        }

        /// <summary>
        /// Handles each callback on its own pool thread, as ConcurrencyMode.Multiple means: Mono's duplex channel
        /// delivers callbacks one after another, so without this a slow frame transfer would hold back every later event
        /// and the "more than 2 active" frame dropping below could never happen.
        /// </summary>
        public void ReportEvent(EventRecord eventRecord)
        {
            System.Threading.ThreadPool.QueueUserWorkItem(state => ProcessEvent(eventRecord));
        }

        private void ProcessEvent(EventRecord eventRecord)
        {
            try
            {
                // Time from the sender's TimeSent to now, taken by ConsistentClock; it is used
                // only as a value in the debug reports below.
                var recordLatencyMilliseconds = ConsistentClock.Now.Subtract(eventRecord.TimeSent).TotalMilliseconds;

                var eventDescription = eventRecord.ToDescription() + ", " + recordLatencyMilliseconds + " ms";

                if (eventRecord.CanDropThisEvent)
                {
                    // The call with false returns a count that is compared with 2; every later
                    // exit for this record calls it again with true.
                    var activeEvents = _clientSession.TrackActiveEvents(eventRecord, false);
                    // For example, a returned count of 3 drops this record without transferring
                    // its blocks, while counts of 1 or 2 go on to delivery.
                    if (activeEvents > 2)
                    {
                        // The blocks are released through a streamer on this session, then the
                        // record is reported, untracked and disposed before returning.
                        eventRecord.DropLargeDataBlocks(new RemoteLargeDataStreamer(_clientSession));
                        ApplicationStatus.ReportDebugData("WCF", "Drop Event", eventRecord.ToDescription(), (double)recordLatencyMilliseconds, eventRecord);

                        _clientSession.TrackActiveEvents(eventRecord, true);

                        eventRecord.Dispose();
                        return;
                    }
                }

                // A false result means the blocks could not be moved into the session's
                // LargeDataDeliveryDepot; for a record that cannot be dropped this becomes an
                // exception, which the outer catch reports.
                if (!eventRecord.TranserLargeDataBlocks(_clientSession.LargeDataDeliveryDepot,
                    new RemoteLargeDataStreamer(_clientSession)))
                {
                    if (!eventRecord.CanDropThisEvent)
                    {
                        throw new ApplicationException("Unable to transfer stream data for event record of type '" +
                                                       eventRecord.ToDescription());
                    }
                    // A droppable record that fails to stream is cleaned up the same way as an
                    // overload drop.
                    eventRecord.DropLargeDataBlocks(new RemoteLargeDataStreamer(_clientSession));

                    ApplicationStatus.ReportDebugData("WCF", "Drop Event Due to Streaming Error",
                        eventRecord.ToDescription(), (double)recordLatencyMilliseconds, eventRecord);

                    _clientSession.TrackActiveEvents(eventRecord, true);
                    eventRecord.Dispose();
                    return;
                }

                ApplicationStatus.ReportDebugData("WCF", "Start Event", eventRecord.ToDescription(), (double)recordLatencyMilliseconds, eventRecord);

                // The timer starts here, so the Complete Event report measures dispatch and
                // delivery but not the transfer above.
                var timer = new Stopwatch();
                timer.Start();

                // Runs later on the thread chosen below, outside this method's try block, so it
                // needs its own catch.
                Action asyncHandeler = () =>
                {
                    try
                    {
                        // The hard cast throws if the engine controller is some other type, and
                        // that exception goes to the inner catch.
                        var theAcqController = (OctEngineControllerClient)OctManager.OctEngineController;
                        // Records that cannot be dropped are always delivered; droppable ones are
                        // skipped once acquisition has stopped, but they are still untracked and
                        // disposed.
                        if (!eventRecord.CanDropThisEvent || !theAcqController.IsAcquistionStopped)
                        {
                            _clientSession.ReportEvent(eventRecord);
                        }

                        if (eventRecord.CanDropThisEvent)
                        {
                            _clientSession.TrackActiveEvents(eventRecord, true);
                        }

                        ApplicationStatus.ReportDebugData("WCF", "Complete Event", eventRecord.ToDescription(), (double)timer.ElapsedMilliseconds);


                        eventRecord.Dispose();
                    }
                    catch (Exception ex)
                    {
                        OnUnhandledCallbackFailure(ex, eventRecord);
                    }
                };

                // When RaiseEventOnNewThread is set the handler goes through InvokeOnThisThread;
                // otherwise it goes through InvokeOnGuiThread.
                if (eventRecord.RaiseEventOnNewThread)
                {
                    CallbackThreadManager.Instance.InvokeOnThisThread(asyncHandeler);
                }
                else
                {
                    CallbackThreadManager.Instance.InvokeOnGuiThread(asyncHandeler);
                }
            }
            catch (Exception ex)
            {
                // Catches failures that happen before dispatch, including the ApplicationException
                // thrown for a failed transfer.
                OnUnhandledCallbackFailure(ex, eventRecord);
            }
        }

        /// <summary>
        /// Last-resort cleanup: a droppable record has its blocks released, is untracked and
        /// disposed, and the original exception is always reported afterwards.
        /// </summary>
        private void OnUnhandledCallbackFailure(Exception exception, EventRecord eventRecord)
        {
            // These defaults stay in place if the record itself throws, so the report below still
            // gets a description.
            var eventDescription = "Invalid event record.";
            bool canDrop = false;
            try
            {
                eventDescription = eventRecord.ToDescription();
                canDrop = eventRecord.CanDropThisEvent;
                if (canDrop)
                {
                    eventRecord.DropLargeDataBlocks(new RemoteLargeDataStreamer(_clientSession));
                    ApplicationStatus.ReportDebugData("WCF", "Drop Event Due to Streaming Error", eventRecord.ToDescription(), 0, eventRecord);

                    _clientSession.TrackActiveEvents(eventRecord, true);
                    eventRecord.Dispose();
                }
            }
            catch (Exception unableToDropDataStreams)
            {
                // Don't report because we're already handling an exception.

            }

            // Reported even when the cleanup above failed, using whatever description was
            // gathered.
            ApplicationStatus.ReportException(exception,
                "Unhandled exception in OCT Engine WCF Callback. {Event:" + eventDescription + "}.");

        }

    }
}
