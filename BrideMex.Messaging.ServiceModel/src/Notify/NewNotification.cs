/*
 * Server-sent event pushed when a notification arrives. GetSelector and GetReceiverName address it
 * as "notify.NewNotification" on the notify receiver. The payload holds the notification under "n"
 * and an optional popup timeout under "to", which is omitted when null.
 */
using System.Runtime.Serialization;
using BrideMex.Common;
using ServiceStack;

namespace BrideMex.Messaging.ServiceModel.Notify
{
    [Api("New notification arrive")]
    [DataContract]
    public class NewNotification: IServerEventDto
    {
        public const string Selector = "notify.NewNotification";
        /// <summary>
        /// Reads Constants.NotifyReceiverName on each access, so this event and NotificationExpired
        /// share one receiver.
        /// </summary>
        public static string ReceiverName { get { return Constants.NotifyReceiverName; } }

        #region Members
        /// <summary>
        /// New notification object.
        /// </summary>
        [ApiMember(Description = "New notification object")]
        [DataMember(Name = "n")]
        public Notification New { get; set; }

        /// <summary>
        /// Timeout before notifiation popup
        /// </summary>
        [ApiMember(Description = "Timeout on notification popup. (timeout for non-special notification.")]
        [DataMember(Name = "to", EmitDefaultValue = false)]
        public int? Timeout { get; set; }
        #endregion

        #region Implement IServerEventDto Contract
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
