/*
 * One row of a status log as sent to clients: the report's timestamp, thread and report id copied
 * from a StatusReport, plus formatted field values. StatusService appends the values in the log's
 * field order so they line up with LogLayoutData.
 */
using System;
using System.Collections.ObjectModel;

namespace SYLELIN.OctEngine.Wcf.Utility.Service
{
    public class StatusReportRowData
    {
        private readonly Collection<string> _fieldValues = new Collection<string>();

        /// <summary>
        /// Only the identifying values are copied here; FieldValues starts empty and is filled by
        /// the caller.
        /// </summary>
        internal StatusReportRowData(StatusReport statusReport)
        {
            Timestamp = statusReport.Timestamp;
            ThreadId = statusReport.ThreadId;
            ReportId = statusReport.ReportId;
        }

        public DateTime Timestamp { get; set; }

        public int ThreadId { get; set; }

        public int ReportId { get; set; }

        public Collection<string> FieldValues { get { return _fieldValues; } }
    }
}
