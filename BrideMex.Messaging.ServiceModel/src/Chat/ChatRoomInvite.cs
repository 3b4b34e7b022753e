/*
 * Server-sent event that delivers a room invitation. It carries the inviting user as an SseUser
 * under "f" and the room as a DenormalizedChatRoom under "r". Like the other chat events, it
 * reports receiver "chat" and selector "chat.ChatRoomInvite" through its IServerEventDto methods.
 */
using System.Runtime.Serialization;
using ServiceStack;

namespace BrideMex.Messaging.ServiceModel.Chat
{
    [DataContract]
    [Api("Chat invite to specific room")]
    public class ChatRoomInvite : IServerEventDto
    {
        public const string Selector = "chat.ChatRoomInvite";
        public static string ReceiverName { get { return "chat"; } }

        [DataMember(Name = "f")]
        [ApiMember(Description = "Invitation that sent from (user).")]
        public SseUser From { get; set; }

        [DataMember(Name = "r")]
        [ApiMember(Description = "Basic room infomation.")]
        public DenormalizedChatRoom Room { get; set; }

        #region IServerEventDto Members

        public string GetSelector()
        {
            return Selector;
        }

        public string GetReceiverName()
        {
            return ReceiverName;
        }

        #endregion
    }
}
