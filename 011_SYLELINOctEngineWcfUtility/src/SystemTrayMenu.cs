/*
 * Shows a notification-area icon with a context menu, hosted by a form that hides itself when
 * loaded. The constructor builds the icon and menu and makes the icon visible straight away.
 * AddMenuItem then appends entries to that shared menu. Disposing the form also disposes the tray
 * icon.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace SYLELIN.OctEngine.Wcf.Utility
{
    public class SystemTrayMenu : System.Windows.Forms.Form
    {
        #region Constructors
        public SystemTrayMenu()
            : this(null, "Service Host")
        { }
        
        /// <summary>
        /// The tray heading becomes the icon's hover text.
        /// </summary>
        public SystemTrayMenu(Icon icon, string trayHeading)
        {
            trayMenu = new ContextMenu();
            trayIcon = new NotifyIcon();

            trayIcon.Text = trayHeading;

            // With no icon supplied (as from the parameterless constructor), an icon embedded in
            // this assembly's manifest resources is used instead.
            if (icon == null)
            {
                Icon data = new Icon(Assembly.GetExecutingAssembly().GetManifestResourceStream("SYLELIN.OctEngine.Wcf.Utility.services.ico"));
                trayIcon.Icon = data;
            }
            else
            {
                trayIcon.Icon = icon;
            }

            trayIcon.ContextMenu = trayMenu;
            trayIcon.Visible = true;
        }
        #endregion

        internal void AddMenuItem(string heading, EventHandler eventHandler)
        {
            // A null handler produces a plain entry that does nothing when clicked.
            if (eventHandler != null)
            {
                trayMenu.MenuItems.Add(heading, eventHandler);
            }
            else
            {
                trayMenu.MenuItems.Add(heading);
            }
        }

        internal void AddMenuItem(string heading)
        {
            AddMenuItem(heading, null);
        }

        protected override void OnLoad(EventArgs e)
        {
            // Hiding the window and its taskbar entry leaves the tray icon as the only visible
            // part.
            Visible = false;
            ShowInTaskbar = false;

            base.OnLoad(e);
        }

        protected override void Dispose(bool isDisposing)
        {
            // The tray icon is released only on explicit disposal, not on the finalizer path.
            if (isDisposing)
            {
                trayIcon.Dispose();
            }

            base.Dispose(isDisposing);
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();

            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SystemTrayMenu));
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.ClientSize = new System.Drawing.Size(284, 262);
            this.Name = "SystemTrayMenu";

            this.ResumeLayout(false);
        }

        private NotifyIcon trayIcon;
        private ContextMenu trayMenu;
    }
}
