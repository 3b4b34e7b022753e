/*
 * Contracts for inviting a user to a chat room. InviteUserToChatRoom is posted to either
 * Msp-prefixed route with the caller's subscription id, the target user id and the room id. The
 * response reports whether the invite was sent, a system message, the invited id and timing.
 * InviteUserToChatRoomExt has no route. In place of a user id, it carries the room type, type id,
 * the target's entity id and a member flag.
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
    [DataContract]
    [Route("/{Msp}/chat/invite", "POST", Summary = @"Used by broker server to invite user to room.",
        Notes = "Authentication required (Role: server)")]
    [Route("/msp/{Msp}/chat/invite", "POST", Summary = @"Used by broker server to invite user to room.",
        Notes = "Authentication required (Role: server)")]
    [ApiResponse(HttpStatusCode.NotFound, "If request is not subscribed. (Subscribtion id from 'From' param is wrong)")]
    public class InviteUserToChatRoom : IReturn<InviteUserToChatRoomResponse>
    {
        [DataMember]
        [ApiMember(Name = "Subscription Id", Description = @"Once subscribe to SSE, it should present current subscription id.", IsRequired = true)]
        public string From { get; set; }

        [DataMember]
        [ApiMember(Description = @"This param can be found from ApiKey's response.", IsRequired = true)]
        public string Msp { get; set; }

        [DataMember]
        [ApiMember(Description = @"Invite target's user id", IsRequired = true)]
        public string InviteUserId { get; set; }

        [DataMember]
        [ApiMember(IsRequired = true)]
        public string RoomId { get; set; }
    }

    [DataContract]
    public class InviteUserToChatRoomResponse : IPerformanceCounter
    {
        [DataMember]
        public bool Sent { get; set; }

        [DataMember]
        public string SysMessage { get; set; }

        [DataMember]
        public string InvitedUserId { get; set; }

        /// <summary>
        /// With EmitDefaultValue false, a zero Duration and a null ResponseStatus are omitted.
        /// Sent, SysMessage and InvitedUserId are always written, even when false or null.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public double Duration { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public ResponseStatus ResponseStatus { get; set; }
    }

    [DataContract]
    public class InviteUserToChatRoomExt : IReturn<InviteUserToChatRoomResponse>
    {
        [DataMember]
        [Required]
        public string From { get; set; }

        [DataMember]
        [Required]
        public string RoomId { get; set; }

        [DataMember]
        [Required]
        public string RoomType { get; set; }

        /// <summary>
        /// Range(1, int.MaxValue) marks 0 and negatives as invalid for both ids. An unset int,
        /// which defaults to 0, therefore fails wherever these attributes are checked.
        /// </summary>
        [DataMember]
        [Range(1, int.MaxValue)]
        public int RoomTypeId { get; set; }

        [DataMember]
        public bool IsMember { get; set; }

        [DataMember]
        [Range(1, int.MaxValue)]
        public int UserEntityId { get; set; }
    }
}
