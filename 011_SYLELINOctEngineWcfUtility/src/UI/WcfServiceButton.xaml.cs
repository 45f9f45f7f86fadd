/*
 * A user control pairing a button with a BooleanImage. The button starts or stops the service held
 * in the WcfServiceDisplay dependency property. Assigning a new display object runs the change
 * callback, which resets the image for the old object and binds the image's ToggleValue to the new
 * object's IsRunning. The displayed icon therefore follows the running state without further code
 * here.
 */
using System.Windows;
using System.Windows.Controls;

namespace SYLELIN.OctEngine.Wcf.Utility.UI
{
    public partial class WcfServiceButton : System.Windows.Controls.UserControl
    {
        public static readonly DependencyProperty WcfServiceDisplayProperty = DependencyProperty.Register("WcfServiceDisplay", typeof(WcfServiceDisplay), typeof(WcfServiceButton), new PropertyMetadata(null, new PropertyChangedCallback(OnWcfServiceDisplayChanged)));

        public WcfServiceDisplay WcfServiceDisplay
        {
            get
            {
                return (WcfServiceDisplay)GetValue(WcfServiceDisplayProperty);
            }
            set
            {
                SetValue(WcfServiceDisplayProperty, value);
            }
        }

        /// <summary>
        /// The callback runs on every assignment, including to null. A null new value leaves the
        /// image reset to false and unbound to any display.
        /// </summary>
        private static void OnWcfServiceDisplayChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            WcfServiceButton ctrl = obj as WcfServiceButton;
            if (ctrl == null)
            {
                return;
            }
            WcfServiceDisplay oldWcfServiceDisplay = (WcfServiceDisplay)args.OldValue;
            WcfServiceDisplay newWcfServiceDisplay = (WcfServiceDisplay)args.NewValue;
            if (oldWcfServiceDisplay != null)
            {
                // Reset the image since the target has changed
                ctrl._booleanImage.SetValue(BooleanImage.ToggleValueProperty, false);
            }
            if (newWcfServiceDisplay != null)
            {
                // Attach the new binding
                newWcfServiceDisplay.BindToTarget("IsRunning", ctrl._booleanImage, BooleanImage.ToggleValueProperty);
            }
        }

        public WcfServiceButton()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The click acts on IsRunning as read at that moment: it stops a running service and
        /// otherwise starts one. With no display object assigned, the click does nothing.
        /// </summary>
        private void _buttonControl_Click(object sender, RoutedEventArgs e)
        {
            if (WcfServiceDisplay == null)
            {
                return;
            }
            if (WcfServiceDisplay.IsRunning)
            {
                WcfServiceDisplay.StopService();
                return;
            }
            WcfServiceDisplay.StartService();
        }
    }
}
