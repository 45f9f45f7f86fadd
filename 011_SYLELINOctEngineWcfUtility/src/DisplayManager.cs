/*
 * Keeps one shared set of bindable display objects (service displays, status aggregates and log
 * row collections) and refreshes them from a background loop that pauses 750 ms between cycles.
 * Callers obtain objects through the Start…Monitor methods, which count their users so that
 * several views share one cached instance, and release them through the matching Stop… methods.
 * Each cycle fetches fresh data from StatusService on the worker thread and posts only the
 * property and collection changes to the GUI thread, through the SynchronizationContext captured
 * by RegisterWpfDispatcher. That registration must come before anything is monitored, or every
 * refresh throws and is only written to the console.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using SYLELIN.OctEngine.Wcf.Utility.Service;
using SYLELIN.OctEngine.Wcf.Utility.UI;

namespace SYLELIN.OctEngine.Wcf.Utility
{
    /// <summary>
    /// A Singleton Class used to store data and update dependency objects that data is bound to through the DisplayManager class.
    /// </summary>
    public sealed class DisplayManager : IDisposable
    {
        /// <summary>
        /// Volatile so that the unlocked null check in Instance sees an instance that another
        /// thread has fully constructed and published.
        /// </summary>
        private static volatile DisplayManager _singletonInstance;
        private static Object _syncRoot = new Object();
        private const int _refreshIntervalMilliseconds = 750;

        /// <summary>
        /// A Singleton constructor that is private to enforce Singleton creation.
        /// </summary>
        private DisplayManager()
        {
            // Constructing the singleton starts the refresh loop at once, so the first read of
            // Instance also begins polling.
            StartDisplayUpdates();
        }

        /// <summary>
        /// Gets the static singleton instance of the DisplayManager.
        /// </summary>
        public static DisplayManager Instance
        {
            get
            {
                // The first check skips the lock once the instance exists. The second check,
                // inside the lock, stops two threads that both saw null from each building an
                // instance and each starting its own refresh loop.
                if (_singletonInstance == null)
                {
                    lock (_syncRoot)
                    {
                        if (_singletonInstance == null)
                        {
                            _singletonInstance = new DisplayManager();
                        }
                    }
                }
                return _singletonInstance;
            }
        }

        /// <summary>
        /// Set once by RegisterWpfDispatcher. Every GUI update from the refresh loop is posted
        /// through it.
        /// </summary>
        private SynchronizationContext _guiSyncronizationContext;
        /// <summary>
        /// Taken from the calling thread, not from the dispatcher, so it matches the GUI thread
        /// only when registration is called on that thread.
        /// </summary>
        private int _guiThreadId;
        private BackgroundWorker _backgroundWorker;
        /// <summary>
        /// Read by the worker loop on each pass. Volatile so that clearing it from another thread
        /// is seen by the worker.
        /// </summary>
        private volatile bool _isBackgroundThreadExecuting;
        private WcfServiceWindow _serviceWindow;
        private StatusViewerWindow _statusViewerWindow;
        /// <summary>
        /// Keyed by aggregate Name. Holds the one bindable object handed to every caller that
        /// monitors that name.
        /// </summary>
        private readonly Dictionary<string, StatusAggregate> _monitoredStatusAggregates = new Dictionary<string, StatusAggregate>();
        /// <summary>
        /// Uses the same keys as _monitoredStatusAggregates. Holds the log name, field name and
        /// aggregate code that each cycle uses to query the new value.
        /// </summary>
        private readonly Dictionary<string, StatusAggregateData> _monitoredStatusAggregateData = new Dictionary<string, StatusAggregateData>();
        /// <summary>
        /// Per log name, the bindable rows shared by all callers of StartLogMonitor.
        /// _monitoredLogsUsageCount and _lastLogRow use the same keys, and all three are added and
        /// removed together.
        /// </summary>
        private readonly Dictionary<string, ObservableCollection<StatusReportRow>> _monitoredLogs = new Dictionary<string, ObservableCollection<StatusReportRow>>();
        private readonly Dictionary<string, int> _monitoredLogsUsageCount = new Dictionary<string, int>();
        /// <summary>
        /// Highest ReportId seen so far for each log. Each cycle passes it to GetLogRowData and
        /// then raises it to the largest id returned.
        /// </summary>
        private readonly Dictionary<string, int> _lastLogRow = new Dictionary<string, int>();
        private readonly Collection<WcfServiceDisplay> _serviceDisplays = new Collection<WcfServiceDisplay>();
        /// <summary>
        /// Number of outstanding StartServiceMonitor calls. The display list is built when the
        /// count rises from zero and cleared when it drops from one.
        /// </summary>
        private int _serviceDisplayMonitorCount;
        private readonly Stopwatch _refreshIntervalStopwatch = new Stopwatch();

        /// <summary>
        /// Registers the WPF Dispatcher.
        /// </summary>
        /// <param name="dispatcher">A WPF Dispatcher.</param>
        public void RegisterWpfDispatcher(Dispatcher dispatcher)
        {
            // Only the first registration counts. Later calls, even with a different dispatcher,
            // return here and change nothing.
            if (_guiSyncronizationContext != null) { return; }

            var id = Thread.CurrentThread.ManagedThreadId;
            var context = new DispatcherSynchronizationContext(dispatcher);
            _guiSyncronizationContext = context;
            _guiThreadId = id;
        }

        /// <summary>
        /// Starts monitoring StatusAggregates as registered by a StatusDisplayGroup.
        /// Call StopStatusAggregateMonitor after monitoring is no longer necessary.
        /// </summary>
        /// <param name="logName">The name of the LogDisplayGroup.</param>
        /// <param name="fieldName">The name of the field.</param>
        /// <returns>A cached collection of StatusAggregates.</returns>
        public Collection<StatusAggregate> StartStatusAggregatesMonitor(string logName, string fieldName)
        {
            // Loads the aggregate definitions for one log field. The shared private overload then
            // swaps in any instances that are already cached.
            var statusService = new StatusService();
            var statusAggregateDataList = statusService.GetStatusDisplayGroup(logName, fieldName);

            return StartStatusAggregateMonitor(statusAggregateDataList);
        }

        /// <summary>
        /// Starts monitoring StatusAggregates defined by StatAggregate tags.
        /// Call StopStatusAggregateMonitor after monitoring is no longer necessary.
        /// </summary>
        /// <param name="groupName">The group of StatAggregates to monitor.</param>
        /// <returns>A cached collection of StatusAggregates.</returns>
        public Collection<StatusAggregate> StartStatusAggregatesMonitor(string groupName)
        {
            var statusService = new StatusService();
            // Same path as the log and field overload, but selects the definitions by group name.
            var statusAggregateDataList = statusService.GetStatusAggregates(groupName);

            return StartStatusAggregateMonitor(statusAggregateDataList);
        }

        /// <summary>
        /// Stops monitoring StatusAggregates from the specified collection.
        /// </summary>
        /// <param name="statusAggregates"></param>
        public void StopStatusAggregateMonitor(Collection<StatusAggregate> statusAggregates)
        {
            try
            {
                lock(_monitoredStatusAggregates)
                {
                    // UsageCount drops by one for each appearance in the collection. An entry
                    // leaves both dictionaries only once its count reaches zero, and the refresh
                    // loop stops updating it from then on.
                    foreach (StatusAggregate statusAggregate in statusAggregates)
                    {
                        statusAggregate.UsageCount--;
                        if(statusAggregate.UsageCount <= 0 && _monitoredStatusAggregates.ContainsKey(statusAggregate.Name))
                        {
                            _monitoredStatusAggregates.Remove(statusAggregate.Name);
                            _monitoredStatusAggregateData.Remove(statusAggregate.Name);
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                // A null collection or any other failure is only written to the console. Items
                // handled before the failure stay released.
                Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Starts monitoring WCF services.
        /// Call StopServiceMonitor after monitoring is no longer necessary.
        /// </summary>
        /// <returns>A collection of WcfServiceDisplay objects for GUI binding.</returns>
        public Collection<WcfServiceDisplay> StartServiceMonitor()
        {
            lock (_serviceDisplays)
            {
                // Only the first active monitor builds the list; later callers get the same
                // collection instance. Example: the first call sees 0, builds the list and raises
                // the count to 1; a second call returns the same list and raises it to 2.
                if (_serviceDisplayMonitorCount <= 0)
                {
                    var serviceList = WcfServiceHostManager.Instance.GetServices();

                    foreach (var wcfService in serviceList)
                    {
                        var serviceDisplay = new WcfServiceDisplay(wcfService);
                        _serviceDisplays.Add(serviceDisplay);
                    }
                }

                _serviceDisplayMonitorCount++;

                return _serviceDisplays;
            }
        }

        /// <summary>
        /// Stops monitoring WCF services.
        /// </summary>
        public void StopServiceMonitor()
        {
            lock (_serviceDisplays)
            {
                // The list is cleared only when the last monitor leaves. With two monitors, the
                // first Stop just takes the count from 2 to 1 and the list stays.
                if (_serviceDisplayMonitorCount == 1)
                {
                    _serviceDisplays.Clear();
                }

                _serviceDisplayMonitorCount--;
            }
        }

        /// <summary>
        /// Gets the entire log as a collection of StatusReportRows.
        /// </summary>
        /// <param name="logName">The name of the log.</param>
        /// <returns>A collection of StatusReportRows.</returns>
        public static Collection<StatusReportRow> GetLog(string logName)
        {
            // Builds a new, unshared collection on every call; nothing here is cached or
            // refreshed.
            Collection<StatusReportRow> statusReportRows = new Collection<StatusReportRow>();

            var statusService = new StatusService();
            var statusReportRowDataList = statusService.GetLogRowData(logName);

            foreach (StatusReportRowData statusReportRowData in statusReportRowDataList)
            {
                var statusReportRow = new StatusReportRow(statusReportRowData);
                statusReportRows.Add(statusReportRow);
            }
            return statusReportRows;
        }
        
        /// <summary>
        /// Starts monitoring a log as defined by a LogDisplayGroup.
        /// Call StopLogMonitor after monitoring is no longer necesary.
        /// </summary>
        /// <param name="logName">The name of the LogDisplayGroup.</param>
        /// <returns>A cached observable collection of StatusReportRows.</returns>
        public ObservableCollection<StatusReportRow> StartLogMonitor(string logName)
        {
            lock (_monitoredLogs)
            {
                // The first monitor of a log loads its full current contents and records the
                // highest ReportId as the point later fetches start from. Example: rows with ids
                // 3, 7 and 5 give 7; an empty log gives 0.
                if (!_monitoredLogs.ContainsKey(logName))
                {
                    var log = DisplayManager.GetLog(logName).ToObservableCollection<StatusReportRow>();
                    _monitoredLogs.Add(logName, log);
                    // Starts at zero and is raised just below for every caller, including this
                    // first one.
                    _monitoredLogsUsageCount.Add(logName, 0);

                    int lastRow = 0;
                    if (log.Count > 0)
                    {
                        lastRow = log.Select(statusReportRow => statusReportRow.ReportId).Max();
                    }
                    _lastLogRow.Add(logName, lastRow);
                }

                _monitoredLogsUsageCount[logName]++;

                return _monitoredLogs[logName];
            }
        }

        /// <summary>
        /// Stops monitoring the log.
        /// </summary>
        /// <param name="logName">The name of the LogDisplayGroup.</param>
        public void StopLogMonitor(string logName)
        {
            lock (_monitoredLogs)
            {
                // An unknown name is ignored. When the count reaches zero, all three entries are
                // removed together, which keeps the keys aligned; UpdateDependencyObjects relies
                // on this when it reads _lastLogRow with a _monitoredLogs key.
                if (_monitoredLogsUsageCount.ContainsKey(logName))
                {
                    _monitoredLogsUsageCount[logName]--;
                    if (_monitoredLogsUsageCount[logName] == 0)
                    {
                        _monitoredLogsUsageCount.Remove(logName);
                        _monitoredLogs.Remove(logName);
                        _lastLogRow.Remove(logName);
                    }
                }
            }
        }

        /// <summary>
        /// Gets the layout of the log.
        /// </summary>
        /// <param name="logName">The name of the log.</param>
        /// <returns></returns>
        public static LogLayout GetLogLayout(string logName)
        {
            var statusService = new StatusService();
            var logLayoutData = statusService.GetLogLayout(logName);

            // Returns null when the service has no layout for this log.
            if (logLayoutData == null) { return null; }

            return (new LogLayout(logLayoutData));
        }

        /// <summary>
        /// Starts the backgroud worker thread.
        /// </summary>
        private void StartDisplayUpdates()
        {
            // Ensures the loop is started at most once for this instance.
            if (_backgroundWorker != null) { return; }

            _refreshIntervalStopwatch.Start();

            _backgroundWorker = new BackgroundWorker();
            _backgroundWorker.DoWork += _backgroundWorker_DoWork;
            _backgroundWorker.RunWorkerCompleted += _backgroundWorker_RunWorkerCompleted;
            // Set before RunWorkerAsync so the worker's loop condition is already true when the
            // worker starts.
            _isBackgroundThreadExecuting = true;
            _backgroundWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Stops the background worker thread.
        /// </summary>
        private void StopDisplayUpdates()
        {
            // Clearing this flag is what ends the worker loop. The worker sees it only after
            // finishing its current update and wait.
            _isBackgroundThreadExecuting = false;

            if (_backgroundWorker == null) { return; }

            _backgroundWorker.DoWork -= _backgroundWorker_DoWork;
            _backgroundWorker.RunWorkerCompleted -= _backgroundWorker_RunWorkerCompleted;
            _backgroundWorker.CancelAsync();
            _backgroundWorker = null;
        }

        /// <summary>
        /// Loops while _isBackgroundThreadExecuting is true updating GUI controls with new StatusAggregate and StatusReportRow values.
        /// </summary>
        private void _backgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            while (_isBackgroundThreadExecuting)
            {
                try
                {
                    // A failed cycle, for example one with no registered dispatcher, is written to
                    // the console and the loop carries on.
                    UpdateDependencyObjects();
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                }

                // The wait is timed from the end of the update, so cycles are spaced by the update
                // time plus 750 ms. Example: a 200 ms update gives about 950 ms between cycle
                // starts.
                _refreshIntervalStopwatch.Restart();

                // Sleeps in 10 ms steps until 750 ms have passed. The stop flag is not checked
                // during this wait.
                while (_refreshIntervalStopwatch.ElapsedMilliseconds < _refreshIntervalMilliseconds)
                {
                    Thread.Sleep(10);
                }
            }
        }

        private void _backgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
        }

        /// <summary>
        /// Given a complete collection of monitoring data, this method removes unneeded StatusAggregateData from the collection, registers it to be monitored, and returns a complete list of StatusAggregates that must be refreshed. If StatusAggregateData has already been registered for that StatusAggregate then the current cached StatusAggregate is used instead.
        /// </summary>
        /// <param name="statusAggregateDataList">A collection retrieved from the StatusService class.</param>
        private Collection<StatusAggregate> StartStatusAggregateMonitor(Collection<StatusAggregateData> statusAggregateDataList)
        {
            // Each name in the input adds one entry to the result and raises that instance's
            // UsageCount once, even when the name repeats. Passing the returned collection to
            // StopStatusAggregateMonitor therefore balances the counts exactly.
            Collection<StatusAggregate> formattedStatusAggregateList = new Collection<StatusAggregate>();

            lock (_monitoredStatusAggregates)
            {
                foreach (StatusAggregateData statusAggregateData in statusAggregateDataList)
                {
                    // A cached instance is reused, so every caller binds to the same object and
                    // sees the same refreshes.
                    if (_monitoredStatusAggregates.ContainsKey(statusAggregateData.Name))
                    {
                        formattedStatusAggregateList.Add(_monitoredStatusAggregates[statusAggregateData.Name]);
                    }
                    else
                    {
                        var statusAggregate = new StatusAggregate(statusAggregateData);
                        formattedStatusAggregateList.Add(statusAggregate);
                        _monitoredStatusAggregates.Add(statusAggregate.Name, statusAggregate);
                        _monitoredStatusAggregateData.Add(statusAggregateData.Name, statusAggregateData);
                    }
                    _monitoredStatusAggregates[statusAggregateData.Name].UsageCount++;
                }
                return formattedStatusAggregateList;
            }
        }

        /// <summary>
        /// Runs once per cycle on the worker thread: first service displays, then aggregates, then
        /// logs. Each collection's lock is held while its service calls run, so Start and Stop
        /// calls on that collection wait until its part of the cycle ends. Changes are posted to
        /// the GUI thread without waiting for them to run.
        /// </summary>
        private void UpdateDependencyObjects()
        {
            //////////Update all service displays///////////
            lock (_serviceDisplays)
            {
                foreach (WcfServiceDisplay serviceDisplay in _serviceDisplays)
                {
                    // Copied into a local so that each posted lambda captures its own display.
                    WcfServiceDisplay openTheLoopServiceDisplay = serviceDisplay;
                    Action action = () => openTheLoopServiceDisplay.RefreshDisplay();
                    InvokeOnGuiThread(action);
                }
            }

            lock (_monitoredStatusAggregates)
            {
                //////////Update all status aggregates///////////
                StatusService statusService = new StatusService();

                foreach (string key in _monitoredStatusAggregateData.Keys)
                {
                    StatusAggregateData statusAggregateData = _monitoredStatusAggregateData[key];
                    // The stored definition is queried again each cycle. Only the returned Value
                    // is pushed to the bound object.
                    StatusAggregateData newStatusAggregateData = statusService.GetStatusAggregate(statusAggregateData.LogName, statusAggregateData.LogFieldName, statusAggregateData.AggregateCode);

                    if (newStatusAggregateData == null)
                    {
                        // this is to avoid crashing when a user logged off - statusAggregateData is null
                        continue;
                    }

                    var openTheLoopStatusAggregate = _monitoredStatusAggregates[key];

                    // The new value is captured now and applied later on the GUI thread.
                    Action action = () => openTheLoopStatusAggregate.RefreshDisplay(newStatusAggregateData.Value);
                    InvokeOnGuiThread(action);
                }
            }

            lock (_monitoredLogs)
            {
                //////////Update all logs///////////
                foreach (string key in _monitoredLogs.Keys)
                {
                    StatusService statusService = new StatusService();

                    var lastRow = _lastLogRow[key];
                    // The fetch uses the highest ReportId recorded so far for this log.
                    Collection<StatusReportRowData> statusReportRowDataList = statusService.GetLogRowData(key, lastRow);

                    Collection<StatusReportRow> log = _monitoredLogs[key];

                    // The new maximum is stored here on the worker thread, before the rows are
                    // added on the GUI thread. The next cycle therefore starts past these rows
                    // even if the posted action has not run yet.
                    foreach (StatusReportRowData statusReportRowData in statusReportRowDataList)
                    {
                        if (statusReportRowData.ReportId > lastRow)
                        {
                            lastRow = statusReportRowData.ReportId;
                        }
                    }
                    _lastLogRow[key] = lastRow;

                    Action action;
                    // The rows are changed inside the posted action because the collection is
                    // bound to GUI controls.
                    action = () =>
                    {
                        // Removes rows from the front, oldest first, so that the log holds at most
                        // 20 once the new rows are added. Example: 18 shown and 5 new means 3 are
                        // removed and 5 appended, giving 20. With more than 20 new rows, the log
                        // is emptied and all of them are appended, so it can hold more than 20.
                        while (statusReportRowDataList.Count + log.Count > 20 && log.Count > 0)
                        {
                            var statusReportRow = log.First();
                            log.Remove(statusReportRow);
                        }

                        foreach (StatusReportRowData statusReportRowData in statusReportRowDataList)
                        {
                            var statusReportRow = new StatusReportRow(statusReportRowData);
                            log.Add(statusReportRow);
                        }
                    };

                    InvokeOnGuiThread(action);
                }
            }
        }

        /// <summary>
        /// Gets a collection of StatusAggregateGroup names.
        /// </summary>
        /// <returns>The list of StatusAggregategroup names.</returns>
        public static Collection<string> GetGroups()
        {
            return StatusService.GetGroups();
        }

        /// <summary>
        /// Shows the StatusViewerWindow. JIT Creation occurs, however the window can also be reopened if closed.
        /// </summary>
        public void ShowStatusViewerWindow()
        {
            // An existing window is shown again. After it closes, the Closed handler clears the
            // field, so the next call builds a new window.
            if (_statusViewerWindow != null)
            {
                _statusViewerWindow.Show();
                return;
            }

            _statusViewerWindow = new StatusViewerWindow();
            _statusViewerWindow.Closed += _statusViewerWindow_Closed;
            _statusViewerWindow.Show();
        }

        /// <summary>
        /// Hides the StatusViewerWindow.
        /// </summary>
        public void HideStatusViewerWindow()
        {
            if (_statusViewerWindow == null) { return; }
            // Closing raises Closed, which clears the field, so the next show creates a fresh
            // window.
            _statusViewerWindow.Close();
        }

        void _statusViewerWindow_Closed(object sender, EventArgs args)
        {
            // The handler is detached before the reference is dropped, so the closed window no
            // longer refers back to this singleton.
            _statusViewerWindow.Closed -= _statusViewerWindow_Closed;
            _statusViewerWindow = null;
        }

        /// <summary>
        /// Same show-or-create pattern as the status viewer, for the WCF service window.
        /// </summary>
        public void ShowServiceWindow()
        {
            if (_serviceWindow != null)
            {
                _serviceWindow.Show();
                return;
            }

            _serviceWindow = new WcfServiceWindow();
            _serviceWindow.Closed += _serviceWindow_Closed;
            _serviceWindow.Show();
        }

        public void HideServiceWindow()
        {
            if (_serviceWindow == null) { return; }
            _serviceWindow.Close();
        }

        void _serviceWindow_Closed(object sender, EventArgs args)
        {
            _serviceWindow.Closed -= _serviceWindow_Closed;
            _serviceWindow = null;
        }

        /// <summary>
        /// Defaults to a non-blocking post.
        /// </summary>
        internal void InvokeOnGuiThread(Delegate method)
        {
            InvokeOnGuiThread(method, false);
        }

        internal void InvokeOnGuiThread(Delegate method, bool blockCall)
        {
            // Without a registered dispatcher there is no GUI thread to target, so the call fails
            // instead of running the delegate on the wrong thread.
            if (_guiSyncronizationContext == null)
            {
                throw new InvalidOperationException("No Gui Syncronization Context is registered, cannot invoke on an unknown thread.");
            }

            Invoke(method, _guiSyncronizationContext, blockCall);
        }

        internal static void Invoke(Delegate method, SynchronizationContext destinationSyncronizationContext)
        {
            Invoke(method, destinationSyncronizationContext, false);
        }

        internal static void Invoke(Delegate method, SynchronizationContext destinationSyncronizationContext, bool blockCall)
        {
            // The contexts are compared by reference. Only when the current context is the very
            // same object as the destination does the delegate run inline and synchronously,
            // whatever blockCall says.
            SynchronizationContext sourceSyncronizationContext = SynchronizationContext.Current;

            if (sourceSyncronizationContext == destinationSyncronizationContext)
            {
                // Invoked with no arguments, so the delegate must take no parameters.
                method.DynamicInvoke();
                return;
            }

            SendOrPostCallback action = (object arg) =>
            {
                method.DynamicInvoke();
            };

            // Send waits until the delegate has run on the destination. Post queues it and returns
            // at once, which is what the refresh loop uses.
            if (blockCall)
            {
                destinationSyncronizationContext.Send(action, null);
            }
            else
            {
                destinationSyncronizationContext.Post(action, null);
            }
        }

        public void Dispose()
        {
            _backgroundWorker.Dispose();
        }
    }
}
