/*
 * Server-sent event reporting that a chat room left its waiting queue, sent with selector
 * "chat.LeftQueue" to the "chat" receiver.
 */
using System.Runtime.Serialization;
using ServiceStack;

namespace BrideMex.Messaging.ServiceModel.Chat
{
    [DataContract]
    [Api("Chat room left queue")]
    public class LeftQueue : IServerEventDto
    {
        public const string Selector = "chat.LeftQueue";
        public static string ReceiverName { get { return "chat"; } }

        [DataMember(Name = "rid")]
        [ApiMember(Description = "chat room id")]
        public string RoomId { get; set; }

        /// <summary>
        /// Always written, because EmitDefaultValue is not turned off. False means the room left
        /// the queue for a reason other than a timeout.
        /// </summary>
        [DataMember(Name = "timeout")]
        [ApiMember(Description = "Indicate whether left queue is cause by timeout")]
        public bool Timeout { get; set; }
        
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
