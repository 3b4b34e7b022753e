/*
 * Server-sent event telling clients to drop a notification by its id. It uses the
 * "notify.NotificationExpired" selector on the same notify receiver as NewNotification, and the id
 * travels under "id".
 */
using System.Linq;
using System.Runtime.Serialization;
using BrideMex.Common;
using ServiceStack;

namespace BrideMex.Messaging.ServiceModel.Notify
{
    [Api("Notification expired. It happens to global notifications, remove those notifications from list if there is.")]
    [DataContract]
    public class NotificationExpired: IServerEventDto
    {
        public const string Selector = "notify.NotificationExpired";
        public static string ReceiverName { get { return Constants.NotifyReceiverName; } }

        #region Members
        /// <summary>
        /// Expired notification's id.
        /// </summary>
        [ApiMember(Description = "Notification's id")]
        [DataMember(Name = "id")]
        public string Id { get; set; }
        #endregion

        #region Implement IServerEventDto Contract
        /// <summary>
        /// Returns the fixed selector, whose "notify" prefix matches Constants.NotifyReceiverName.
        /// </summary>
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
