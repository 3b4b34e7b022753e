using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Forms;

namespace CaltaVex.Classes
{
    /// <summary>
    /// The app's icon in the notification area: it brings the main window back when clicked,
    /// shows balloon tips, and its menu's Exit closes the app.
    /// </summary>
    public static class SystemTray
    {
        private static NotifyIcon _trayIcon;

        /// <summary>
        /// Called on the UI thread once the shell window exists.
        /// </summary>
        public static void CreateTrayIcon()
        {
            _trayIcon = new NotifyIcon
            {
                Icon = LoadIcon(),
                Text = Config.GetWindowCaption(),
                Visible = true
            };
            _trayIcon.Click += (sender, e) => AppBootstrapper.ChangeRootViewStatus(WindowState.Normal);
            _trayIcon.ContextMenuStrip = new ContextMenuStrip();
            _trayIcon.ContextMenuStrip.Items.Add("Exit", null, (sender, e) => AppBootstrapper.CloseApplication(true));
            // The minimise balloon says "Click to not show again".
            _trayIcon.BalloonTipClicked += (sender, e) => Config.ShowBalloonTip = false;
        }

        public static void RemoveTrayIcon()
        {
            if (_trayIcon == null) return;
            // Hiding first takes the icon off the notification area at once instead of leaving it
            // until the mouse passes over it.
            _trayIcon.Visible = false;
            _trayIcon.Dispose();
            _trayIcon = null;
        }

        public static void ShowBalloon(string title, string text, ToolTipIcon icon)
        {
            if (_trayIcon == null) return;
            _trayIcon.ShowBalloonTip(5000, title, text, icon);
        }

        /// <summary>
        /// The icon file next to the app (AppBootstrapper.IconFilename), else the icon of the
        /// executable itself, so the tray icon is never blank.
        /// </summary>
        private static Icon LoadIcon()
        {
            var folder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            var iconPath = Path.Combine(folder ?? string.Empty, AppBootstrapper.IconFilename);
            if (File.Exists(iconPath)) return new Icon(iconPath);
            return Icon.ExtractAssociatedIcon(Environment.ProcessPath);
        }
    }
}
