using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;

namespace SYLELIN.OctEngine.Wcf.Utility
{
    /// <summary>
    ///     A status report contains the status of one iteration of the target loop, including a time stamp.
    /// </summary>
    public class StatusReport
    {
        /// <summary>
        /// Number of milliseconds since the start of this process when this status report was added to the log.
        /// </summary>
        public long Milliseconds { get; set; }

        /// <summary>
        ///     Unique ID issued by the status manager, incremented for each the added report.
        /// </summary>
        public int ReportId { get; set; }

        /// <summary>
        ///     Timestamp capturing when the activity occured.
        /// </summary>
        public DateTime Timestamp { get; set; }

        /// <summary>
        /// Thread ID that issued this status report
        /// </summary>
        public int ThreadId { get; set; }

        /// <summary>
        /// Flag indicating whether this status report is open for further modification.
        /// </summary>
        public bool IsReportOpen { get; set; }

        /// <summary>
        /// The name of the log that this report is associated with.
        /// </summary>
        public string LogName { get; set; }

        /// <summary>
        ///     Contains the field values.
        /// </summary>
        Dictionary<string, object> _fieldValues = new Dictionary<string, object>();


        internal StatusReport(string statusLogName, int reportId, DateTime timeStamp) {
            Timestamp = timeStamp;
            ReportId = reportId;
            LogName = statusLogName;
            // Reading Instance here creates the manager, and starts its worker, if this is the
            // first report.
            Milliseconds = StatusManager.Instance.LifetimeStopwatch.ElapsedMilliseconds;
            ThreadId = Thread.CurrentThread.ManagedThreadId;
            IsReportOpen = true;
        }

        /// <summary>
        /// Uses local time. Intervals computed across a clock change can come out negative or too
        /// long.
        /// </summary>
        internal StatusReport(string statusLogName, int reportId) : this(statusLogName, reportId, DateTime.Now) {
        }

        /// <summary>
        ///     Add a double value to the status record.
        ///     
        ///     This status report iwll not be added to the log until it is "Submitted"
        /// </summary>
        /// <param name="fieldName">
        ///     Name of the field
        /// </param>
        /// <param name="value">
        ///     Value of the report.
        /// </param>
        public void Report(string fieldName, double value) {
            ReportNumericField(fieldName, value);
        }

        /// <summary>
        ///     Add an integer value to the status record.
        ///     
        ///     This status report iwll not be added to the log until it is "Submitted"
        /// </summary>
        /// <param name="fieldName">
        ///     Name of the field
        /// </param>
        /// <param name="value">
        ///     Value of the report.
        /// </param>
        public void Report(string fieldName, int value) {
            ReportNumericField(fieldName, Convert.ToDouble(value));
        }

        /// <summary>
        /// Report a long to the status report.
        /// </summary>
        /// <param name="fieldName"></param>
        /// <param name="value"></param>
        public void Report(string fieldName, long value)
        {
            ReportNumericField(fieldName, Convert.ToDouble(value));
        }

        /// <summary>
        ///     Add a string value to the status record.
        ///     
        ///     This status report iwll not be added to the log until it is "Submitted"
        /// </summary>
        /// <param name="fieldName">
        ///     Name of the field
        /// </param>
        /// <param name="value">
        ///     Value of the report.
        /// </param>
        public void Report(string fieldName, string value) {

            lock (this) {
                if (!IsReportOpen) {
                    throw new InvalidOperationException("This status report has already been closed once.");
                }

                // A later Report call for the same field replaces the earlier value, and it may
                // change the value's type.
                if (_fieldValues.ContainsKey(fieldName)) {
                    _fieldValues[fieldName] = value;
                } else {
                    _fieldValues.Add(fieldName, value);
                }
            }
        }

        /// <summary>
        ///     Add a value to the status record.
        ///     
        ///     This status report iwll not be added to the log until it is "Submitted"
        /// </summary>
        /// <param name="fieldName">
        ///     Name of the field
        /// </param>
        /// <param name="value">
        ///     Value of the report.
        /// </param>
        void ReportNumericField(string fieldName, double value) {
            lock (this) {
                if (!IsReportOpen) {
                    throw new InvalidOperationException("This status report has already been closed.");
                }
                if (_fieldValues.ContainsKey(fieldName)) {
                    _fieldValues[fieldName] = value;
                } else {
                    _fieldValues.Add(fieldName, value);
                }
            }
        }

        /// <summary>
        /// Return a field's value. The value may be of any type.
        /// </summary>
        /// <param name="fieldName"></param>
        /// <returns></returns>
        public object GetFieldValue(string fieldName)
        {
            lock (this)
            {
                if (!_fieldValues.ContainsKey(fieldName))
                {
                    return null;
                }
                return _fieldValues[fieldName];
            }
        }




        /// <summary>
        /// Return a field's value as a string. If the value is numeric, zero decimal places are 
        /// used in the formatting.
        /// </summary>
        /// <param name="fieldName"></param>
        /// <returns></returns>
        public string GetFormattedFieldValue(string fieldName)
        {
            return GetFormattedFieldValue(fieldName, 0);
        }

        /// <summary>
        /// Return a field's value as a string. If the value is numeric, the noted number of
        /// decimal places are used for the formatting.
        /// </summary>
        /// <param name="fieldName"></param>
        /// <param name="decimalPlaces"></param>
        /// <returns></returns>
        public string GetFormattedFieldValue(string fieldName,int decimalPlaces)
        {

            object value = GetFieldValue(fieldName);

            if (value == null)
            {
                return "";
            }

            // Only double values are formatted numerically. Other types use ToString with the
            // current culture.
            if (value is Double)
            {
                double doubleValue = (double) value;
                return doubleValue.ToFormattedString(decimalPlaces);
            }

            return value.ToString();
        }

        /// <summary>
        ///     Submit a status report by closing it. After calling this command, no more fields can be
        ///     added. The information in the status log is not available until it is committed to the
        ///     log, which may be immediate.
        /// </summary>
        public void Submit() {
            lock (this) {

                if (!IsReportOpen) {
                    throw new InvalidOperationException("This status report has already been closed once.");
                }


                // The report is marked closed before queueing, so Report calls fail from here on,
                // even if the manager drops the report.
                IsReportOpen = false;
                StatusManager.Instance.SubmitStatusReport(this);
            }
        }



        /// <summary>
        ///     Prepare to add a new (previously closed) report to the the log. Called from the status log
        ///     commits the latest aggregations of the status fields.
        /// </summary>
        /// <param name="statusLog">
        ///     Status log that this report is being submitted to.
        /// </param>
        internal void Close(StatusLog statusLog) {
            lock (this) {
                foreach (StatusField statusField in statusLog.StatusFields) {
                    //  The status field was reported, so add that value to the status report.
                    //  If it is not reported the default value will be filled in instead.
                    if (!_fieldValues.ContainsKey(statusField.Name)) {
                        if (statusField.IsNumeric) {
                            if (statusField.DefaultValue == null) {
                                //  Use not a number to identify that the field was mistakeably not ported
                                _fieldValues[statusField.Name] = double.NaN;
                            }
                            else {
                                _fieldValues[statusField.Name] = Convert.ToDouble(statusField.DefaultValue,CultureInfo.InvariantCulture);
                            }
                        }
                        else {
                            // A text field with no default gets NaN, not a string.
                            // GetFieldHistory<string> on such a field then throws on the cast.
                            if (statusField.DefaultValue == null)
                            {
                                //  Use not a number to identify that the field was mistakeably not ported
                                _fieldValues[statusField.Name] = double.NaN;
                            }
                            else
                            {
                                _fieldValues[statusField.Name] = statusField.DefaultValue.ToString();
                            }

                        }
                    }
                }

                //  add this status report to the log so that it contributes to the aggregation.
                statusLog.AddStatusReport(this);

                // Update the aggregated status reports, so that the appliccation can read their values after this
                // report has been added.
                foreach (StatusField statusField in statusLog.StatusFields) {
                    if (statusField.IsNumeric) {
                        // The unboxing cast requires the stored value to be a double. A string
                        // reported into a numeric field throws here, after the report has already
                        // been logged.
                        statusField.ReportStatusValue<double>((double)_fieldValues[statusField.Name]);
                    }
                }
            }
        }

        public static bool IsStatusLoggingEnabled { get { return StatusManager.Instance.IsStatusLoggingEnabled; } }
    }
}
