/*
 * WPF control that shows, under a heading, a collection of status aggregates returned by the
 * DisplayManager, and reports selection changes as a bubbling routed event. Starting a monitor
 * always passes through Display, which first stops any monitor still held in _statusAggregates. At
 * most one monitored collection is therefore live per grid.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace SYLELIN.OctEngine.Wcf.Utility.UI
{
    /// <summary>
    /// Shows the StatusAggregates that the DisplayManager monitors for a group or for one log field, and raises
    /// StatusAggretateSelected when the selected row changes.
    /// </summary>
    public partial class StatusAggregateGrid : UserControl
    {
        /// <summary>
        /// Bubble routing lets any ancestor element handle the event, not only code holding this
        /// grid.
        /// </summary>
        public static readonly RoutedEvent StatusAggretateSelectedEvent = EventManager.RegisterRoutedEvent(
            "StatusAggretateSelected", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(StatusAggregateGrid));

        public event RoutedEventHandler StatusAggretateSelected
        {
            add { AddHandler(StatusAggretateSelectedEvent, value); }
            remove { RemoveHandler(StatusAggretateSelectedEvent, value); }
        }

        private Collection<StatusAggregate> _statusAggregates;

        public StatusAggregateGrid()
        {
            InitializeComponent();
        }

        public void StartStatusAggregatesMonitor(string groupName)
        {
            Display(DisplayManager.Instance.StartStatusAggregatesMonitor(groupName), groupName);
        }

        public void StartStatusAggregatesMonitor(string logName, string fieldName, string heading)
        {
            Display(DisplayManager.Instance.StartStatusAggregatesMonitor(logName, fieldName), heading);
        }

        public StatusAggregate GetSelectedStatusAggregate()
        {
            return _listView.SelectedItem as StatusAggregate;
        }

        /// <summary>
        /// Returns at once when nothing is shown, so calling it twice or before any start does
        /// nothing; otherwise it stops the monitor before dropping the reference that identifies
        /// it.
        /// </summary>
        public void Clear()
        {
            if (_statusAggregates == null) { return; }

            DisplayManager.Instance.StopStatusAggregateMonitor(_statusAggregates);
            _statusAggregates = null;
            _listView.ItemsSource = null;
        }

        private void Display(Collection<StatusAggregate> statusAggregates, string heading)
        {
            Clear();
            _statusAggregates = statusAggregates;
            _columnHeading.Header = heading;
            _listView.ItemsSource = statusAggregates;
        }

        /// <summary>
        /// Fires for any selection change, including one to no selection, in which case
        /// GetSelectedStatusAggregate returns null.
        /// </summary>
        private void _listView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            RaiseEvent(new RoutedEventArgs(StatusAggretateSelectedEvent, this));
        }
    }
}
