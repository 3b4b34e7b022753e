/*
 * Server-sent event announcing a user's new state, sent with selector "chat.UserStateUpdated" to
 * the "chat" receiver.
 */
using System.Runtime.Serialization;
using ServiceStack;

namespace BrideMex.Messaging.ServiceModel.Chat
{
    [DataContract]
    [Api("User state updated, this will broadcast to several channels and rooms that user subscribed to. When this arrive, it should apply to each room that this user presents.")]
    public class UserStateUpdated : IServerEventDto
    {
        public const string Selector = "chat.UserStateUpdated";
        public static string ReceiverName { get { return "chat"; } }

        [DataMember(Name = "uid", EmitDefaultValue = false)]
        [ApiMember(Description = "UserId")]
        public string UserAuthId { get; set; }

        /// <summary>
        /// Both members omit default values. An update to state 0 (Offline) arrives without an "s"
        /// key and must be read as 0, and a null user id likewise drops "uid".
        /// </summary>
        [DataMember(Name = "s", EmitDefaultValue = false)]
        [ApiMember(Description = "New state")]
        [ApiAllowableValues("UserState", "0 Offline", "1 Away", "2 Available", "3 DoNotDisturb")]
        public int State { get; set; }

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
