/*
 * Hosts a data grid of services. Loading the control starts the service monitor and shows the
 * collection it returns, and unloading stops that monitor.
 */
using System.Windows;
using System.Windows.Controls;

namespace SYLELIN.OctEngine.Wcf.Utility.UI
{
    public partial class WcfServicesGrid : System.Windows.Controls.UserControl
    {
        public WcfServicesGrid()
        {
            InitializeComponent();
        }

        private void root_Loaded(object sender, RoutedEventArgs e)
        {
            // The grid shows whatever collection StartServiceMonitor returns. Each load starts the
            // monitor again, and each unload stops it.
            _dataGrid.ItemsSource = DisplayManager.Instance.StartServiceMonitor();
        }

        private void root_Unloaded(object sender, RoutedEventArgs e)
        {
            DisplayManager.Instance.StopServiceMonitor();
        }
    }
}
