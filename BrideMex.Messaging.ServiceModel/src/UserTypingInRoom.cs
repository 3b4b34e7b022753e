/*
 * DTOs signalling that the subscriber From is typing in RoomId, posted to either of two routes
 * that bind {Msp} from the path. The response holds only ResponseStatus, which EmitDefaultValue =
 * false leaves out when null, so a success carries no data.
 */
using System.Net;
using System.Runtime.Serialization;
using ServiceStack;

namespace BrideMex.Messaging.ServiceModel
{
    [DataContract]
    [Route("/msp/{Msp}/chat/typing", "POST", Summary = "Send user is currently typing in specific room.", Notes = "Authentication required")]
    [Route("/{Msp}/chat/typing", "POST", Summary = "Send user is currently typing in specific room.", Notes = "Authentication required")]
    [ApiResponse(HttpStatusCode.NotFound, "If request is not subscribed. (Subscribtion id from 'From' param is wrong)")]
    public class UserTypingInRoom: IReturn<UserTypingInRoomResponse>
    {
        /// <summary>
        /// IsRequired on these three fields only documents them in the API metadata; this class
        /// performs no check of its own.
        /// </summary>
        [DataMember]
        [ApiMember(IsRequired = true, Name = "Subscription Id", Description = "Once subscribe to SSE, it should present current subscription id.")]
        public string From { get; set; }

        [DataMember]
        [ApiMember(IsRequired = true, Description = "This param can be found from ApiKey's response.")]
        public string Msp { get; set; }

        [DataMember]
        [ApiMember(IsRequired = true)]
        public string RoomId { get; set; }
    }

    [DataContract]
    public class UserTypingInRoomResponse
    {
        [DataMember(EmitDefaultValue = false)]
        public ResponseStatus ResponseStatus { get; set; }
    }
}
