/*
 * Request DTO for leaving a chat request queue, accepted as DELETE or POST on two routes that both
 * take Msp from the path.
 */
using System.Runtime.Serialization;
using ServiceStack;

namespace BrideMex.Messaging.ServiceModel
{
    /// <summary>
    /// Leave chat room's queue
    /// </summary>
    [DataContract]
    [Route("/{Msp}/chat/queue/leave", Verbs = "DELETE POST", Summary = "Leave chat request queue.")]
    [Route("/msp/{Msp}/chat/queue/leave", Verbs = "DELETE POST", Summary = "Leave chat request queue.")]
    public class LeaveChatRoomQueue : IReturnVoid
    {
        [DataMember]
        public string Msp { get; set; }

        [DataMember]
        public string RoomId { get; set; }
    }
}
