/*
 * Server-sent event telling a client that an invitation to a chat room was withdrawn. It carries
 * only the room id, under the wire key "rid". GetReceiverName and GetSelector return the static
 * receiver name and selector unchanged.
 */
using System.Runtime.Serialization;
using ServiceStack;

namespace BrideMex.Messaging.ServiceModel.Chat
{
    [DataContract]
    [Api("When room invitation is canceled. This is broadcast to client when inviter canceled their invitation.")]
    public class CancelChatRoomInvite : IServerEventDto
    {
        public const string Selector = "chat.CancelChatRoomInvite";
        public static string ReceiverName { get { return "chat"; } }

        [DataMember(Name = "rid")]
        [ApiMember(Description = "Chat Room Id", DataType="String")]
        public string RoomId { get; set; }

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
