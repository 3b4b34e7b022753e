/*
 * DTOs for posting a chat message to a room, identified by subscription id, room id and Msp, on
 * either of two routes. The integer Type together with the optional ToUserId tells a plain message
 * apart from a system one. The response returns the composed ChatMessageToRoom with a
 * ResponseStatus. The ApiResponse attributes publish the 503, 404 and 403 outcomes into the
 * service metadata.
 */
using System.Net;
using System.Runtime.Serialization;
using ServiceStack;

using BrideMex.Messaging.ServiceModel.Chat;

namespace BrideMex.Messaging.ServiceModel
{
    /// <summary>
    /// None of these request properties sets EmitDefaultValue = false, unlike many fields
    /// elsewhere, so default values such as Type 0 are not opted out of serialization.
    /// </summary>
    [DataContract]
    [ApiResponse(HttpStatusCode.ServiceUnavailable, "Fail on persist chat message. Only normal chat message will cause this. System message is not persisted")]
    [ApiResponse(HttpStatusCode.NotFound, "If request is not subscribed. (Subscribtion id from 'From' param is wrong)")]
    [ApiResponse(HttpStatusCode.Forbidden, "Room is empty; User is not present in room, require join; System msg not allowed for user/target not part of room")]
    [Route("/msp/{Msp}/chat/sendmsg", "POST", Summary = " Send message to room.", Notes = "Authentication required" )]
    [Route("/{Msp}/chat/sendmsg", "POST", Summary = " Send message to room.", Notes = "Authentication required" )]
    public class UserSendMsgToRoom: IReturn<UserSendMsgToRoomResponse>
    {
        [DataMember]
        [ApiMember(IsRequired = true, Name = "Subscription Id", Description = "Once subscribe to SSE, it should present current subscription id.")]
        public string From { get; set; }

        [DataMember]
        [ApiMember(Description = "This will be used if its system message. Target must be one of room's subscriber.")]
        public string ToUserId { get; set; }

        /// <summary>
        /// This param can be found from ApiKey's response.
        /// </summary>
        /// <value>The msp.</value>
        [DataMember]
        [ApiMember(IsRequired = true, Description = "This param can be found from ApiKey's response.")]
        public string Msp { get; set; }

        /// <summary>
        /// Message type. Default: 0; System Message: 1
        /// </summary>
        /// <value>The type.</value>
        [DataMember]
        [ApiMember(Description="Message type. Default: 0; System Message: 1" )]
        public int Type { get; set; }

        /// <summary>
        /// Room's Id
        /// </summary>
        /// <value>The room identifier.</value>
        [DataMember]
        [ApiMember(IsRequired = true, Description="Room's Id" )]
        public string RoomId { get; set; }

        /// <summary>
        /// Chat message
        /// </summary>
        /// <value>The message.</value>
        [DataMember]
        [ApiMember(IsRequired = true, Description="Chat message" )]
        public string Message { get; set; }
    }

    [DataContract]
    public class UserSendMsgToRoomResponse
    {
        /// <summary>
        /// Holds the message as the service built it. It is a plain DataMember, unlike
        /// ResponseStatus below, which is dropped from output when null.
        /// </summary>
        [ApiMember(Description = "Message sent through. This is only used for debug, actual message will be broadcast through messaging engine.")]
        [DataMember]
        public ChatMessageToRoom Message { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public ResponseStatus ResponseStatus { get; set; }
    }
}
