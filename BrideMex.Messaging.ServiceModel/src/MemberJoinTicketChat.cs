/*
 * Route-less request and response for a member joining a ticket chat by entity id, optionally
 * accepting from a queue and inviting the client. The response always writes Room and Duration.
 * FailMessage, AcceptQueueFail, InvitedUserId and ResponseStatus are left out when at their
 * defaults.
 */
using System.Runtime.Serialization;
using BrideMex.Common;
using BrideMex.Messaging.ServiceModel.Types;
using ServiceStack;
using ServiceStack.DataAnnotations;

namespace BrideMex.Messaging.ServiceModel
{
    #region Room
    [DataContract]
    public class MemberJoinTicketChat : IReturn<MemberJoinTicketChatResponse>
    {
        [DataMember]
        public string From { get; set; }

        [DataMember]
        public int EntityId { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public bool AcceptQueue { get; set; }

        /// <summary>
        /// Both flags default to false and are omitted from the payload when false.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public bool InviteClient { get; set; }
    }

    [DataContract]
    public class MemberJoinTicketChatResponse : IPerformanceCounter
    {
        [DataMember]
        public ChatRoom Room { get; set; }

        [DataMember]
        public double Duration { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string FailMessage { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public bool AcceptQueueFail { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string InvitedUserId { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public ResponseStatus ResponseStatus { get; set; }
    }
    #endregion
}
