/*
 * Dashboard query DTOs that filter user connections by channel, optional state and version, with
 * Skip and Take paging fields. The answer holds the matching UserConnectionInfo records, channel
 * and version lists, and counts.
 */
using System.Runtime.Serialization;

using ServiceStack;
using BrideMex.Messaging.ServiceModel.Types;

namespace BrideMex.Messaging.ServiceModel
{
    [Route("/dashboard/channel", "GET POST", Summary = "Use for dashboard on admin console.", Notes = "Authentication required after release (Server only)")]
    [DataContract]
    public class UserConnectionInfoByChannel: IReturn<UserConnectionInfoByChannelResponse>
    {
        [DataMember]
        public string Channel { get; set; }

        /// <summary>
        /// Nullable, so a request can omit the state filter entirely; null is distinct from state
        /// 0.
        /// </summary>
        [DataMember]
        public int? State { get; set; }

        [DataMember]
        public string Version { get; set; }

        [DataMember]
        public int Skip { get; set; }

        [DataMember]
        public int Take { get; set; }
    }

    [DataContract]
    public class UserConnectionInfoByChannelResponse
    {
        [DataMember]
        public string[] Channels { get; set; }

        [DataMember]
        public string[] Versions { get; set; }

        [DataMember]
        public UserConnectionInfo[] Users { get; set; }

        [DataMember]
        public int Count { get; set; }

        [DataMember]
        public int SessionCount { get; set; }
    }
}
