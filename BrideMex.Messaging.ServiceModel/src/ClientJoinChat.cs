/*
 * ServiceStack request and response DTOs for a client joining a chat room. The request is posted
 * to either of two routes, where the {Msp} path segment fills the Msp property. Because the
 * request implements IReturn, typed clients get a ClientJoinChatResponse back. The response
 * implements IQueueState to report whether the joiner was placed in a queue.
 */
using System.Net;
using System.Runtime.Serialization;

using ServiceStack;
using BrideMex.Messaging.ServiceModel.Types;

namespace BrideMex.Messaging.ServiceModel
{
    [Route("/{Msp}/c/joinchat", "POST", Summary = "This service is used by broker server", Notes = "Authentication required, Role: Server.")]
    [Route("/msp/{Msp}/c/joinchat", "POST", Summary = "This service is used by broker server", Notes = "Authentication required, Role: Server.")]
    [DataContract]
    [ApiResponse(HttpStatusCode.NotFound, "If request is not subscribed. (Subscribtion id from 'From' param is wrong)")]
    public class ClientJoinChat: IReturn<ClientJoinChatResponse>, IUserJoinChat
    {
        [DataMember]
        public string From { get; set; }

        [DataMember]
        public string Msp { get; set; }

        [DataMember]
        public string RoomId { get; set; }

        [DataMember]
        public User User { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string Type { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public int TypeId { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string QueueChannel { get; set; }
    }

    [DataContract]
    public class ClientJoinChatResponse: IQueueState
    {
        [DataMember(EmitDefaultValue = false)]
        public string FailMessage { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public ChatRoom Room { get; set; }

        /// <summary>
        /// False and 0 are not emitted, so a response with InQueue false and QueuePosition 0
        /// carries neither key, and readers must treat a missing key as the default.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public bool InQueue { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public int QueuePosition { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public int TotalInQueue { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public ResponseStatus ResponseStatus { get; set; }
    }
    
}
