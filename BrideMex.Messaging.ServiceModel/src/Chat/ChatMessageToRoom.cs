using System;
using System.Runtime.Serialization;
using ServiceStack;

namespace BrideMex.Messaging.ServiceModel.Chat
{
    [DataContract]
    [Api("Indicate new chat message for specific chat room.")]
    public class ChatMessageToRoom : IServerEventDto
    {
        /// <summary>
        /// All chat events share the "chat" receiver and differ only in the part of the selector
        /// after the dot.
        /// </summary>
        public const string Selector = "chat.ChatMessageToRoom";
        public static string ReceiverName { get { return "chat"; } }

        /// <summary>
        /// Message that sent from.
        /// </summary>
        [DataMember(Name = "f")]
        [ApiMember(Description = "Message that sent from (user). If it is null, its system message")]
        public SseUser From { get; set; }

        /// <summary>
        /// Message type. Default:0; System: 1
        /// </summary>
        [DataMember(Name = "type", EmitDefaultValue = false)]
        [ApiMember(Description = "Message's type, Default: 0; System Msg: 1")]
        [ApiAllowableValues("Message Type", "0","1")]
        public int MsgType { get; set; }

        /// <summary>
        /// Room id the message is sent to.
        /// </summary>
        [DataMember(Name = "rid")]
        [ApiMember(Description = "Target chat room")]
        public string ToRoomId { get; set; }

        /// <summary>
        /// Message's unique id. This is for replay or delete singular message. (*Might be display differently on HUD.)
        /// </summary>
        [DataMember(Name = "msgId")]
        [ApiMember(Description = "Message's id, each message should have its id if not system message. Id is use to delete message.")]
        public string MessageId { get; set; }

        /// <summary>
        /// This is the message text. It is sent under key "msg", while "msgId" holds its
        /// identifier.
        /// </summary>
        [DataMember(Name = "msg")]
        [ApiMember(Description = "Message")]
        public string Message { get; set; }

        /// <summary>
        /// Timestamp of message
        /// </summary>
        [DataMember(Name = "t")]
        [ApiMember(Description = "Datetime (utc) of message been created.")]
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
