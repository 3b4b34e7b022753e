using System.Runtime.Serialization;
using BrideMex.Messaging.ServiceModel.Types;
using ServiceStack;

namespace BrideMex.Messaging.ServiceModel
{
    /// <summary>
    /// Return current waiting list of chat room
    /// </summary>
    [DataContract]
    [Route("/msp/{Msp}/chatroom/queue", Verbs = "POST", Summary="This is used by broker server.", Notes = "Authentication required (Role: server, admin)")]
    [Route("/{Msp}/chatroom/queue", Verbs = "POST", Summary="This is used by broker server.", Notes = "Authentication required (Role: server, admin)")]
    public class ChatRoomWaitingQueue : IReturn<ChatRoomWaitingQueueResponse>
    {
        /// <summary>
        /// Msp comes from either route. Both routes require POST, so Channels travels in the body.
        /// </summary>
        [DataMember]
        [ApiMember(IsRequired = true)]
        public string Msp { get; set; }

        /// <summary>
        /// Channels sets the scope of the queue, typically names built by ChannelHelper such as
        /// acme~client.
        /// </summary>
        [DataMember]
        [ApiMember(IsRequired = true)]
        public string[] Channels { get; set; }
    }

    /// <summary>
    /// Return current waiting list of chat room
    /// </summary>
    [DataContract]
    public class ChatRoomWaitingQueueResponse : IPerformanceCounter
    {
        /// <summary>
        /// This is the same etag that RoomWaitingListUpdated announces. A client holding it is up
        /// to date.
        /// </summary>
        [DataMember]
        public string ETag { get; set; }

        [DataMember]
        public RoomQueueItem[] Queue { get; set; }

        /// <summary>
        /// Measures the end-to-end execution duration of the request
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public double Duration { get; set; }

        /// <summary>
        /// Standard Error Handling
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public ResponseStatus ResponseStatus { get; set; }
    }

    /// <summary>
    /// Pairs a queued room with Min, which is a double. Fractional values are allowed.
    /// </summary>
    [DataContract]
    public class RoomQueueItem
    {
        [DataMember]
        public double Min { get; set; }

        [DataMember]
        public ChatRoom Room { get; set; }
    }
}
