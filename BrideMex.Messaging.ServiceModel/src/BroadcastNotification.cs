using System.Runtime.Serialization;
using BrideMex.Messaging.ServiceModel.Notify;
using ServiceStack;

namespace BrideMex.Messaging.ServiceModel
{
    /// <summary>
    /// Broadcast a notification
    /// </summary>
    [DataContract]
    [Route("/broadcast/notification")]
    public class BroadcastNotification : IReturnVoid
    {
        /// <summary>
        /// Notification
        /// </summary>
        [DataMember]
        public Notification Notification { get; set; }

        /// <summary>
        /// Timeout of notification
        /// </summary>
        [DataMember]
        public int? Timeout { get; set; }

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
