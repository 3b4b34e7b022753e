using Caliburn.Micro;
using BrideMex.Messaging.ServiceModel.Chat;
using ServiceStack;

namespace CaltaVex.Messaging
{
    /// <summary>
    /// Receives the chat events ("chat.*") from the server and forwards them through the shared
    /// publisher; a forced state change goes to the publisher's own state channel.
    /// </summary>
    public class ChatReceiver : ServerEventReceiver
    {
        private NonBlockPublisher _publisher;

        /// <summary>
        /// Resolved from the container on first use and then cached for this receiver.
        /// </summary>
        public NonBlockPublisher Publisher
        {
            get
            {
                return _publisher ?? (_publisher = IoC.Get<NonBlockPublisher>());
            }
        }

        public void ChatMessageToRoom(ChatMessageToRoom dto)
        {
            Publisher.Post(dto);
        }

        public void UserTyping(UserTyping dto)
        {
            Publisher.Post(dto);
        }

        public void RoomSubsChanged(RoomSubsChanged dto)
        {
            Publisher.Post(dto);
        }

        public void UserStateUpdated(UserStateUpdated dto)
        {
            Publisher.Post(dto);
        }

        public void UserSubsUpdated(UserSubsUpdated dto)
        {
            Publisher.Post(dto);
        }

        public void ChatRoomInvite(ChatRoomInvite dto)
        {
            Publisher.Post(dto);
        }

        public void CancelChatRoomInvite(CancelChatRoomInvite dto)
        {
            Publisher.Post(dto);
        }

        public void LeftQueue(LeftQueue dto)
        {
            Publisher.Post(dto);
        }

        public void RoomWaitingListUpdated(RoomWaitingListUpdated dto)
        {
            Publisher.Post(dto);
        }

        public void ForceChangeState(ForceChangeState dto)
        {
            Publisher.ForceChangeState(dto);
        }
    }
}
