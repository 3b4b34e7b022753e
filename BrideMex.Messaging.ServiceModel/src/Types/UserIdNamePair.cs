/*
 * Serializable pairing of a user id with a user name and a type string.
 */
using System.Runtime.Serialization;

namespace BrideMex.Messaging.ServiceModel.Types
{
    [DataContract]
    public class UserIdNamePair
    {
        [DataMember]
        public string UserId { get; set; }

        [DataMember]
        public string UserName { get; set; }

        [DataMember]
        public string Type { get; set; }
    }
}
