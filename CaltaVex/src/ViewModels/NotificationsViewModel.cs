using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using Caliburn.Micro;
using BrideMex.Common;
using BrideMex.Messaging.ServiceModel.Chat;
using BrideMex.Messaging.ServiceModel.Notify;
using CaltaVex.Models;
using CaltaVex.Models.Messaging;
using CaltaVex.Models.Server.Notifications;
using CaltaVex.Models.Server.RESTful;
using CaltaVex.Repository;
using CaltaVex.Repository.Server;
using ServiceStack;
using ServiceStack.Logging;
using ILog = ServiceStack.Logging.ILog;
using LogManager = ServiceStack.Logging.LogManager;

namespace CaltaVex.ViewModels
{
    /// <summary>
    /// Keeps the unread badge, the paged notification list and the popup queue in step with the
    /// server and with messages pushed through the event aggregator.
    /// </summary>
    public class NotificationsViewModel : Screen, IMenu, IRefresh, IHandle<NewNotification>, 
        IHandle<NotificationExpired>, IHandle<ChatRoomInvite>, IHandle<CancelChatRoomInvite>, IDisposable
    {
        #region consts etc

        private static readonly ILog Log = LogManager.GetLogger(typeof(NotificationsViewModel));

        private const int DefaultTake = 50;

        private int _menuGroup = Constants.MenuGroupMain;
        private readonly Timer _timer;
        private bool _disposed;

        #endregion

        #region properties

        private readonly NotificationsPopupViewModel _popupViewModel;

        private readonly IEventAggregator _eventAggregator;

        private int? _countOnMenu;

        private readonly BindableCollection<NotificationViewModel> _notifications;

        private readonly GlobalNotificationsViewModel _globals;

        private bool _requireRefresh;

        private bool _isBusy;

        private bool _initialized;

        private string _lastEvaluatedId;

        private bool _canLoadMore;

        private bool _refreshPending;

        #endregion

        #region constructors

        /// <summary> Design Mode </summary>
        public NotificationsViewModel()
        {
            _notifications = new BindableCollection<NotificationViewModel>();
            // In this constructor both fields are still null, so the ?? always creates new
            // instances. The injecting constructor runs this() first and then replaces them.
            _globals = _globals ?? new GlobalNotificationsViewModel();
            _popupViewModel = _popupViewModel ?? new NotificationsPopupViewModel { Parent = this };

            // timer
            TimerCallback callback = SessionCallback;
            // The first tick comes 5 seconds after construction and then every 5 minutes. The
            // callback runs on a thread-pool thread, not the UI thread, so it queues CountPolling
            // there, where every request starts.
            _timer = new Timer(callback, null, TimeSpan.FromSeconds(5), TimeSpan.FromMinutes(5));

            UiRefresh();
        }

        private void SessionCallback(object state)
        {
            Execute.BeginOnUIThread(CountPolling);
        }

        public NotificationsViewModel(IEventAggregator eventAggregator, GlobalNotificationsViewModel global) 
            : this()
        {
            _eventAggregator = eventAggregator;
            eventAggregator.SubscribeOnPublishedThread(this);
            _globals = global;
            _popupViewModel = new NotificationsPopupViewModel(eventAggregator) { Parent = this };
        }

        #endregion

        public string IconName
        {
            get { return ClientUiSettingCache.GetMenuItem(Constants.MenuItemNotifications).Icon; }
        }

        public string DefaultIconName
        {
            get { return Constants.DefaultMenuItemInfos[Constants.MenuItemNotifications].Icon; }
        }

        public IIcon Icon { get { return this; } }

        public int MenuGroup
        {
            get { return _menuGroup; }
            set
            {
                _menuGroup = value;
                NotifyOfPropertyChange(() => MenuGroup);
            }
        }

        public string ArrowColor
        {
            get { return "#FFF"; }
        }

        public int? CountOnMenu
        {
            get
            {
                return _countOnMenu;
            }
            set
            {
                if (_countOnMenu == value) return;
                // Zero is stored as null so the menu badge hides instead of showing 0.
                _countOnMenu = value == 0 ? null : value;
                NotifyOfPropertyChange(() => CountOnMenu);
            }
        }

        public BindableCollection<NotificationViewModel> Notifications
        {
            get { return _notifications; }
        }

        public GlobalNotificationsViewModel Globals
        {
            get { return _globals; }
        }

        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                if (_isBusy == value) return;
                _isBusy = value;
                NotifyOfPropertyChange(() => IsBusy);
            }
        }

        public bool RequireRefresh
        {
            get { return _requireRefresh; }
            set
            {
                if (_requireRefresh == value) return;
                _requireRefresh = value;
                NotifyOfPropertyChange(() => RequireRefresh);
            }
        }

        public bool ShowRead
        {
            get { return Config.NotificationShowRead; }
            set
            {
                // The setting is persisted in Config. Changing it reloads the list from the first
                // page, because the existing pages were fetched with the old filter.
                if (Config.NotificationShowRead == value) return;
                Config.NotificationShowRead = value;
                ListRefresh();
                NotifyOfPropertyChange(() => ShowRead);
            }
        }

        protected override Task OnActivatedAsync(CancellationToken cancellationToken)
        {
            ListRefresh();
            return base.OnActivatedAsync(cancellationToken);
        }

        public void ListRefresh(MouseButtonEventArgs args)
        {
            // Only a released left button triggers a refresh. Other buttons, and the press half of
            // the click, are ignored.
            if (args == null
                || args.ChangedButton != MouseButton.Left
                || args.ButtonState != MouseButtonState.Released) return;
            ListRefresh();
        }

        public void ListRefresh()
        {
            // A refresh asked for while a request is in flight waits for it to end
            // (RefreshIfPending), so that request's page cannot land in the fresh list.
            if (IsBusy)
            {
                _refreshPending = true;
                return;
            }

            // Paging state is reset before the first page is requested, so results from the new
            // request start a fresh list.
            RequireRefresh = false;
            _initialized = false;
            Notifications.Clear();
            CanLoadMore = false;

            var req = new ClientNotifications { ExclusiveStartId = null, ShowRead = ShowRead, Take = DefaultTake };
            GetNotificationsAsync(req);
        }

        public bool CanLoadMore
        {
            get { return _canLoadMore; }
            set 
            {
                if (_canLoadMore == value) return;
                _canLoadMore = value;
                NotifyOfPropertyChange(() => CanLoadMore);
            }
        }

        public void LoadMore()
        {
            if (IsBusy || !CanLoadMore) return;

            // no more data
            if (_initialized && string.IsNullOrEmpty(_lastEvaluatedId))
            {
                CanLoadMore = false;
                return;
            }
            var req = new ClientNotifications { ExclusiveStartId = _lastEvaluatedId, ShowRead = ShowRead, Take = DefaultTake };
            GetNotificationsAsync(req);
        }

        public void CountPolling()
        {
            // Take 0 fetches only the unread count and the broadcast list, with no page of
            // notifications.
            var req = new ClientNotifications { ExclusiveStartId = null, ShowRead = ShowRead, Take = 0 };
            GetNotificationsAsync(req); 
        }

        private void GetNotificationsAsync(ClientNotifications req)
        {
            // Only one request runs at a time. A poll or page request that arrives while another
            // is in flight is dropped, not queued (a refresh waits, see ListRefresh).
            if (IsBusy) return;
            IsBusy = true;
 
            var api = IoC.Get<HttpNotificationApi>();
            api.GetNotificationsAsync(req)
               .Success(OnGetNotificationsSuccess)
               .Error(OnGetNotificationsError);
        }

        private void OnGetNotificationsSuccess(ClientNotificationsResponse response)
        {
            // IsBusy is cleared before the UI work is queued, so the next request can start right
            // away.
            IsBusy = false;
            if (response == null)
            {
                Execute.BeginOnUIThread(RefreshIfPending);
                return;
            }

            Execute.BeginOnUIThread(() =>
            {
                // Only page requests (ReqTake > 0) move the paging cursor. A count poll has Take
                // 0, so it must leave _lastEvaluatedId and CanLoadMore as they are.
                if (response.ReqTake > 0)
                {
                    _initialized = true;
                    _lastEvaluatedId = response.LastEvaluatedId;
                    CanLoadMore = !String.IsNullOrEmpty(response.LastEvaluatedId);
                }

                if (!response.Notifications.IsEmpty())
                {
                    Notifications.AddRange(response.Notifications.Select(n => new NotificationViewModel(n)));
                }

                CountOnMenu = response.UnreadCount;
                
                Globals.Refresh(response);
                PublishNotificationCount();
                // pop global notification once after login
                PopUnviewedSupportNotifications(response);
                RefreshIfPending();
            });
        }

        private void RefreshIfPending()
        {
            if (!_refreshPending) return;
            _refreshPending = false;
            ListRefresh();
        }

        private void PopUnviewedSupportNotifications(ClientNotificationsResponse response)
        {
            if (response.Globals.IsEmpty()) return;

            // Only globals not yet viewed are queued. If the popup is already open, it just
            // receives them.
            var globals = response.Globals.Where(n => !n.Viewed).ToArray();
            _popupViewModel.AddRange(globals);
            if (_popupViewModel.IsActive) return;

            // pop new view
            LaunchPopupOnUiThread();
        }

        private void OnGetNotificationsError(Exception ex)
        {
            IsBusy = false;
            Execute.BeginOnUIThread(RefreshIfPending);
            NetEx.ErrorByTask(Log, "Get notifications fail", ex);
        }

        public void MarkRead(NotificationViewModel notificationViewModel, MouseButtonEventArgs eventArgs)
        {
            if (NetEx.AllNull(notificationViewModel, eventArgs))
            {
                Log.Warn("Method binding issue, notificationViewModel or MouseButtonEventArgs is null");
            }
            if (eventArgs.ChangedButton != MouseButton.Left ||
                eventArgs.ButtonState != MouseButtonState.Released) return;
            MarkRead(notificationViewModel, true);
        }

        public void MarkRead(NotificationViewModel vm, bool navigate)
        {
            // mark read earlier or read is requested
            if (vm.ReadRequestSent || vm.Viewed)
            {
                if (navigate) Navigation(vm.Type, vm.TypeId, vm.Link);
                return;
            }

            var req = new NotificationReadRequest { Id = vm.Id, Type = vm.Type, Unread = true };
            var api = IoC.Get<HttpNotificationApi>();

            api.ReadNotificationAsync(req)
               .Success(MarkReadOnSuccess)
               .Error(MarkReadOnError);

            // set flag until success or error, and then manually change it to true;
            // this is the limitation, for the most cases, reqeust sent once.
            vm.ReadRequestSent = true;

            if (!navigate) return;
            Navigation(vm.Type, vm.TypeId, vm.Link);
        }

        private static void Navigation(int type, int typeId, string link)
        {
            if (Application.Current == null) return;

            if (!string.IsNullOrWhiteSpace(link))
            {
                OpenLink(link);
            }
            else
            {
                // Without a link, only types 1 and 2 navigate, using TypeId as the ticket id.
                // Every other type does nothing.
                if (type != Constants.TypeTicket && type != Constants.TypeTicketNote) return;

                var shell = Application.Current.MainWindow.DataContext as ShellViewModel;
                if (shell == null) return;
                shell.NavigateToTicketId(typeId);
                // Brings the main window back to normal state so the opened ticket is visible.
                AppBootstrapper.ChangeRootViewStatus(WindowState.Normal, false);
            }
        }

        private static void OpenLink(string link)
        {
            try
            {
                Uri uri;
                // Only absolute http or https links reach Process.Start. Other schemes and
                // relative or malformed strings are logged and skipped.
                if (!Uri.TryCreate(link.Trim(), UriKind.Absolute, out uri)
                    || (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps))
                {
                    Log.Warn("Open link skipped, unsupported link: " + link);
                    return;
                }
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(uri.AbsoluteUri) { UseShellExecute = true });
            }
            catch (Exception ex)
            {
                // Failures to start the browser are logged and not rethrown, so a bad link cannot
                // break the click handler.
                Log.Error("Open link fail, Link: "+link, ex);
            }
        }

        private void MarkReadOnSuccess(NotificationReadResponse response)
        {
            if (response == null) return;

            Execute.BeginOnUIThread(() =>
            {
                // A null UnreadCount leaves the current badge unchanged.
                if (response.UnreadCount != null) CountOnMenu = response.UnreadCount;
                if (response.Ids.IsEmpty())
                {
                    PublishNotificationCount();
                    return;
                }

                // A set gives constant-time lookups when matching ids against the popup and the
                // list.
                var ids = response.Ids.ToHashSet();

                // remove from popup; naturally close popup if no child left
                _popupViewModel.RemoveRange(ids);

                if (Notifications.IsEmpty())
                {
                    PublishNotificationCount();
                    return;
                }

                var children = Notifications.Where(notification => ids.Contains(notification.Id)).ToArray();

                // When read items are hidden they are removed from the list. Otherwise they stay
                // in the list and are marked viewed.
                if (!ShowRead)
                {
                    Notifications.RemoveRange(children);
                }
                else
                {
                    foreach (var child in children)
                    {
                        child.Viewed = true;
                    }
                }
                PublishNotificationCount();
            });
        }

        private static void MarkReadOnError(Exception ex)
        {
            NetEx.ErrorByTask(Log, "Mark read notification fail", ex);
        }

        public void MarkAllRead()
        {
            // No is the default button, so pressing Enter does not mark everything read.
            var result = MessageBox.Show("Are you sure you want to mark all notifications as read?",
                Config.GetWindowCaption(),
                MessageBoxButton.YesNo,
                MessageBoxImage.Question,
                MessageBoxResult.No,
                MessageBoxOptions.DefaultDesktopOnly);

            if (result != MessageBoxResult.Yes) return;

            var api = IoC.Get<HttpNotificationApi>();
            api.ReadAllNotificationsAsync().Success(MarkAllOnSuccess).Error(MarkAllOnError);
        }

        private void MarkAllOnSuccess()
        {
            Execute.BeginOnUIThread(() =>
            {
                // The server has marked all items read, so the badge is cleared without waiting
                // for a poll.
                CountOnMenu = null;
                _popupViewModel.RemoveAll();
                Globals.ReadAll();

                if (!ShowRead)
                {
                    Notifications.Clear();
                }
                else
                {
                    foreach (var child in Notifications)
                    {
                        child.Viewed = true;
                    }
                }
                PublishNotificationCount();
            });
        }

        private static void MarkAllOnError(Exception ex)
        {
            NetEx.ErrorByTask(Log, "Mark all notifications read fail.", ex);
        }

        public void Popup()
        {
            // This creates a new popup instance, separate from _popupViewModel, so items queued
            // there do not appear in it.
            var vm = new NotificationsPopupViewModel();
            AppBootstrapper.WindowManager.ShowWindow(vm);
        }

        #region event handlers

        public Task HandleAsync(NewNotification message, CancellationToken cancellationToken)
        {
            if (message.New == null) return Task.CompletedTask;

            Execute.BeginOnUIThread(() =>
            {
                // The new item is counted locally but not inserted into Notifications.
                // RequireRefresh marks the list as stale until it is reloaded.
                CountOnMenu = (CountOnMenu ?? 0) + 1;
                Globals.TryAdd(message.New);
                RequireRefresh = true;
                _popupViewModel.Add(message.New);
                LaunchPopupOnUiThread();
                PublishNotificationCount();
            });
            return Task.CompletedTask;
        }

        public Task HandleAsync(NotificationExpired message, CancellationToken cancellationToken)
        {
            Execute.BeginOnUIThread(() =>
            {
                var isPartOfGlobals = Globals.Expired(message.Id);
                if (!isPartOfGlobals) return;

                // The count drops only when the expired item was one of the globals. A count of 1
                // or null becomes null, and 3 becomes 2.
                CountOnMenu = CountOnMenu > 1 ? CountOnMenu - 1 : null;
                PublishNotificationCount();
            });
            return Task.CompletedTask;
        }

        #endregion

        private void LaunchPopupOnUiThread()
        {
            Execute.BeginOnUIThread(LaunchPopup);
        }

        private void LaunchPopup()
        {
            // With no queued items, no window is shown.
            if (!_popupViewModel.ContainChild) return;
            // A popup that already has a view is activated instead of opening a second window.
            var popup = _popupViewModel.GetView() as Window;
            if (popup != null) popup.Activate();
            else
            {
                AppBootstrapper.WindowManager.ShowWindow(_popupViewModel);
            }
        }

        private void PublishNotificationCount()
        {
            var total = CountOnMenu ?? 0;
            var globals = Globals.Count;
            PublishNotificationCount(total, globals);
        }

        private void PublishNotificationCount(int total, int globals)
        {
            // The design-mode constructor sets no aggregator, so counts are not published in that
            // case.
            if (_eventAggregator == null) return;
            var msg = new NotificationCountMsg { Total = total, Broadcast = globals };
            _eventAggregator.PublishOnUIThreadAsync(msg);
        }

        #region style UI

        public void UiRefresh(bool heavy = false)
        {
            NotifyOfPropertyChange(() => IconName);
            DisplayName = ClientUiSettingCache.GetMenuItem(Constants.MenuItemNotifications).Name;
        }

        #endregion

        #region dispose

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~NotificationsViewModel()
        {
            Dispose(false);
        }

        /// <summary>
        /// Timer and popup are disposed only on an explicit Dispose. The finalizer path touches no
        /// managed objects.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed) return;
            if (disposing)
            {
                _timer.Dispose();
                _popupViewModel.Dispose();
            }
            _disposed = true;
        }

        #endregion


        public Task HandleAsync(ChatRoomInvite message, CancellationToken cancellationToken)
        {
            // Invites missing either the sender or the room are logged and ignored.
            if (message.From == null || message.Room == null)
            {
                Log.Warn("Received room invite, but From and Room object been missing.");
                return Task.CompletedTask;
            }

            Execute.BeginOnUIThread(() =>
            {
                _popupViewModel.AddChatInvite(message);
                // This already runs on the UI thread, so the popup is launched directly.
                LaunchPopup();
            });
            return Task.CompletedTask;
        }

        public Task HandleAsync(CancelChatRoomInvite message, CancellationToken cancellationToken)
        {
            Execute.BeginOnUIThread(() => _popupViewModel.RemoveChatInvite(message));
            return Task.CompletedTask;
        }
    }
}
