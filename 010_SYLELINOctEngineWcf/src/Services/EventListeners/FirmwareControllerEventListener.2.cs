/*
 * Forwards events raised by a firmware controller to a session's EventListener, for one chosen
 * event type only. The constructor stores the listener, the controller and the chosen type, then
 * attaches handlers to all six controller events at once. Each handler compares the stored type
 * with its own event and returns without doing anything unless they match. Alignment, laser health
 * and safety-reset values go through SetNumericPropertyValue, tagged with
 * InstanceType.FirmwareController, 0 and the event type's integer value. Exception status and soft
 * errors go through their own EventListener setters. Unsubscribe detaches the same six handlers
 * that Subscribe attached.
 */
using System;
using SYLELIN.OctEngine.Core.Controllers;
using SYLELIN.OctEngine.Core.Processors.Algorithms;
using SYLELIN.OctEngine.Wcf.Data;
using SYLELIN.OctEngine.Wcf.Services.Log;

namespace SYLELIN.OctEngine.Wcf.Services.EventListeners
{
    public class FirmwareControllerEventListener
    {
        /// <summary>
        /// Session-side sink that receives every value this instance forwards; it is shared with
        /// other listeners of the same session.
        /// </summary>
        private EventListener eventListener;
        private IFirmwareController firmwareController;
        /// <summary>
        /// The single event this instance forwards; handlers for every other event see a mismatch
        /// here and do nothing.
        /// </summary>
        private FirmwareControllerEventType eventType;

        public FirmwareControllerEventListener(
            EventListener eventListener,
            IFirmwareController firmwareController,
            FirmwareControllerEventType eventType)
        {
            this.eventListener = eventListener;
            this.firmwareController = firmwareController;
            this.eventType = eventType;

            // NOTE - In this pattern we always subscribe to ALL events
            // and only distinguish at the point of handling the events.
            Subscribe();
        }

        /// <summary>
        /// Attaches one handler to each of the six controller events. Delegates in C# are
        /// multicast, so calling this twice without Unsubscribe attaches every handler twice and
        /// forwards each matching event twice.
        /// </summary>
        public void Subscribe()
        {
            this.firmwareController.ExceptionStatusEvent += ExceptionStatusEventHandler;

            this.firmwareController.AlignmentModeOnEvent += AlignmentModeOnEventHandler;
            this.firmwareController.AlignmentModeOffEvent += AlignmentModeOffEventHandler;
            this.firmwareController.LaserHealthCheckEvent += LaserHealthCheckEventHandler;
            this.firmwareController.SafetyShutdownResetEvent += SafetyShutdownResetEventHandler;
            this.firmwareController.SoftErrorEvent += SoftErrorEventHandler;
        }

        /// <summary>
        /// Detaches the same six method groups Subscribe attached; removal matches on target and
        /// method, so it undoes exactly one earlier Subscribe for this instance.
        /// </summary>
        public void Unsubscribe()
        {
            this.firmwareController.ExceptionStatusEvent -= ExceptionStatusEventHandler;

            this.firmwareController.AlignmentModeOnEvent -= AlignmentModeOnEventHandler;
            this.firmwareController.AlignmentModeOffEvent -= AlignmentModeOffEventHandler;
            this.firmwareController.LaserHealthCheckEvent -= LaserHealthCheckEventHandler;
            this.firmwareController.SafetyShutdownResetEvent -= SafetyShutdownResetEventHandler;
            this.firmwareController.SoftErrorEvent -= SoftErrorEventHandler;
        }

        /// <summary>
        /// Forwards the alignment-off flag as a numeric property; the property id is the enum value
        /// cast to int, so client and server must agree on that enum's numbering.
        /// </summary>
        private void AlignmentModeOffEventHandler(bool value)
        {
            if (this.eventType == FirmwareControllerEventType.AlignmentModeOffChanged)
            {
                // The 0 argument is the same in every numeric call in this class, so all firmware
                // values share that one instance slot.
                this.eventListener.SetNumericPropertyValue(
                    InstanceType.FirmwareController,
                    0,
                    (int)FirmwareControllerEventType.AlignmentModeOffChanged,
                    value);
            }
        }

        /// <summary>
        /// Same as the alignment-off handler but for alignment-on, keyed by AlignmentModeOnChanged.
        /// </summary>
        private void AlignmentModeOnEventHandler(bool value)
        {
            if (this.eventType == FirmwareControllerEventType.AlignmentModeOnChanged)
            {
                this.eventListener.SetNumericPropertyValue(
                    InstanceType.FirmwareController,
                    0,
                    (int)FirmwareControllerEventType.AlignmentModeOnChanged,
                    value);
            }
        }

        /// <summary>
        /// Receives exception status args from the controller and hands them, together with the
        /// controller, to the event listener.
        /// </summary>
        private void ExceptionStatusEventHandler(ExceptionStatusEventArgs args)
        {
            if (this.eventType == FirmwareControllerEventType.ExceptionStatusChanged)
            {
                // NOTE - To avoid sending the callback object over WCF back to the client, we use the passed event data
                // to populate a ExceptionStatusEventData object and push that object into the event queue.
                if (this.eventType == FirmwareControllerEventType.ExceptionStatusChanged)
                {
                    // SetExceptionStatusEventData receives both the controller and the args so it
                    // can build the data object that gets queued.
                    eventListener.SetExceptionStatusEventData(this.firmwareController, args);
                }
            }
        }

        /// <summary>
        /// Laser health arrives as an int and is forwarded unchanged as the numeric property value.
        /// </summary>
        private void LaserHealthCheckEventHandler(int value)
        {
            if (this.eventType == FirmwareControllerEventType.LaserHealthCheckChanged)
            {
                eventListener.SetNumericPropertyValue(
                    InstanceType.FirmwareController,
                    0,
                    (int)FirmwareControllerEventType.LaserHealthCheckChanged,
                    value);
            }
        }

        /// <summary>
        /// This event carries no payload, so true is sent as the value to mark that a reset
        /// happened.
        /// </summary>
        private void SafetyShutdownResetEventHandler()
        {
            if (this.eventType == FirmwareControllerEventType.SafetyShutdownResetChanged)
            {
                eventListener.SetNumericPropertyValue(
                    InstanceType.FirmwareController,
                    0,
                    (int)FirmwareControllerEventType.SafetyShutdownResetChanged,
                    true);
            }
        }

        /// <summary>
        /// Neither sender nor the error string is forwarded; SetSoftErrorEventData is given the
        /// controller and reads the error from it.
        /// </summary>
        private void SoftErrorEventHandler(object sender, string error)
        {
            if (this.eventType == FirmwareControllerEventType.SoftErrorChanged)
            {
                // NOTE - To avoid sending the sender object over WCF back to the client, we intercept and access the Error
                // property to populate a SoftErrorEventData object and push that object into the event queue.
                if (this.eventType == FirmwareControllerEventType.SoftErrorChanged)
                {
                    eventListener.SetSoftErrorEventData(this.firmwareController);
                }
            }
        }
    }
}
