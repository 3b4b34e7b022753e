/*
 * Serializable chat room implementing IChatRoom. Every member omits default values, so unset
 * fields are absent from the payload.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace BrideMex.Messaging.ServiceModel.Types
{
    [DataContract]
    public class ChatRoom : IChatRoom
    {
        [DataMember(EmitDefaultValue = false)]
        public string RoomId { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string DisplayName { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string Summary { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string CompanyName { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string Type { get; set; }

        /// <summary>
        /// A TypeId of 0 is omitted, so receivers cannot tell 0 from unset.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public int TypeId { get; set; }

        /// <summary>
        /// It could be null
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public ICollection<User> Subs { get; set; }
    }
}
