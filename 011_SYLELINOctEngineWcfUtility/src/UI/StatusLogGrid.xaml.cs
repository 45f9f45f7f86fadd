/*
 * WPF control that lists a monitored log's rows. Each time a log is displayed it adds one column
 * per layout field heading, and Clear removes them again.
 */
using System.Windows.Controls;
using System.Windows.Data;

namespace SYLELIN.OctEngine.Wcf.Utility.UI
{
    /// <summary>
    /// Shows the last rows of a log that the DisplayManager monitors, one column per field of the log's layout.
    /// </summary>
    public partial class StatusLogGrid : UserControl
    {
        private string _logName;

        public StatusLogGrid()
        {
            InitializeComponent();
        }

        public void DisplayLog(string logName)
        {
            Clear();

            LogLayout logLayout = DisplayManager.GetLogLayout(logName);
            // An unknown layout leaves the grid empty and _logName null, so no monitor is started.
            if (logLayout == null) { return; }

            for (int i = 0; i < logLayout.FieldHeadings.Count; i++)
            {
                // Column i binds to FieldValues[i] of each row, so the third heading shows
                // FieldValues[2].
                _gridView.Columns.Add(new GridViewColumn { Header = logLayout.FieldHeadings[i], DisplayMemberBinding = new Binding("FieldValues[" + i + "]") });
            }
            _logName = logName;
            _listView.ItemsSource = DisplayManager.Instance.StartLogMonitor(logName);
        }

        public void Clear()
        {
            if (_logName == null) { return; }

            DisplayManager.Instance.StopLogMonitor(_logName);
            _logName = null;
            _listView.ItemsSource = null;
            // DisplayLog never adds column 0, so only the per-field columns are removed.
            while (_gridView.Columns.Count > 1) { _gridView.Columns.RemoveAt(1); }
        }
    }
}
