/*
 * A Caliburn.Micro screen for one incoming chat invite. It reports receipt, repeat requests,
 * rejection or timeout back to the inviter as room messages through the messaging engine, and
 * joins the ticket room when the invite is accepted. Construction starts a 30-second timer and a
 * two-minute deadline; on each tick Pulse checks the deadline and, once it has passed, sends a
 * timeout notice, leaves the invite and closes. Closing removes the screen from a parent that
 * implements IChatInviteContainer, and Dispose stops the timer.
 */
using System;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows;
using Caliburn.Micro;
using CaltaVex.Messaging;
using CaltaVex.Models.Server.General;
using CaltaVex.Repository;
using BrideMex.Messaging.ServiceModel;
using BrideMex.Messaging.ServiceModel.Chat;
using ServiceStack.Logging;
using ILog = ServiceStack.Logging.ILog;
using LogManager = ServiceStack.Logging.LogManager;

namespace CaltaVex.ViewModels
{
    public class ChatInviteViewModel : Screen, IDisposable
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof (ChatInviteViewModel));
        /// <summary>
        /// Timer subscription that drives Pulse; Dispose releases it so ticks stop.
        /// </summary>
        private readonly IDisposable _timeSubscribe;
        private readonly DateTime _startUtc;
        /// <summary>
        /// Deadline two minutes after _startUtc; with 30-second ticks the timeout is acted on at
        /// the first tick at or after it, about 120 to 150 seconds after construction.
        /// </summary>
        private readonly DateTime _endUtc;
        private IEventAggregator _aggregator;
        private bool _busy;
        private MessagingEngine _engine;
        private ServerConfig _config;
        private bool _disposed;

        public string RoomId { get; private set; }
        public string Summary { get; private set; }
        public string Type { get; private set; }
        public int TypeId { get; private set; }
        public ChatUserViewModel From { get; private set; }

        public MessagingEngine Engine
        {
            // Resolved from IoC on first access and cached; Config and Aggregator follow the same
            // pattern.
            get { return _engine ?? (_engine = IoC.Get<MessagingEngine>()); }
        }

        public ServerConfig Config
        {
            get { return _config ?? (_config = IoC.Get<ServerConfig>()); }
        }

        public IEventAggregator Aggregator
        {
            get { return _aggregator ?? (_aggregator = IoC.Get<IEventAggregator>()); }
        }

        public bool Busy
        {
            get { return _busy; }
            set
            {
                // Skips the change notification when the value is unchanged.
                if (_busy == value) return;
                _busy = value;
                NotifyOfPropertyChange(() => Busy);
            }
        }

        public ChatInviteViewModel()
        {
            // Interval runs on Rx's default scheduler, so Pulse is called off the UI thread; the
            // timestamp value is ignored.
            _timeSubscribe = Observable.Interval(TimeSpan.FromSeconds(30))
                .Timestamp()
                .Subscribe(t => Pulse());

            _startUtc = DateTime.UtcNow;
            _endUtc = _startUtc.AddMinutes(2);
        }

        public ChatInviteViewModel(DenormalizedChatRoom room, SseUser from) : this()
        {
            RoomId = room.RoomId;
            DisplayName = room.DisplayName;
            Summary = room.Summary;
            Type = room.Type;
            TypeId = room.TypeId;
            // Wraps the inviting user; its UserId is the default recipient of every reply.
            From = new ChatUserViewModel(from);
        }

        public string FullName()
        {
            var user = Config.UserConfig;
            // Falls back to "Unknown" when no user config is loaded.
            return user == null ? "Unknown" : string.Format("{0} {1}", user.Firstname, user.Lastname);
        }

        public void Initial()
        {
            // Reports receipt with machine name and Available/Away state; the returned send task
            // is not awaited.
            Engine.SendMsgToRoomAsync(new UserSendMsgToRoom
            {
                RoomId = RoomId,
                Message = string.Format("{0} received discussion invite. Device: {1}, State: {2}",
                    FullName(),
                    Environment.MachineName,
                    GetState()),
                ToUserId = From.UserId,
                Type = 1
            });
        }

        private void Pulse()
        {
            var utcNow = DateTime.UtcNow;

            // Before the deadline a tick does nothing.
            if (utcNow < _endUtc) return;

            Engine.SendMsgToRoomAsync(new UserSendMsgToRoom
            {
                RoomId = RoomId,
                Message = string.Format("Invite to {0} timeout. Device: {1}",
                    FullName(),
                    Environment.MachineName),
                ToUserId = From.UserId,
                Type = 1
            });

            Engine.LeaveInvite(RoomId);
            TryCloseAsync();
        }

        public void RepeatInvite(SseUser from)
        {
            // Replies to the new sender when it carries a user id, otherwise to the original
            // inviter.
            var sendTo = from.UserId ?? From.UserId;
            var duration = DateTime.UtcNow - _startUtc;
            Engine.SendMsgToRoomAsync(new UserSendMsgToRoom
            {
                RoomId = RoomId,
                Message = string.Format("{0} received discussion invite {1} min ago. Device: {2}, State: {3}",
                    FullName(),
                    duration.TotalMinutes.ToString("F2"),
                    Environment.MachineName,
                    GetState()),
                ToUserId = sendTo,
                Type = 1
            });
        }

        private string GetState()
        {
            return Engine.IsUserActive ? "Available" : "Away";
        }

        public void AcceptInvite()
        {
            // Busy blocks a second join request while one is pending; either callback clears it.
            if (Busy) return;

            Busy = true;
            Engine.JoinTicketRoom(
                new ClientJoinTicketChat {EntityId = TypeId},
                OnJoinRoomSuccess,
                OnJoinRoomError);
        }

        private void OnJoinRoomError(string msg)
        {
            Busy = false;
            Log.Error(msg);
        }

        private void OnJoinRoomSuccess(ClientJoinTicketChatResponse response)
        {
            Busy = false;

            // A success callback without a room is treated as a failure and logged with
            // FailMessage when a response exists.
            if (response == null || response.Room == null)
            {
                Log.Error("Client join ticket chat success but response is empty. Msg: " + (response == null ? null : response.FailMessage));
                return;
            }

            if (Aggregator == null) return;

            // Hands the joined room to subscribers on the UI thread, closes this invite, then
            // restores the root window to Normal.
            Aggregator.PublishOnUIThreadAsync(response);
            TryCloseAsync();
            Execute.BeginOnUIThread(() => AppBootstrapper.ChangeRootViewStatus(WindowState.Normal, false));
        }

        public void RejectInvite()
        {
            Engine.SendMsgToRoomAsync(new UserSendMsgToRoom
            {
                RoomId = RoomId,
                Message = string.Format("Invite to {0} has been rejected. Device: {1}",
                    FullName(),
                    Environment.MachineName),
                ToUserId = From.UserId,
                Type = 1
            });

            // Leaves the invite room after notifying the inviter, then closes, as the timeout path
            // does.
            Engine.LeaveInvite(RoomId);
            TryCloseAsync();
        }

        public override async Task TryCloseAsync(bool? dialogResult = null)
        {
            // Base close runs first; the invite is then removed only if the parent is an
            // IChatInviteContainer.
            await base.TryCloseAsync(dialogResult);
            var container = Parent as IChatInviteContainer;
            if (container != null) container.RemoveInvite(this);
        }

        #region IDisposable

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (_disposed) return;
            // The timer subscription is released only on an explicit Dispose; the finalizer path
            // only sets the flag.
            if (disposing)
            {
                if (_timeSubscribe != null) _timeSubscribe.Dispose();
            }

            _disposed = true;
        }

        ~ChatInviteViewModel()
        {
            Dispose(false);
        }

        #endregion
    }
}
