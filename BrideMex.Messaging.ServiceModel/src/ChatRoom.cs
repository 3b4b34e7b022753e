using System;
using System.Linq;
using System.Runtime.Serialization;
using BrideMex.Common;
using BrideMex.Messaging.ServiceModel.Types;
using ServiceStack;

namespace BrideMex.Messaging.ServiceModel
{
    #region Room
    /// <summary>
    /// This service is used to retrieve current chat messages from room. If not exist, create one.
    /// The target room will consider as created, only after someone join or send message to the room.
    /// (Before member left, it will destory and remove every thing about the room including chat messages.)
    /// </summary>
    [DataContract]
    public class GetChatRoom : IReturn<GetChatRoomResponse>
    {
        [DataMember]
        public string Type { get; set; }

        [DataMember]
        public int TypeId { get; set; }

        /// <summary>
        /// EmitDefaultValue false omits false and zero from the payload, so a missing field and a
        /// default value cannot be told apart on the wire.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public bool RoomDetail { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public int NumMessages { get; set; }

        /// <summary>
        /// Paging cursor for messages; left null, the field is not serialised.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public string LastEvaluatedId { get; set; }
    }

    [DataContract]
    public class GetChatRoomResponse : IPerformanceCounter
    {
        [DataMember(EmitDefaultValue = false)]
        public ChatRoom Room { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public ChatRoomMessages Messages { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public double Duration { get; set; }
    }
    #endregion
}
