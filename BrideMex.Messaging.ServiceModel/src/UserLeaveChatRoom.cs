/*
 * DTOs for leaving a chat room, reachable by DELETE or POST on two paths whose {Msp} segment binds
 * to Msp. The request carries only Msp and RoomId, with no From subscription id. The response
 * returns a Duration timing and an error status when one is set.
 */
using System.Runtime.Serialization;
using ServiceStack;

namespace BrideMex.Messaging.ServiceModel
{
    [Route("/msp/{Msp}/chat/leave", "DELETE POST", Summary = "Leave chat room", Notes = "Side effect: leave temp subscription, leave invite, leave queue; Authentication required (Role: Member, Client)")]
    [Route("/{Msp}/chat/leave", "DELETE POST", Summary = "Leave chat room", Notes = "Side effect: leave temp subscription, leave invite, leave queue; Authentication required (Role: Member, Client)")]
    [DataContract]
    public class UserLeaveChatRoom: IReturn<UserLeaveChatRoomResponse>
    {
        [DataMember]
        [ApiMember(IsRequired = true, Description = "This param can be found from ApiKey's response.")]
        public string Msp { get; set; }

        [DataMember]
        [ApiMember(IsRequired = true)]
        public string RoomId { get; set; }
    }

    [DataContract]
    public class UserLeaveChatRoomResponse: IPerformanceCounter
    {
        [DataMember]
        public double Duration { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public ResponseStatus ResponseStatus { get; set; }
    }
}
