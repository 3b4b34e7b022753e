/*
 * Server-sent command event carrying a timed pulse. It is addressed to the "cmd" receiver rather
 * than to "chat" like the chat events.
 */
using System.Runtime.Serialization;
using ServiceStack;

namespace BrideMex.Messaging.ServiceModel.Command
{
    /// <summary>
    /// Timed pulse initialize by messaging server
    /// </summary>
    [DataContract]
    [Api("Timed Pulse initial by Messaging Server")]
    public class DdPulse : IServerEventDto
    {
        /// <summary>
        /// The selector is the receiver name and Key joined by a dot: "cmd" + "." + "onDdPulse".
        /// Changing one without the others breaks that correspondence.
        /// </summary>
        public const string Selector = "cmd.onDdPulse";
        public const string Key = "onDdPulse";

        public static string ReceiverName { get { return "cmd"; } }

        /// <summary>
        /// Does anything in meta
        /// </summary>
        [DataMember(Name = "meta", EmitDefaultValue = false)]
        public bool HasMeta { get; set; }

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
