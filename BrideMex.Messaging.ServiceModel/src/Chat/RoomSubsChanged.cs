/*
 * Server-sent event listing who joined and who left a chat room, sent with selector
 * "chat.RoomSubsChanged" to the "chat" receiver.
 */
using System.Runtime.Serialization;
using ServiceStack;

namespace BrideMex.Messaging.ServiceModel.Chat
{
    /// <summary>
    /// Room subscription changed
    /// </summary>
    [DataContract]
    [Api("Room's subscriptions list changed.")]
    public class RoomSubsChanged : IServerEventDto
    {
        public const string Selector = "chat.RoomSubsChanged";
        public static string ReceiverName { get { return "chat"; } }

        [DataMember(Name = "rid")]
        [ApiMember(Description = "Room Id")]
        public string ToRoomId { get; set; }

        /// <summary>
        /// Entering users arrive as full SseUser records, while Leaves carries only user ids.
        /// Either array is omitted from the payload when null, so a missing "e" or "l" means
        /// nothing to apply on that side.
        /// </summary>
        [DataMember(Name = "e", EmitDefaultValue = false)]
        [ApiMember(Description = "Users thats entered room")]
        public SseUser[] Enters { get; set; }

        [DataMember(Name = "l", EmitDefaultValue = false)]
        [ApiMember(Description = "UserIds that left room")]
        public string[] Leaves { get; set; }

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
