/*
 * A menu screen showing the current user, machine, IP address, app version, server reachability
 * and notification counts. It also opens the settings, help and edit-profile windows. The
 * constructor subscribes it to the event aggregator with SubscribeOnPublishedThread. Handlers
 * therefore run on the publisher's thread and hand UI work to Execute.BeginOnUIThread.
 * Reachability comes from an asynchronous server-version request, repeated on construction, on
 * each activation and on each NetworkAvailable message. Most display properties read ServerConfig
 * or ClientUiSettingCache on every get, so UiRefresh raises their change notices after a config
 * update.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using Caliburn.Micro;
using CaltaVex.Common;
using CaltaVex.Common.Net;
using CaltaVex.Models;
using CaltaVex.Models.Messaging;
using CaltaVex.Models.Server.General;
using CaltaVex.Repository;
using CaltaVex.Repository.Server;
using CaltaVex.Views;
using ServiceStack;
using ServiceStack.Logging;
using ILog = ServiceStack.Logging.ILog;
using LogManager = ServiceStack.Logging.LogManager;

namespace CaltaVex.ViewModels
{
    internal class ProfileViewModel : Screen, IHandle<ServerConfigUpdated>, IHandle<MsgOpenEditMyDetail>, IHandle<NetworkAvailable>, IHandle<NotificationCountMsg>, IMenu, IIsBusy, IIcon, IMenuGroup, IRefresh
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(ProfileViewModel));

        /// <summary>
        /// One edit view model is created per profile screen and reused, so OpenEditProfile can
        /// find an already open window through GetView.
        /// </summary>
        private readonly EditMyDetailsViewModel _editMyDetailVm;

        private int? _countOnMenu;
        private int _totalNotice;
        private int _totalBroadcast;
        /// <summary>
        /// Nullable so the view can tell unknown from down. The constructor sets it to true before
        /// the first check returns.
        /// </summary>
        private bool? _isInternetUp;
        public int MenuGroup
        {
            get { return _menuGroup; }
            set
            {
                _menuGroup = value;
                NotifyOfPropertyChange(() => MenuGroup);
            }
        }
        private int _menuGroup = Constants.MenuGroupMain;

        public string IconName { get { return ClientUiSettingCache.GetMenuItem(Constants.MenuItemProfile).Icon; } }
        public string DefaultIconName { get { return Constants.DefaultMenuItemInfos[Constants.MenuItemProfile].Icon; } }
        public IIcon Icon { get { return this; } }
        public bool EnableHelp
        {
            get
            {
                // Help is off when the local default disables it, or when the server config has no
                // help URL or only whitespace.
                if (Config.GetDefaultDisableHelp()) return false;
                var serverCfg = IoC.Get<ServerConfig>();
                return !string.IsNullOrWhiteSpace(serverCfg.HelpPage.Url);
            }
        }

        public ProfileViewModel(IEventAggregator eventAggregator)
        {
            DisplayName = ClientUiSettingCache.GetMenuItem(Constants.MenuItemProfile).Name;
            _editMyDetailVm = new EditMyDetailsViewModel { Parent = this };
            // With a null aggregator the screen works but receives none of the four messages.
            if (eventAggregator != null)
                eventAggregator.SubscribeOnPublishedThread(this);
            IsInternetUp = true;
            ConnectionCheckAsync();
        }

        private void ConnectionCheckAsync()
        {
            var dataSource = IoC.Get<HttpGeneralApi>();
            dataSource.GetServerVersionAsync().Success(OnSuccess).Error(OnError);
        }
        private void OnSuccess(string version)
        {
            // A reply with an empty or whitespace version counts as unreachable, the same as a
            // request error.
            IsInternetUp = !string.IsNullOrWhiteSpace(version);
        }
        private void OnError(Exception ex)
        {
            IsInternetUp = false;
            NetEx.ErrorByTask(Log, "Get server version fail.", ex);
        }

        public string ArrowColor { get { return "#FF345B85"; } }

        public int? CountOnMenu
        {
            get { return _countOnMenu; }
            set
            {
                _countOnMenu = value;
                NotifyOfPropertyChange(() => CountOnMenu);
            }
        }
        public UserConfig UserConfig
        {
            get
            {
                var serverConfig = IoC.Get<ServerConfig>();
                return serverConfig.UserConfig;
            }
        }
        public string Domain { get { return Environment.UserDomainName; } }
        public string MachineName { get { return Environment.MachineName; } }
        public string LocalUsername
        {
            get
            {
                var userConfig = UserConfig;
                // Prefers the full name from the server's user config. Falls back to the Windows
                // user name when there is no user config or the name is blank.
                return userConfig == null || string.IsNullOrWhiteSpace(userConfig.FullName)
                    ? Environment.UserName : userConfig.FullName;
            }
        }
        public string IPAddress { get { return MachineIp.IpAddress; } }
        public int TotalNotice
        {
            get { return _totalNotice; }
            set
            {
                // ShowTotalNotice is computed from this field, so its change notice is raised here
                // too. Equal values raise neither notice.
                if (_totalNotice == value) return;
                _totalNotice = value;
                NotifyOfPropertyChange(() => TotalNotice);
                NotifyOfPropertyChange(() => ShowTotalNotice);
            }
        }
        public bool ShowTotalNotice
        {
            get { return _totalNotice > 0; }
        }

        public int TotalBroadcast
        {
            get { return _totalBroadcast; }
            set
            {
                // Same pattern as TotalNotice, for ShowTotalBroadcast.
                if (_totalBroadcast == value) return;
                _totalBroadcast = value;
                NotifyOfPropertyChange(() => TotalBroadcast);
                NotifyOfPropertyChange(() => ShowTotalBroadcast);
            }
        }
        public bool ShowTotalBroadcast
        {
            get { return _totalBroadcast > 0; }
        }

        public string AppVersion { get { return AssemblyVersion.BuildString; } }

        public bool IsBusy { get { return false; } }
        public bool? IsInternetUp
        {
            get { return _isInternetUp; }
            set
            {
                _isInternetUp = value;
                NotifyOfPropertyChange(() => IsInternetUp);
            }
        }

        protected override Task OnActivatedAsync(CancellationToken cancellationToken)
        {
            ConnectionCheckAsync();
            return base.OnActivatedAsync(cancellationToken);
        }

        public void ResetCollection() { }

        public Task HandleAsync(ServerConfigUpdated message, CancellationToken cancellationToken)
        {
            // Config updates can arrive on any thread, so the refresh is queued onto the UI
            // thread.
            Execute.BeginOnUIThread(() => UiRefresh());
            return Task.CompletedTask;
        }

        public Task HandleAsync(MsgOpenEditMyDetail message, CancellationToken cancellationToken)
        {
            Execute.BeginOnUIThread(OpenEditProfile);
            return Task.CompletedTask;
        }

        public void OpenSetting()
        {
            var settingDialogVm = new SettingsViewModel();
            AppBootstrapper.WindowManager.ShowDialog(settingDialogVm);
        }
        public void OpenHelp()
        {
            var shell = Application.Current.MainWindow as ShellView;
            if (shell == null) return;
            shell.LaunchHelpWindow(true);
        }
        public void OpenEditProfile()
        {
            // A window still open from an earlier call is brought forward instead of opening a
            // second one.
            var existingDialog = _editMyDetailVm.GetView() as Window;
            var mainWindow = Application.Current.MainWindow;
            if (existingDialog != null)
            {
                existingDialog.Activate();
                return;
            }

            // The main window is passed as Owner so the edit window stays tied to it. The view is
            // looked up again afterwards to activate the newly shown window.
            AppBootstrapper.WindowManager.ShowWindow(_editMyDetailVm, null, new Dictionary<string, object>
            {
                {"Owner", mainWindow}
            });

            existingDialog = _editMyDetailVm.GetView() as Window;
            if (existingDialog != null)
            {
                existingDialog.Activate();
            }
        }

        public void ToNotifications()
        {
            // Does nothing before a main window exists or when its DataContext is not a
            // ShellViewModel.
            if (Application.Current.MainWindow == null) return;
            var shell = Application.Current.MainWindow.DataContext as ShellViewModel;
            if (shell == null) return;
            shell.NavigateToNotifications();
        }

        public void UiRefresh(bool heavy = false)
        {
            // These properties are computed from shared config on each get and have no setters to
            // raise notices. The display name is re-read because the menu item name can change
            // with the cached settings.
            NotifyOfPropertyChange(() => UserConfig);
            NotifyOfPropertyChange(() => LocalUsername);
            NotifyOfPropertyChange(() => EnableHelp);
            NotifyOfPropertyChange(() => IconName);

            DisplayName = ClientUiSettingCache.GetMenuItem(Constants.MenuItemProfile).Name;
        }

        public Task HandleAsync(NetworkAvailable message, CancellationToken cancellationToken)
        {
            // A network change may change the local IP address, so the binding is refreshed before
            // reachability is checked again.
            Execute.BeginOnUIThread(() => NotifyOfPropertyChange(() => IPAddress));
            ConnectionCheckAsync();
            return Task.CompletedTask;
        }
        public Task HandleAsync(NotificationCountMsg message, CancellationToken cancellationToken)
        {
            Execute.BeginOnUIThread(() =>
            {
                // Both counts are applied together on the UI thread. A zero count hides its badge
                // through ShowTotalBroadcast and ShowTotalNotice.
                TotalBroadcast = message.Broadcast;
                TotalNotice = message.Total;
            });
            return Task.CompletedTask;
        }
    }
}
