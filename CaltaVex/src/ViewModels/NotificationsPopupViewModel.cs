#region using

using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Caliburn.Micro;
using BrideMex.Common;
using BrideMex.Messaging.ServiceModel.Chat;
using BrideMex.Messaging.ServiceModel.Notify;
using CaltaVex.Models.Server.Notifications;

#endregion

namespace CaltaVex.ViewModels
{
	/// -------------------------------------------------------------------------------------------------
	/// <summary>   A notifications popup view model. </summary>
	/// -------------------------------------------------------------------------------------------------
	public class NotificationsPopupViewModel : Screen, IChatInviteContainer, IDisposable
	{
		/// -------------------------------------------------------------------------------------------------
		/// <summary>   Initializes a new instance of the <see cref="NotificationsPopupViewModel" /> class. </summary>
		/// -------------------------------------------------------------------------------------------------
		public NotificationsPopupViewModel()
		{
			DisplayName = Config.GetWindowCaption();
			_notifications = new BindableCollection<NotificationViewModel>();
			_chatInvites = new BindableCollection<ChatInviteViewModel>();

			if (!Execute.InDesignMode)
			{
				Notifications.CollectionChanged += OnCollectionChanged;
				// This System.Threading.Timer runs Callback every 3 seconds on a thread-pool
				// thread, not the UI thread.
				_timer = new Timer(Callback, null, TimeSpan.FromSeconds(3), TimeSpan.FromSeconds(3));
			}
		}

		/// -------------------------------------------------------------------------------------------------
		/// <summary>   Initializes a new instance of the <see cref="NotificationsPopupViewModel" /> class. </summary>
		/// -------------------------------------------------------------------------------------------------
		/// <param name="aggregator">   The aggregator. </param>
		public NotificationsPopupViewModel(IEventAggregator aggregator) : this()
		{
			// A null aggregator is allowed and skips the subscription.
			aggregator?.SubscribeOnPublishedThread(this);
		}

		public bool IsMouseOver { get; set; }

		private DateTime CloseTimeUtc { get; set; }

		public BindableCollection<NotificationViewModel> Notifications => _notifications;
		public BindableCollection<ChatInviteViewModel> ChatInvites => _chatInvites;

		/// <summary>
		/// The view shows at most 5 entries, and HasMoreNotifications flags the rest.
		/// </summary>
		public IEnumerable<NotificationViewModel> LimitedNotifications => Notifications.Take(5);

		public bool HasMoreNotifications => Notifications.Count > 5;

		public bool ContainChild => Notifications.Count > 0 || ChatInvites.Count > 0;

		public void RemoveInvite(ChatInviteViewModel target)
		{
			if (target == null)
			{
				TryCloseAsync();
				return;
			}

			// The invite is disposed before it leaves the collection.
			target.Dispose();
			ChatInvites.Remove(target);
			TryCloseAsync();
		}

		/// <summary>   Releases unmanaged and - optionally - managed resources. </summary>
		public void Dispose()
		{
			Dispose(true);

			GC.SuppressFinalize(this);
		}

		/// -------------------------------------------------------------------------------------------------
		/// <summary>   Executes the 'collection changed' action. </summary>
		/// -------------------------------------------------------------------------------------------------
		/// <param name="sender">   Source of the event. </param>
		/// <param name="e">    Event information to send to registered event handlers. </param>
		private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			// These values come from the collection, so they must be raised by hand on every
			// change.
			NotifyOfPropertyChange(() => LimitedNotifications);
			NotifyOfPropertyChange(() => HasMoreNotifications);
		}

		/// -------------------------------------------------------------------------------------------------
		/// <summary>   A timer callback to remove non global notifications. </summary>
		/// -------------------------------------------------------------------------------------------------
		/// <param name="state">    The state. </param>
		private void Callback(object state)
		{
			if (!IsActive) return;
			// Removal waits until the deadline has passed and the mouse is off the popup. With a
			// 3-second tick and a 10-second deadline, an entry added at t=0 goes between t=10 and
			// about t=13.
			if (DateTime.UtcNow < CloseTimeUtc || IsMouseOver) return;
			// The list is read and changed on the UI thread only.
			Execute.BeginOnUIThread(RemoveNonGlobal);
		}

		/// -------------------------------------------------------------------------------------------------
		/// <summary>   Adds new notification. </summary>
		/// -------------------------------------------------------------------------------------------------
		/// <param name="notification"> The notification. </param>
		public void Add(Notification notification)
		{
			// Duplicate ids are ignored, and they do not extend the deadline.
			if (Notifications.Any(n => n.Id == notification.Id)) return;

			Notifications.Add(new NotificationViewModel(notification));
			ExtendTimer();
		}

		/// -------------------------------------------------------------------------------------------------
		/// <summary>   Add list of notifications. </summary>
		/// -------------------------------------------------------------------------------------------------
		/// <param name="notifications">    A list of notifications. </param>
		public void AddRange(IEnumerable<DdNotification> notifications)
		{
			if (notifications == null) return;

			// ToArray checks against the current collection once, before anything is added. The
			// deadline is extended even when every item was already present.
			ICollection<DdNotification> toAdd = notifications
				.Where(n => !Notifications.Any(vn => vn.Id == n.Id))
				.ToArray();

			Notifications.AddRange(toAdd
				.Select(notification => new NotificationViewModel(notification)));
			ExtendTimer();
		}

		/// -------------------------------------------------------------------------------------------------
		/// <summary>   Remove range of notification via indexes. </summary>
		/// -------------------------------------------------------------------------------------------------
		/// <param name="ids">  Identifiers of notifications. </param>
		public void RemoveRange(HashSet<string> ids)
		{
			// Removal requests are ignored while the popup is inactive.
			if (!IsActive) return;
			if (ids.IsEmpty()) return;
			if (Notifications.IsEmpty()) return;
			// This is a snapshot, so removing items does not change the sequence being enumerated.
			ICollection<NotificationViewModel> toRemove = Notifications.Where(n => ids.Contains(n.Id)).ToArray();
			if (toRemove.IsEmpty()) return;
			Notifications.RemoveRange(toRemove);
			TryCloseAsync();
		}

		/// -------------------------------------------------------------------------------------------------
		/// <summary>   Remove all items. </summary>
		/// -------------------------------------------------------------------------------------------------
		public void RemoveAll()
		{
			Notifications.Clear();
			// The list is always cleared, but the popup only closes when it is active.
			if (IsActive) TryCloseAsync();
		}

		/// -------------------------------------------------------------------------------------------------
		/// <summary>   Extend close timer. </summary>
		/// -------------------------------------------------------------------------------------------------
		private void ExtendTimer()
		{
			CloseTimeUtc = DateTime.UtcNow.AddSeconds(10);
		}

		/// -------------------------------------------------------------------------------------------------
		/// <summary>   Mark items  as read. </summary>
		/// -------------------------------------------------------------------------------------------------
		/// <param name="notificationViewModel">    The notification view model. </param>
		/// <param name="eventArgs">                Mouse button event information. </param>
		/// <param name="isRight">                  True if is right, false if not. </param>
		public void MarkRead(NotificationViewModel notificationViewModel, MouseButtonEventArgs eventArgs, int isRight)
		{
			// Without a NotificationsViewModel parent, nothing is marked or removed; the close
			// attempt fails while items remain.
			var parent = Parent as NotificationsViewModel;
			if (parent == null)
			{
				TryCloseAsync();
				return;
			}
			// The parent marks the item read before it is removed locally. True is passed only
			// when isRight is zero.
			parent.MarkRead(notificationViewModel, isRight==0);
			Notifications.Remove(notificationViewModel);
			TryCloseAsync();
		}

		/// -------------------------------------------------------------------------------------------------
		/// <summary>   Remove all non global notifications. </summary>
		/// -------------------------------------------------------------------------------------------------
		public void RemoveNonGlobal()
		{
			// Entries that require dismissal stay until they expire. ToArray takes a snapshot so
			// the collection is not changed while it is being enumerated.
			ICollection<NotificationViewModel> toRemove = Notifications.Where(n => !n.RequireDismiss || n.IsExpired).ToArray();
			if (toRemove.Count > 0) Notifications.RemoveRange(toRemove);
			// This runs even when nothing was removed; the guard in TryClose decides whether to
			// close.
			TryCloseAsync();
		}

		/// <summary>   Try to close this object. </summary>
		public override Task TryCloseAsync(bool? dialogResult = null)
		{
			// The popup stays open while any notification or invite remains. This is why callers
			// can call TryClose after every removal.
			if (ContainChild) return Task.CompletedTask;
			return base.TryCloseAsync(dialogResult);
		}

		/// <summary>   The on activate. </summary>
		protected override Task OnActivatedAsync(CancellationToken cancellationToken)
		{
			// Activating resets the deadline, so a popup that has just been shown lasts at least
			// 10 seconds.
			ExtendTimer();
			return base.OnActivatedAsync(cancellationToken);
		}

		/// <summary>   The on de activate. </summary>
		/// <param name="close">    True to close. </param>
		protected override Task OnDeactivateAsync(bool close, CancellationToken cancellationToken)
		{
			// Only notifications are cleared here; chat invites survive deactivation.
			Notifications.Clear();
			return Task.CompletedTask;
		}

		/// -------------------------------------------------------------------------------------------------
		/// <summary>   Dispose this class. </summary>
		/// -------------------------------------------------------------------------------------------------
		/// <param name="disposing">    True if disposing. </param>
		protected virtual void Dispose(bool disposing)
		{
			// Repeated calls do nothing. On the finalizer path the timer is left alone.
			if (_disposed) return;

			if (disposing)
			{
				_timer.Dispose();
			}

			_disposed = true;
		}

		private bool _disposed;
		private readonly BindableCollection<NotificationViewModel> _notifications;
		private readonly BindableCollection<ChatInviteViewModel> _chatInvites;
		private readonly Timer _timer;
		public void AddChatInvite(ChatRoomInvite message)
		{
			// Invites are keyed by RoomId. A repeat invite updates the existing entry instead of
			// adding a second one.
			var invite = ChatInvites.FirstOrDefault(i => i.RoomId == message.Room.RoomId);
			if (invite != null)
			{
				invite.RepeatInvite(message.From);
			}
			else
			{
				var result = new ChatInviteViewModel(message.Room, message.From)
				{ Parent = this };

				result.Initial();

				ChatInvites.Add(result);
			}

		}

		public void RemoveChatInvite(CancelChatRoomInvite message)
		{
			// If no invite matches, RemoveInvite gets null and only attempts to close.
			if (String.IsNullOrEmpty(message.RoomId)) return;
			var invite = ChatInvites.FirstOrDefault(i => i.RoomId == message.RoomId);
			RemoveInvite(invite);
		}

		~NotificationsPopupViewModel()
		{
			Dispose(false);
		}
	}
}
