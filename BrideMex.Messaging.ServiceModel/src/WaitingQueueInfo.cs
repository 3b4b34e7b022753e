/*
 * Dashboard DTOs that list waiting-room entries for an Msp. The Msp is given in the body or query
 * on the first route, or in the path on the GET-only second route. Each WaitingItem names a room
 * and its channel, the time its wait started, and the users in it.
 */
using System;
using System.Runtime.Serialization;

using ServiceStack;
using BrideMex.Messaging.ServiceModel.Types;

namespace BrideMex.Messaging.ServiceModel
{
    [Route("/dashboard/queue", "GET POST", Summary = "Get MSP's room queue dashboard", Notes = "Authentication required (Server only)")]
    [Route("/dashboard/{Msp}/queue", "GET", Summary = "Get MSP's room queue dashboard", Notes = "Authentication required (Server only)")]
    [DataContract]
    public class WaitingQueueInfo: IReturn<WaitingQueueInfoResponse>
    {
        [DataMember]
        public string Msp { get; set; }
    }

    [DataContract]
    public class WaitingQueueInfoResponse
    {
        [DataMember]
        public WaitingItem[] Items { get; set; }
    }

    [DataContract]
    public class WaitingItem
    {
        [DataMember]
        public string RoomName { get; set; }

        [DataMember]
        public string RoomId { get; set; }

        [DataMember]
        public string Channel { get; set; }

        /// <summary>
        /// A non-nullable DateTime, so an item never has a null start time.
        /// </summary>
        [DataMember]
        public DateTime Start { get; set; }

        [DataMember]
        public UserInfo[] Users { get; set; }
    }
}
