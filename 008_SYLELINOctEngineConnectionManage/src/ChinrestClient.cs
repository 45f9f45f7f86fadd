/*
 * Acts as the client-side chinrest: commands and status reads go over the session's chinrest
 * proxy, while the axis motors come from the parent controller's motor table. Remote events arrive
 * through OnInstanceEvent, which converts each record into event args and raises the matching
 * local event. Each local event subscribes with the remote side when its first handler is added
 * and unsubscribes when its last is removed, so remote subscriptions track whether anyone is
 * listening. All proxy calls reach the session through ClientSession, which the base class
 * receives in the constructor together with InstanceType.Chinrest.
 */
#region Imports

using System;
using System.Diagnostics;
using SYLELIN.OctEngine.Core;
using SYLELIN.OctEngine.Core.Devices;
using SYLELIN.OctEngine.Wcf.Data;

#endregion

namespace SYLELIN.OctEngine.ConnectionManager
{
    internal class ChinrestClient : BaseClientInstance, IChinrest
    {
        /// <summary>
        /// Kept so the X, Y and Z motor properties can look up motors in the controller's Motors
        /// collection rather than through the proxy.
        /// </summary>
        private OctEngineControllerClient _parentController;

        /// <summary>
        /// Backing delegates for the public events; null means no local handlers, which the add and
        /// remove accessors use to decide when to subscribe or unsubscribe remotely.
        /// </summary>
        private event EventHandler<DataChangedEventArgs<EyeSensor>> _eyeSensorStatusChangedEvent;
        private event EventHandler<MotorMoveCompleteEventArgs> _homeCompleteEvent;

        
        public ChinrestClient(OctEngineControllerClient parentController, ClientSession _clientSession)
            :base (_clientSession, InstanceType.Chinrest)
        {
            _parentController = parentController;
        }

        internal override int InstanceId
        {
            get { return 0; }
        }

        /// <summary>
        /// Dispatches on the record's event type, and each case reads only the payload field for
        /// that type and converts it before raising. The null checks drop an event that arrives
        /// when no handler is attached.
        /// </summary>
        protected override void OnInstanceEvent(Wcf.Data.EventRecord eventRecord)
        {
            switch ((ChinrestEventType)eventRecord.EventType)
            {
                case ChinrestEventType.EyeSensorStatusChanged:
                    DataChangedEventData<EyeSensor> eyeSensorStatus = eventRecord.EyeSensorDataChangedEventDataArgs;
                    DataChangedEventArgs<EyeSensor> eyeSensorDataChangedEventArgs = eyeSensorStatus.ToDataChangedEventArgs();
                    if (_eyeSensorStatusChangedEvent != null)
                        _eyeSensorStatusChangedEvent(this, eyeSensorDataChangedEventArgs);
                    break;
                case ChinrestEventType.HomeComplete:
                    // Home completion arrives in the exception-status payload and is converted
                    // into motor-move-complete args.
                    MotorMoveCompleteEventArgs homeComplete = eventRecord.ExceptionStatusEventDataArgs.ToMotorMoveCompleteEventArgs();
                    if (_homeCompleteEvent != null)
                        _homeCompleteEvent(this, homeComplete);
                    break;
                default:
                    Helpers.NotImplemented(this, new StackFrame().GetMethod().Name);
                    throw new NotImplementedException();
            }
        }

        #region IDisposable Implementation

        public void Dispose()
        {
            Helpers.NotImplemented(this, new StackFrame().GetMethod().Name);
            throw new NotImplementedException();
        }

        #endregion

        #region IChinrest Implementation

        /// <summary>
        /// Read from the proxy on each access; nothing is cached in this class.
        /// </summary>
        public EyeSensor EyeSensorStatus
        {
            get { return ClientSession.ChinrestProxyWrapper.GetEyeSensorStatus(); }
        }

        public event EventHandler<DataChangedEventArgs<EyeSensor>> EyeSensorStatusChanged
        {
            add
            {
                // Only the first handler triggers a remote subscribe; later adds just extend the
                // delegate list.
                if (_eyeSensorStatusChangedEvent == null)
                {
                    ClientSession.ChinrestProxyWrapper.SubscribeEvent(ClientSession.SessionId, ChinrestEventType.EyeSensorStatusChanged);
                }
                _eyeSensorStatusChangedEvent += value;
            }
            remove
            {
                // Records whether any handler existed before this removal, so removing from an
                // already empty list makes no remote call. Example: with one handler, removing it
                // leaves null with resetSession true, so the session unsubscribes; a second
                // removal finds null first and does nothing remotely.
                bool resetSession = true;
                if (_eyeSensorStatusChangedEvent == null)
                {
                    resetSession = false;
                }
                _eyeSensorStatusChangedEvent -= value;
                if (_eyeSensorStatusChangedEvent == null)
                {
                    if (resetSession)
                        ClientSession.ChinrestProxyWrapper.UnsubscribeEvent(ClientSession.SessionId, ChinrestEventType.EyeSensorStatusChanged);
                }
            }
        }

        public void FindHome()
        {
            ClientSession.ChinrestProxyWrapper.FindHome();
        }

        public event EventHandler<MotorMoveCompleteEventArgs> HomeComplete
        {
            add
            {
                // Same rule as EyeSensorStatusChanged: the remote subscribe happens only when the
                // list goes from empty to one handler.
                if (_homeCompleteEvent == null)
                {
                    ClientSession.ChinrestProxyWrapper.SubscribeEvent(ClientSession.SessionId, ChinrestEventType.HomeComplete);
                }
                _homeCompleteEvent += value;
            }

            remove
            {
                // Unsubscribes only when this removal empties a list that was non-empty, matching
                // the eye-sensor event.
                bool resetSession = true;
                if (_homeCompleteEvent == null)
                {
                    resetSession = false;
                }
                _homeCompleteEvent -= value;
                if (_homeCompleteEvent == null)
                {
                    if(resetSession)
                        ClientSession.ChinrestProxyWrapper.UnsubscribeEvent(ClientSession.SessionId, ChinrestEventType.HomeComplete);
                }
            }
        }

        /// <summary>
        /// Like the other status properties, each read is a fresh proxy call.
        /// </summary>
        public bool IsHoming
        {
            get { return ClientSession.ChinrestProxyWrapper.GetIsHoming(); }
        }

        public bool IsMoving
        {
            get { return ClientSession.ChinrestProxyWrapper.GetIsMoving(); }
        }

        public void Jog(ChinrestDirection direction)
        {
            ClientSession.ChinrestProxyWrapper.Jog(direction);
        }
        public void MoveIncremental(ChinrestDirection direction, int counts)
        {
            ClientSession.ChinrestProxyWrapper.MoveIncremental(direction, counts);
        }
        public void MoveTo(float x, float y, float z, bool wait)
        {
            ClientSession.ChinrestProxyWrapper.MoveTo(x, y, z, wait);
        }
        /// <summary>
        /// Two-axis overload passes 0 as z to the same three-axis proxy call.
        /// </summary>
        public void MoveTo(float x, float y, bool wait)
        {
            ClientSession.ChinrestProxyWrapper.MoveTo(x, y, 0, wait);
        }
        public void Stop()
        {
            ClientSession.ChinrestProxyWrapper.StopRemote();
        }

        /// <summary>
        /// Each motor property indexes the parent's Motors by chinrest axis type on every read.
        /// </summary>
        public IMotor XMotor
        {
            get { return _parentController.Motors[MotorType.CHINREST_X]; }
        }

        public IMotor YMotor
        {
            get { return _parentController.Motors[MotorType.CHINREST_Y]; }
        }

        public IMotor ZMotor
        {
            get { return _parentController.Motors[MotorType.CHINREST_Z]; }
        }

        public void Initialize()
        {
            Helpers.NotImplemented(this, new StackFrame().GetMethod().Name);
            throw new NotImplementedException();
        }
        #endregion
    }
}
