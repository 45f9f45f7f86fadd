/*
 * Wraps a service-side StatusReportRowData as a WPF DependencyObject that exposes its timestamp,
 * thread and report ids, and field values for binding. The constructor sets the scalar properties
 * through their wrappers. It then copies the field values into a collection this object owns,
 * which becomes the FieldValues property value.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;

using SYLELIN.OctEngine.Wcf.Utility.Service;


namespace SYLELIN.OctEngine.Wcf.Utility
{
    public class StatusReportRow : DependencyObject
    {
        public static readonly DependencyProperty TimestampProperty = DependencyProperty.Register("Timestamp", typeof (DateTime), typeof(StatusReportRow));
        public static readonly DependencyProperty ThreadIdProperty = DependencyProperty.Register("ThreadId", typeof(int), typeof(StatusReportRow), new PropertyMetadata(default(int)));
        public static readonly DependencyProperty ReportIdProperty = DependencyProperty.Register("ReportId", typeof(int), typeof(StatusReportRow), new PropertyMetadata(default(int)));
        public static readonly DependencyProperty FieldValuesProperty = DependencyProperty.Register("FieldValues", typeof(Collection<string>), typeof(StatusReportRow));

        /// <summary>
        /// Filled once in the constructor. Because Collection&lt;T&gt; raises no change
        /// notifications, later edits to it do not refresh bindings.
        /// </summary>
        private readonly Collection<string> _fieldValues = new Collection<string>();


        public StatusReportRow(StatusReportRowData statusReportRowData)
        {
            Timestamp = statusReportRowData.Timestamp;
            ThreadId = statusReportRowData.ThreadId;
            ReportId = statusReportRowData.ReportId;

            // A null FieldValues on the data throws here. An empty one leaves an empty collection
            // rather than null.
            foreach (string fieldValue in statusReportRowData.FieldValues) _fieldValues.Add(fieldValue);

            SetValue(FieldValuesProperty, _fieldValues);
        }


        public DateTime Timestamp
        {
            get { return (DateTime)GetValue(TimestampProperty); }
            set { SetValue(TimestampProperty, value); }
        }

        public int ThreadId
        {
            get { return (int)GetValue(ThreadIdProperty); }
            set { SetValue(ThreadIdProperty, value); }
        }

        public int ReportId
        {
            get { return (int)GetValue(ReportIdProperty); }
            set { SetValue(ReportIdProperty, value); }
        }

        /// <summary>
        /// Has no setter, so after construction the collection can only be replaced through
        /// SetValue on FieldValuesProperty.
        /// </summary>
        public Collection<string> FieldValues
        {
            get { return (Collection<string>)GetValue(FieldValuesProperty); }
        }
    }

}
