/*
 * Forwards one firmware controller event, chosen at construction, to the session. The constructor
 * subscribes the matching handler, and OnDispose removes it. CommunicationInactive and PingFailure
 * send no payload. MotorMoveComplete wraps the motor and its args in ExceptionStatusEventData.
 * MotorPositionChanged sends the bare position. EventTypeId is the enum value cast to int, and
 * InstanceId is fixed at 0.
 */
using System;
using SYLELIN.OctEngine.Core;
using SYLELIN.OctEngine.Core.Controllers;
using SYLELIN.OctEngine.Core.Devices;
using SYLELIN.OctEngine.Wcf.Data;

namespace SYLELIN.OctEngine.Wcf.Services.EventListeners
{
    internal class FirmwareControllerEventListener : BaseEventListener
    {
        FirmwareControllerEventType _eventType;
        IFirmwareController _instance;

        internal FirmwareControllerEventListener(SessionEventAgent sessionEventAgent, IFirmwareController instance, FirmwareControllerEventType eventType)
            : base(sessionEventAgent, InstanceType.FirmwareController)
        {
            _eventType = eventType;
            _instance = instance;

            switch (_eventType)
            {
                case FirmwareControllerEventType.CommunicationInactive:
                    _instance.CommunicationInactive += CommunicationInactive;
                    break;
                case FirmwareControllerEventType.MotorMoveComplete:
                    _instance.MotorMoveComplete += MotorMoveComplete;
                    break;
                case FirmwareControllerEventType.MotorPositionChanged:
                    _instance.MotorPositionChanged += MotorPositionChanged;
                    break;
                case FirmwareControllerEventType.PingFailure:
                    _instance.PingFailure += PingFailure;
                    break;
                default:
                    // Any other event type throws after the base constructor has already
                    // registered this listener with the agent.
                    throw new NotImplementedException();
            }
        }

        private void Unsubscribe()
        {
            if (_instance != null)
            {
                // Each case removes exactly the handler that the constructor added for the same
                // event type.
                switch (_eventType)
                {
                    case FirmwareControllerEventType.CommunicationInactive:
                        _instance.CommunicationInactive -= CommunicationInactive;
                        break;
                    case FirmwareControllerEventType.MotorMoveComplete:
                        _instance.MotorMoveComplete -= MotorMoveComplete;
                        break;
                    case FirmwareControllerEventType.MotorPositionChanged:
                        _instance.MotorPositionChanged -= MotorPositionChanged;
                        break;
                    case FirmwareControllerEventType.PingFailure:
                        _instance.PingFailure -= PingFailure;
                        break;
                }
            }

        }

        /// <summary>
        /// With no argument, ReportEvent sends a new plain object, so the record only marks that
        /// the event happened.
        /// </summary>
        public void CommunicationInactive(object sender, EventArgs args)
        {
            ReportEvent();
        }

        public void PingFailure(object sender, EventArgs args)
        {
            ReportEvent();
        }

        public void MotorMoveComplete(object sender, MotorMoveCompleteEventArgs args)
        {
            // The sender is cast to IMotor, so the controller must raise this event with a motor
            // as sender, or InvalidCastException is thrown.
            ExceptionStatusEventData eventData =
                new ExceptionStatusEventData((IMotor)sender, args);

            ReportEvent(eventData);
        }

        public void MotorPositionChanged(object sender, MotorPositionEventArgs args)
        {
            // The int is boxed and becomes the record's argument; a position of 1200 arrives as
            // the boxed value 1200, with no wrapper contract.
            int position = args.Position;
            ReportEvent(position);
        }

        internal override int EventTypeId
        {
            get { return ((int)_eventType); }
        }

        internal override int InstanceId
        {
            get { return 0; }
        }

        protected override void OnDispose()
        {
            Unsubscribe();
            // Clearing the reference makes a repeated Dispose skip unsubscribing.
            _instance = null;
        }
    }
}
