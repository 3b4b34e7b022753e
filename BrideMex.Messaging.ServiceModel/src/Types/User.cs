/*
 * User record built by Constants.ToUser. IsMember is omitted from the payload when false, while
 * EntityId and State are always written.
 */
using System.Runtime.Serialization;

namespace BrideMex.Messaging.ServiceModel.Types
{
    [DataContract]
    public class User
    {
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string UserId { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public bool IsMember { get; set; }

        [DataMember]
        public int EntityId { get; set; }

        [DataMember]
        public int State { get; set; }
    }
}
