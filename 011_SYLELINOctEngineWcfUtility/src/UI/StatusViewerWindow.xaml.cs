/*
 * Code-behind for a window whose content comes entirely from its XAML; the constructor only loads
 * that markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace SYLELIN.OctEngine.Wcf.Utility.UI
{
    /// <summary>
    /// Interaction logic for StatusViewerWindow.xaml
    /// </summary>
    public partial class StatusViewerWindow : Window
    {
        public StatusViewerWindow()
        {
            InitializeComponent();
        }
    }
}
