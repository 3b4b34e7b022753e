/*
 * Presents one chat room as a Caliburn.Micro screen: it keeps the room's subscriber list, typing
 * indicator, unread flag and send state, and passes messages to the attached chat document view.
 * Aggregator events are filtered by RoomId, and changes to the list or view are queued onto the UI
 * thread with Execute.BeginOnUIThread. History is fetched in pages through GetChatRoomAsync. The
 * first page that reaches the view sets Initialized, and LastEvaluatedId then holds the paging
 * cursor, where null means no pages remain. Reconnects and later activations call
 * SyncChatRoomAsync, which refetches room details unless the cache marks the room's users as
 * retrieved. TryCloseAsync removes the subscriptions and disposes the typing subject set up by the
 * constructors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Reactive.Linq;
using System.Windows;
using Caliburn.Micro;
using BrideMex.Common;
using BrideMex.Messaging.ServiceModel;
using BrideMex.Messaging.ServiceModel.Chat;
using BrideMex.Messaging.ServiceModel.Types;
using CaltaVex.Controls;
using CaltaVex.Messaging;
using CaltaVex.Models;
using CaltaVex.Models.Chat;
using CaltaVex.Models.Messaging;
using CaltaVex.Models.Server.RESTful;
using CaltaVex.Repository;
using CaltaVex.Repository.Server;
using CaltaVex.Views;
using ServiceStack;
using ServiceStack.Logging;
using ILog = ServiceStack.Logging.ILog;
using LogManager = ServiceStack.Logging.LogManager;
using UserSendMsgToRoom = BrideMex.Messaging.ServiceModel.UserSendMsgToRoom;

namespace CaltaVex.ViewModels
{
	/// <summary>
	/// Each IHandle method filters and queues its work, then returns a completed task, so the
	/// publisher never waits for the UI update.
	/// </summary>
	public class ChatSessionViewModel : Screen,
		IHandle<UserTyping>,
		IHandle<ChatMessageToRoom>,
		IHandle<RoomSubsChanged>,
		IHandle<UserStateUpdated>,
		IHandle<AppFocusChanged>,
		IHandle<ConnectionStateChanged>,
		IHandle<AddNoteForKey>,
		IIsMouseOver,
		IChatDocViewModel,
		IRequestChatContainer,
		IChatRoom
	{
		/// <summary>
		/// The typing timestamp starts ten seconds back, so the first Typing call is already past
		/// the three-second gap and sends at once. Throttle emits a key only after five seconds
		/// pass with no newer key. The key check clears TypingName only when the emitted key is
		/// still the latest one recorded in _typingKey.
		/// </summary>
		public ChatSessionViewModel()
		{
			Subs = new BindableCollection<ChatUserViewModel>();
			_lastTimeSentIsTypingNotification = DateTime.UtcNow.AddSeconds(-10);
			_typingThrottle = new System.Reactive.Subjects.Subject<string>();
			_typingThrottle.Throttle(ResetTargetIsTyping)
				.Subscribe(key =>
				{
					if (_typingKey != key) return;
					TypingName = null;
				});
		}

		/// <summary>
		/// PopulateWithRoom copies the room fields, and Subs is seeded from room.Subs, with OrEmpty
		/// treating null as empty. The CollectionChanged hook is attached after that AddRange, so
		/// the seed raises no LimitedSubs or HasMoreSubs notices. The aggregator subscription is
		/// made only when an aggregator is given.
		/// </summary>
		public ChatSessionViewModel(ChatRoom room, IEventAggregator aggregator, MessagingEngine engine, ServerConfig config)
			: this()
		{
			_aggregator = aggregator;
			_engine = engine;
			_config = config;
			this.PopulateWithRoom(room);
			RoomId = room.RoomId;
			Subs.AddRange(room.Subs.OrEmpty().Select(sub => new ChatUserViewModel(sub)));

			if (aggregator != null) aggregator.SubscribeOnPublishedThread(this);

			Subs.CollectionChanged += OnCollectionChanged;
			RequestView = new RequestChatViewModel(aggregator, room) { Parent = this };
		}

		/// <summary>
		/// Both derived properties are computed from Subs and have no change events of their own,
		/// so every add, remove or clear on Subs re-raises them.
		/// </summary>
		private void OnCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
		{
			NotifyOfPropertyChange(() => LimitedSubs);
			NotifyOfPropertyChange(() => HasMoreSubs);
		}

		public ICache Cache
		{
			get
			{
				// Resolved from the IoC container on first use and reused after that.
				return _cache ?? (_cache = IoC.Get<ICache>());
			}
		}
		private ICache _cache;

		public RequestChatViewModel RequestView { get; private set; }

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
		private bool _noMoreHistory;

		public string LastEvaluatedId
		{
			get { return _lastEvaluatedId; }
			set
			{
				// CanLoadHistory and LoadHistoryVisible both read the cursor, so they are
				// re-raised with it.
				if (_lastEvaluatedId == value) return;
				_lastEvaluatedId = value;
				NotifyOfPropertyChange(() => LastEvaluatedId);
				NotifyOfPropertyChange(() => CanLoadHistory);
				NotifyOfPropertyChange(() => LoadHistoryVisible);
			}
		}

		public bool Initialized { get; private set; }
		public bool CanLoadHistory
		{
			get
			{
				// Once Initialized, a null LastEvaluatedId means the history is exhausted.
				return !IsBusy && Initialized && LastEvaluatedId != null;
			}
		}
		/// <summary>
		/// Also requires the document view to be scrolled to the top. With no view attached,
		/// ScrollViewerIsAtTop counts as true.
		/// </summary>
		public bool LoadHistoryVisible
		{
			get
			{
				return CanLoadHistory && ScrollViewerIsAtTop();
			}
		}
		public BindableCollection<ChatUserViewModel> Subs { get; private set; }

		public IEnumerable<ChatUserViewModel> LimitedSubs
		{
			get
			{
				// Orders by State descending and keeps the first MaxVisibleSubs (3). For example,
				// with five subscribers two are left out, and HasMoreSubs is true.
				return Subs.OrderByDescending(sub => sub.State).Take(MaxVisibleSubs);
			}
		}

		public bool HasMoreSubs
		{
			get
			{
				return Subs.Count > MaxVisibleSubs;
			}
		}

		public string RoomId { get; set; }

		public string TypeName
		{
			get
			{
				return "Ticket";
			}
		}

		public string TypeVector
		{
			get
			{
				return "M22.256,12.354C22.062,12.159,21.678,12,21.402,12h-8.898C12.229,12,12,12.225,12,12.5v8.899 " +
					"c0,0.274,0.161,0.659,0.355,0.853l13.391,13.39c0.194,0.193,0.514,0.193,0.707,0l9.193-9.193c0.193-0.193,0.194-0.512,0-0.707 " +
					"L22.256,12.354z M18.414,18.414c-0.781,0.781-2.047,0.781-2.828,0c-0.781-0.781-0.781-2.047,0-2.828 " +
					"c0.781-0.781,2.047-0.781,2.828,0C19.195,16.367,19.195,17.633,18.414,18.414z";
			}
		}

		public string CompanyName
		{
			get
			{
				return _companyName;
			}
			set
			{
				if (_companyName == value) return;
				_companyName = value;
				NotifyOfPropertyChange(() => CompanyName);
			}
		}
		private string _companyName;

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

		public string TypingName
		{
			get { return _typingName; }
			set
			{
				if (_typingName == value) return;
				_typingName = value;
				NotifyOfPropertyChange(() => TypingName);
				NotifyOfPropertyChange(() => ChatHelpMessage);
			}
		}

		/// <summary>
		/// True only when connected, the current user id is known, and Subs holds both the current
		/// user and at least one other member not in the offline state. The loop stops once both
		/// are seen. For example, [self, online member] gives true, and [self, offline member]
		/// gives false.
		/// </summary>
		public bool IsChatting
		{
			get
			{
				//not chat in progress if offline
				var isConnected = _engine.IsConnected();
				if (!isConnected) return false;
				var currUser = UserId;
				if (string.IsNullOrEmpty(currUser)) return false;
				var isJoined = false;
				var hasMember = false;

				foreach (var sub in Subs)
				{
					if (sub.UserId == currUser) isJoined = true;
					else if (sub.IsMember && sub.State != BrideMex.Messaging.ServiceModel.Constants.StateOffline)
						hasMember = true;

					if (isJoined && hasMember) return true;
				}
				return false;
			}
		}

		/// <summary>
		/// Runs the same scan as IsChatting but maps the outcome to text. After the loop, finding
		/// no online member gives the waiting text; otherwise an online member exists but the
		/// current user is not in Subs.
		/// </summary>
		public string NewMessageTooltip
		{
			get
			{
				//not chat in progress if offline
				var isConnected = _engine.IsConnected();
				if (!isConnected) return "You have been disconnected from the chat server";
				var currUser = UserId;
				if (string.IsNullOrEmpty(currUser)) return "Your presence is unknown, please try again later";
				var isJoined = false;
				var hasMember = false;
				foreach (var sub in Subs)
				{
					if (sub.UserId == currUser) isJoined = true;
					else if (sub.IsMember && sub.State != BrideMex.Messaging.ServiceModel.Constants.StateOffline)
						hasMember = true;

					if (isJoined && hasMember) return "Message";
				}
				return !hasMember ? "Waiting on remote agent to join room" : "Please join the chat room to send a message";
			}
		}

		public string NewMessage
		{
			get { return _newMessage; }
			set
			{
				// No equality check here, so resetting to an empty string always refreshes the
				// bound text box.
				_newMessage = value;
				NotifyOfPropertyChange(() => NewMessage);
			}
		}

		public DateTime? LastMessageReceived
		{
			get { return _lastMessageReceived; }
			set
			{
				_lastMessageReceived = value;
				NotifyOfPropertyChange(() => LastMessageReceived);
				NotifyOfPropertyChange(() => ChatHelpMessage);
			}
		}

		/// <summary>
		/// Typing takes priority over the last-received time. {0:d} and {0:t} format the same value
		/// as short date and short time in the current culture.
		/// </summary>
		public string ChatHelpMessage
		{
			get
			{
				if (!string.IsNullOrEmpty(TypingName)) return TypingName + " is typing";

				if (!LastMessageReceived.HasValue) return null;
				return string.Format("Last message received on {0:d} at {0:t}", LastMessageReceived);
			}
		}

		public string UserId
		{
			get
			{
				// Null when there is no config or the messaging settings are not valid. IsChatting
				// and NewMessageTooltip treat null or empty as unknown presence.
				return (_config != null && _config.Messaging.IsValid())
					? _config.Messaging.UserAuthId
					: null;
			}
		}

		public bool IsMouseOver
		{
			get { return _isMouseOver; }
			set
			{
				if (_isMouseOver == value) return;
				_isMouseOver = value;
				NotifyOfPropertyChange(() => IsMouseOver);
				NotifyOfPropertyChange(() => MouseOverOrActive);
			}
		}

		public bool MouseOverOrActive
		{
			// IsActive comes from the base Screen, so activation and deactivation re-raise this
			// property themselves.
			get { return IsMouseOver || IsActive; }
		}

		/// <summary>
		/// Clears the unread mark only when the application regains focus while this screen is the
		/// active one.
		/// </summary>
		public Task HandleAsync(AppFocusChanged message, CancellationToken cancellationToken)
		{
			Execute.BeginOnUIThread(() =>
			{
				if (message.IsActive && IsActive)
					HasUnread = false;
			});
			return Task.CompletedTask;
		}

		public Task HandleAsync(ChatMessageToRoom message, CancellationToken cancellationToken)
		{
			// Drops messages for other rooms and messages with empty text.
			if (message.ToRoomId != RoomId || string.IsNullOrEmpty(message.Message)) return Task.CompletedTask;
			var from = message.From;
			if (from != null)
			{
				// A sender not yet in Subs is added, and a member sender is also reported to the
				// parent container. This work is queued before ReceiveMessageOnUiThread queues the
				// display of the message.
				Execute.BeginOnUIThread(() =>
				{
					if (!Subs.Any(sub => sub.UserId == from.UserId)) //new user
					{
						Subs.Add(new ChatUserViewModel(from));
						IsChattingChanged();

						if (from.IsMember)
						{
							MemberJoined();
						}

					}
				});
			}

			ReceiveMessageOnUiThread(message);
			return Task.CompletedTask;
		}

		/// <summary>
		/// Both properties depend on Subs and on the connection state, so any change to either is
		/// announced through this pair.
		/// </summary>
		private void IsChattingChanged()
		{
			NotifyOfPropertyChange(() => IsChatting);
			NotifyOfPropertyChange(() => NewMessageTooltip);
		}

		public Task HandleAsync(RoomSubsChanged message, CancellationToken cancellationToken)
		{
			// Ignored when there are no enters and no leaves, or when the event is for another
			// room.
			if (message.Enters.IsEmpty() && message.Leaves.IsEmpty()) return Task.CompletedTask;
			if (RoomId != message.ToRoomId) return Task.CompletedTask;

			Execute.BeginOnUIThread(() =>
			{
				// Indexes the current subscribers by UserId, so an entering user who is already
				// present only gets a State update, not a second row.
				var subsDict = Subs.ToDictionaryEx(u => u.UserId);
				var leaves = new HashSet<string>(message.Leaves.OrEmpty());
				var joinedUsers = new List<string>(); //for sys message
				bool hasMemberJoinChat = false;
				foreach (var sub in message.Enters.OrEmpty())
				{
					ChatUserViewModel existingUserVM;
					if (subsDict.TryGetValue(sub.UserId, out existingUserVM)) //user already exists, just update state
						existingUserVM.State = sub.State;
					else //user not exists, add new user in list
					{
						joinedUsers.Add(sub.Name);
						Subs.Add(new ChatUserViewModel(sub));

						if (sub.IsMember) hasMemberJoinChat = true;
					}
				}

				// Removes the listed leavers plus any subscriber with a null UserId. ToArray fixes
				// the list before RemoveRange changes Subs, and the same array supplies the names
				// in the leave notice.
				var removes = Subs.Where(sub => sub.UserId == null || leaves.Contains(sub.UserId)).ToArray();
				Subs.RemoveRange(removes);

				IsChattingChanged();
				// For example, Enters A (new) and B (existing) with Leaves C give "A has joined
				// the room" and "C has left the room".
				SysMessageJoinedList(joinedUsers);
				SysMessageLeft(removes);

				if (hasMemberJoinChat)
					MemberJoined();
			});
			return Task.CompletedTask;
		}

		private void SysMessageJoinedList(List<string> join)
		{
			// Names are joined with "; " into a single notice, for example "A; B has joined the
			// room".
			if (join.IsEmpty()) return;
			ReceiveMessage( //UI thread
				new ChatMessageToRoom
				{
					From = null,
					Message = string.Format("{0} has joined the room", string.Join("; ", join)),
					MsgType = BrideMex.Messaging.ServiceModel.Constants.MsgTypeSys,
					Time = DateTime.UtcNow,
					ToRoomId = RoomId
				});
		}

		private void SysMessageLeft(params ChatUserViewModel[] removes)
		{
			if (removes.IsEmpty()) return;
			ReceiveMessage( //UI thread
				new ChatMessageToRoom
				{
					From = null,
					Message = string.Format("{0} has left the room", string.Join("; ", removes.Select(user => user.Name))),
					MsgType = BrideMex.Messaging.ServiceModel.Constants.MsgTypeSys,
					Time = DateTime.UtcNow,
					ToRoomId = RoomId
				});
		}

		public Task HandleAsync(UserStateUpdated message, CancellationToken cancellationToken)
		{
			Execute.BeginOnUIThread(() =>
				{
					// Each subscriber whose UserId matches UserAuthId gets the new State and a
					// system line with the translated state. If a match already has that state,
					// the handler stops there without posting a notice.
					foreach (var sub in Subs.Where(sub => sub.UserId == message.UserAuthId))
					{
						if (sub.State == message.State) return;

						sub.State = message.State;
						IsChattingChanged();
						ReceiveMessageOnUiThread(new ChatMessageToRoom //UI thread
						{
							From = null,
							Message = string.Format("{0} is now {1}", sub.Name, message.State.TranslateState()),
							MsgType = BrideMex.Messaging.ServiceModel.Constants.MsgTypeSys,
							Time = DateTime.UtcNow,
							ToRoomId = RoomId
						});
					}
				});
			return Task.CompletedTask;
		}

		public Task HandleAsync(UserTyping message, CancellationToken cancellationToken)
		{
			if (RoomId != message.ToRoomId) return Task.CompletedTask;

			// The key pairs the sender id with the receive time in round-trip format, so it
			// identifies this particular typing event.
			var key = string.Format("{0}:{1:o}", message.FromUserId, DateTime.UtcNow);
			Execute.BeginOnUIThread(() =>
				{
					// Subs is read on the UI thread, where it changes. Typing from a user not in
					// Subs is logged and dropped.
					var user = Subs.FirstOrDefault(sub => sub.UserId == message.FromUserId);
					if (user == null)
					{
						Log.WarnFormat("Typing event received for room {0}, but user does not exist within room's subscription list {1}", message.ToRoomId, message.FromUserId);
						return;
					}
					// The key is stored before OnNext, so the throttle callback can tell whether
					// this event is still the newest after five quiet seconds.
					_typingKey = key;
					_typingThrottle.OnNext(key);
					TypingName = user.Name;
				});
			return Task.CompletedTask;
		}

		public Task HandleAsync(ConnectionStateChanged message, CancellationToken cancellationToken)
		{
			// On the UI thread, the chat state is always refreshed, and a disconnect also leaves
			// the request queue.
			Execute.BeginOnUIThread(() =>
				{
					IsChattingChanged();
					if (message.IsConnected) return;
					//leave room waiting queue, don't leave room, because new connection create new authentication and new userId
					var requestVm = RequestView;
					if (requestVm != null) requestVm.LeaveQueue();
				});


			// Only a change to connected goes on. It clears the cached users-retrieved flag so the
			// next sync refetches. An active screen syncs right away, and an inactive one syncs on
			// its next activation.
			if (!message.IsConnectedChanged || !message.IsConnected) return Task.CompletedTask; //reconnected and sync
			Cache.RemoveRoomUsersRetrieved(RoomId);
			if (!IsActive) return Task.CompletedTask;
			//reconnected and sync this section again if it is active 
			SyncChatRoomAsync();
			return Task.CompletedTask;
		}

		public void PopulateQueueState(IQueueState state)
		{
			// Only a non-null state that is in the queue sets IsRequesting. A not-in-queue state
			// leaves the request view unchanged.
			if (state == null || !state.InQueue) return;
			RequestView.IsRequesting = state.InQueue;
		}

		#region chatView

		private void SetUnread()
		{
			// Unread is marked only on inactive screens. Activation and app focus clear it.
			if (IsActive) return;
			HasUnread = true;
		}
		/// <summary>
		/// Nothing flashes when no WPF application is running or when the main window does not
		/// implement IDdWindow.
		/// </summary>
		private static void FlashAndPlaySound()
		{
			if (Application.Current == null)
			{
				//we are probably running on nunit, display trace statment to allow debugging
				System.Diagnostics.Debug.WriteLine("Unable to get Application.Current...");
				return;
			}

			var ddWindow = Application.Current.MainWindow as IDdWindow;
			if (ddWindow == null) return;

			ddWindow.FlashIfNotActive();
		}

		/// <summary>
		/// Receive message from server or UI thread
		/// </summary>
		private void ReceiveMessageOnUiThread(ChatMessageToRoom message, BroadcastLink tokenLink = null)
		{
			Execute.BeginOnUIThread(() =>
				ReceiveMessage(message, tokenLink));
		}

		/// <summary>
		/// Receive message from current user, system, or server 
		/// </summary>
		private void ReceiveMessage(ChatMessageToRoom message, BroadcastLink tokenLink = null)
		{
			// Messages that the document helper rejects are dropped before any unread mark or
			// flash.
			if (!ChatDocumentEx.CanAdd(message)) return;
			SetUnread(); //show unread first

			// Normal messages that arrive before the first history page has loaded are not added to
			// the document; they only flash the window.
			if (message.MsgType == BrideMex.Messaging.ServiceModel.Constants.MsgTypeDefault && !Initialized)
			{
				FlashAndPlaySound();
				return;
			}
			if (message.IsSystem()) AddSystemMessage(message, tokenLink);
			else AddMessage(message);
			// Stamped with local time, which ChatHelpMessage shows, while the system messages
			// built here carry UTC times.
			LastMessageReceived = DateTime.Now;

			// Only non-system messages flash the window, so join, leave and state notices update
			// the view quietly.
			if (!ChatDocumentEx.IsSystem(message))
				FlashAndPlaySound();
		}

		private bool ScrollViewerIsAtTop()
		{
			var chatDocView = this.GetView() as IChatDocView;
			return chatDocView == null || chatDocView.IsAtTop();
		}

		private void AddMessage(ChatMessageToRoom message)
		{
			// Dropped when no IChatDocView is attached. This view model keeps no copy of the
			// messages it displays.
			var chatDocView = this.GetView() as IChatDocView;
			if (chatDocView == null) return;
			chatDocView.AddChatMessage(message);
		}

		private void AddSystemMessage(ChatMessageToRoom message, BroadcastLink tokenLink)
		{
			var chatDocView = this.GetView() as IChatDocView;
			if (chatDocView == null) return;
			chatDocView.AddSystemMessage(message, tokenLink);
		}
		#endregion

		#region Actions
		/// <summary>
		/// Blank input is cleared and not sent. Otherwise the box is emptied before sending, so
		/// after a failed send only the system notice remains.
		/// </summary>
		public void SendMessage()
		{
			if (string.IsNullOrWhiteSpace(NewMessage))
			{
				NewMessage = string.Empty;
				return;
			}

			var message = NewMessage.Trim();
			NewMessage = string.Empty;
			SendMessage(message);
		}

		/// <summary>
		/// Returns when Subs is empty; otherwise sends at most one typing notice per three seconds.
		/// For example, calls at 0 s, 1 s and 3.2 s send at 0 s and 3.2 s.
		/// </summary>
		public void Typing()
		{
			var currentUser = Subs.FirstOrDefault();
			if (currentUser == null) return;

			if ((DateTime.UtcNow - _lastTimeSentIsTypingNotification).TotalSeconds < SendIsTypingTimeSpan.TotalSeconds) return;

			_lastTimeSentIsTypingNotification = DateTime.UtcNow;
			_engine.SendUserTypingInRoom(new UserTypingInRoom { RoomId = RoomId });
		}

		/// <summary>
		/// Tells the engine first, then closes this screen, which detaches its subscriptions.
		/// </summary>
		public void LeaveRoom()
		{
			_engine.LeaveRoom(RoomId);
			TryCloseAsync();
		}
		#endregion

		/// <summary>
		/// Sends only while IsChatting holds. A false result from the engine posts a failure notice
		/// into the document.
		/// </summary>
		private void SendMessage(string message)
		{
			//too short msg or offline then ignore
			if (string.IsNullOrWhiteSpace(message)) return;
			if (!IsChatting) return;
			var isOk = _engine.SendMsgToRoomAsync(new UserSendMsgToRoom { RoomId = RoomId, Message = message });
			if (isOk) return;

			ReceiveMessageOnUiThread(new ChatMessageToRoom //UI thread
			{
				From = null,
				Message = "Your message could not be sent, please try again later",
				MsgType = BrideMex.Messaging.ServiceModel.Constants.MsgTypeSys,
				Time = DateTime.UtcNow,
				ToRoomId = RoomId
			});
		}

		/// <summary>
		/// A room whose users the cache already marks as retrieved is not synced again until that
		/// mark is removed, as ConnectionStateChanged does.
		/// </summary>
		private bool CanSyncChatRoom()
		{
			if (RoomId == null) return false;
			var isCached = Cache.GetRoomUsersRetrieved(RoomId);
			return !isCached;
		}

		/// <summary>
		/// Requests room details with no messages and no cursor, so it refreshes Subs without
		/// touching history paging. _isSyncRoom and IsBusy keep it from overlapping another fetch,
		/// and either callback clears _isSyncRoom.
		/// </summary>
		private void SyncChatRoomAsync()
		{
			if (_isSyncRoom || _isBusy) return;
			if (!CanSyncChatRoom()) return;

			var request = new GetChatRoom
			{
				Type = Type,
				TypeId = TypeId,
				LastEvaluatedId = null,
				NumMessages = 0,
				RoomDetail = true
			};

			_isSyncRoom = true;
			_engine.ServiceClient.GetChatRoomAsync(request)
				.Success(SyncChatRoomSuccess)
				.Error(SyncChatRoomError);
		}

		private void SyncChatRoomError(Exception ex)
		{
			_isSyncRoom = false;
			Log.ErrorByTask("Get chatroom fail", ex);
		}

		private void SyncChatRoomSuccess(GetChatRoomResponse res)
		{
			_isSyncRoom = false;
			if (res == null || res.Room == null)
			{
				Log.Warn("Sync ChatRoom retrieve null response");
				return;
			}

			// RefreshRoom changes Subs, so it is queued on the UI thread.
			Execute.BeginOnUIThread(() => RefreshRoom(res.Room));
		}

		/// <summary>
		/// Pages history backwards from LastEvaluatedId. Before Initialized the cursor is null and
		/// the first page is requested. After Initialized, a null cursor means nothing is left.
		/// IsBusy is set before the call and cleared in either callback.
		/// </summary>
		public void GetChatRoomAsync(int limit, bool includeDetail)
		{
			if (IsBusy) return;
			if (Initialized && LastEvaluatedId == null) return; //no more history

			var request = new GetChatRoom
			{
				Type = Type,
				TypeId = TypeId,
				LastEvaluatedId = LastEvaluatedId,
				NumMessages = limit,
				RoomDetail = includeDetail
			};

			IsBusy = true;
			_engine.ServiceClient.GetChatRoomAsync(request)
				.Success(GetChatRoomSuccess)
				.Error(GetChatRoomError);
		}

		private void GetChatRoomError(Exception ex)
		{
			IsBusy = false;
			Log.ErrorByTask("Get chatroom fail", ex);
		}

		/// <summary>
		/// Room details and messages are applied in one UI-thread pass. A response with no Messages
		/// leaves Initialized and the cursor unchanged.
		/// </summary>
		private void GetChatRoomSuccess(GetChatRoomResponse res)
		{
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
				PopulateMessage(res.Messages);
			});
		}

		/// <summary>
		/// Requires the view. Without it the page is discarded and Initialized stays false, so the
		/// next activation asks for the first page again. Initialized is set before the cursor, so
		/// CanLoadHistory already reads it when the cursor setter raises its change.
		/// </summary>
		private void PopulateMessage(ChatRoomMessages messages)
		{
			var chatDocView = this.GetView() as IChatDocView;
			if (chatDocView == null) return;

			chatDocView.AddHistory(messages);
			Initialized = true;
			LastEvaluatedId = messages.LastEvaluatedId;
			NoMoreHistory = LastEvaluatedId == null;
		}

		/// <summary>
		/// Replaces the whole subscriber list with the server copy and marks the room's users as
		/// retrieved. After that, SyncChatRoomAsync skips until the mark is cleared. A room with a
		/// different RoomId is ignored.
		/// </summary>
		public void RefreshRoom(ChatRoom room)
		{
			if (room == null || room.RoomId != RoomId) return;

			Cache.SetRoomUsersRetrieved(RoomId);
			Subs.Clear();
			Subs.AddRange(room.Subs.OrEmpty().Select(user => new ChatUserViewModel(user)));
			this.PopulateWithRoom(room);
			IsChattingChanged();
		}

		public void LoadHistory()
		{
			// Loads the next 100 older messages without room details.
			GetChatRoomAsync(InitialMessageLoadLimit, false);
		}

		protected override async Task OnActivatedAsync(CancellationToken cancellationToken)
		{
			HasUnread = false;
			// The first activation loads the first 100 messages with room details. Later
			// activations only resync the subscriber list.
			if (!Initialized)
				GetChatRoomAsync(InitialMessageLoadLimit, true);
			else
				SyncChatRoomAsync();

			// MouseOverOrActive is raised after the base call, once IsActive has changed.
			await base.OnActivatedAsync(cancellationToken);
			NotifyOfPropertyChange(() => MouseOverOrActive);
		}

		protected override async Task OnDeactivateAsync(bool close, CancellationToken cancellationToken)
		{
			await base.OnDeactivateAsync(close, cancellationToken);
			// IsActive turns false only after this returns, so the change is raised from the queue.
			Execute.BeginOnUIThread(() => NotifyOfPropertyChange(() => MouseOverOrActive));
		}

		/// <summary>
		/// Detaches from Subs, the aggregator and the typing subject before the base close.
		/// </summary>
		public override Task TryCloseAsync(bool? dialogResult = null)
		{
			Subs.CollectionChanged -= OnCollectionChanged;
			if (_aggregator != null) _aggregator.Unsubscribe(this);

			if (_typingThrottle != null)
			{
				_typingThrottle.OnCompleted();
				_typingThrottle.Dispose();
			}

			Execute.BeginOnUIThread(TryCloseView); //avoid known exception
			return base.TryCloseAsync(dialogResult);
		}

		private void TryCloseView()
		{
			// The view is closed only if it implements IClose.
			var closeableView = this.GetView() as IClose;
			if (closeableView == null) return;
			closeableView.TryCloseAsync();
		}

		/// <summary>
		/// Called on scroll, because the top-of-view check behind LoadHistoryVisible has no change
		/// event of its own.
		/// </summary>
		public void ScrollChanged()
		{
			NotifyOfPropertyChange(() => CanLoadHistory);
			NotifyOfPropertyChange(() => LoadHistoryVisible);
		}

		#region IChatSessionContainer

		/// <summary>
		/// Reports a joining member to the parent when the parent is an IChatSessionContainer; with
		/// any other parent nothing happens.
		/// </summary>
		private void MemberJoined()
		{
			var container = Parent as IChatSessionContainer;
			if (container == null) return;
			container.MemberJoinChat(this);
		}

		public void ClosePanel()
		{
			var container = Parent as IChatSessionContainer;
			if (container == null) return;
			container.ClosePanel();
		}

		#endregion

		#region RequestChat

		/// <summary>
		/// The notice text contains the same [LeaveNote] token as the BroadcastLink. The link
		/// carries an AddNoteForKey keyed by RoomId, which is the message
		/// HandleAsync(AddNoteForKey) responds to.
		/// </summary>
		public void QueueTimeout()
		{
			var sysMessage = new ChatMessageToRoom
			{
				From = null,
				Message = "No one has answered your chat request. [LeaveNote], or try again later",
				MsgType = BrideMex.Messaging.ServiceModel.Constants.MsgTypeSys,
				Time = DateTime.UtcNow,
				ToRoomId = RoomId
			};

			var link = new BroadcastLink
			{
				LinkText = "Leave a ticket note",
				Token = "[LeaveNote]",
				BroadcastObj = new AddNoteForKey { Key = RoomId }
			};
			ReceiveMessageOnUiThread(sysMessage, link);
		}

		public Task HandleAsync(AddNoteForKey message, CancellationToken cancellationToken)
		{
			// Only the session whose RoomId matches the key opens the note dialog.
			if (message.Key != RoomId) return Task.CompletedTask;
			Execute.BeginOnUIThread(CreateNote);
			return Task.CompletedTask;
		}

		/// <summary>
		/// Shows a modal note dialog. When the dialog returns true, a ticket note is created with
		/// TypeId as the ticket id. Success posts a "Note created" notice, and failure is only
		/// logged.
		/// </summary>
		private void CreateNote()
		{
			var noteViewModel = new NoteViewModel("Add a ticket note", "Write your note here")
			{
				HelpText = "This will add a new note to this ticket",
				Title = string.Format("{0}: {1}", TypeName, Summary)
			};
			var result = AppBootstrapper.WindowManager.ShowDialog(noteViewModel);
			if (!result.GetValueOrDefault() || !result.HasValue) return;

			var httpTicketApi = IoC.Get<HttpTicketApi>();

			httpTicketApi.CreateTicketNoteAsync(new CreateTicketNoteRequest
			{
				TicketId = TypeId,
				Note = noteViewModel.GetNote()
			})
			.Success(OnAddNoteSuccess)
			.Error(OnAddNoteError);
		}

		private void OnAddNoteError(Exception ex)
		{
			Log.Error("Create ticket note in chat session fail. RoomId: " + RoomId, ex);
		}

		private void OnAddNoteSuccess()
		{
			ReceiveMessageOnUiThread(new ChatMessageToRoom
			{
				From = null,
				Message = "Note created",
				MsgType = BrideMex.Messaging.ServiceModel.Constants.MsgTypeSys,
				Time = DateTime.UtcNow,
				ToRoomId = RoomId
			});
		}

		public void NavigateTo()
		{
			// Navigates only for the type "ticket" with a positive TypeId, and only when the main
			// window's DataContext is a ShellViewModel.
			if (Type != "ticket" || TypeId <= 0) return;
			var shell = Application.Current.MainWindow.DataContext as ShellViewModel;
			if (shell == null) return;
			shell.NavigateToTicketId(TypeId);
		}
		#endregion

		#region Fields
		private static readonly ILog Log = LogManager.GetLogger(typeof (ChatSessionViewModel));

		private readonly IEventAggregator _aggregator;
		private readonly ServerConfig _config;
		private readonly MessagingEngine _engine;

		private const int InitialMessageLoadLimit = 100;
		private const int MaxVisibleSubs = 3;

		/// <summary>
		/// Minimum gap between outgoing typing notices sent by Typing.
		/// </summary>
		private static readonly TimeSpan SendIsTypingTimeSpan = TimeSpan.FromSeconds(3);
		/// <summary>
		/// Quiet period after the last incoming typing event before TypingName is cleared.
		/// </summary>
		private static readonly TimeSpan ResetTargetIsTyping = TimeSpan.FromSeconds(5);

		private readonly System.Reactive.Subjects.Subject<string> _typingThrottle;
		private bool _hasUnread;
		private bool _isBusy;
		/// <summary>
		/// Set while a SyncChatRoomAsync request is in flight; kept apart from IsBusy, which covers
		/// history loads.
		/// </summary>
		private bool _isSyncRoom;
		private bool _isMouseOver;

		private string _lastEvaluatedId;
		private DateTime? _lastMessageReceived;
		private DateTime _lastTimeSentIsTypingNotification;
		private string _newMessage;
		private string _summary;
		/// <summary>
		/// Key of the newest typing event, compared in the throttle callback.
		/// </summary>
		private string _typingKey;
		private string _typingName;

		#endregion
	}
}
