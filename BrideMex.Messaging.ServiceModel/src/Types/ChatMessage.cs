/*
 * Serializable chat message holding its id, text, time and the sending user's id.
 */
using System;
using System.Runtime.Serialization;

namespace BrideMex.Messaging.ServiceModel.Types
{
    [DataContract]
    public class ChatMessage
    {
        [DataMember]
        public string Id { get; set; }

        [DataMember]
        public string Message { get; set; }

        [DataMember]
        public DateTime Time { get; set; }

        [DataMember]
        public string UserId { get; set; }
    }
}
