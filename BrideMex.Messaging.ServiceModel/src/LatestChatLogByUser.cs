using System;
using System.Runtime.Serialization;
using ServiceStack;

namespace BrideMex.Messaging.ServiceModel
{
    /// <summary>
    /// Request for the latest chat log of a room. TimeZoneId names the zone that log times are
    /// converted into.
    /// </summary>
    [DataContract]
    public class LatestChatLogByUser
    {
        /// <summary>
        /// Room that need to be checked.
        /// </summary>
        [DataMember]
        public string RoomId { get; set; }

        /// <summary>
        /// Convert log datetime to this timezone.
        /// </summary>
        [DataMember]
        public string TimeZoneId { get; set; }
    }

    [DataContract]
    public class LatestChatLogByUserResponse : IPerformanceCounter
    {
        /// <summary>
        /// Messages chains have first_message.time = StartUtc
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public DateTime? StartUtc { get; set; }

        /// <summary>
        /// Messages chains have last_message.time = EndUtc
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public DateTime? EndUtc { get; set; }

        /// <summary>
        /// Just title of log.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public string MessagesTitle { get; set; }

        /// <summary>
        /// MessageLog
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public string MessagesLog { get; set; }

        /// <summary>
        /// Measures the end-to-end execution duration of the request
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public double Duration { get; set; }
    }
}
