/*
 * One serializable shape serves two event kinds: a named DataEventArgs value and an
 * OperationStartEventArgs frame index both travel in Name, AcquisitionId and Value. The receiver
 * calls ToDataEventArgs or ToOperationStartEventArgs to match the kind the record was built from.
 */
using System.Runtime.Serialization;
using SYLELIN.OctEngine.Core;
using SYLELIN.OctEngine.Core.Operations;


namespace SYLELIN.OctEngine.Wcf.Data
{
    [DataContract]
    public class DataEventData
    {
        public DataEventData(DataEventArgs dataEventArgs)
        {
            Name = dataEventArgs.Name;
            // The explicit int cast means only an integer crosses the wire, whatever type the
            // source value has.
            Value = (int)dataEventArgs.Value;
            AcquisitionId = dataEventArgs.AcquisitionId;
        }

        /// <summary>
        /// Name becomes empty, AcquisitionId stays null and Value holds AutoPFrameIndex.
        /// </summary>
        public DataEventData(OperationStartEventArgs operationStartEventArgs)
        {
            Name = "";
            Value = operationStartEventArgs.AutoPFrameIndex;
        }

        [DataMember]
        public string Name { set; get; }

        [DataMember]
        public string AcquisitionId { set; get; }

        [DataMember]
        public int Value { set; get; }

        public DataEventArgs ToDataEventArgs()
        {
            return new DataEventArgs
            {
                Name = Name,
                Value = Value,
                AcquisitionId = AcquisitionId
            };
        }

        public OperationStartEventArgs ToOperationStartEventArgs()
        {
            return new OperationStartEventArgs(Value);
        }
    }
}
