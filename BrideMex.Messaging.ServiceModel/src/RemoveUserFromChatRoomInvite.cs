using System.Net;
using System.Runtime.Serialization;
using ServiceStack;

namespace BrideMex.Messaging.ServiceModel
{
    /// <summary>
    /// Remove client from chat room's invite list
    /// </summary>
    [DataContract]
    [Route("/{Msp}/chat/uninvite", Verbs = "DELETE POST", 
        Summary = "Remove target from room's invited list.", 
        Notes = "Authentication required")]
    [Route("/msp/{Msp}/chat/uninvite", Verbs = "POST DELETE",
        Summary = "Remove target from room's invited list.",
        Notes = "Authentication required")]
    [ApiResponse(HttpStatusCode.NotFound, "If server cannot figure the target. Either subscription id is wrong or invite userid does not exist.")]
    public class RemoveUserFromChatRoomInvite : IReturnVoid
    {
        /// <summary>
        /// Company's msp
        /// </summary>
        [DataMember]
        [ApiMember(Description = "This param can be found from ApiKey's response.", IsRequired = true)]
        public string Msp { get; set; }

        /// <summary>
        /// Room Id
        /// </summary>
        [DataMember]
        [ApiMember(IsRequired = true)]
        public string RoomId { get; set; }

        /// <summary>
        /// Invitation id
        /// </summary>
        [DataMember]
        [ApiMember(Description = "Subscription Id, this is used to reject invitation. Invite target fill this parameter to remove them from invite list.")]
        public string InviteSubId { get; set; }

        /// <summary>
        /// Invite user id
        /// </summary>
        [DataMember]
        [ApiMember(Description = "Invited user id, this is used to cancel invite by inviter. They know their target's userId but not their subscription id.")]
        public string InviteUserId { get; set; }
    }
}
