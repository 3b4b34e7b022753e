/*
 * Main application window. It lazily resolves the server config and event aggregator from the IoC
 * container. On every activation it publishes the focus state and may open a help window once,
 * after a delay. It switches to software rendering when hardware acceleration is off and turns a
 * user close into an application shutdown request. It also drives the chat sidebar, a taskbar
 * badge showing a count, minimize-to-tray with an optional balloon tip, and window flashing.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shell;
using Caliburn.Micro;
using CaltaVex.Classes;
using CaltaVex.Controls;
using CaltaVex.Models.Messaging;
using CaltaVex.Repository;
using SystemTray = CaltaVex.Classes.SystemTray;

namespace CaltaVex.Views
{
    public partial class ShellView : Window, IShellView, IDdWindow
    {
        ServerConfig _serverConfig;
        IEventAggregator _aggregator;
        bool IDdWindow.IsActive => IsActive;

        /// <summary>
        /// Resolved on first use rather than in the constructor, then cached in the backing field.
        /// </summary>
        ServerConfig ServerConfig => _serverConfig ?? (_serverConfig = IoC.Get<ServerConfig>());
        public IEventAggregator Aggregator => _aggregator ?? (_aggregator = IoC.Get<IEventAggregator>());

        public ShellView()
        {
            InitializeComponent();
            Loaded += OnLoaded;
            Activated += (sender, e) => HelpWindowCheck();
        }

        public void HelpWindowCheck()
        {
            // Runs before the guards, so focus is published even when no help window will open.
            BroadcastAppFocusChanged();
            if (!IsActive) return;
            if (Config.HelpPageShown) return;
            if (ServerConfig.HelpPage.AutoDisabled) return;

            // Waits one second off the UI thread, then marshals back. LaunchHelpWindow rechecks
            // HelpPageShown, so several activations within the delay still open at most one
            // window.
            Task.Factory.StartNew(() =>
            {
                System.Threading.Thread.Sleep(1000);
                Execute.BeginOnUIThread(() => LaunchHelpWindow());
            });
        }

        void BroadcastAppFocusChanged()
        {
            Aggregator?.PublishOnUIThreadAsync(new AppFocusChanged{IsActive = IsActive});
        }

        public void LaunchHelpWindow(bool force = false)
        {
            // Passing force bypasses the shown flag. The flag is set only after Show, so when the
            // URL yields null nothing is recorded and a later activation tries again.
            if (Config.HelpPageShown && !force) return;
            var url = ServerConfig.HelpPage.Url.ToUri();
            if (url == null) return;

            var helpWindow = new HelpWindow { Owner = this };
            helpWindow.SetupUrl(url);
            helpWindow.Show();
            Config.HelpPageShown = true;
        }

        void OnLoaded(object sender, RoutedEventArgs e)
        {
            // The window may not have an HwndSource or composition target yet; in that case the
            // renderer is left unchanged.
            if (Config.HardwareAcceleration) return;
            var hw = PresentationSource.FromVisual(this) as HwndSource;
            var target = hw?.CompositionTarget;
            if (target == null) return;

            target.RenderMode = RenderMode.SoftwareOnly;
        }

        void Window_Closing(object sender, CancelEventArgs e)
        {
            // During shutdown the close proceeds. Otherwise it is cancelled and routed through
            // CloseApplication(false).
            if (AppBootstrapper.IsShuttingDown) return;
            AppBootstrapper.CloseApplication(false);
            e.Cancel = true;
        }

        public void UpdateLayer(bool showChat, bool showPanel)
        {
            // The chat sidebar shows while there are sessions; an opened session panel un-collapses it.
            Sidebar.Visibility = showChat ? Visibility.Visible : Visibility.Collapsed;
            // SetCurrentValue keeps any binding on IsChecked intact, which a plain assignment
            // would replace.
            if (showPanel) CollapseSidebarToggleButton.SetCurrentValue(System.Windows.Controls.Primitives.ToggleButton.IsCheckedProperty, false);
        }

        public void DisplayCount(int? count)
        {
            TaskbarItemInfo = TaskbarItemInfo ?? new TaskbarItemInfo();
            // A null or zero count removes the badge instead of drawing "0".
            if (!count.HasValue || count.Value == 0)
            {
                TaskbarItemInfo.Overlay = null;
            }
            else
            {
                var template = (DataTemplate)Resources["OverlayIcon"];
                TaskbarItemInfo.Overlay = CreateOverlay(count.Value, template);
            }
        }

        static ImageSource CreateOverlay(int count, DataTemplate template)
        {
            // Counts above 99 are clamped so at most two digits fit the 20x20 bitmap; for example,
            // 150 shows as "99" and 7 as "7".
            var text = count > 99 ? "99" : count.ToString(CultureInfo.InvariantCulture);
            var bitmap = new RenderTargetBitmap(20, 20, 96, 96, PixelFormats.Default);
            var control = new ContentControl {ContentTemplate = template, Content = text};
            // The control is never placed in a visual tree, so it is arranged to 20x20 by hand
            // before being rendered at 96 DPI.
            control.Arrange(new Rect(0, 0, 20, 20));
            bitmap.Render(control);
            return bitmap;
        }

        public void ChangeWindowState(WindowState state, bool startAction = false)
        {
            
            // Asking for Normal while maximized only activates the window and leaves it maximized.
            if (state == WindowState.Normal && WindowState == WindowState.Maximized)
            {
                Activate();
            }
            else if (state != WindowState.Minimized)
            {
                ShowInTaskbar = true;
                Visibility = Visibility.Visible;
                // After the window is made visible and put back in the taskbar, the state change
                // and activation are queued at Background priority.
                Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new System.Action(() =>
                {
                    WindowState = state;
                    Activate();
                }));
            }
            else
            {
                // Minimizing hides the window and removes it from the taskbar. The balloon is
                // skipped for startAction calls or when disabled in config.
                Visibility = Visibility.Hidden;
                var title = Config.GetWindowCaption();
                WindowState = state;
                ShowInTaskbar = false;

                if (!startAction && Config.ShowBalloonTip)
                    SystemTray.ShowBalloon($"{title} Is Still Running",
                        $"{title} will continue to run. (Click to not show again)",
                        System.Windows.Forms.ToolTipIcon.Info);
            }
        }

        public void ConditionActivate()
        {
            Execute.BeginOnUIThread(() =>
            {
                // A minimized window is left hidden rather than brought forward.
                if (WindowState == WindowState.Minimized) return;

                Activate();
            });
        }

        void Window_Activated(object sender, EventArgs e)
        {
            this.StopFlashingWindow();
        }

        public void FlashIfNotActive()
        {
            // The sound plays on every call; the taskbar flash happens only when the window is
            // inactive.
            System.Media.SystemSounds.Asterisk.Play();
            if (IsActive) return;

            this.FlashWindow();
        }
    }
}
