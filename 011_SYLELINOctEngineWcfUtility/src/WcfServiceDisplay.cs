using System.Windows;

namespace SYLELIN.OctEngine.Wcf.Utility
{
    /// <summary>
    /// A dependency object that shows one WcfService in the GUI. The DisplayManager copies the service's state into it
    /// on the GUI thread (RefreshDisplay); WcfServiceButton binds to IsRunning and starts or stops the service.
    /// </summary>
    public class WcfServiceDisplay : DependencyObject
    {
        /// <summary>
        /// Identifies the IsRunning dependency property.
        /// </summary>
        public static readonly DependencyProperty IsRunningProperty = DependencyProperty.Register(
        "IsRunning", typeof(bool), typeof(WcfServiceDisplay), new PropertyMetadata(false));

        /// <summary>
        /// Gets or sets the IsRunning property. This dependency property indicates whether the service's host is open.
        /// </summary>
        public bool IsRunning
        {
            get { return (bool)GetValue(IsRunningProperty); }
            set { SetValue(IsRunningProperty, value); }
        }

        /// <summary>
        /// Gets the name of the service (the services grid shows it).
        /// </summary>
        public string ServiceName
        {
            get { return _wcfService.ServiceName; }
        }

        private readonly WcfService _wcfService;

        internal WcfServiceDisplay(WcfService wcfService)
        {
            _wcfService = wcfService;
            RefreshDisplay();
        }

        internal void RefreshDisplay()
        {
            this.IsRunning = _wcfService.IsRunning;
        }

        internal void StartService()
        {
            _wcfService.StartService();
        }

        internal void StopService()
        {
            _wcfService.StopService();
        }
    }
}
