/*
 * Flat chat-room record that implements IChatRoom. It is serialized through DataContract with
 * short member names such as "rid" and "dn" to keep payloads small. EmitDefaultValue = false drops
 * null strings and a zero TypeId from the output.
 */
using System;
using System.Runtime.Serialization;
using BrideMex.Common;
using BrideMex.Messaging.ServiceModel.Types;
using ServiceStack;
using ServiceStack.DataAnnotations;

namespace BrideMex.Messaging.ServiceModel.Chat
{
    [DataContract]
    public class DenormalizedChatRoom : IChatRoom
    {
        [ApiMember(Description = "Room Id")]
        [DataMember(Name = "rid", EmitDefaultValue = false)]
        public string RoomId { get; set; }

        [ApiMember(Description = "Room short display name. Ticket Id for ticket chat room")]
        [DataMember(Name = "dn", EmitDefaultValue = false)]
        public string DisplayName { get; set; }

        [ApiMember(Description = "Room's summary")]
        [DataMember(Name = "s", EmitDefaultValue = false)]
        public string Summary { get; set; }

        [ApiMember(Description = "Company Name")]
        [DataMember(Name = "cn", EmitDefaultValue = false)]
        public string CompanyName { get; set; }

        /// <summary>
        /// ServiceStack API metadata lists only Constants.RoomTicketType as an allowed value.
        /// Nothing in this class rejects other strings.
        /// </summary>
        [ApiAllowableValues("RoomType", Constants.RoomTicketType)]
        [ApiMember(Description = "Room type")]
        [DataMember(Name = "t", EmitDefaultValue = false)]
        public string Type { get; set; }

        /// <summary>
        /// With EmitDefaultValue false, a TypeId of 0 is left out of the payload and reads back as
        /// 0.
        /// </summary>
        [ApiMember(Description = "Room type's id. (ticket id)")]
        [DataMember(Name = "tid", EmitDefaultValue = false)]
        public int TypeId { get; set; }
    }
}
