/*
 * Server-sent event announcing that a user is typing in a chat room, sent with selector
 * "chat.UserTyping" to the "chat" receiver.
 */
using System;
using System.Runtime.Serialization;
using ServiceStack;

namespace BrideMex.Messaging.ServiceModel.Chat
{
    [DataContract]
    [Api("User is typing, this even will sent to all users in that chat room.")]
    public class UserTyping : IServerEventDto
    {
        public const string Selector = "chat.UserTyping";
        public static string ReceiverName { get { return "chat"; } }

        /// <summary>
        /// Uses the key "fuid" for the sender's user id, not the "uid" used by SseUser and
        /// UserStateUpdated.
        /// </summary>
        [DataMember(Name = "fuid")]
        [ApiMember(Description = "From user's userId")]
        public string FromUserId { get; set; }

        /// <summary>
        /// Room ids travel under "rid", as in the other chat room events.
        /// </summary>
        [DataMember(Name = "rid")]
        [ApiMember(Description = "Room Id")]
        public string ToRoomId { get; set; }

        /// <summary>
        /// utc time
        /// </summary>
        [DataMember(Name = "t")]
        [ApiMember(Description = "Time that this event occur, its utc.")]
        public DateTime Time { get; set; }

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
