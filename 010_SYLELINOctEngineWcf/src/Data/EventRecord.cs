/*
 * Carries one device event across the service boundary as a data contract: an instance type and
 * id, an integer event type, and one typed slot per event-argument class. SetEventArgument fills
 * the slots from an untyped argument, and ToDescription turns the stored numbers back into a
 * dotted readable name. On the server side, TranserLargeDataBlocks replaces a frame's large-data
 * manifest with pixel bytes fetched through the depot, and the fetched blocks are kept in a
 * private list until Dispose releases them. DropLargeDataBlocks instead closes the streamer buffer
 * of a frame whose pixels were never filled in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

using SYLELIN.OctEngine.Core;
using SYLELIN.OctEngine.Core.Devices;
using SYLELIN.OctEngine.Wcf.Utility.LargeDataTransfer;

namespace SYLELIN.OctEngine.Wcf.Data
{
    [DataContract]
    public class EventRecord : IDisposable
    {
        // We only use this on the server side.
        List<LargeDataBlock> _largeDataBlocks;

        [DataMember]
        public long Ticks { get; set; }


        [DataMember]
        public DateTime TimeSent { get; set; }

        [DataMember]
        public InstanceType InstanceType { get; set; }

        [DataMember]
        public int InstanceId { get; set; }

        [DataMember]
        public int EventType { get; set; }

        [DataMember]
        public bool RaiseEventOnNewThread { get; set; }

        [DataMember]
        public DataEventData DataEventDataArgs { get; set; }

        [DataMember]
        public DiagnosticsEventData DiagnosticsEventDataArgs { get; set; }

        [DataMember]
        public ExceptionStatusEventData ExceptionStatusEventDataArgs { get; set; }

        [DataMember]
        public FrameEventData FrameEventDataArgs { get; set; }

        [DataMember]
        public LocationEventData LocationEventDataArgs { get; set; }

        [DataMember]
        public MotorPositionEventData MotorPositionEventDataArgs { get; set; }

        [DataMember]
        public DataChangedEventData<SYLELIN.OctEngine.Core.Devices.EyeSensor> EyeSensorDataChangedEventDataArgs { get; set; }

        [DataMember]
        public DataChangedEventData<double> DoubleDataChangedEventDataArgs { get; set; }

        [DataMember]
        public ZTrackerTraceEventData ZTrackerTraceEventDataArgs { get; set; }

        [DataMember]
        public ZTrackingDiagnosticsEventData ZTrackerDiagnosticsEventData { get; set; }

        [DataMember]
        public ZTrackingStatusEventData ZTrackingStatusEventDataArgs { get; set; }

        // This field is a catchall for any integer
        [DataMember]
        public Int32 NumericEventArgs { get; set; }

        /// <summary>
        /// Every typed slot is set by an 'as' cast, so each slot whose type the argument has
        /// receives it and all the others become null, clearing anything from an earlier call; a
        /// null argument clears them all.
        /// </summary>
        public void SetEventArgument(object eventArgument)
        {
            // A boxed Int32 goes into NumericEventArgs; for any other argument NumericEventArgs
            // keeps its previous value, because it is never reset here.
            if (eventArgument is Int32)
            {
                this.NumericEventArgs = (Int32)eventArgument;
            }
            
            this.MotorPositionEventDataArgs = eventArgument as MotorPositionEventData;
            this.LocationEventDataArgs = eventArgument as LocationEventData;
            this.FrameEventDataArgs = eventArgument as FrameEventData;
            this.ExceptionStatusEventDataArgs = eventArgument as ExceptionStatusEventData;
            this.DiagnosticsEventDataArgs = eventArgument as DiagnosticsEventData;
            this.DataEventDataArgs = eventArgument as DataEventData;
            this.EyeSensorDataChangedEventDataArgs = eventArgument as DataChangedEventData<EyeSensor>;
            this.DoubleDataChangedEventDataArgs = eventArgument as DataChangedEventData<Double>;
            this.ZTrackerDiagnosticsEventData = eventArgument as ZTrackingDiagnosticsEventData;
            this.ZTrackerTraceEventDataArgs = eventArgument as ZTrackerTraceEventData;
            this.ZTrackingStatusEventDataArgs = eventArgument as ZTrackingStatusEventData;
        }

        /// <summary>
        /// Builds "InstanceType", "InstanceType.EventType" or, for motors,
        /// "InstanceType.InstanceId.EventType", casting the stored integers to the enum that
        /// belongs to the instance type.
        /// </summary>
        public string ToDescription()
        {
            string instanceTypeString = this.InstanceType.ToString();
            string instanceIdString = "";
            string eventTypeString = "";

            // Only these five instance types get an event name; any other falls to default, and
            // the method returns the instance type name alone.
            switch (this.InstanceType)
            {
                case InstanceType.Chinrest:
                    ChinrestEventType chinresstEventType = (ChinrestEventType)this.EventType;
                    eventTypeString = chinresstEventType.ToString();
                    break;
                case InstanceType.Controller:
                    AcquisitionControllerEventType acquisitionControllerEventType
                        = (AcquisitionControllerEventType)this.EventType;
                    eventTypeString = acquisitionControllerEventType.ToString();
                    break;
                case InstanceType.FirmwareController:
                    FirmwareControllerEventType firmwareControllerEventType
                        = (FirmwareControllerEventType)this.EventType;
                    eventTypeString = firmwareControllerEventType.ToString();
                    break;
                case InstanceType.Motor:
                    MotorEventType motorEventType = (MotorEventType)this.EventType;
                    eventTypeString = motorEventType.ToString();
                    // Motors are the only case that also names the instance, so a motor event
                    // yields "Motor.<motor id name>.<event name>".
                    MotorInstanceId motorInstanceId = (MotorInstanceId)this.InstanceId;
                    instanceIdString = motorInstanceId.ToString();
                    break;
                case InstanceType.OctCamera:
                    OctCameraEventType cameraEventType = (OctCameraEventType)this.EventType;
                    eventTypeString = cameraEventType.ToString();
                    break;
                default:
                    break;
            }

            // Enum.ToString returns the number as text when a value has no named member, so a
            // handled case never leaves this empty; for example, Controller with an unnamed
            // EventType of 999 gives "Controller.999". Only the default branch reaches this
            // return.
            if (eventTypeString.Length == 0)
            {
                return instanceTypeString;
            }

            if (instanceIdString.Length == 0)
            {
                return instanceTypeString + "." + eventTypeString;
            }

            return instanceTypeString + "." + instanceIdString + "." + eventTypeString;

        }

        /// <summary>
        /// Where present, retrieve the data of large data manifests in event arguments into data buffers. <br/>
        /// This is called on the server side when processing an event.
        /// </summary>
        /// <param name="largeDataDeliveryDepot">The data delivery depot unique to a service instance.</param>
        /// <param name="largeDataStreamer">The data streamer unique to a service instance.</param>
        /// <returns>Returns true if all large data blocks were converted; otherwise, false.</returns>
        public bool TranserLargeDataBlocks(LargeDataDeliveryDepot largeDataDeliveryDepot, ILargeDataStreamer largeDataStreamer)
        {
            // Only frame arguments carry a large-data manifest here; a record without frame
            // arguments, or whose FrameData is null, counts as success.
            if (this.FrameEventDataArgs != null
                && this.FrameEventDataArgs.FrameData != null)
            {
                if (!MoveLargeFrameDataBytes(largeDataDeliveryDepot, largeDataStreamer, this.FrameEventDataArgs.FrameData))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Drop return large data buffers. <br/>
        /// This is called from the publisher.
        /// </summary>
        /// <param name="largeDataStreamer">The data streamer unique to a service instance.</param>
        /// <returns>Returns 0.</returns>
        public long DropLargeDataBlocks(ILargeDataStreamer largeDataStreamer)
        {
            long dataBufferSize = 0;

            // Buffers are closed only for frames whose pixel data is still null, so a frame
            // already filled by TranserLargeDataBlocks is left alone.
            if (this.FrameEventDataArgs != null
                && this.FrameEventDataArgs.FrameData != null)
            {
                DropLargeFrameDataBytes(largeDataStreamer, this.FrameEventDataArgs.FrameData);
            }

            return dataBufferSize;
        }

        /// <summary>
        /// Pixel bytes are fetched only when the frame has a manifest but no pixels yet; a frame
        /// that already holds PixelData, or has no manifest, is left as it is and reported as
        /// success.
        /// </summary>
        bool MoveLargeFrameDataBytes(
            LargeDataDeliveryDepot largeDataDeliveryDepot, 
            ILargeDataStreamer largeDataStreamer, 
            FrameDataData frameDataData)
        {
            const int NO_LARGE_FRAME = 1100000;

            if (frameDataData.PixelData == null
                && frameDataData.LargeDataManifest != null)
            {
                LargeDataBlock largeDataBlock
                    = largeDataDeliveryDepot
                        .RetrieveData(largeDataStreamer, frameDataData.LargeDataManifest, NO_LARGE_FRAME, true);

                // On failure PixelData stays null and nothing is recorded, so Dispose has nothing
                // to release for this frame.
                if (largeDataBlock == null)
                {
                    return false;
                }

                if (_largeDataBlocks == null)
                {
                    _largeDataBlocks = new List<LargeDataBlock>();
                }

                lock (_largeDataBlocks)
                {
                    // Recording the block ties its lifetime to this record, because Dispose
                    // disposes every recorded block.
                    _largeDataBlocks.Add(largeDataBlock);
                }

                // From here PixelData is non-null, so a later DropLargeFrameDataBytes skips this
                // frame.
                frameDataData.PixelData = largeDataBlock.Buffer;
            }

            return true;
        }

        void DropLargeFrameDataBytes(ILargeDataStreamer largeDataStreamer, FrameDataData frameDataData)
        {
            // The same test as the fetch: a manifest with no pixels means the bytes were never
            // retrieved, so the streamer's buffer for that DataId is closed instead.
            if (frameDataData.PixelData == null
                && frameDataData.LargeDataManifest != null)
            {
                largeDataStreamer.CloseBuffer(frameDataData.LargeDataManifest.DataId);
            }
        }

        /// <summary>
        /// True only for Controller events of the four frame-complete types; every other instance
        /// type or event type, including unnamed event numbers, gives false.
        /// </summary>
        public bool CanDropThisEvent
        {
            get
            {
                switch (this.InstanceType)
                {
                    case InstanceType.Controller:

                        AcquisitionControllerEventType acquisitionControllerEventType = (AcquisitionControllerEventType)this.EventType;

                        switch (acquisitionControllerEventType)
                        {
                            case AcquisitionControllerEventType.ExternalFundusFrameComplete:
                                return true;
                            case AcquisitionControllerEventType.FundusFrameComplete:
                                return true;
                            case AcquisitionControllerEventType.LoReFoFrameComplete:
                                return true;
                            case AcquisitionControllerEventType.OctFrameComplete:
                                return true;

                        }

                        break;
                }

                return false;
            }
        }

        /// <summary>
        /// Every fetched block is disposed and the list is emptied, so a second call disposes
        /// nothing again; a record that never fetched a block has a null list, and the call does
        /// nothing.
        /// </summary>
        public void Dispose()
        {
            if (_largeDataBlocks != null)
            {
                // Takes the same lock as MoveLargeFrameDataBytes, so recording and disposing
                // blocks do not overlap on the list.
                lock (_largeDataBlocks)
                {
                    foreach (LargeDataBlock largeDataBlock in _largeDataBlocks)
                    {
                        largeDataBlock.Dispose();
                    }
                    _largeDataBlocks.Clear();
                }
            }
        }
    }
}
