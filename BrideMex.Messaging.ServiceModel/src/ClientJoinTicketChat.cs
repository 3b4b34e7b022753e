using System.Runtime.Serialization;
using BrideMex.Messaging.ServiceModel.Types;
using ServiceStack;

namespace BrideMex.Messaging.ServiceModel
{
    /// <summary>
    /// Join into ticket's chat room
    /// </summary>
    [DataContract]
    public class ClientJoinTicketChat : IReturn<ClientJoinTicketChatResponse>
    {
        /// <summary>
        /// From and EntityId identify the joining client. No route is declared, so the request uses
        /// default ServiceStack routing.
        /// </summary>
        [DataMember]
        public string From { get; set; }

        [DataMember]
        public int EntityId { get; set; }

        /// <summary>
        /// True: Queue when capacity is full.
        /// False: Return fail response when capacity is full.
        /// </summary>
        [DataMember]
        public bool Queue { get; set; }
    }

    /// <summary>
    /// Client join ticket chat response
    /// </summary>
    [DataContract]
    public class ClientJoinTicketChatResponse : IPerformanceCounter, IQueueState
    {
        /// <summary>
        /// Room information
        /// </summary>
        [DataMember]
        public ChatRoom Room { get; set; }

        /// <summary>
        /// Reason why join failed 
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public string FailMessage { get; set; }

        /// <summary>
        /// Indicate whether client in waiting queue
        /// </summary>
        [DataMember]
        public bool InQueue { get; set; }

        /// <summary>
        /// Queue position
        /// </summary>
        [DataMember]
        public int QueuePosition { get; set; }

        /// <summary>
        /// Total in queue
        /// </summary>
        [DataMember]
        public int TotalInQueue { get; set; }

        /// <summary>
        /// Measures the end-to-end execution duration of the request
        /// </summary>
        [DataMember]
        public double Duration { get; set; }

        /// <summary>
        /// Standard Error Handling
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public ResponseStatus ResponseStatus { get; set; }
    }
}
