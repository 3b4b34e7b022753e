/*
 * A Caliburn.Micro screen for one chat room. It keeps the room's subscriber list and pages chat
 * history from the messaging service client. It also reacts to room messages, membership changes,
 * user state changes and connection changes published on the event aggregator. On activation it
 * loads the room and the newest messages if not yet initialized, and it queries channel state to
 * decide whether joining is offered. Incoming messages go into the view once history has loaded;
 * before that they only mark the room unread. Most changes to Subs are posted to the UI thread
 * through Execute.BeginOnUIThread, and closing unsubscribes from the aggregator before closing the
 * view.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Caliburn.Micro;
using BrideMex.Common;
using BrideMex.Messaging.ServiceModel;
using BrideMex.Messaging.ServiceModel.Chat;
using BrideMex.Messaging.ServiceModel.Types;
using CaltaVex.Controls;
using CaltaVex.Messaging;
using CaltaVex.Models.Chat;
using CaltaVex.Models.Messaging;
using CaltaVex.Repository;
using CaltaVex.Views;
using ServiceStack;
using ServiceStack.Logging;
using ILog = ServiceStack.Logging.ILog;
using LogManager = ServiceStack.Logging.LogManager;

namespace CaltaVex.ViewModels
{
    public class ChatViewModel : Screen,
        IHandle<ChatMessageToRoom>,
        IHandle<RoomSubsChanged>,
        IHandle<UserStateUpdated>,
        IHandle<ConnectionStateChanged>,
        IChatDocViewModel,
        IChatRoom
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof (ChatViewModel));
        /// <summary>
        /// Page size used for the first load, for every later history page and for a refresh.
        /// </summary>
        private const int InitialMessageLoadLimit = 100;
        /// <summary>
        /// Shared by all instances and resolved from IoC the first time ServerConfig is read.
        /// </summary>
        private static ServerConfig _serverConfig;

        private readonly IEventAggregator _eventAggregator;
        private bool _canJoinChat;
        private MessagingEngine _engine;
        private bool _hasUnread;
        private bool _isBusy;
        /// <summary>
        /// Paging cursor returned with the last history page. When Initialized is true, null means
        /// no older messages remain; before the first load it is null too, and the first request
        /// then fetches the newest messages.
        /// </summary>
        private string _lastEvaluatedId;
        private bool _noMoreHistory;
        private string _summary;
        private bool _joinChatBusy;
        private string _companyName;

        public ChatViewModel()
        {
            Subs = new BindableCollection<ChatUserViewModel>();
        }

        /// <summary>
        /// Copies room properties through PopulateWithRoom and seeds Subs from the room's
        /// subscribers. It subscribes to the aggregator so the four HandleAsync overloads receive
        /// events; with a null aggregator no events arrive and join responses are not republished.
        /// </summary>
        public ChatViewModel(ChatRoom room, IEventAggregator aggregator) : this()
        {
            this.PopulateWithRoom(room);
            RoomId = room.RoomId;
            if (!room.Subs.IsEmpty())
                Subs.AddRange(room.Subs.Select(sub => new ChatUserViewModel(sub)));
            _eventAggregator = aggregator;
            if (aggregator != null)
                aggregator.SubscribeOnPublishedThread(this);
        }

        public BindableCollection<ChatUserViewModel> Subs { get; private set; }

        public static ServerConfig ServerConfig
        {
            get { return _serverConfig ?? (_serverConfig = IoC.Get<ServerConfig>()); }
        }

        public static string UserId
        {
            // Null when the messaging settings are not valid, which makes IsChatting false.
            get { return ServerConfig.Messaging.IsValid() ? ServerConfig.Messaging.UserAuthId : null; }
        }

        public bool Initialized { get; private set; }

        public bool HasUnread
        {
            get { return _hasUnread; }
            set
            {
                if (_hasUnread == value) return;
                _hasUnread = value;
                NotifyOfPropertyChange(() => HasUnread);
            }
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

        public bool NoMoreHistory
        {
            get { return _noMoreHistory; }
            set
            {
                if (_noMoreHistory == value) return;
                _noMoreHistory = value;
                NotifyOfPropertyChange(() => NoMoreHistory);
            }
        }

        public string LastEvaluatedId
        {
            get { return _lastEvaluatedId; }
            set
            {
                // Both CanLoadHistory and LoadHistoryVisible read this cursor, so both are
                // re-raised with it.
                if (_lastEvaluatedId == value) return;
                _lastEvaluatedId = value;
                NotifyOfPropertyChange(() => LastEvaluatedId);
                NotifyOfPropertyChange(() => CanLoadHistory);
                NotifyOfPropertyChange(() => LoadHistoryVisible);
            }
        }

        public bool ParentIsTicket
        {
            get { return Parent is TicketViewModel; }
        }

        /// <summary>
        /// True only when Subs holds the current user and at least one other member whose state is
        /// available or do-not-disturb. For example, self plus a member in any other state gives
        /// false; adding an available member gives true.
        /// </summary>
        public bool IsChatting 
        {
            get
            {
                var userId = UserId;
                if (string.IsNullOrEmpty(userId)) return false;

                var hasSelf = false;
                var hasMembers = false;
                foreach (var sub in Subs)
                {
                    if (sub.UserId == userId) hasSelf = true;
                    else if (sub.IsMember && (sub.State == BrideMex.Messaging.ServiceModel.Constants.StateAvailable || sub.State == BrideMex.Messaging.ServiceModel.Constants.StateDoNotDisturb))
                        hasMembers = true;
                    if (hasSelf && hasMembers) return true;
                }
                return false;
            }
        }

        public bool ShowChat
        {
            get { return ServerConfig.UserConfig != null && ServerConfig.UserConfig.ShowChat; }
        }

        public string RoomId { get; set; }

        public string CompanyName
        {
            get { return _companyName; }
            set
            {
                if (_companyName == value) return;
                _companyName = value;
                NotifyOfPropertyChange(() => CompanyName);
            }
        }

        public string Type { get; set; }
        public int TypeId { get; set; }

        public string Summary
        {
            get { return _summary; }
            set
            {
                if (_summary == value) return;
                _summary = value;
                NotifyOfPropertyChange(() => Summary);
            }
        }

        private MessagingEngine Engine
        {
            get { return _engine ?? (_engine = IoC.Get<MessagingEngine>()); }
        }

        public bool CanLoadHistory
        {
            // False before the first load because Initialized is false, and false after the last
            // page because the cursor is null.
            get { return !IsBusy && Initialized && LastEvaluatedId != null; }
        }

        public bool LoadHistoryVisible
        {
            // A missing view counts as being at the top, so only the load conditions then decide.
            get { return CanLoadHistory && ScrollViewerIsAtTop(); }
        }

        public bool CanJoinChat
        {
            // The setter stores only the availability flag, while the getter also reads the live
            // connection, which is why the connection handler re-raises this property.
            get { return Engine.IsConnected() && !JoinChatBusy && _canJoinChat; }
            set
            {
                if (_canJoinChat == value) return;
                _canJoinChat = value;
                NotifyOfPropertyChange(() => CanJoinChat);
            }
        }

        public bool JoinChatBusy
        {
            get { return _joinChatBusy; }
            set
            {
                if (_joinChatBusy == value) return;
                _joinChatBusy = value;
                NotifyOfPropertyChange(() => JoinChatBusy);
                NotifyOfPropertyChange(() => CanJoinChat);
            }
        }

        /// <summary>
        /// LoadHistoryVisible depends on the view's scroll position, which raises no change notice
        /// of its own, so the view must call this.
        /// </summary>
        public void ScrollChanged()
        {
            NotifyOfPropertyChange(() => CanLoadHistory);
            NotifyOfPropertyChange(() => LoadHistoryVisible);
        }

        public Task HandleAsync(ChatMessageToRoom message, CancellationToken cancellationToken)
        {
            // Messages for other rooms and messages with empty text are dropped.
            if (message.ToRoomId != RoomId || string.IsNullOrEmpty(message.Message) ) return Task.CompletedTask;
            // The sender is added here on the calling thread and checked again on the UI thread
            // below; the second Any check stops a duplicate entry when the first add already ran.
            if (message.From != null && !Subs.Any(sub => sub.UserId == message.From.UserId))
            {
                Subs.Add(new ChatUserViewModel(message.From));
                NotifyOfPropertyChange(() => IsChatting);
            }
            var from = message.From;
            if (from != null) Execute.BeginOnUIThread(() =>
            {
                if (Subs.Any(sub => sub.UserId == from.UserId)) return;
                Subs.Add(new ChatUserViewModel(from));
                NotifyOfPropertyChange(() => IsChatting);
            });
            ReceiveMessageOnUiThread(message);
            return Task.CompletedTask;
        }

        public Task HandleAsync(RoomSubsChanged message, CancellationToken cancellationToken)
        {
            if (message.Enters.IsEmpty() && message.Leaves.IsEmpty()) return Task.CompletedTask;
            if (RoomId != message.ToRoomId) return Task.CompletedTask;

            Execute.BeginOnUIThread(() =>
            {
                // Index of current subscribers by UserId: known users entering get their state
                // updated in place, while unknown users are appended and their names collected for
                // the notice.
                var subIds = Subs.ToDictionaryEx(u => u.UserId);
                var leaves = new HashSet<string>(message.Leaves.OrEmpty());
                var joins = new List<string>();
                foreach (var user in message.Enters.OrEmpty())
                {
                    ChatUserViewModel sub;
                    if (subIds.TryGetValue(user.UserId, out sub)) sub.State = user.State;
                    else
                    {
                        joins.Add(user.Name);
                        Subs.Add(new ChatUserViewModel(user));
                    }
                }
                // Entries with a null UserId are dropped along with leavers, so they also appear
                // in the "left room" notice.
                var removed = Subs.Where(sub => sub.UserId == null || leaves.Contains(sub.UserId)).ToArray();
                Subs.RemoveRange(removed);
                NotifyOfPropertyChange(() => IsChatting);
                if (!joins.IsEmpty())
                {
                    // Already on the UI thread, so ReceiveMessage is called directly. Entering
                    // users A and B produce the text "A; B join room".
                    ReceiveMessage(new ChatMessageToRoom
                    {
                        From = null,
                        Message = string.Format("{0} join room", string.Join("; ", joins)),
                        MsgType = ChatMessageType.Info,
                        Time = DateTime.UtcNow,
                        ToRoomId = RoomId
                    });
                }
                if (!removed.IsEmpty())
                {
                    ReceiveMessage(new ChatMessageToRoom
                    {
                        From = null,
                        Message = string.Format("{0} left room",
                            string.Join("; ", removed.Select(user => user.Name))),
                        MsgType = ChatMessageType.Info,
                        Time = DateTime.UtcNow,
                        ToRoomId = RoomId
                    });
                }
            });
            return Task.CompletedTask;
        }

        public Task HandleAsync(UserStateUpdated message, CancellationToken cancellationToken)
        {
            Execute.BeginOnUIThread(() =>
            {
                // Only subscribers matching the updated user are touched.
                foreach (var sub in Subs.Where(sub => sub.UserId == message.UserAuthId))
                {
                    // This returns from the whole lambda, so a matching entry already in the new
                    // state ends processing for any later matches.
                    if (sub.State == message.State) return;
                    sub.State = message.State;
                    NotifyOfPropertyChange(() => IsChatting);
                    // Posted again to the UI thread, so the info message is queued after the
                    // current pass.
                    ReceiveMessageOnUiThread(new ChatMessageToRoom
                    {
                        From = null,
                        Message = string.Format("{0} state change to {1}", sub.Name, message.State.TranslateState()),
                        MsgType = ChatMessageType.Info,
                        Time = DateTime.UtcNow,
                        ToRoomId = RoomId
                    });
                }
            });
            return Task.CompletedTask;
        }

        public Task HandleAsync(ConnectionStateChanged message, CancellationToken cancellationToken)
        {
            // The only effect of a connection change here is on CanJoinChat, whose getter checks
            // Engine.IsConnected().
            Execute.BeginOnUIThread(() => NotifyOfPropertyChange(() => CanJoinChat));
            return Task.CompletedTask;
        }

        private void ReceiveMessageOnUiThread(ChatMessageToRoom message)
        {
            Execute.BeginOnUIThread(() => ReceiveMessage(message));
        }

        /// <summary>
        /// Before history has loaded the view is not written to: the room is marked unread, and the
        /// window flashes unless the parent is a ticket or the message is a system message. After
        /// loading, the message is added and non-system messages flash.
        /// </summary>
        private void ReceiveMessage(ChatMessageToRoom message)
        {
            if (!Initialized)
            {
                HasUnread = true;
                if (!ParentIsTicket && !ChatDocumentEx.IsSystem(message)) FlashAndPlaySound();
            }
            else
            {
                AddMessage(message);
                if (!ChatDocumentEx.IsSystem(message)) FlashAndPlaySound();
            }
        }

        public void AddMessage(ChatMessageToRoom message)
        {
            // Does nothing when no IChatDocView is attached.
            var view = GetView() as IChatDocView;
            if (view == null) return;
            view.AddChatMessage(message);
        }

        public void JoinChat()
        {
            // JoinChatBusy stops a second join request while one is pending; both callbacks reset
            // it.
            if (JoinChatBusy) return;
            JoinChatBusy = true;
            Engine.JoinTicketRoom(new ClientJoinTicketChat {EntityId = TypeId, Queue = true},
                OnJoinRoomSuccess, OnJoinRoomError);
        }

        private void OnJoinRoomError(string msg)
        {
            JoinChatBusy = false;
            // A blank error text only clears the busy flag. Otherwise the text is shown as an info
            // message with no sender and no room id.
            if (string.IsNullOrWhiteSpace(msg)) return;
            ReceiveMessageOnUiThread(new ChatMessageToRoom
            {
                MsgType = ChatMessageType.Info, Time = DateTime.UtcNow, Message = msg
            });
        }

        private void OnJoinRoomSuccess(ClientJoinTicketChatResponse response)
        {
            JoinChatBusy = false;
            // The busy flag is already cleared, so a null response only logs and leaves the screen
            // able to retry.
            if (response == null || response.Room == null)
            {
                Log.ErrorFormat("Join room success with result empty. Type: {0}, TypeId: {1}", Type, TypeId);
                return;
            }

            Execute.BeginOnUIThread(() =>
            {
                RefreshRoom(response.Room);
                if (_eventAggregator == null) return;
                // The join response is republished so other subscribers learn about the joined
                // room.
                _eventAggregator.PublishOnUIThreadAsync(response);
            });
        }

        public void RefreshRoom(ChatRoom room)
        {
            // Rooms with a different id are ignored; the subscriber list is replaced, not merged.
            if (room == null || room.RoomId != RoomId) return;
            Subs.Clear();
            Subs.AddRange(room.Subs.OrEmpty().Select(user => new ChatUserViewModel(user)));
            this.PopulateWithRoom(room);
            NotifyOfPropertyChange(() => IsChatting);
        }

        /// <summary>
        /// Only flashes the main window, and only when it implements IDdWindow; no sound call is
        /// made here.
        /// </summary>
        private static void FlashAndPlaySound()
        {
            if (Application.Current == null) return;
            var window = Application.Current.MainWindow as IDdWindow;
            if (window == null) return;
            window.FlashIfNotActive();
        }

        public void GetChatRoomAsync(int limit, bool includeDetail)
        {
            // Two guards: one request at a time, and once initialized a null cursor means history
            // is exhausted.
            if (IsBusy) return;
            if (Initialized && LastEvaluatedId == null) return;

            var request = new GetChatRoom
            {
                Type = Type,
                TypeId = TypeId,
                LastEvaluatedId = LastEvaluatedId,
                NumMessages = limit,
                RoomDetail = includeDetail
            };
            // IsBusy is cleared in both the success and error callbacks.
            IsBusy = true;
            Engine.ServiceClient.GetChatRoomAsync(request).Success(GetChatRoomSuccess).Error(GetChatRoomError);
        }

        private void GetChatRoomError(Exception ex)
        {
            IsBusy = false;
            Log.Error("Get chatroom fail", ex);
        }

        private void GetChatRoomSuccess(GetChatRoomResponse res)
        {
            // Cleared before the null check so a null response does not block later loads.
            IsBusy = false;
            if (res == null)
            {
                Log.Warn("Get ChatRoom retrieve null response");
                return;
            }
            Execute.BeginOnUIThread(() =>
            {
                if (res.Room != null)
                {
                    RefreshRoom(res.Room);
                }
                if (res.Messages == null) return;
                // PopulateMessage is where Initialized becomes true and the cursor advances.
                PopulateMessage(res.Messages);
            });
        }

        public void GetEngineerState()
        {
            Engine.ServiceClient.ChannelStateAsync().Success(OnGetStateSuccess).Error(OnGetStateError);
        }

        private static void OnGetStateError(Exception ex)
        {
            Log.ErrorByTask("Get channel state (engineer availability) error", ex);
        }

        private void OnGetStateSuccess(ChannelStateResponse res)
        {
            // A null response counts as unavailable, and the user setting ShowChat must also allow
            // chat.
            var canJoinChat = res != null && res.IsAvailable;
            CanJoinChat = ShowChat && canJoinChat;
        }

        /// <summary>
        /// Needs an attached view; without one nothing changes, Initialized included, so the next
        /// activation requests again. A page returning cursor "x" sets Initialized, LastEvaluatedId
        /// to "x" and NoMoreHistory false; a page with a null cursor sets NoMoreHistory true and
        /// CanLoadHistory false.
        /// </summary>
        private void PopulateMessage(ChatRoomMessages messages)
        {
            var view = GetView() as IChatDocView;
            if (view == null) return;
            view.AddHistory(messages);
            Initialized = true;
            LastEvaluatedId = messages.LastEvaluatedId;
            NoMoreHistory = LastEvaluatedId == null;
        }

        private bool ScrollViewerIsAtTop()
        {
            var view = GetView() as IChatDocView;
            return view == null || view.IsAtTop();
        }

        protected override Task OnActivatedAsync(CancellationToken cancellationToken)
        {
            // Room detail is requested only on the first load, while channel state is refreshed on
            // every activation.
            if (!Initialized) GetChatRoomAsync(InitialMessageLoadLimit, true);
            GetEngineerState();
            NotifyOfPropertyChange(() => LoadHistoryVisible);
            return base.OnActivatedAsync(cancellationToken);
        }

        public void LoadHistory()
        {
            GetChatRoomAsync(InitialMessageLoadLimit, false);
        }

        public void ResetChatHistory()
        {
            // Clearing Initialized and the cursor lets the next GetChatRoomAsync pass its guards
            // and fetch the newest page; until it arrives, incoming messages only set HasUnread.
            Initialized = false;
            LastEvaluatedId = null;
            var view = GetView() as IChatDocView;
            if (view == null) return;
            view.ClearChatDocument();
        }

        public void RefreshChatHistory()
        {
            ResetChatHistory();
            // Reloads messages without room detail, so Subs is kept as it is.
            GetChatRoomAsync(InitialMessageLoadLimit, false);
        }

        public override Task TryCloseAsync(bool? dialogResult = null)
        {
            // Unsubscribing first stops further events from reaching this screen while it closes.
            if (_eventAggregator != null) _eventAggregator.Unsubscribe(this);
            Execute.BeginOnUIThread(TryCloseView);
            return base.TryCloseAsync(dialogResult);
        }

        private void TryCloseView()
        {
            // The view is closed only if it implements IClose.
            var view = GetView() as IClose;
            if (view == null) return;
            view.TryCloseAsync();
        }
    }
}
