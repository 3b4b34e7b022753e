using System.Runtime.Serialization;
using ServiceStack;

namespace BrideMex.Messaging.ServiceModel
{
    /// <summary>
    /// Get channel's subscription state
    /// </summary>
    [DataContract]
    [Route("/channel/state/{Channel}", "GET", Summary = "Retrieve channel's state, indicate whether client can request chat", Notes = "Authentication required (Role: server). Client should use service from broker server")]
    [Route("/channel/state", "POST GET", Summary = "Retrieve channel's state, indicate whether client can request chat", Notes = "Authentication required (Role: server). Client should use service from broker server")]
    public class ChannelState : IReturn<ChannelStateResponse>
    {
        /// <summary>
        /// Route value from either /channel/state/{Channel} or the POST body. The same request is
        /// also served by GET /channel/state, where Channel arrives as a query parameter.
        /// </summary>
        [DataMember]
        public string Channel { get; set; }
    }

    /// <summary>
    /// Channel performance counter response
    /// </summary>
    [DataContract]
    public class ChannelStateResponse : IPerformanceCounter
    {
        /// <summary>
        /// Channel availability
        /// </summary>
        [DataMember]
        public bool IsAvailable { get; set; }

        /// <summary>
        /// Duration (ms) that service actually process.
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
