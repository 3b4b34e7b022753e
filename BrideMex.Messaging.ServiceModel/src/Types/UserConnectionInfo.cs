/*
 * A user's presence on the wire: name, id, devices, state, company and email. Every member except
 * UserId is omitted at its default. StateName labels State through Constants.TranslateState, so an
 * omitted State reads back as 0 and shows "Offline".
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace BrideMex.Messaging.ServiceModel.Types
{
    [DataContract]
    public class UserConnectionInfo
    {
        [DataMember(EmitDefaultValue = false)]
        public string Name { get; set; }

        [DataMember]
        public string UserId { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public ICollection<UserDeviceInfo> Devices { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public int State { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public int? CompanyId { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string Email { get; set; }

        public string StateName()
        {
            return Constants.TranslateState(State);
        }
    }
}
