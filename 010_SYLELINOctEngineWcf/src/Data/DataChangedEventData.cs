/*
 * Generic wire form of a value-change notification: the constructor keeps the new and old values
 * of a DataChangedEventArgs<T>, and ToDataChangedEventArgs rebuilds one.
 */
using System.Runtime.Serialization;
using SYLELIN.OctEngine.Core;


namespace SYLELIN.OctEngine.Wcf.Data
{
    [DataContract]
    public class DataChangedEventData<T>
    {
        public DataChangedEventData(DataChangedEventArgs<T> dataChangeEventArgs)
        {
            NewValue = dataChangeEventArgs.NewValue;
            OldValue = dataChangeEventArgs.OldValue;
        }

        [DataMember]
        public T NewValue { set; get; }

        [DataMember]
        public T OldValue { set; get; }

        public DataChangedEventArgs<T> ToDataChangedEventArgs()
        {
            // The core constructor takes the old value first, so the argument order here is the
            // reverse of the property order.
            return new DataChangedEventArgs<T>(OldValue, NewValue);
        }
    }
}
