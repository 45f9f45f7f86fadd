using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace SYLELIN.OctEngine.Wcf.Utility
{
    /// <summary>
    /// Contains the abilty to manage status reports and the status fields. Supports aggregation and
    /// writing the output to a text or CSV file.
    /// </summary>
    class StatusLog
    {
        #region Fields

        /// <summary>
        /// Log name, used by StatusManager.GetStatusLog to route submitted reports to this log by
        /// exact string match.
        /// </summary>
        readonly string _name;

        /// <summary>
        /// Report ids in arrival order, oldest at the head. This queue defines the rolling window;
        /// its length is LogLength and it is trimmed to MaximumLogLength in AddStatusReport.
        /// </summary>
        readonly Queue<int> _activeReports = new Queue<int>();

        readonly Collection<StatusField> _statusFields = new Collection<StatusField>();

        /// <summary>
        /// Reports keyed by id. Entries are removed together with their ids from _activeReports, so
        /// both collections hold the same set of reports.
        /// </summary>
        readonly Dictionary<int, StatusReport> _statusReports = new Dictionary<int, StatusReport>();

        /// <summary>
        /// Lines built by AddStatusReport wait here until FlushLog appends them to the file and
        /// empties the buffer.
        /// </summary>
        readonly StringBuilder _textLog = new StringBuilder();

        /// <summary>
        /// When set, the next successful FlushLog deletes an existing file before writing, and then
        /// clears the flag. Later flushes append.
        /// </summary>
        bool _clearLogFile;

        /// <summary>
        /// Resolved lazily by GetDefaultStatusField. It stays null while the log has no fields, so
        /// it is looked up again on each call until a field exists.
        /// </summary>
        StatusField _defaultStatusField;

        string _delimiter = ",";

        string _filePath = "";
        #endregion


        internal StatusLog(string name, int length) {
            _name = name;
            MaximumLogLength = length;
        }

        /// <summary>
        /// Window size. A value of zero or less means each added report is dropped from the window
        /// straight away, though TotalCount still rises.
        /// </summary>
        internal int MaximumLogLength { get; set; }

        /// <summary>
        /// Counts every report ever added since construction. ClearStatusReport does not reset it,
        /// so it can exceed LogLength.
        /// </summary>
        internal int TotalCount { get; set; }

        internal int LogLength { get { return _activeReports.Count; } }

        internal string FilePath { get { return _filePath; } set { _filePath = value; } }

        internal bool ClearLogFile { get { return _clearLogFile; } set { _clearLogFile = value; } }

        internal string Delimiter { get { return _delimiter; } set { _delimiter = value; } }

        internal Collection<StatusField> StatusFields { get { return _statusFields; } }

        internal string Name { get { return _name; } }

        internal Dictionary<int, StatusReport> StatusReports { get { return _statusReports; } }

        /// <summary>
        /// Find and set the default status field to the first default, or the first field if there isn't an explicit default.
        /// </summary>
        void FindDefaultStatusField()
        {
            //  each log should have at least one status field.
            var statusFields = _statusFields.Where(statusField => statusField.IsDefault);
            // A field flagged IsDefault takes precedence over position. If several fields are
            // flagged, the earliest added one wins.
            if (statusFields.Count() > 0)
            {
                _defaultStatusField = statusFields.First();
                return;
            }

            // With no flagged field this is the first added field, or null for a log with no
            // fields.
            _defaultStatusField = _statusFields.FirstOrDefault();

        }

        /// <summary>
        ///     Return the status field for this log corresponding to the specifed name.
        /// </summary>
        /// <param name="statusFieldName">
        ///     Name of the status field to return.
        /// </param>
        /// <returns>
        ///     The status field, or null if the field does not exist.
        /// </returns>
        internal StatusField GetStatusField(string statusFieldName) {
            // Name matching is ordinal and case-sensitive. Null is returned for an unknown name,
            // and callers such as GetAggregateValue dereference the result.
            var statusFields = _statusFields.Where(statusField => statusField.Name == statusFieldName);
            return statusFields.FirstOrDefault();
        }

        /// <summary>
        /// Return the default status field.
        /// </summary>
        /// <returns></returns>
        internal StatusField GetDefaultStatusField() {

            // The null check means a default found once is kept, even if fields added later carry
            // IsDefault.
            if (_defaultStatusField == null)
            {
                FindDefaultStatusField();
            }
            return _defaultStatusField;
        }

        /// <summary>
        ///     Get the history values of the field as a type array.
        /// </summary>
        /// <typeparam name="T">
        ///     Type of the fields being returned.
        /// </typeparam>
        /// <param name="statusFieldName">
        ///     Name of the status field history to return
        /// </param>
        /// <returns>
        ///     The requested history as a typed array.
        /// </returns>
        internal T[] GetFieldHistory<T>(string statusFieldName) {
            // Locks the log itself, like every other method here that touches the reports, so a
            // writer in AddStatusReport cannot change the window mid-copy.
            lock (this) {
                // The array is sized from the dictionary, but it is filled in the queue's order,
                // oldest report first.
                var fieldHistory = new T[_statusReports.Count];
                //  We add elements based on the active reports list.
                //  It is not safe to iterate the dictionary that contains the actual reports.
                //  So we convert the active reports from their id to the actual status report
                //  descriptor

                int count = 0;
                foreach (int id in _activeReports) {
                    StatusReport statusReport = _statusReports[id];
                    // The cast is unboxing. T must match the stored type exactly (double for
                    // numeric fields, string otherwise), or InvalidCastException is thrown; a
                    // missing field yields default(T) only for reference types.
                    fieldHistory[count] = (T)statusReport.GetFieldValue(statusFieldName);
                    count++;
                }
                return fieldHistory;
            }
        }


        #region AggregatedValues

        /// <summary>
        ///     Return the specified aggregation of the status field as a string.
        /// </summary>
        /// <param name="statusFieldName">
        ///     Name of the status field to aggregate.
        /// </param>
        /// <param name="aggregateCode">
        ///     Identifies the aggregation to perform.
        /// </param>
        /// <returns>
        ///     A string representingthe aggregate.
        /// </returns>
        internal string GetAggregateValue(string statusFieldName, AggregateCode aggregateCode) {
            StatusField statusField = GetStatusField(statusFieldName);
            // An unknown field name gives a null field here, which throws NullReferenceException
            // rather than returning an empty string.
            bool isNumeric = statusField.IsNumeric;

            //  First handle the case where the cgregateCode is None (just report the last value) which could be non-numeric
            if (aggregateCode == AggregateCode.None && !isNumeric) {
                object lastValue = GetLastValue(statusFieldName);
                if (lastValue == null) {
                    return "";
                } else {
                    return lastValue.ToString();
                }
            }

            //  then get the appropriate numeric aggregate, and format it for display.
            int decimalPlaces = aggregateCode.GetDecimalPlacesAttribute();
            // A negative count from the aggregate code means it has no fixed precision. The
            // field's DecimalPlaces is used instead, and a negative value there is clamped to 0.
            if (decimalPlaces < 0) {
                decimalPlaces = statusField.DecimalPlaces;
                if (decimalPlaces < 0) {
                    decimalPlaces = 0;
                }
            }
            double aggregateValue = this.GetAggregateNumericValue(statusFieldName, aggregateCode);
            return aggregateValue.ToFormattedString(decimalPlaces);
        }

        /// <summary>
        ///     Return the specified aggregation of the status field as a double.
        /// </summary>
        /// <param name="statusFieldName">
        ///     Name of the status field to aggregate.
        /// </param>
        /// <param name="aggregateCode">
        ///     Identifies the aggregation to perform.
        /// </param>
        /// <returns>
        ///     The requested aggregate as a double,
        /// </returns>
        internal double GetAggregateNumericValue(string statusFieldName, AggregateCode aggregateCode) {

            StatusField statusField = GetStatusField(statusFieldName);
            bool isNumeric = statusField.IsNumeric;


            //Very basic test to screen for nonsensical aggregates.
            switch (aggregateCode) {
                case AggregateCode.Total:
                case AggregateCode.Average:
                case AggregateCode.MaximumValue:
                case AggregateCode.MinimumValue:
                    // These four codes read numeric field statistics, so non-numeric fields are
                    // rejected before the second switch.
                    if (!isNumeric) {
                        throw new ArgumentException("Aggregate code '" +
                                                    aggregateCode +
                                                    "' is not supported for a field that isn't numeric..");
                    }
                    break;
            }

            double returnValue = 0;
            switch (aggregateCode) {

                case AggregateCode.Count:
                    // Lifetime count of added reports, not the number in the current window.
                    return TotalCount;

                case AggregateCode.LastFrequencyPerSecond:
                    List<double> intervalHistoryLastFrequency = GetIntervalHistoryInSeconds();
                    if (intervalHistoryLastFrequency.Count == 0) {
                        return double.NaN;
                    }
                    // Rate from the most recent gap between reports. For example, reports 0.25 s
                    // apart give 4 per second; a zero gap gives Infinity.
                    return 1.0 / (intervalHistoryLastFrequency.Last());
                case AggregateCode.LastValue:
                    object lastValue = GetLastValue(statusFieldName);
                    // NaN marks "no value" for both an empty window and a non-numeric field, so
                    // displays can tell it apart from zero.
                    if (lastValue == null || !isNumeric) {
                        return double.NaN;
                    }
                    return Convert.ToDouble(lastValue, CultureInfo.InvariantCulture);
                case AggregateCode.MeanFrequencyPerSecond:
                    List<double> intervalHistoryMeanFrequency = GetIntervalHistoryInSeconds();
                    if (intervalHistoryMeanFrequency.Count == 0) {
                        return double.NaN;
                    }
                    // Reciprocal of the mean gap, not the mean of reciprocals. For gaps of 0.5 s
                    // and 1.5 s, the mean is 1.0 s, giving 1 per second.
                    return 1.0 / intervalHistoryMeanFrequency.Average();
                case AggregateCode.MeanInterval:
                    List<double> intervalHistoryMeanTime = GetIntervalHistoryInSeconds();
                    if (intervalHistoryMeanTime.Count == 0) {
                        return double.NaN;
                    }
                    return intervalHistoryMeanTime.Average();
                case AggregateCode.MinimumValue:
                    return Convert.ToDouble(statusField.Minimum);
                case AggregateCode.MaximumValue:
                    return Convert.ToDouble(statusField.Maximum);
                case AggregateCode.Total:
                    // Minimum, Maximum and Total come from running statistics kept by the field
                    // itself. They are not recomputed from the current window.
                    return Convert.ToDouble(statusField.Total);
                case AggregateCode.WindowSize:
                    return Convert.ToDouble(_activeReports.Count);
                case AggregateCode.Average:
                    List<double> numericHistory = GetNumericHistory(statusFieldName);
                    if (numericHistory.Count == 0) {
                        return double.NaN;
                    }
                    // Averages only the reports still in the window. A NaN value in any report,
                    // such as an unreported numeric field, makes the result NaN.
                    return numericHistory.Average();

            }
            // Reached only for codes no case handles, including None, which yields 0.
            return returnValue;
        }
        #endregion

        /// <summary>
        ///     Get last value of the status field corresponding to the specified name.
        /// </summary>
        /// <param name="statusFieldName">
        ///     Desired status field name
        /// </param>
        /// <returns>
        ///     Last value of the status field
        /// </returns>
        internal object GetLastValue(string statusFieldName) {

            lock (this) {
                if (_statusReports.Count == 0) {
                    return null;
                }
                // The newest report is the one whose id is at the tail of the active reports
                // queue, because the dictionary does not keep insertion order.
                StatusReport statusReport = _statusReports[_activeReports.Last()];
                return statusReport.GetFieldValue(statusFieldName);
            }

        }

        /// <summary>
        ///     Get the current time stamps of all the status reports.
        /// </summary>
        /// <returns>
        ///     A list of time stamps in chronological order.
        /// </returns>
        List<DateTime> GetTimestamps() {
            List<DateTime> list;
            lock (this) {
                // Sorted by timestamp rather than by id or insertion, so gaps are measured between
                // reports in the order they happened.
                var timestamps = _statusReports.Values.OrderBy(statusReport => statusReport.Timestamp).Select(
                    statusReport => statusReport.Timestamp);
                ;
                list = timestamps.ToList();
            }
            return list;
        }

        /// <summary>
        ///     Get the history of numeric values of the field corresponding to the specified name.
        /// </summary>
        /// <param name="statusFieldName">
        ///     Name of the desired status field
        /// </param>
        /// <returns>
        ///     Chronologically ordered list of double numbers representing the recorded values of the
        ///     corresponding field.
        /// </returns>
        List<double> GetNumericHistory(string statusFieldName) {
            List<double> list;
            lock (this) {
                var lists = _statusReports.Values.OrderBy(statusReport => statusReport.Timestamp).Select(
                    statusReport => (double)statusReport.GetFieldValue(statusFieldName));
                ;
                list = lists.ToList();
            }
            return list;
        }

        /// <summary>
        ///     Get the chronologically ordered list of time interval representing the seconds between
        ///     status reports that have been logged.
        /// </summary>
        /// <returns>
        ///     The chronologically ordered list of time interval in seconds.
        /// </returns>
        internal List<double> GetIntervalHistoryInSeconds() {

            //  generate a list of timestamps in order.
            List<DateTime> timestamps = GetTimestamps();

            //  convert that list of timestamps to a list of time differences in seconds.
            List<double> deltaTime = new List<double>();
            // n timestamps give n-1 intervals. A window of 0 or 1 report gives an empty list,
            // which callers turn into NaN.
            for (int index = 1; index < timestamps.Count; index++) {
                DateTime priorTimestamp = timestamps[index - 1];
                DateTime thisTimestamp = timestamps[index];
                deltaTime.Add(thisTimestamp.Subtract(priorTimestamp).TotalSeconds);
            }

            //  return the list of time differences.
            return deltaTime;
        }


        /// <summary>
        ///     Adds a status report to the log. It must be closed (with the Submit() function) before it is
        ///     added to the log. The report will appear in the log, but won't be aggregated until
        ///     the next time that the Aggregate() function is called.
        /// </summary>
        /// <param name="statusReport">
        ///     STatus report to be added to the log.
        /// </param>
        internal void AddStatusReport(StatusReport statusReport) {
            lock (this) {

                // Only a submitted report can enter the log, so its field set is fixed from this
                // point.
                if (statusReport.IsReportOpen) {
                    throw new ArgumentException("Status report is not closed, so it cannot be added to the status log.");
                }

                //  Make sure this status report is not already present.
                if (_statusReports.ContainsKey(statusReport.ReportId)) {
                    // Adding the same instance twice is tolerated. A different report reusing an
                    // id is rejected.
                    if (_statusReports[statusReport.ReportId] != statusReport) {
                        throw new ArgumentException("Status report has a duplicate and invalid report id.");
                    }
                } else {
                    _statusReports.Add(statusReport.ReportId, statusReport);
                }

                //  Add the status report descriptor's id to the queue of active reports.
                if (!_activeReports.Contains(statusReport.ReportId)) {
                    _activeReports.Enqueue(statusReport.ReportId);
                }

                //  Remove the oldest activeReports that are older than the specified report window size.
                while (_activeReports.Count > MaximumLogLength && _activeReports.Count > 0) {
                    int oldestReportId = _activeReports.Dequeue();
                    _statusReports.Remove(oldestReportId);
                }

                //  Increment the count for these reports.
                TotalCount ++;

                //  If this log has a text file associated with it, write out the value.
                if (_filePath.Length > 0) {
                    string currentLine = statusReport.Milliseconds +
                                         _delimiter +
                                         statusReport.Timestamp.ToString(CultureInfo.InvariantCulture) +
                                         _delimiter +
                                         statusReport.ThreadId.ToString(CultureInfo.InvariantCulture);

                    foreach (StatusField statusField in _statusFields)
                    {
                        // Numeric values are written with zero decimal places. Values are not
                        // quoted or escaped, so a delimiter inside a string value shifts the
                        // columns.
                        currentLine += _delimiter + statusReport.GetFormattedFieldValue(statusField.Name);
                    }

                    _textLog.AppendLine(currentLine);

                }

            }
        }


        /// <summary>
        ///     Add a status field to the log, to be automatically incremented when new status reports are added.
        /// </summary>
        /// <param name="statusField">
        ///     Status field to be added.
        /// </param>
        internal void AddStatusField(StatusField statusField) {
            lock (this) {
                // Reports closed before this call will not carry the new field. Close fills in
                // defaults only for fields that exist at that moment.
                _statusFields.Add(statusField);
            }
        }

        /// <summary>
        ///     Reset all of the statisitcs.
        /// </summary>
        internal void ClearStatusReport() {
            // Clears the window and the field statistics, but not TotalCount or any buffered text
            // lines.
            lock (this) {
                _statusReports.Clear();
                _activeReports.Clear();
                foreach (StatusField statusField in _statusFields)
                {
                    statusField.Reset();
                }
            }
        }

        /// <summary>
        ///     Generate a space or comma delimited text file from this status log.
        /// </summary>
        internal void FlushLog() {
            lock (this) {

                if (_textLog.Length == 0) {
                    return;
                }

                //  If we aren't logging to a text file, discard the output
                if (_filePath.Length == 0) {
                    // With no file configured, the buffered text is discarded, so memory does not
                    // grow.
                    _textLog.Remove(0, _textLog.Length);
                    return;
                }

                try {

                    // A delete happens only on the first successful flush after ClearLogFile is
                    // set, because the flag is cleared after the write.
                    if (File.Exists(_filePath) && _clearLogFile) {
                        File.Delete(_filePath);
                    }

                    // A header is written only when a new file is being created. An existing file
                    // keeps its original header even if fields have changed since.
                    if (!File.Exists(_filePath)) {
                        //  Generate the header line
                        string headerLine = "ms" + _delimiter + "time" + _delimiter + "thread";
                        foreach (StatusField statusField in _statusFields)
                        {
                            headerLine += _delimiter + statusField.Name;
                        }
                        _textLog.Insert(0, headerLine + "\r\n");
                    }

                    // The buffer is cleared only after the append succeeds. On failure the text
                    // stays buffered and is retried on the next flush.
                    File.AppendAllText(_filePath, _textLog.ToString());
                    _textLog.Remove(0, _textLog.Length);
                    _clearLogFile = false;
                } catch (Exception exception) {
                    // File errors are reported and swallowed, so the background loop keeps
                    // running.
                    ApplicationStatus.ReportException(exception, "Unable to flush status log.");
                }
            }
        }
    }
}
