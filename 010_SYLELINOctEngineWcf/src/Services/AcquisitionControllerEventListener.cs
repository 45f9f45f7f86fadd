/*
 * Forwards one chosen event of an acquisition controller to the session's event reporting. Each
 * listener is built for a single event type: the constructor attaches only that event's handler,
 * and dispose detaches it through a matching switch. Handlers wrap the event arguments in a data
 * object, or send no payload, and pass it to the inherited ReportEvent. Frame handlers drop frames
 * while the large-data delivery depot is full, then log each frame's size. A listener for OCT
 * frames also watches the optimization operations and, while one is running, passes only every nth
 * frame of each frame index.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using SYLELIN.OctEngine.Core;
using SYLELIN.OctEngine.Core.Controllers;
using SYLELIN.OctEngine.Core.Diagnostics;
using SYLELIN.OctEngine.Core.Devices;
using SYLELIN.OctEngine.Core.Operations;
using SYLELIN.OctEngine.Core.Services;
using SYLELIN.OctEngine.Wcf.Data;

namespace SYLELIN.OctEngine.Wcf.Services
{
    /// <summary>
    /// One instance serves one event type of the controller, so a session that wants several events
    /// holds several listeners over the same controller.
    /// </summary>
    internal class AcquisitionControllerEventListener : BaseEventListener
    {
        #region Fields And Creation

        /// <summary>
        /// Fixed at construction; it chooses which handler is attached and detached, and it is
        /// exported as EventTypeId.
        /// </summary>
        AcquisitionControllerEventType _eventType;
        IAcquisitionController _instance;
        /// <summary>
        /// Set by any optimization operation's Started event and cleared by any Completed event,
        /// all through one flag. If two operations overlap, the first to complete clears it while
        /// the other is still running.
        /// </summary>
        bool _isOptimizeMode;

        /// <summary>
        /// Throttle period used only in optimize mode. At 1 (or any value below 1) every frame
        /// passes, because a counter that starts at 1 already meets it.
        /// </summary>
        int _displayEveryNthBscanFrameDuringOptimization = 1;
        /// <summary>
        /// One counter per OCT frame index, grown on demand. It is shared with the frame event
        /// thread, so the handler changes it under a lock on the list itself.
        /// </summary>
        readonly List<int> _bscanFrameCounter = new List<int>();

        /// <summary>
        /// Attaches only the handler for eventType; an event type with no case here throws
        /// NotImplementedException, so the listener is never built half-wired.
        /// </summary>
        internal AcquisitionControllerEventListener(SessionEventAgent sessionEventAgent,
            IAcquisitionController instance, AcquisitionControllerEventType eventType) :
            base(sessionEventAgent, InstanceType.Controller)
        {
            _eventType = eventType;
            _instance = instance;

            switch (_eventType)
            {
                case AcquisitionControllerEventType.AcquireComplete:
                    _instance.AcquireComplete +=
                        AcquireComplete;
                    break;

                case AcquisitionControllerEventType.DiagnosticsFailure:
                    _instance.DiagnosticsFailure +=
                        DiagnosticsFailure;
                    break;

                case AcquisitionControllerEventType.FirmwareCommunicationFailure:
                    _instance.FirmwareCommunicationFailure +=
                        FirmwareCommunicationFailure;
                    break;

                case AcquisitionControllerEventType.FirmwareCommunicationInactive:
                    _instance.FirmwareCommunicationInactive +=
                        FirmwareCommunicationInactive;
                    break;

                case AcquisitionControllerEventType.FundusAcquisitionError:
                    _instance.FundusAcquisitionError +=
                        FundusAcquisitionError;
                    break;

                case AcquisitionControllerEventType.LoReFoFrameComplete:
                    _instance.LoReFoFrameComplete +=
                        LoReFoFrameComplete;
                    break;

                case AcquisitionControllerEventType.HighDefinitionProcessingComplete:
                    _instance.HighDefinitionProcessingComplete +=
                        HighDefinitionProcessingComplete;
                    break;

                case AcquisitionControllerEventType.MotorPositionChanged:
                    _instance.MotorPositionChanged +=
                        MotorPositionChanged;
                    break;

                case AcquisitionControllerEventType.ScanningComplete:
                    _instance.ScanningComplete +=
                        ScanningComplete;
                    break;

                case AcquisitionControllerEventType.FundusFrameComplete:
                    _instance.FundusFrameComplete +=
                        FundusFrameComplete;
                    break;

                case AcquisitionControllerEventType.OctAcquisitionError:
                    _instance.OctAcquisitionError +=
                        OctAcquisitionError;
                    break;

                case AcquisitionControllerEventType.ScanPatternOffsetChanged:
                    _instance.ScanPatternOffsetChanged +=
                        ScanPatternOffsetChanged;
                    break;

                case AcquisitionControllerEventType.ScanPatternSettingsChanged:
                    _instance.ScanPatternSettingsChanged +=
                        ScanPatternSettingsChanged;
                    break;

                case AcquisitionControllerEventType.LoReFoModeChanged:
                    _instance.LoReFoModeChanged +=
                        LoReFoModeChanged;
                    break;

                case AcquisitionControllerEventType.MotorMoveComplete:
                    _instance.MotorMoveComplete +=
                        MotorMoveComplete;
                    break;
                
                case AcquisitionControllerEventType.RepeatScanSettingsChanged:
                    _instance.RepeatScanSettingsChanged +=
                        RepeatScanSettingsChanged;
                    break;

                case AcquisitionControllerEventType.ScanTypeChanged:
                    _instance.ScanTypeChanged +=
                        ScanTypeChanged;
                    break;

                case AcquisitionControllerEventType.AcquisitionTypeChanged:
                    _instance.AcquisitionTypeChanged +=
                        AcquisitionTypeChanged;
                    break;

                case AcquisitionControllerEventType.AlignmentTypeChanged:
                    _instance.AlignmentTypeChanged +=
                        AlignmentTypeChanged;
                    break;

                case AcquisitionControllerEventType.ShowColorChanged:
                    _instance.ShowColorChanged +=
                        ShowColorChanged;
                    break;

                // Only the OCT frame listener attaches the optimization handlers, so only that
                // listener's throttling can ever switch on.
                case AcquisitionControllerEventType.OctFrameComplete:
                    _instance.OctFrameComplete +=
                        OctFrameComplete;
                    BeginMonitorOptimizationStatus();
                    break;

                case AcquisitionControllerEventType.DiagnosticsWarning:
                    _instance.DiagnosticsWarning +=
                        DiagnosticsWarning;
                    break;

                default:
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Attaches the same two handlers to all five operations, so a start of any one turns
        /// optimize mode on and a completion of any one turns it off.
        /// </summary>
        private void BeginMonitorOptimizationStatus()
        {
            _instance.AutoPolarization.Completed += Optimization_Completed;
            _instance.AutoPolarization2.Completed += Optimization_Completed;
            _instance.AutoPolarizationDual.Completed += Optimization_Completed;
            _instance.AutoReferenceArm.Completed += Optimization_Completed;
            _instance.Optimize.Completed += Optimization_Completed;

            _instance.AutoPolarization.Started += Optimization_Started;
            _instance.AutoPolarization2.Started += Optimization_Started;
            _instance.AutoPolarizationDual.Started += Optimization_Started;
            _instance.AutoReferenceArm.Started += Optimization_Started;
            _instance.Optimize.Started += Optimization_Started;
        }

        /// <summary>
        /// Must detach exactly the pairs attached in BeginMonitorOptimizationStatus, or the
        /// operations keep this listener alive after dispose.
        /// </summary>
        private void EndMonitorOptimizationStatus()
        {
            _instance.AutoPolarization.Completed -= Optimization_Completed;
            _instance.AutoPolarization2.Completed -= Optimization_Completed;
            _instance.AutoPolarizationDual.Completed -= Optimization_Completed;
            _instance.AutoReferenceArm.Completed -= Optimization_Completed;
            _instance.Optimize.Completed -= Optimization_Completed;

            _instance.AutoPolarization.Started -= Optimization_Started;
            _instance.AutoPolarization2.Started -= Optimization_Started;
            _instance.AutoPolarizationDual.Started -= Optimization_Started;
            _instance.AutoReferenceArm.Started -= Optimization_Started;
            _instance.Optimize.Started -= Optimization_Started;
        }

        /// <summary>
        /// Unsubscribe has to run before the controller reference is cleared, because it returns
        /// early when the reference is null. A second dispose therefore detaches nothing.
        /// </summary>
        protected override void OnDispose()
        {
            Unsubscribe();
            _instance = null;
        }

        void Optimization_Started(object sender, OperationStartEventArgs e)
        {
            _isOptimizeMode = true;
        }

        void Optimization_Completed(object sender, OperationCompleteEventArgs e)
        {
            _isOptimizeMode = false;
        }

        public int DisplayEveryNthBscanFrameDuringOptimization
        {
            get
            {
                return _displayEveryNthBscanFrameDuringOptimization;
            }
            // Clearing the counters starts every frame index over at 1 under the new period, so
            // the first frames after a change are counted from scratch.
            set
            {
                _displayEveryNthBscanFrameDuringOptimization = value;
                _bscanFrameCounter.Clear();
            }
        }
        #endregion

        #region Overrides

        internal override Int32 EventTypeId { get { return (Int32)_eventType; } }
        /// <summary>
        /// The listener always reports instance 0, since it serves a single controller.
        /// </summary>
        internal override Int32 InstanceId { get { return 0; } } // Only 1 instance

        #endregion

        #region Private Functions

        /// <summary>
        /// Mirrors the constructor's switch case by case. With no default case, an event type
        /// outside the list does nothing here, though the constructor would already have thrown for
        /// it.
        /// </summary>
        private void Unsubscribe()
        {
            if (_instance == null)
            {
                return;
            }

            switch (_eventType)
            {
                case AcquisitionControllerEventType.AcquireComplete:
                    _instance.AcquireComplete -=
                        AcquireComplete;
                    break;

                case AcquisitionControllerEventType.DiagnosticsFailure:
                    _instance.DiagnosticsFailure -=
                        DiagnosticsFailure;
                    break;

                case AcquisitionControllerEventType.FirmwareCommunicationFailure:
                    _instance.FirmwareCommunicationFailure -=
                        FirmwareCommunicationFailure;
                    break;

                case AcquisitionControllerEventType.FirmwareCommunicationInactive:
                    _instance.FirmwareCommunicationInactive -=
                        FirmwareCommunicationInactive;
                    break;

                case AcquisitionControllerEventType.FundusAcquisitionError:
                    _instance.FundusAcquisitionError -=
                        FundusAcquisitionError;
                    break;

                case AcquisitionControllerEventType.LoReFoFrameComplete:
                    _instance.LoReFoFrameComplete -=
                        LoReFoFrameComplete;
                    break;

                case AcquisitionControllerEventType.HighDefinitionProcessingComplete:
                    _instance.HighDefinitionProcessingComplete -=
                        HighDefinitionProcessingComplete;
                    break;

                case AcquisitionControllerEventType.MotorPositionChanged:
                    _instance.MotorPositionChanged -=
                        MotorPositionChanged;
                    break;

                case AcquisitionControllerEventType.ScanningComplete:
                    _instance.ScanningComplete -=
                        ScanningComplete;
                    break;

                case AcquisitionControllerEventType.FundusFrameComplete:
                    _instance.FundusFrameComplete -=
                        FundusFrameComplete;
                    break;

                case AcquisitionControllerEventType.OctAcquisitionError:
                    _instance.OctAcquisitionError -=
                        OctAcquisitionError;
                    break;

                case AcquisitionControllerEventType.ScanPatternOffsetChanged:
                    _instance.ScanPatternOffsetChanged -=
                        ScanPatternOffsetChanged;
                    break;

                case AcquisitionControllerEventType.ScanPatternSettingsChanged:
                    _instance.ScanPatternSettingsChanged -=
                        ScanPatternSettingsChanged;
                    break;

                case AcquisitionControllerEventType.LoReFoModeChanged:
                    _instance.LoReFoModeChanged -=
                        LoReFoModeChanged;
                    break;

                case AcquisitionControllerEventType.MotorMoveComplete:
                    _instance.MotorMoveComplete -=
                        MotorMoveComplete;
                    break;

                case AcquisitionControllerEventType.RepeatScanSettingsChanged:
                    _instance.RepeatScanSettingsChanged -=
                        RepeatScanSettingsChanged;
                    break;

                case AcquisitionControllerEventType.ScanTypeChanged:
                    _instance.ScanTypeChanged -=
                        ScanTypeChanged;
                    break;

                case AcquisitionControllerEventType.AcquisitionTypeChanged:
                    _instance.AcquisitionTypeChanged -=
                        AcquisitionTypeChanged;
                    break;

                case AcquisitionControllerEventType.AlignmentTypeChanged:
                    _instance.AlignmentTypeChanged -=
                        AlignmentTypeChanged;
                    break;

                case AcquisitionControllerEventType.ShowColorChanged:
                    _instance.ShowColorChanged -=
                        ShowColorChanged;
                    break;

                case AcquisitionControllerEventType.OctFrameComplete:
                    _instance.OctFrameComplete -=
                        OctFrameComplete;
                    EndMonitorOptimizationStatus();
                    break;

                case AcquisitionControllerEventType.DiagnosticsWarning:
                    _instance.DiagnosticsWarning -=
                        DiagnosticsWarning;
                    break;
            }
        }

        /// <summary>
        /// Reports the completion status with an extra true argument, which the other error and
        /// status handlers here do not pass.
        /// </summary>
        private void AcquireComplete(object sender, AcquireCompleteEventArgs args)
        {
            var data = new ExceptionStatusEventData(args);
            ReportEvent(data, true);
        }

        private void DiagnosticsFailure(object sender, DiagnosticsEventArgs args)
        {
            var data = new DiagnosticsEventData(args);
            ReportEvent(data);
        }

        /// <summary>
        /// When the depot is full the frame is discarded, not queued, so the client misses it and
        /// gets no notice; otherwise the frame data is built against the depot.
        /// </summary>
        private void FundusFrameComplete(object sender, AcquiredImageEventArgs args)
        {
            if (LargeDataManager.Instance.LargeDataDeliveryDepot.IsFull) return; // the client is behind: drop the frame
            var data = new FrameEventData(args, LargeDataManager.Instance.LargeDataDeliveryDepot);
            ReportEvent(data);
        }

        private void FundusAcquisitionError(object sender, AcquisitionErrorEventArgs args)
        {
            var data = new ExceptionStatusEventData(args);
            ReportEvent(data);
        }

        private void DiagnosticsWarning(object sender, DiagnosticsEventArgs args)
        {
            var data = new DiagnosticsEventData(args);
            ReportEvent(data);
        }

        private void ExternalFundusFrameComplete(object sender, AcquiredImageEventArgs args)
        {
            if (LargeDataManager.Instance.LargeDataDeliveryDepot.IsFull) return; // the client is behind: drop the frame
            var data = new FrameEventData(args, LargeDataManager.Instance.LargeDataDeliveryDepot);
            ReportEvent(data);
        }

        /// <summary>
        /// Carries no payload; it reports through the two-flag overload with both flags true, as
        /// does FirmwareCommunicationInactive.
        /// </summary>
        private void FirmwareCommunicationFailure(object sender, EventArgs args)
        {
            ReportEvent(true, true);
        }

        private void FirmwareCommunicationInactive(object sender, EventArgs args)
        {
            ReportEvent(true, true);
        }

        /// <summary>
        /// Reports through the same three-argument overload as OCT frames, then logs the frame
        /// size.
        /// </summary>
        private void LoReFoFrameComplete(object sender, AcquiredImageEventArgs args)
        {
            if (LargeDataManager.Instance.LargeDataDeliveryDepot.IsFull) return; // the client is behind: drop the frame
            var data = new FrameEventData(args, LargeDataManager.Instance.LargeDataDeliveryDepot);
            ReportEvent(data, true, false);


            // The frame carries either inline pixel data or a large-data manifest; the logged size
            // is the pixel array length in the first case and the manifest's byte count in the
            // second.
            if(data.FrameData.PixelData != null)
            {
                Helpers.ReportFundusFrameLog(data.FrameData.PixelData.Length);
            }
            else
            {
                Helpers.ReportFundusFrameLog(data.FrameData.LargeDataManifest.DataBytes);
            }
        }

        private void HighDefinitionProcessingComplete(object sender, ProcessingCompleteEventArgs args)
        {
            var data = new ExceptionStatusEventData(args);
            ReportEvent(data);
        }

        /// <summary>
        /// The motor type comes from the sender, so an event whose sender is not a motor is ignored
        /// without a report.
        /// </summary>
        private void MotorPositionChanged(object sender, MotorPositionEventArgs args)
        {
            var motor = sender as IMotor;

            if (motor == null)
            {
                return;
            }

            var data = new MotorPositionEventData(args.Position, motor.MotorType);
            ReportEvent(data);
        }

        /// <summary>
        /// Reports a null payload; the event itself is the whole message.
        /// </summary>
        private void ScanningComplete(object sender, EventArgs args)
        {
            ReportEvent(null);
        }

        private void OctAcquisitionError(object sender, AcquisitionErrorEventArgs args)
        {
            var data = new ExceptionStatusEventData(args);
            ReportEvent(data);
        }

        private void ScanPatternOffsetChanged(object sender, LocationEventArgs args)
        {
            var data = new LocationEventData(args);
            ReportEvent(data);
        }

        /// <summary>
        /// These value-changed events send no data, so the client has to read the new settings from
        /// the controller itself.
        /// </summary>
        private void ScanPatternSettingsChanged(object sender, EventArgs args)
        {
            ReportEvent();
        }

        private void UseExternalFundusImageValueChanged(object sender, EventArgs args)
        {
            ReportEvent();
        }

        private void LoReFoModeChanged(object sender, EventArgs args)
        {
            ReportEvent();
        }

        /// <summary>
        /// Unlike MotorPositionChanged, this casts the sender straight to IMotor, so the sender
        /// must be a motor or the cast throws InvalidCastException.
        /// </summary>
        private void MotorMoveComplete(object sender, MotorMoveCompleteEventArgs args)
        {
            var data = new ExceptionStatusEventData((IMotor)sender, (MotorMoveCompleteEventArgs)args);
            ReportEvent(data);
        }

        private void RepeatScanSettingsChanged(object sender, EventArgs args)
        {
            ReportEvent();
        }

        /// <summary>
        /// ScanTypeChanged, AcquisitionTypeChanged and AlignmentTypeChanged all forward their
        /// DataEventArgs wrapped in DataEventData.
        /// </summary>
        private void ScanTypeChanged(object sender, DataEventArgs args)
        {
            var data = new DataEventData(args);
            ReportEvent(data);
        }

        private void AcquisitionTypeChanged(object sender, DataEventArgs args)
        {
            var data = new DataEventData(args);
            ReportEvent(data);
        }

        private void AlignmentTypeChanged(object sender, DataEventArgs args)
        {
            var data = new DataEventData(args);
            ReportEvent(data);
        }

        private void ShowColorChanged(object sender, EventArgs args)
        {
            ReportEvent();
        }

        /// <summary>
        /// Frames take three steps in order. Frame numbers past the scan type's limit are dropped,
        /// then frames are thinned in optimize mode, then frames are dropped while the depot is
        /// full. A frame that passes the throttle can still be lost at the depot check after its
        /// counter has already been reset.
        /// </summary>
        private void OctFrameComplete(object sender, AcquiredImageEventArgs args)
        {
            int total;

            // The limit depends on the controller's current scan type, read when each frame
            // arrives, not on anything stored in the listener.
            if (!Converter.IsRaster(OctManager.OctEngineController.ScanType))
            {
                total = 3; // Handles BscanSingle, BscanOverlay, and BscanRangeAverage
            }
            else
            {
                total = 4; // Handles CubeFast and CubeHighDensity
            }

            // Don't handle Fundus and batch processed BScans
            if (args.FrameData.Frame > total)
            {
                return;
            }

            // If we're in optimize mode, then only every nth frame of each index is displayed
            if (_isOptimizeMode)
            {
                // Frames can arrive while the period setter clears the same list, so every change
                // here is made inside the lock.
                lock (_bscanFrameCounter)
                {
                    Int32 index = args.FrameData.Frame;

                    // Make sure there are at least n spaces
                    while (_bscanFrameCounter.Count - 1 < index)
                    {
                        _bscanFrameCounter.Add(1);
                    }

                    // A frame passes when its counter has reached the period, and the counter then
                    // goes back to 1. With a period of 3 the counter runs 1, 2, 3, so for one
                    // index the first two frames return and the third is shown, then the sixth,
                    // and so on.
                    if (_bscanFrameCounter[index] >= _displayEveryNthBscanFrameDuringOptimization)
                    {
                        _bscanFrameCounter[index] = 1;
                    }
                    else
                    {
                        _bscanFrameCounter[index]++;

                        return;
                    }
                }
            }

            // The depot check comes after throttling, so in optimize mode a full depot drops only
            // frames that already passed the period.
            if (LargeDataManager.Instance.LargeDataDeliveryDepot.IsFull) return; // the client is behind: drop the frame
            var data = new FrameEventData(args, LargeDataManager.Instance.LargeDataDeliveryDepot);
            ReportEvent(data, true, false);

            // Logs the frame size in the same way as LoReFoFrameComplete: inline pixel length if
            // present, otherwise the manifest byte count.
            if (data.FrameData.PixelData != null)
            {
                Helpers.ReportOctFrameLog(data.FrameData.PixelData.Length);
            }
            else
            {
                Helpers.ReportOctFrameLog(data.FrameData.LargeDataManifest.DataBytes);
            }
        }

        #endregion
    }
}
