/*
 * Compact user record embedded in chat events such as ChatRoomInvite, ChatMessageToRoom and
 * RoomSubsChanged. Its wire keys are the short names set through DataMember.
 */
using System.Runtime.Serialization;
using ServiceStack;

namespace BrideMex.Messaging.ServiceModel.Chat
{
    /// <summary>
    /// User infomation for invite and subs event
    /// </summary>
    [DataContract]
    public class SseUser
    {
        [DataMember(Name = "n")]
        [ApiMember(Description = "User's FullName")]
        public string Name { get; set; }

        [DataMember(Name = "uid")]
        [ApiMember(Description = "UserId")]
        public string UserId { get; set; }

        /// <summary>
        /// False is omitted from the payload, so a missing "ism" means not a member.
        /// </summary>
        [DataMember(Name = "ism", EmitDefaultValue = false)]
        [ApiMember(Description = "Is user a member. (User that uses HUD)")]
        public bool IsMember { get; set; }

        [DataMember(Name = "id")]
        [ApiMember(Description = "User's integer id")]
        public int EntityId { get; set; }

        /// <summary>
        /// Unlike ForceChangeState.NewState and UserStateUpdated.State, this value is emitted even
        /// when it is 0 (Offline).
        /// </summary>
        [DataMember(Name = "s")]
        [ApiMember(Description = "User's state")]
        [ApiAllowableValues("UserState", "0 Offline", "1 Away", "2 Available", "3 DoNotDisturb")]
        public int State { get; set; }
    }
}
