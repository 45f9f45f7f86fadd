/*
 * Shows live status by display group: on load it adds one tab per group, and choosing a tab clears
 * every grid and has the left aggregate grid monitor that group. Choosing a left row makes the
 * right grid monitor that row's log field and the log grid show its log. Unloading clears all
 * three grids.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace SYLELIN.OctEngine.Wcf.Utility.UI
{
  //**************************************************************
  public partial class StatusViewer : UserControl
  {
    public StatusViewer()
    {
      InitializeComponent();                  
    }

    //**************************************************************
    void _statusAggregateGridLeft_StatusAggretateSelected(object sender, RoutedEventArgs e)
    {
      // when line is selected in the left grid, load log display and start 
      // aggregate update
      
      StatusAggregate agg = _statusAggregateGridLeft.GetSelectedStatusAggregate();
      // With no row selected, only the right grid is cleared; the log grid keeps showing the last
      // log.
      if (agg == null)
      {
        _statusAggregateGridRight.Clear();
        return;
      }

      _statusAggregateGridRight.StartStatusAggregatesMonitor(
        agg.LogName,
        agg.LogFieldName,
        agg.LogFieldHeading);

      _statusLogGrid.DisplayLog(agg.LogName);
    }

    //**************************************************************
    void UserControl_Loaded(object sender, RoutedEventArgs e)
    {
      // initialize tabs in UI
      Collection<string> names = DisplayManager.GetGroups();

      foreach (string name in names)
      {
        TabItem item = new TabItem();

        // The header holds the group name, which the tab selection handler reads back as the group
        // key.
        item.Header = name;

        _tabControl.Items.Add(item);
      }
    }

    //**************************************************************
    void UserControl_Unloaded(object sender, RoutedEventArgs e)
    {
      // Clears all grids so none keeps monitoring after the control leaves the window.
      DisconnectGrids();
    }

    //**************************************************************
    void _tabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      TabItem tab = (TabItem)_tabControl.SelectedItem;
      // The header is the group name set when the tabs were built.
      string name = (string)tab.Header;
      SelectGroup(name);
    }

    //**************************************************************
    void DisconnectGrids()
    {
      _statusAggregateGridLeft.Clear();
      _statusAggregateGridRight.Clear();
      _statusLogGrid.Clear();
    }

    //**************************************************************
    public void SelectGroup(string groupName)
    {
      // when the group is selected, start aggregate update of the
      // LEFT grid and let the LEFT grid command the RIGHT grid
      DisconnectGrids();
      // Runs after DisconnectGrids, so the previous group's monitors and log are cleared before
      // the new group starts.
      _statusAggregateGridLeft.StartStatusAggregatesMonitor(groupName);
    }
  }
}
