/*
 * Per-device connection details held in UserConnectionInfo.Devices. Every member is omitted at its
 * default, so a device with State 0 and no connections sends neither field. StateName labels State
 * through Constants.TranslateState, e.g. 3 gives "Do Not Disturb".
 */
using System.Runtime.Serialization;

namespace BrideMex.Messaging.ServiceModel.Types
{
    [DataContract]
    public class UserDeviceInfo
    {
        [DataMember(EmitDefaultValue = false)]
        public string Name { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string Version { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public int State { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string ScreenConnect { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string SessionId { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public int NumConnection { get; set; }

        public string StateName()
        {
            return Constants.TranslateState(State);
        }
    }
}
