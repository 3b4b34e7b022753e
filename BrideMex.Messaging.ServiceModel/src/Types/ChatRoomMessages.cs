/*
 * Serializable set of chat messages with a user id to name lookup and a LastEvaluatedId. All three
 * are omitted when null.
 */
using System.Runtime.Serialization;

namespace BrideMex.Messaging.ServiceModel.Types
{
    [DataContract]
    public class ChatRoomMessages
    {
        [DataMember(EmitDefaultValue = false)]
        public ChatMessage[] Messages { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public UserIdNamePair[] UserLookup { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string LastEvaluatedId { get; set; }
    }
}
