/*
 * Client side of the z-tracking controller: every property getter, setter and command forwards
 * straight to the session's ZTrackingControllerProxyWrapper, so each access is a remote call and
 * nothing is cached here. Server events come back through OnInstanceEvent, which casts the
 * record's event type, converts the matching payload and raises the local handler. Each public
 * event keeps a private delegate. The first local subscriber triggers SubscribeEvent for that
 * event type and removing the last triggers UnsubscribeEvent. Dispose disposes the proxy wrapper
 * held by the session.
 */
using SYLELIN.OctEngine.Core;
using SYLELIN.OctEngine.Core.Controllers;
using SYLELIN.OctEngine.Wcf.Data;
using SYLELIN.OctEngine.Wcf.Services.Data.EventTypes;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace SYLELIN.OctEngine.ConnectionManager
{
    class ZTrackingControllerClient : BaseClientInstance, IZTrackingController, IDisposable
    {
        /// <summary>
        /// Passes the session and InstanceType.ZTrackingController to the base; the class keeps no
        /// state of its own beyond the event delegates below.
        /// </summary>
        public ZTrackingControllerClient(ClientSession _clientSession) : base(_clientSession, InstanceType.ZTrackingController)
        {
        }

        #region ImplementationOfIConnectionManagerInstance
        /// <summary>
        /// A fixed 0 for every object of this class, so all of them report the same id.
        /// </summary>
        internal override int InstanceId => 0; //  Singleton
        #endregion ImplementationOfIConnectionManagerInstance

        #region ImplementationOfAbstractBaseClasses
        /// <summary>
        /// Dispatches an event record: the record's EventType is cast to
        /// ZTrackingControllerEventType and selects which payload property of the record is
        /// converted and which private delegate is invoked. Started and Stopped carry no payload
        /// and pass a fresh EventArgs.
        /// </summary>
        protected override void OnInstanceEvent(EventRecord eventRecord)
        {
            var z = (ZTrackingControllerEventType)eventRecord.EventType;
            switch (z)
            {
                case ZTrackingControllerEventType.ZTrackingTrace:
                    // Conversion runs before the null check, so the payload is converted even when
                    // no handler is attached.
                    var ztt = eventRecord.ZTrackerTraceEventDataArgs.ToZTrackerTrace();
                    //  raise Trace event
                    if (_zTrackingTrace != null)
                    {
                        // Handlers run synchronously on the thread that called OnInstanceEvent,
                        // and an exception thrown by one propagates out of this method.
                        _zTrackingTrace(this, ztt);
                    }

                    break;

                case ZTrackingControllerEventType.ZDiagnosticsReady:
                    var ztd = eventRecord.ZTrackerDiagnosticsEventData.ToZTrackingDiagnostics();
                    //  raise diagnostics ready event
                    if (_zDiagnosticsReady != null)
                    {
                        _zDiagnosticsReady(this, ztd);
                    }
                    break;

                case ZTrackingControllerEventType.ZTrackingStarted:
                    //  raise started event
                    if (_zTrackingStarted != null)
                    {
                        _zTrackingStarted(this, new EventArgs());
                    }
                    break;

                case ZTrackingControllerEventType.ZTrackingStopped:
                    //  raise stopped event
                    if (_zTrackingStopped != null)
                    {
                        _zTrackingStopped(this, new EventArgs());
                    }
                    break;

                case ZTrackingControllerEventType.ZStatusReady:
                    var zts = eventRecord.ZTrackingStatusEventDataArgs.ToZTrackingStatus();
                    //  raise status ready event
                    if (_zStatusReady != null)
                    {
                        _zStatusReady(this, zts);
                    }

                    break;

                default:
                    // Any event type with no case here, including an out-of-range value produced
                    // by the cast, is reported through Helpers.NotImplemented with this method's
                    // name and then thrown as NotImplementedException to the caller.
                    Helpers.NotImplemented(this, new StackFrame().GetMethod().Name);
                    throw new NotImplementedException();

            }
        }
        #endregion ImplementationOfAbstractBaseClasses

        #region ImplementationOfIZTrackingController
        /// <summary>
        /// Every read and write is a round trip through the proxy wrapper and the value is never
        /// stored here, so two reads in a row can return different values.
        /// </summary>
        public int AdjustmentThreshold
        {
            get
            {
                return ClientSession.ZTrackingControllerProxyWrapper.GetAdjustmentThreshold();
            }
            set
            {
                this.ClientSession.ZTrackingControllerProxyWrapper.SetAdjustmentThreshold(value);
            }
        }

        public int AdjustmentWindowBottom
        {
            get
            {
                return ClientSession.ZTrackingControllerProxyWrapper.GetAdjustmentWindowBottom();
            }
            set
            {
                this.ClientSession.ZTrackingControllerProxyWrapper.SetAdjustmentWindowBottom(value);
            }
        }

        public int AdjustmentWindowTop
        {
            get
            {
                return ClientSession.ZTrackingControllerProxyWrapper.GetAdjustmentWindowTop();
            }
            set
            {
                this.ClientSession.ZTrackingControllerProxyWrapper.SetAdjustmentWindowTop(value);
            }
        }

        public string AlgorithmVersion
        {
            get { return this.ClientSession.ZTrackingControllerProxyWrapper.GetAlgorithmVersion(); }
        }

        public bool IgnoreZMovement
        {
            get
            {
                return ClientSession.ZTrackingControllerProxyWrapper.GetIgnoreZMovement();
            }
            set
            {
                this.ClientSession.ZTrackingControllerProxyWrapper.SetIgnoreZMovement(value);
            }
        }

        /// <summary>
        /// Read-only: there is no setter, and each read asks the wrapper again.
        /// </summary>
        public bool IsTracking
        {
            get { return ClientSession.ZTrackingControllerProxyWrapper.GetIsTracking(); }
        }

        public void Pause()
        {
            this.ClientSession.ZTrackingControllerProxyWrapper.Pause();
        }

        public void ResetDiagnostics()
        {
            this.ClientSession.ZTrackingControllerProxyWrapper.ResetDiagnostics();
        }

        /// <summary>
        /// updateTarget defaults to false and is passed unchanged to the wrapper's Resume.
        /// </summary>
        public void Resume(bool updateTarget = false)
        {
            this.ClientSession.ZTrackingControllerProxyWrapper.Resume(updateTarget);
        }

        /// <summary>
        /// Read-only property; writes go through SetSensitivityFactor, which forwards to the same
        /// wrapper.
        /// </summary>
        public float SensitivityFactor
        {
            get { return this.ClientSession.ZTrackingControllerProxyWrapper.GetSensitivityFactor(); }
        }

        public void SetSensitivityFactor(float sensitivityFactor)
        {
            this.ClientSession.ZTrackingControllerProxyWrapper.SetSensitivityFactor(sensitivityFactor);
        }
        /// <summary>
        /// Two overloads: a single frame index goes to the wrapper's SetTrackingFramesToUse, a list
        /// goes to the differently named SetTrackingFramesListToUse.
        /// </summary>
        public void SetTrackingFramesToUse(int frameToUseForTracking)
        {
            this.ClientSession.ZTrackingControllerProxyWrapper.SetTrackingFramesToUse(frameToUseForTracking);
        }
        /// <summary>
        /// The list reference is handed over as is; no check happens here, so null or empty lists
        /// reach the wrapper unchanged.
        /// </summary>
        public void SetTrackingFramesToUse(List<int> framesToUseForTracking)
        {
            this.ClientSession.ZTrackingControllerProxyWrapper.SetTrackingFramesListToUse(framesToUseForTracking);
        }

        /// <summary>
        /// Plain forward with no local state change; IsTracking is not set here but read again from
        /// the wrapper.
        /// </summary>
        public void StartAlignmentTracking()
        {
            this.ClientSession.ZTrackingControllerProxyWrapper.StartAlignmentTracking();
        }

        public void StopAlignmentTracking()
        {
            this.ClientSession.ZTrackingControllerProxyWrapper.StopAlignmentTracking();
        }
        public void UpdateTarget()
        {
            this.ClientSession.ZTrackingControllerProxyWrapper.UpdateTarget();
        }

        public float ZArmCountsPerMicron
        {
            get { return ClientSession.ZTrackingControllerProxyWrapper.GetZArmCountsPerMicron(); }
            set
            {
                this.ClientSession.ZTrackingControllerProxyWrapper.SetZArmCountsPerMicron(value);
            }
        }

        public int ZArmSpeedMsPerStep
        {
            get { return ClientSession.ZTrackingControllerProxyWrapper.GetZArmSpeedMsPerStep(); }
            // The setter calls the wrapper's SetZArmSpeeedMsPerStep, spelled as the wrapper names
            // it.
            set { this.ClientSession.ZTrackingControllerProxyWrapper.SetZArmSpeeedMsPerStep(value); }
        }

        #region BackingFields
        /// <summary>
        /// Private delegates behind the public events; null means no local handler, and the
        /// add/remove accessors test that to decide when to subscribe or unsubscribe on the server.
        /// </summary>
        private event EventHandler<ZTrackingDiagnostics> _zDiagnosticsReady;
        private event EventHandler<ZTrackingStatus> _zStatusReady;
        private event EventHandler _zTrackingStarted;
        private event EventHandler _zTrackingStopped;
        private event EventHandler<ZTrackerTrace> _zTrackingTrace;
        #endregion BackingFields

        /// <summary>
        /// Custom accessors tie the local handler list to a server subscription for
        /// ZDiagnosticsReady; the four events below repeat the same pattern with their own event
        /// type.
        /// </summary>
        public event EventHandler<ZTrackingDiagnostics> ZDiagnosticsReady
        {
            add
            {
                // Checked before adding, so SubscribeEvent is sent only for the first handler:
                // adding A then B subscribes once. If SubscribeEvent throws, the handler is not
                // added. Adding a null handler to an empty list still calls SubscribeEvent but
                // leaves the field null.
                if (_zDiagnosticsReady == null)
                {
                    //  subscribe for event on the server
                    ClientSession.ZTrackingControllerProxyWrapper.SubscribeEvent(ClientSession.SessionId, ZTrackingControllerEventType.ZDiagnosticsReady);
                }
                //  add it to the event queue
                this._zDiagnosticsReady += value;
            }
            remove
            {
                // Captured before removal, so removing a handler from an already empty list sends
                // no UnsubscribeEvent.
                var hadSubscribers = _zDiagnosticsReady != null;
                this._zDiagnosticsReady -= value;
                // Unsubscribes only on the change from some handlers to none: with A and B
                // attached, removing A keeps the subscription, then removing B unsubscribes.
                // Removing a handler that was never added leaves the list non-null and sends
                // nothing.
                if (_zDiagnosticsReady == null && hadSubscribers)
                {
                    //  unsubscribe from event on the server
                    ClientSession.ZTrackingControllerProxyWrapper.UnsubscribeEvent(ClientSession.SessionId, ZTrackingControllerEventType.ZDiagnosticsReady);
                }
            }
        }


        /// <summary>
        /// Same first-add subscribe and last-remove unsubscribe as ZDiagnosticsReady, keyed to
        /// ZStatusReady; handlers receive the converted ZTrackingStatus.
        /// </summary>
        public event EventHandler<ZTrackingStatus> ZStatusReady
        {
            add
            {
                if (_zStatusReady == null)
                {
                    //  subscribe for event on the server
                    ClientSession.ZTrackingControllerProxyWrapper.SubscribeEvent(ClientSession.SessionId, ZTrackingControllerEventType.ZStatusReady);
                }
                //  add it to the event queue
                this._zStatusReady += value;
            }
            remove
            {
                var hadSubscribers = _zStatusReady != null;
                this._zStatusReady -= value;
                if (_zStatusReady == null && hadSubscribers)
                {
                    //  unsubscribe from event on the server
                    ClientSession.ZTrackingControllerProxyWrapper.UnsubscribeEvent(ClientSession.SessionId, ZTrackingControllerEventType.ZStatusReady);
                }
            }
        }

        /// <summary>
        /// No payload: OnInstanceEvent raises it with a new EventArgs; subscription follows the
        /// same first-add and last-remove rule.
        /// </summary>
        public event EventHandler ZTrackingStarted
        {
            add
            {
                if (_zTrackingStarted == null)
                {
                    //  subscribe for event on the server
                    ClientSession.ZTrackingControllerProxyWrapper.SubscribeEvent(ClientSession.SessionId, ZTrackingControllerEventType.ZTrackingStarted);
                }
                //  add it to the event queue
                this._zTrackingStarted += value;
            }
            remove
            {
                var hadSubscribers = _zTrackingStarted != null;
                this._zTrackingStarted -= value;
                if (_zTrackingStarted == null && hadSubscribers)
                {
                    //  unsubscribe from event on the server
                    ClientSession.ZTrackingControllerProxyWrapper.UnsubscribeEvent(ClientSession.SessionId, ZTrackingControllerEventType.ZTrackingStarted);
                }
            }
        }

        /// <summary>
        /// Mirrors ZTrackingStarted for ZTrackingStopped, also raised with a new EventArgs.
        /// </summary>
        public event EventHandler ZTrackingStopped
        {
            add
            {
                if (_zTrackingStopped == null)
                {
                    //  subscribe for event on the server
                    ClientSession.ZTrackingControllerProxyWrapper.SubscribeEvent(ClientSession.SessionId, ZTrackingControllerEventType.ZTrackingStopped);
                }
                //  add it to the event queue
                this._zTrackingStopped += value;
            }
            remove
            {
                var hadSubscribers = _zTrackingStopped != null;
                this._zTrackingStopped -= value;
                if (_zTrackingStopped == null && hadSubscribers)
                {
                    //  unsubscribe from event on the server
                    ClientSession.ZTrackingControllerProxyWrapper.UnsubscribeEvent(ClientSession.SessionId, ZTrackingControllerEventType.ZTrackingStopped);
                }
            }
        }

        /// <summary>
        /// Trace records are converted with ToZTrackerTrace before dispatch; subscription follows
        /// the same first-add and last-remove rule.
        /// </summary>
        public event EventHandler<ZTrackerTrace> ZTrackingTrace
        {
            add
            {
                if (_zTrackingTrace == null)
                {
                    //  subscribe for event on the server
                    ClientSession.ZTrackingControllerProxyWrapper.SubscribeEvent(ClientSession.SessionId, ZTrackingControllerEventType.ZTrackingTrace);
                }
                //  add it to the event queue
                this._zTrackingTrace += value;
            }
            remove
            {
                var hadSubscribers = _zTrackingTrace != null;
                this._zTrackingTrace -= value;
                if (_zTrackingTrace == null && hadSubscribers)
                {
                    //  unsubscribe from event on the server
                    ClientSession.ZTrackingControllerProxyWrapper.UnsubscribeEvent(ClientSession.SessionId, ZTrackingControllerEventType.ZTrackingTrace);
                }
            }
        }
        #endregion ImplementationOfIZTrackingController

        #region ImplementationOfIDisposable

        /// <summary>
        /// Disposes the wrapper held by the session, not only this client. Handlers are not
        /// detached first, so no UnsubscribeEvent is sent for events that still have subscribers.
        /// </summary>
        public void Dispose()
        {
            ClientSession.ZTrackingControllerProxyWrapper.Dispose();
        }

        #endregion ImplementationOfIDisposable
    }
}
