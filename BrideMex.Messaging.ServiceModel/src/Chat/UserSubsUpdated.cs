/*
 * Server-sent event telling the receiver that a user's subscription list changed, identified only
 * by the list's new etag.
 */
using System.Runtime.Serialization;
using ServiceStack;

namespace BrideMex.Messaging.ServiceModel.Chat
{
    [DataContract]
    [Api("User's subscription list updated")]
    public class UserSubsUpdated : IServerEventDto
    {
        public const string Selector = "chat.UserSubsUpdated";
        public static string ReceiverName { get { return "chat"; } }

        /// <summary>
        /// No list entries travel with the event; the etag is its only payload.
        /// </summary>
        [DataMember(Name = "etag")]
        [ApiMember(Description = "New subscription list's etag.")]
        public string ETag { get; set; }

        #region IServerEventDto Members

        public string GetSelector()
        {
            return Selector;
        }

        public string GetReceiverName()
        {
            return ReceiverName;
        }

        #endregion
    }

}
