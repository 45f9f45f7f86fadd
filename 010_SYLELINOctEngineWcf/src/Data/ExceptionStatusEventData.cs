/*
 * One serializable status record covers five completion and error event kinds. Each constructor
 * stores its enum status as an int and, when an exception is present, stores it as ExceptionData;
 * the matching To method casts Status back to its own enum. The receiver must call the To method
 * for the kind the record was built from, because Status alone does not say which enum it holds.
 */
using System;
using System.Runtime.Serialization;
using SYLELIN.OctEngine.Core;
using SYLELIN.OctEngine.Core.Devices;
using SYLELIN.OctEngine.Core.Operations;

namespace SYLELIN.OctEngine.Wcf.Data
{
    [DataContract]
    public class ExceptionStatusEventData
    {
        public ExceptionStatusEventData(IMotor sender, MotorMoveCompleteEventArgs args)
        {
            // Only the motor constructor fills SenderId, taken from the motor type cast to int;
            // the other constructors leave it at 0.
            SenderId = (int)sender.MotorType;
            if (args.Exception != null)
            {
                ExceptionData = new ExceptionData(args.Exception);
            }
            Status = (int)args.Status;
            // Actual and requested positions are packed in that order, with 0 as the unused third
            // value. ToMotorMoveCompleteEventArgs reads them back from ValueX and ValueY, so it
            // needs an instance made by this constructor.
            ExtraData = new TupleDoubleData(args.ActualPosition, args.RequestedPosition, 0d);
        }

        public ExceptionStatusEventData(AcquireCompleteEventArgs args)
        {
            if (args.Exception != null)
            {
                ExceptionData = new ExceptionData(args.Exception);
            }
            Status = (int)args.Status;
        }

        public ExceptionStatusEventData(ProcessingCompleteEventArgs args)
        {
            if (args.Exception != null)
            {
                ExceptionData = new ExceptionData(args.Exception);
            }
            Status = (int)args.Status;
        }

        public ExceptionStatusEventData(OperationCompleteEventArgs args)
        {
            if (args.Exception != null)
            {
                ExceptionData = new ExceptionData(args.Exception);
            }
            Status = (int)args.Status;
        }

        public ExceptionStatusEventData(AcquisitionErrorEventArgs args)
        {
            // Here Status holds the AcquisitionError code rather than a completion status, and no
            // exception is carried, only the message.
            Status = (int)args.AcquisitionError;
            ErrorMessage = args.ErrorMessage;
        }

        public AcquireCompleteEventArgs ToAcquireCompleteEventArgs()
        {
            Exception exception = null;
            if (ExceptionData != null)
            {
                exception = ExceptionData.ToException();
            }
            return new AcquireCompleteEventArgs((AcquireCompleteStatus)Status, exception);
        }

        public ProcessingCompleteEventArgs ToProcessingCompleteEventArgs()
        {
            Exception exception = null;
            if (ExceptionData != null)
            {
                exception = ExceptionData.ToException();
            }

            return new ProcessingCompleteEventArgs(
                (ProcessingCompleteStatus)Status,
                exception,
                0);
        }

        public OperationCompleteEventArgs ToOperationCompleteEventArgs()
        {
            Exception exception = null;
            if (ExceptionData != null)
            {
                exception = ExceptionData.ToException();
            }
            return new OperationCompleteEventArgs((OperationCompleteStatus)Status, exception);
        }

        public AcquisitionErrorEventArgs ToAcquisitionErrorEventArgs()
        {
            return new AcquisitionErrorEventArgs((AcquisitionError)Status, ErrorMessage);
        }

        public MotorMoveCompleteEventArgs ToMotorMoveCompleteEventArgs()
        {
            Exception exception = null;
            if (ExceptionData != null)
            {
                exception = ExceptionData.ToException();
            }
            // The (int) casts truncate toward zero, so an ExtraData X of 12.7 gives 12. SenderId
            // is not put back into the result.
            var actualPosition = (int)ExtraData.ValueX;
            var requestedPosition = (int)ExtraData.ValueY;
            var eventArgs = new MotorMoveCompleteEventArgs((MotorMoveCompleteStatus)Status, exception, actualPosition, requestedPosition);
            return eventArgs;
        }

        [DataMember]
        public ExceptionData ExceptionData { get; set; }

        [DataMember]
        public int Status { get; set; }

        [DataMember]
        public string ErrorMessage { get; set; }

        [DataMember]
        public int SenderId { get; set; }

        [DataMember]
        public TupleDoubleData ExtraData { get; set; }
    }
}
