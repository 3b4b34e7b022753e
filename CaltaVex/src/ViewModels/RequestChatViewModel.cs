using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using BrideMex.Messaging.ServiceModel.Chat;
using BrideMex.Messaging.ServiceModel.Types;
using CaltaVex.Messaging;

namespace CaltaVex.ViewModels
{
    /// <summary>
    /// The chat request of one session while it waits in the room's queue for an engineer. The
    /// parent session (IRequestChatContainer) is told when the request timed out.
    /// </summary>
    public class RequestChatViewModel : Screen, IHandle<LeftQueue>
    {
        private readonly string _roomId;
        private bool _isRequesting;

        public RequestChatViewModel(IEventAggregator aggregator, ChatRoom room)
        {
            _roomId = room.RoomId;
            if (aggregator != null) aggregator.SubscribeOnPublishedThread(this);
        }

        /// <summary>
        /// True while the session waits in the queue.
        /// </summary>
        public bool IsRequesting
        {
            get { return _isRequesting; }
            set
            {
                if (_isRequesting == value) return;
                _isRequesting = value;
                NotifyOfPropertyChange(() => IsRequesting);
            }
        }

        /// <summary>
        /// Takes the session out of the room's waiting queue.
        /// </summary>
        public void LeaveQueue()
        {
            if (!IsRequesting) return;
            IsRequesting = false;
            IoC.Get<MessagingEngine>().LeaveQueue(_roomId);
        }

        /// <summary>
        /// The server took this room out of the queue; on a timeout the session offers to leave a
        /// note instead.
        /// </summary>
        public Task HandleAsync(LeftQueue message, CancellationToken cancellationToken)
        {
            if (message == null || message.RoomId != _roomId) return Task.CompletedTask;

            Execute.BeginOnUIThread(() =>
            {
                IsRequesting = false;
                if (!message.Timeout) return;
                var container = Parent as IRequestChatContainer;
                if (container != null) container.QueueTimeout();
            });
            return Task.CompletedTask;
        }
    }
}
