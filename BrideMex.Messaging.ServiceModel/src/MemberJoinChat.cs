/*
 * Contracts for a member joining a chat room, posted to either Msp-prefixed route. The request
 * names the caller's subscription, the room and the joining user. Type and TypeId describe the
 * room so it can be created when absent, and AcceptQueue and InviteUserId carry optional queue and
 * invite details. The response carries the room, a failure message, AcceptQueueFail and the
 * invited user id, each omitted when at its default.
 */
using System;
using System.Linq;
using System.Net;
using System.Runtime.Serialization;
using BrideMex.Common;
using ServiceStack;
using ServiceStack.DataAnnotations;
using BrideMex.Messaging.ServiceModel.Types;

namespace BrideMex.Messaging.ServiceModel
{
    #region Data Structure
    [DataContract]
    [Route("/{Msp}/m/joinchat", "POST", Summary = "This service is used by broker server",
        Notes = "Authentication required, Role: Server.")]
    [Route("/msp/{Msp}/m/joinchat", "POST", Summary = "This service is used by broker server",
        Notes = "Authentication required, Role: Server.")]
    [ApiResponse(HttpStatusCode.NotFound, "If request is not subscribed. (Subscribtion id from 'From' param is wrong)")]
    public class MemberJoinChat : IUserJoinChat, IReturn<MemberJoinChatResponse>
    {
        [DataMember]
        public string From { get; set; }

        [DataMember]
        public string Msp { get; set; }

        [DataMember]
        public string RoomId { get; set; }

        [DataMember]
        public User User { get; set; }

        //Use to create new room if not exist
        [DataMember(EmitDefaultValue = false)]
        public string Type { get; set; }

        //Use to create new room if not exist
        [DataMember(EmitDefaultValue = false)]
        public int TypeId { get; set; }

        /// <summary>
        /// EmitDefaultValue false means a false AcceptQueue, a zero TypeId and null strings are
        /// absent on the wire and read back as defaults.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public bool AcceptQueue { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string InviteUserId { get; set; }

        /// <summary>
        /// Public parameterless constructor for serializers that create the DTO before filling its
        /// members.
        /// </summary>
        public MemberJoinChat()
        {

        }
    }

    [DataContract]
    public class MemberJoinChatResponse
    {
        [DataMember(EmitDefaultValue = false)]
        public string FailMessage { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public ChatRoom Room { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public bool AcceptQueueFail { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string InvitedUserId { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public ResponseStatus ResponseStatus { get; set; }
    }
    #endregion
}
