/*
 * Keeps one chat session view model per subscribed room and exposes at most one of them as the
 * open panel. Room lists come from a RoomSubscriptions request, which runs on subscription-change
 * events, on reconnects and on a 15-minute timer. The timer skips the request when the cache says
 * a refresh already happened. The success handler adds new rooms and closes dropped ones on the UI
 * thread. Every activate or deactivate recomputes ShowPanel from ActiveItem, copies it to the
 * shared indicator and tells the parent container, which is also told of every item-count change.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Caliburn.Micro;
using BrideMex.Common;
using BrideMex.Messaging.ServiceModel;
using BrideMex.Messaging.ServiceModel.Chat;
using BrideMex.Messaging.ServiceModel.Types;
using CaltaVex.Messaging;
using CaltaVex.Models.Messaging;
using CaltaVex.Repository;
using CaltaVex.Views;
using ServiceStack;
using ServiceStack.Logging;
using ILog = ServiceStack.Logging.ILog;
using LogManager = ServiceStack.Logging.LogManager;

namespace CaltaVex.ViewModels
{
    public class ChatSessionsViewModel : Conductor<ChatSessionViewModel>.Collection.OneActive,
        IHandle<UserSubsUpdated>,
        IHandle<ClientJoinTicketChatResponse>,
        IHandle<ActivateChatSession>,
        IHandle<ConnectionStateChanged>,
        IChatSessionContainer
    {
        /// <summary>
        /// Null when the parameterless constructor is used, and sessions created here then receive
        /// a null aggregator.
        /// </summary>
        private readonly IEventAggregator _aggregator;
        private ServerConfig _config;
        private MessagingEngine _engine;
        private bool _showPanel;
        private ChatSessionsIndicator _indicator;
        private ICache _cache;

        /// <summary>
        /// Kept in a field so the timer stays referenced. It fires first after 15 minutes and then
        /// every 15 minutes on a thread-pool thread.
        /// </summary>
        private readonly Timer _refreshTimer;

        public ChatSessionsViewModel()
        {
            // Any add or remove can change HasContent, so the parent container is told on every
            // collection change.
            Items.CollectionChanged += OnItemsChanged;

            _refreshTimer = new Timer(OnRefreshTimer, null, TimeSpan.FromMinutes(15), TimeSpan.FromMinutes(15));
        }

        private void OnRefreshTimer(object state)
        {
            UpdateSubscriptionsAvoidSpam();
        }

        public ChatSessionsViewModel(IEventAggregator aggregator) : this()
        {
            _aggregator = aggregator;
            // Handlers run on the publishing thread, which is why the handlers below marshal work
            // that touches Items to the UI thread.
            if (aggregator != null) aggregator.SubscribeOnPublishedThread(this);
        }

        public ICache Cache
        {
            // Resolved from the IoC container on first access and reused afterwards, and
            // Indicator, Engine and Config follow the same pattern.
            get { return _cache ?? (_cache = IoC.Get<ICache>()); }
        }

        public ChatSessionsIndicator Indicator
        {
            get { return _indicator ?? (_indicator = IoC.Get<ChatSessionsIndicator>()); }
        }

        public MessagingEngine Engine
        {
            get { return _engine ?? (_engine = IoC.Get<MessagingEngine>()); }
        }

        public ServerConfig Config
        {
            get { return _config ?? (_config = IoC.Get<ServerConfig>()); }
        }

        public bool ShowPanel
        {
            get { return _showPanel; }
            set
            {
                // Setting the same value does nothing. Otherwise the value is copied to the shared
                // indicator, bindings are notified, and the parent container hears of it.
                if (_showPanel == value) return;

                _showPanel = value;
                Indicator.ShowPanel = value;

                NotifyOfPropertyChange(() => ShowPanel);
                OnShowPanelChanged();
            }
        }

        public bool HasContent
        {
            get { return Items.Count > 0; }
        }

        public IChatSessionsContainer Container
        {
            // Stored as the conductor's Parent. Reads return null when the parent does not
            // implement IChatSessionsContainer, and the notify helpers below then do nothing.
            get { return Parent as IChatSessionsContainer; }
            set
            {
                Parent = value;
                NotifyOfPropertyChange(() => Container);
            }
        }

        public void ClosePanel()
        {
            // Activating null leaves ActiveItem null, so the override below hides the panel.
            ActivateItemAsync(null);
        }

        public override async Task ActivateItemAsync(ChatSessionViewModel item, CancellationToken cancellationToken = default)
        {
            await base.ActivateItemAsync(item, cancellationToken);
            // Derived from ActiveItem after the base call, so the panel shows exactly when a
            // session is active.
            ShowPanel = ActiveItem != null;
        }

        public override async Task DeactivateItemAsync(ChatSessionViewModel item, bool close, CancellationToken cancellationToken = default)
        {
            await base.DeactivateItemAsync(item, close, cancellationToken);
            // Recomputed here because the base call may change or clear ActiveItem.
            ShowPanel = ActiveItem != null;
        }

        private void OnItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            var container = Container;
            if (container == null) return;

            container.HasContentUpdated();
        }

        private void OnShowPanelChanged()
        {
            var container = Container;
            if (container == null) return;

            container.ShowPanelUpdated();
        }

        /// <summary>
        /// Replaces the base version. A non-null item not yet in Items is appended, an item already
        /// present is left where it is, and the item is parented to this conductor. A session built
        /// elsewhere, as in the join-ticket handler, gets added through here when it is activated.
        /// </summary>
        protected override ChatSessionViewModel EnsureItem(ChatSessionViewModel newItem)
        {
            
            if (newItem != null)
            {
                var existingIndex = Items.IndexOf(newItem);
                if (existingIndex == -1) //new item
                {
                    Items.Add(newItem);
                }
            }

            var child = newItem as IChild;

            if (child != null && child.Parent != this)
            {
                child.Parent = this;
            }

            return newItem;
        }

        protected override Task OnActivatedAsync(CancellationToken cancellationToken)
        {
            // Pushes the current panel state to the container whenever this view model activates.
            OnShowPanelChanged();
            return base.OnActivatedAsync(cancellationToken);
        }

        public void Select(object context)
        {
            var session = context as ChatSessionViewModel;
            if (session == null)
            {
                Log.Warn("Chat sessions select session fail, context is not session. Type: " + (context == null ? null : context.GetType()));
                return;
            }

            // Sessions not in Items are ignored. Choosing the already-active session closes the
            // panel, so selection toggles.
            if (!Items.Contains(session)) return;

            if (ActiveItem == session) ClosePanel();
            else ActivateItemAsync(session);
        }

        private static readonly ILog Log = LogManager.GetLogger(typeof (ChatSessionsViewModel));

        private static void RetrieveSubscriptionFail(Exception ex)
        {
            Log.Error("Retrieve room subscription list fail.", ex);
        }

        /// <summary>
        /// Marks the refresh in the cache first, even for an empty list, and an empty list leaves
        /// existing sessions open. Otherwise, with sessions for rooms A and B and a response
        /// listing B and C, B is removed from the lookup and C gets a new session. A is left in the
        /// lookup and is closed.
        /// </summary>
        private void RetrieveSubscriptionSuccess(RoomSubscriptionsResponse res)
        {
            if (res == null) return;

            Cache.SetSubRoomsRefreshed();

            if (res.Rooms.IsEmpty())
            {
                Log.Info("Retrieved room subscription, result is empty");
            }
            else
                Execute.BeginOnUIThread(() =>
                {
                    var current = Items.ToDictionaryEx(vm => vm.RoomId);

                    // Entries that are null or have no RoomId are skipped.
                    foreach(var room in res.Rooms.Where(r => r != null && !string.IsNullOrEmpty(r.RoomId)))
                    {
                        ChatSessionViewModel model;
                        current.TryGetValue(room.RoomId, out model);
                        if (model == null)
                        {
                            var session = new ChatSessionViewModel(room, _aggregator, Engine, Config);
                            Items.Add(session);
                        }
                        else current.Remove(model.RoomId);
                    }

                    // Whatever remains in the lookup belongs to rooms no longer subscribed.
                    foreach (var removedSession in current.Values)
                    {
                        removedSession.TryCloseAsync();
                    }
                });
        }

        public Task HandleAsync(UserSubsUpdated message, CancellationToken cancellationToken)
        {
            UpdateSubscriptions();
            return Task.CompletedTask;
        }

        public Task HandleAsync(ConnectionStateChanged message, CancellationToken cancellationToken)
        {
            // Only a transition into the connected state triggers a reload. Clearing the cached
            // refresh flag lets the timer retry if this request fails, since only success sets it
            // again.
            if (!message.IsConnectedChanged || !message.IsConnected) return Task.CompletedTask;

            Cache.RemoveSubRoomsRefreshed();

            UpdateSubscriptions();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Runs on the timer thread. Errors are caught because an exception escaping a timer
        /// callback would go unhandled.
        /// </summary>
        private void UpdateSubscriptionsAvoidSpam()
        {
            try
            {
                var hasRefreshed = Cache.GetSubRoomsRefreshed();
                if (hasRefreshed) return;

                UpdateSubscriptions();
            }
            catch (Exception e)
            {
                Log.Error("Timed update subscriptions encounter error", e);
            }
        }

        private void UpdateSubscriptions()
        {
            var client = Engine.ServiceClient;
            // No request is sent while the engine has no service client. Results arrive through
            // the success or error callbacks, not as a return value.
            if (client == null) return;
            client.PostAsync(new RoomSubscriptions())
            .Success(RetrieveSubscriptionSuccess)
            .Error(RetrieveSubscriptionFail);
        }

        public Task HandleAsync(ClientJoinTicketChatResponse message, CancellationToken cancellationToken)
        {
            if (message.Room == null)
            {
                return Task.CompletedTask;
            }

            Execute.BeginOnUIThread(() =>
            {
                // Reuses the session for the room if present. Otherwise it creates one, which
                // activation then adds through EnsureItem.
                var item = Items.FirstOrDefault(session => session.RoomId == message.Room.RoomId)
                    ?? new ChatSessionViewModel(message.Room, _aggregator, Engine, Config);

                item.PopulateQueueState(message);

                ActivateItemAsync(item);
            });
            return Task.CompletedTask;
        }

        public Task HandleAsync(ActivateChatSession message, CancellationToken cancellationToken)
        {
            if (message.RoomId == null) return Task.CompletedTask;

            Execute.BeginOnUIThread(() =>
            {
                // Only existing sessions are activated, and unknown room ids are ignored.
                var session = Items.FirstOrDefault(item => item.RoomId == message.RoomId);
                if (session == null) return;
                ActivateItemAsync(session);
            });
            return Task.CompletedTask;
        }

        public void MemberJoinChat(ChatSessionViewModel session)
        {            
            if (session == null) return;

            // An open conversation is never replaced, so a join only opens its session when
            // nothing is active.
            if (ActiveItem != null) return;

            ActivateItemAsync(session);

            // Without a WPF application object or a main window implementing IDdWindow, the
            // session still opens but nothing flashes.
            if (Application.Current == null) return;

            var window = Application.Current.MainWindow as IDdWindow;
            if (window == null) return;

            window.FlashIfNotActive();
        }
    }
}
