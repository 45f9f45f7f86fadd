/*
 * Code-behind for a window defined entirely in XAML; the constructor just loads it.
 */
using System.Windows;
using System.Windows.Controls;

namespace SYLELIN.OctEngine.Wcf.Utility.UI
{
    /// <summary>
    /// Interaction logic for WcfServiceWindow.xaml
    /// </summary>
    public partial class WcfServiceWindow : Window
    {
        public WcfServiceWindow()
        {
            InitializeComponent();
        }
    }
}
