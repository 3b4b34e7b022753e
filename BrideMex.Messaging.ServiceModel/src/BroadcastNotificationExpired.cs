using System.Runtime.Serialization;
using ServiceStack;

namespace BrideMex.Messaging.ServiceModel
{
    /// <summary>
    /// When notification expire, tell client to take it out from display
    /// </summary>
    [DataContract]
    [Route("/broadcast/notification/{Id}/expired", Verbs = "POST")]
    public class BroadcastNotificationExpired : IReturnVoid
    {
        /// <summary>
        /// The notification id
        /// </summary>
        [DataMember]
        public string Id { get; set; }

        /// <summary>
        /// Broadcast to selected Channels
        /// </summary>
        [DataMember]
        public string[] Channels { get; set; }

        /// <summary>
        /// Broadcast to selected users
        /// </summary>
        [DataMember]
        public string[] UserIds { get; set; }
    }
}
