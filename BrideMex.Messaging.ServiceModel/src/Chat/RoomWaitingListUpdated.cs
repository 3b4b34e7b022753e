/*
 * Server-sent event signalling that a room waiting list changed, sent with selector
 * "chat.RoomWaitingListUpdated" to the "chat" receiver.
 */
using System.Runtime.Serialization;
using ServiceStack;

namespace BrideMex.Messaging.ServiceModel.Chat
{
    /// <summary>
    /// Indicate queue changed
    /// </summary>
    [DataContract]
    [Api("Room waiting list changed, this is for HUD.")]
    public class RoomWaitingListUpdated : IServerEventDto
    {
        public const string Selector = "chat.RoomWaitingListUpdated";
        public static string ReceiverName { get { return "chat"; } }

        /// <summary>
        /// Only the new etag and the removed ids are carried. Rooms added to the list are not part
        /// of this event.
        /// </summary>
        [DataMember(Name = "etag")]
        [ApiMember(Description = "New etag after list changed.")]
        public string ETag { get; set; }

        [DataMember(Name = "del")]
        [ApiMember(Description = "Removed room ids")]
        public string[] RemovedIds { get; set; }
        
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
