/*
 * Minimal user identity: name, id and member flag, all written to the payload even when null or
 * false.
 */
using System.Runtime.Serialization;

namespace BrideMex.Messaging.ServiceModel.Types
{
    [DataContract]
    public class UserInfo
    {
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string UserId { get; set; }

        [DataMember]
        public bool IsMember { get; set; }
    }
}
