/*
 * Carries one notification to clients as a data contract with short wire names, and is the payload
 * of NewNotification; Viewed is its only member whose default value is left out.
 */
using System;
using System.Runtime.Serialization;
using ServiceStack;
using ServiceStack.DataAnnotations;

namespace BrideMex.Messaging.ServiceModel.Notify
{
    [DataContract]
    public class Notification
    {
        [ApiMember(Description = "Notification Id")]
        [DataMember(Name = "id")]
        public string Id { get; set; }

        [ApiMember(Description = "Create UTC")]
        [DataMember(Name = "dt")]
        public DateTime CreateUtc { get; set; }

        /// <summary>
        /// Type is a plain int, so the listed values 0, 1, 2 and 20 are documentation only and not
        /// enforced here.
        /// </summary>
        [ApiMember(Description = "Notification type")]
        [ApiAllowableValues("Type", "0 default", "1 ticket", "2 ticket note", "20 global")]
        [DataMember(Name = "t")]
        public int Type { get; set; }

        /// <summary>
        /// Zero is still written, since EmitDefaultValue is left on.
        /// </summary>
        [ApiMember(Description = "Type Id, (ticket id for type as ticket)")]
        [DataMember(Name = "tId")]
        public int TypeId { get; set; }

        [ApiMember(Description = "message")]
        [DataMember(Name = "msg")]
        public string Message { get; set; }

        [ApiMember(Description = "Hyper link for notification")]
        [DataMember(Name = "url")]
        public string Link { get; set; }

        /// <summary>
        /// Sent only when true, so a missing "v" means not viewed.
        /// </summary>
        [ApiMember(Description = "If user is viewd, it should be false")]
        [DataMember(Name = "v", EmitDefaultValue = false)]
        public bool Viewed { get; set; }

        /// <summary>
        /// Priority likewise takes any int; 0, 1 and 2 are only the documented values.
        /// </summary>
        [ApiMember(Description = "Notification priority.")]
        [ApiAllowableValues("Priority", "0 None", "1 Dismiss", "2 Support")]
        [DataMember(Name = "p")]
        public int Priority { get; set; }

        /// <summary>
        /// A null expiry is still written to the payload.
        /// </summary>
        [ApiMember(Description = "Expire time in UTC")]
        [DataMember(Name = "exp")]
        public DateTime? ExpiresUtc { get; set; }
    }
}
