/*
 * Server-sent event that tells the receiver to adopt a new user state. It is identified by the
 * "chat" receiver and the "chat.ForceChangeState" selector.
 */
using System.Runtime.Serialization;
using ServiceStack;

namespace BrideMex.Messaging.ServiceModel.Chat
{
    /// <summary>
    /// Force user state to change because event beyond their control eg doNotDisturb mode change
    /// </summary>
    [DataContract]
    [Api("Force state change, it happen when user select their state to be do not disturb or vice versa.")]
    public class ForceChangeState : IServerEventDto
    {
        public const string Selector = "chat.ForceChangeState";
        public static string ReceiverName { get { return "chat"; } }

        /// <summary>
        /// EmitDefaultValue is false, so a value of 0 (Offline) is left out of the payload. A
        /// missing "ns" key therefore has to be read as 0.
        /// </summary>
        [DataMember(Name = "ns", EmitDefaultValue = false)]
        [ApiMember(Description = "New state")]
        [ApiAllowableValues("UserState", "0 Offline", "1 Away", "2 Available", "3 DoNotDisturb")]
        public int NewState { get; set; }
         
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
