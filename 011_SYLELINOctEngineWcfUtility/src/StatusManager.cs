/*
 * Keeps one shared set of status logs and displays for the process and moves status reports from
 * the threads that submit them into those logs. LoadConfiguration builds logs, fields and displays
 * from a configuration file and turns logging on, so it must run before reports are submitted;
 * until then SubmitStatusReport drops them. Callers get numbered reports from OpenStatusReport,
 * and each Submit puts the report on a locked queue. A background worker then loops about every
 * 200 ms: it drains the queue, closes each report against the log named in it, and flushes every
 * log to its file.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading;
using SYLELIN.OctEngine.Wcf.Utility.Configuration;

namespace SYLELIN.OctEngine.Wcf.Utility
{
    /// <summary>
    ///     StatusManager is the singleton that maintains the list of status logs created by the application.
    ///     It also uses a background worker to process and aggregate status reports.
    /// </summary>
    sealed class StatusManager : IDisposable
    {

        #region Fields

        /// <summary>
        /// Minimum time between passes of the worker loop. The wait is made of 10 ms sleeps, so a
        /// pass can start up to about 10 ms late, plus the time the previous pass took.
        /// </summary>
        const int ProcessStatusReportIntervalMilliseconds = 200;


        /// <summary>
        /// Volatile, so a thread that sees a non-null value in Instance also sees the instance
        /// fully built.
        /// </summary>
        static volatile StatusManager _singletonInstance;

        BackgroundWorker _backgroundWorker;

        /// <summary>
        /// Loop condition for the worker thread. The completion handler also checks it before it
        /// restarts the worker after an error.
        /// </summary>
        volatile bool _isBackgroundThreadExecuting;

        /// <summary>
        /// Next id handed out by OpenStatusReport, starting at 0. StatusLog uses the id as a
        /// dictionary key, and it throws if a different report arrives with an id it already holds.
        /// </summary>
        int _lastStatusReportId;

        /// <summary>
        /// Stays false until LoadConfiguration finds a "statusLog" section. While it is false,
        /// SubmitStatusReport discards every report.
        /// </summary>
        bool _enableStatusLogging;

        /// <summary>
        /// Static lock used only to create the singleton.
        /// </summary>
        static object _syncRoot = new object();

        /// <summary>
        /// Separate lock for the id counter, so opening a report never waits on the queue or log
        /// locks.
        /// </summary>
        object _lastStatusReportIdSyncronize = new object();

        /// <summary>
        ///     Contains the status logs created by this application.
        /// </summary>
        List<StatusLog> _statusLogs = new List<StatusLog>();

        /// <summary>
        ///     Contains the status logs that we'd like to request updates for.
        /// </summary>
        List<StatusDisplay> _statusDisplays = new List<StatusDisplay>();

        /// <summary>
        ///      The external threads submit status reports for later processing by the overall
        ///     status manager.
        /// </summary>
        Queue<StatusReport> _submittedStatusReports = new Queue<StatusReport>();

        /// <summary>
        /// Restarted on every loop pass to time the wait before the next pass.
        /// </summary>
        Stopwatch _refreshIntervalStopwatch = new Stopwatch();

        /// <summary>
        /// Started once, together with the worker. StatusReport reads it to fill in Milliseconds,
        /// the time since the manager was created.
        /// </summary>
        Stopwatch _lifetimeStopwatch = new Stopwatch();

        #endregion

        /// <summary>
        /// Private, so the only way to create one is through Instance. The first read of Instance
        /// therefore also starts the background thread.
        /// </summary>
        private StatusManager() {
            StartProcessingStatusReports();
        }

        /// <summary>
        /// Return a log object for use by the native status reporting code
        /// </summary>
        /// <param name="logName">
        /// Name of the log under investigation
        /// </param>
        /// <returns>
        /// A status log object of the specified name
        /// </returns>
        internal StatusLog GetStatusLog(string logName)
        {
            // Compares names exactly and returns the first match, or null if none. Callers handle
            // null differently: configuration loading throws, while report processing silently
            // drops the report.
            var statusLogs = _statusLogs.Where(statusLog => statusLog.Name == logName);
            return statusLogs.FirstOrDefault();
        }



        #region XMLConfiguration


        /// <summary>
        ///     Load status logging configuration from a configuration file.
        /// </summary>
        /// <param name="configurationPath"></param>
        public void LoadConfiguration(string configurationPath) {
            // Opens the given file through a file map, so sections are read from that path and not
            // from the application's own config.
            var configFileMap = new ConfigurationFileMap(configurationPath);

            var applicationConfiguration = ConfigurationManager.OpenMappedMachineConfiguration(configFileMap);

            // The as cast gives null when the section is missing or of another type. In that case
            // no logs are created here and logging stays disabled.
            var statusLogConfiguration = applicationConfiguration.GetSection("statusLog") as StatusLogConfigurationSection;
            
            if (statusLogConfiguration != null) {
                // Locked because FlushLogs enumerates this list on the worker thread, and adding
                // to it during that loop would break the enumeration.
                lock (_statusLogs) {
                    foreach (StatusLogConfigurationElement statusLog in statusLogConfiguration.StatusLogs) {
                        // LogLength becomes the log's MaximumLogLength, the number of recent
                        // reports kept for history and aggregates.
                        var log = new StatusLog(statusLog.Name, statusLog.LogLength);
                        log.FilePath = statusLog.FilePath;
                        log.Delimiter = statusLog.Delimiter;
                        log.ClearLogFile = statusLog.ClearLogFile;
                        _statusLogs.Add(log);
                    }
                }
                _enableStatusLogging = statusLogConfiguration.IsEnabled;
            }

            //  The status log fields are stored in their own configuration section,
            //  because they may vary from machine to machine.
            var statusLogFieldConfiguration =
                applicationConfiguration.GetSection("statusLogField") as StatusLogFieldConfigurationSection;
            {
                // Each configured field name holds both a log and a field: the part before the
                // first dot names the log, and the rest names the field.
                if (statusLogFieldConfiguration != null) {
                    foreach (StatusLogFieldConfigurationElement statusLogField in
                        statusLogFieldConfiguration.StatusLogFields) {
                        string logName = statusLogField.Name.LeftOfFirst(".");
                        string fieldName = statusLogField.Name.RightOfFirst(".");
                        StatusLog statusLog = GetStatusLog(logName);
                        if (statusLog == null) {
                            // Aborts the whole load. Logs and fields added before this point stay
                            // registered.
                            throw new ConfigurationErrorsException("Log field '" +
                                                                   statusLogField.Name +
                                                                   "' in configuraiton file '" +
                                                                   configurationPath +
                                                                   "' references an unknown log file named '" +
                                                                   logName + "'");
                        }
                        // Null means no default, which selects the constructor without a default
                        // value below.
                        object defaultValue = null;
                        // An empty default string counts as "no default".
                        if (statusLogField.DefaultValue.Length > 0 ) {
                            //  Make sure the default value is the correct type
                            if (statusLogField.IsNumeric) {
                                // Parsed with the invariant culture, so "1.5" reads the same on
                                // any machine locale. Text that is not a number throws
                                // FormatException here.
                                defaultValue = Convert.ToDouble(statusLogField.DefaultValue,CultureInfo.InvariantCulture);
                            }
                            else {
                                defaultValue = statusLogField.DefaultValue;
                            }
                            
                        }
                        
                        // With no default, StatusReport.Close fills NaN into any field a report
                        // left unset.
                        StatusField logField = defaultValue==null   
                                                   ? new StatusField(statusLog,
                                                                     fieldName,
                                                                     statusLogField.Heading,
                                                                     statusLogField.Units,
                                                                     statusLogField.IsNumeric,

                                                                     statusLogField.IsDefault)
                                                   : new StatusField(statusLog,
                                                                     fieldName,
                                                                     statusLogField.Heading,
                                                                     statusLogField.Units,
                                                                     statusLogField.IsNumeric,

                                                                     statusLogField.IsDefault,
                                                                    defaultValue);
                        // The field is added to the log named in the prefix, not to the most
                        // recently created log.
                        statusLog.AddStatusField(logField);
                    }
                }
                //  The status displays are stored in their own configuration section.
                var statusDisplayConfiguration =
                    applicationConfiguration.GetSection("statusDisplay") as StatusDisplayConfigurationSection;
                if (statusDisplayConfiguration != null) {
                    foreach (StatusDisplayConfigurationElement statusDisplay in
                        statusDisplayConfiguration.StatusDisplays) {

                        //  figure out the log name.
                        string logName = statusDisplay.LogName;
                        // When a display names no log, a private log named after the display is
                        // built for it. That log keeps 10 reports, has no file path, and has one
                        // field with the display's name.
                        if (logName.Length == 0) {
                            //  if the logName wasn't specifed, automatically create a 
                            //  log name associated with the status display's name.
                            StatusLog newLog;
                            lock (_statusLogs) {
                                logName = statusDisplay.Name;
                                // No FilePath is set, so this log's text output is discarded on
                                // flush instead of written.
                                newLog = new StatusLog(logName,10);
                                _statusLogs.Add(newLog);
                            }

                            //  And create a status field that matches the specifications in the
                            //  status display element, because it wasn't previously there.
                            object  defaultValue = "";
                            // Missing values become NaN for numeric fields and "" for text fields.
                            if (statusDisplay.IsNumeric) {
                                defaultValue = double.NaN;
                            }
                            StatusField newStatusField = new StatusField(newLog,
                                                 statusDisplay.Name,
                                                 statusDisplay.Heading,
                                                 statusDisplay.Units,
                                                 statusDisplay.IsNumeric,
                                                 false,
                                                 defaultValue );
                            // This is the log's only field and it is not marked default.
                            // GetDefaultStatusField still finds it, because it falls back to the
                            // first field.
                            newLog.AddStatusField(newStatusField);

                        }

                        //  Figure out the log.
                        StatusLog statusLog = GetStatusLog(logName);
                        // Reached when a display names a log that neither the statusLog section
                        // nor an earlier auto-created log defined.
                        if (statusLog == null) {
                            throw new ConfigurationErrorsException("Log Display '" +
                                                                   statusDisplay.Name +
                                                                    "' in configuraiton file '" +
                                                                    configurationPath +
                                                                    "' references an unknown log file named '" +
                                                                   logName + "'");

                        }

                        //  Figure out the log field.
                        StatusField statusField = statusLog.GetDefaultStatusField();
                        // An empty LogField keeps the default field: the first field marked
                        // IsDefault, otherwise the first field, or null if the log has none.
                        string fieldName = statusDisplay.LogField;
                        if (fieldName.Length > 0) {
                            statusField = statusLog.GetStatusField(fieldName);
                        }
                        // Null here means either that the named field does not exist or that the
                        // log has no fields at all.
                        if (statusField == null) {
                            throw new ConfigurationErrorsException("Log Display '" +
                                                                   statusDisplay.Name +
                                                                   "' in configuraiton file '" +
                                                                   configurationPath +
                                                                   "' references an unknown log field named '" +
                                                                   fieldName + "'");
                        }

                        //  Figure out the aggregruate code;
                        string aggregate = statusDisplay.Aggregate;
                        AggregateCode aggregateCode = Helpers.StringToAggregateCode(aggregate);
                        // Rejects numeric-only aggregates on text fields at load time. Without
                        // this check the error would appear only on the first read, when
                        // GetAggregateNumericValue throws ArgumentException.
                        if (aggregateCode.IsRequireNumeric() && (!statusField.IsNumeric)) {
                            throw new ConfigurationErrorsException("Log Display '" +
                                                                   statusDisplay.Name +
                                                                   "' in configuraiton file '" +
                                                                   configurationPath +
                                                                   "' uses an aggregateCode '" +
                                                                   aggregateCode +
                                                                   "' which requires a numeric field type, but the field is not numeric.");
                        }

                        //  Create the status display.
                        var logDisplay = new StatusDisplay(statusLog,
                                                           statusField,
                                                           statusDisplay.Name,
                                                           statusDisplay.Group,
                                                           statusDisplay.Heading,
                                                           statusDisplay.Description,
                                                           aggregateCode,
                                                           statusDisplay.Units);
                        // Displays are only added during loading; GetStatusDisplays and
                        // GetStatusDisplay search this list.
                        _statusDisplays.Add(logDisplay);

                    }
                }
            }
        }


        /// <summary>
        /// Compares group names exactly and returns a new list, so callers can change the result
        /// without affecting _statusDisplays.
        /// </summary>
        internal List<StatusDisplay> GetStatusDisplays(string groupName)
        {
            var statusDisplays = _statusDisplays.Where(statusDisplay => statusDisplay.Group == groupName);
            return statusDisplays.ToList();
        }

        /// <summary>
        /// Returns the first display with this exact name, or null.
        /// </summary>
        public StatusDisplay GetStatusDisplay(string displayName)
        {
            var statusDisplays = _statusDisplays.Where(statusDisplay => statusDisplay.Name == displayName);
            return statusDisplays.FirstOrDefault();
        }


        #endregion

        /// <summary>
        ///     Return the status manager singleton.
        /// </summary>
        public static StatusManager Instance {
            get {
                // Double-checked locking with volatile 
                if (_singletonInstance == null) {
                    // A second thread that waited here finds the instance already set by the
                    // first, so only one manager is created.
                    lock (_syncRoot) {
                        if (_singletonInstance == null) {
                            _singletonInstance = new StatusManager();
                        }
                    }
                }

                return _singletonInstance;
            }
        }

        /// <summary>
        ///     Return a list of all of the currently known status display groups.
        /// </summary>
        /// <returns>
        ///     THe list of group names.
        /// </returns>
        internal List<string> GetGroups() {
            // Lists each group name once, however many displays share it.
            var statusLogList = _statusDisplays.Select(statusDisplay => statusDisplay.Group).Distinct();
            return statusLogList.ToList();
        }

        /// <summary>
        /// Called from StatusReport.Submit on any thread. The report is already marked closed, so a
        /// discarded report cannot be reported into again.
        /// </summary>
        internal void SubmitStatusReport(StatusReport statusReport) {
            if (!_enableStatusLogging) {
                return ;
            }
            // Locked because the worker thread dequeues from this queue at the same time.
            lock (_submittedStatusReports) {
                _submittedStatusReports.Enqueue(statusReport);
            }
        }

        /// <summary>
        /// Convert the status reports submitted by external threads into aggregated
        /// status reports.
        /// </summary>
        internal void ProcessSubmittedStatusReports()
        {

            // Takes the lock once per report rather than for the whole drain, so submitting
            // threads wait only for a single dequeue.
            while (_submittedStatusReports.Count > 0)
            {
                StatusReport statusReport;
                lock (_submittedStatusReports) {
                    statusReport = _submittedStatusReports.Dequeue();
                }

                if (statusReport != null)
                {

                    // The report's LogName chooses the log. A report for an unknown log is dropped
                    // without error.
                    StatusLog statusLog = GetStatusLog(statusReport.LogName);
                    if (statusLog != null)
                    {
                        // Close fills unset fields with their defaults, adds the report to the log
                        // (which buffers a text line if the log has a file), and then updates the
                        // numeric field aggregates.
                        statusReport.Close(statusLog);
                    }
                }
            }
        }

        internal Stopwatch LifetimeStopwatch { get { return _lifetimeStopwatch; } }

        void StartProcessingStatusReports() {
            // Returns early if the worker already exists, so a second call cannot start a second
            // worker.
            if (_backgroundWorker != null) {
                return;
            }
            _refreshIntervalStopwatch.Start();
            _lifetimeStopwatch.Start();
            _backgroundWorker = new BackgroundWorker();
            _backgroundWorker.DoWork +=
                BackgroundWorkerDoWork;
            _backgroundWorker.RunWorkerCompleted +=
                _backgroundWorker_RunWorkerCompleted;
            // Set before RunWorkerAsync so the loop condition is already true when DoWork first
            // checks it.
            _isBackgroundThreadExecuting = true;
            _backgroundWorker.RunWorkerAsync();
        }

        void FlushLogs() {
            // Holds the list lock for the whole flush, so configuration loading cannot add a log
            // mid-loop. Each FlushLog also takes its own log's lock.
            lock (_statusLogs) {
                foreach (StatusLog statusLog in _statusLogs) {
                    statusLog.FlushLog();
                }
            }
        }

        void BackgroundWorkerDoWork(object sender, DoWorkEventArgs e) {
            while (_isBackgroundThreadExecuting) {
                // Reports are processed before flushing, so lines buffered by AddStatusReport
                // reach the file in the same pass.
                ProcessSubmittedStatusReports();
                FlushLogs();

                _refreshIntervalStopwatch.Restart();
                // Polls the stopwatch with short sleeps instead of one long sleep, so each wait
                // lasts roughly the interval no matter how long the pass took.
                while (_refreshIntervalStopwatch.ElapsedMilliseconds < ProcessStatusReportIntervalMilliseconds) {
                    Thread.Sleep(10);
                }
            }
        }

        void _backgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e) {
            // Runs only when DoWork threw, for example when Close failed on a report. The failed
            // report was already dequeued, so the restarted worker does not retry it.
            if (e.Error != null) {
                Trace.TraceError("Status report processing failed: " + e.Error);
                if (_isBackgroundThreadExecuting) {
                    _backgroundWorker.RunWorkerAsync();
                }
            }
        }

        /// <summary>
        ///     Returns a new status report. The cycle is
        /// 
        ///     StatusReport myReport = OpenStatusReport('FrameTimeInterval');
        ///     myReport.Report ("fieldname", value);
        ///     myReport.Submit();
        /// </summary>
        /// <param name="logName">
        ///     Identifies the log where the report will be
        ///     added once it has been submutted and closed.
        /// </param>
        /// <returns>
        ///     An open status report. 
        /// </returns>
        public StatusReport OpenStatusReport(string logName) {

            // The counter is read and post-incremented under the lock, so concurrent callers get
            // distinct ids: the first report is 0 and the next is 1.
            lock(_lastStatusReportIdSyncronize) {
                var report =new StatusReport(logName, _lastStatusReportId++);
                return report;
            }
        }

        /// <summary>
        /// Return a flag indicating whether status logging has been enabled or not. 
        /// </summary>
        public bool IsStatusLoggingEnabled { get { return _enableStatusLogging; } }

        /// <summary>
        ///     Clean up when we exit.
        /// </summary>
        public void Dispose() {
            // Releases the worker component that the constructor created.
            _backgroundWorker.Dispose();
        }
    }
}
