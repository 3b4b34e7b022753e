/*
 * DTOs for posting a user's numeric state, optionally with channels and an update mode. From is
 * the subscription id: it comes from the path on the second route and from the body on the first.
 * The response echoes the resulting State, a Duration timing and, on failure, a ResponseStatus.
 */
using System.Net;
using System.Runtime.Serialization;
using ServiceStack;

namespace BrideMex.Messaging.ServiceModel
{
    [Route("/user/state", "POST", Summary = "Update user's state and broadcast change to channels", Notes = "Authenticate required; Broadcast will only be performed if request role is server;")]
    [Route("/user/{From}/state", "POST", Summary = "Update user's state and broadcast change to channels", Notes = "Authenticate required; Broadcast will only be performed if request role is server;")]
    [ApiResponse(HttpStatusCode.NotFound, "If request is not subscribed. (Subscribtion id from 'From' param is wrong)")]
    [DataContract]
    public class UpdateUserState: IReturn<UpdateUserStateResponse>
    {
        [DataMember]
        [ApiMember(IsRequired = true, Description = "This param can be found from ApiKey's response.")]    
        public string Msp { get; set; }
        
        [DataMember]
        [ApiMember(IsRequired = true, Name = "Subscription Id", Description = "Once subscribe to SSE, it should present current subscription id.")]
        public string From { get; set; }
        
        /// <summary>
        /// ApiAllowableValues only lists sync, def and force in the service metadata; the property
        /// itself is a plain string, so nothing here rejects other values.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        [ApiMember(Description = "Update type, force will sync same userId client to same state, normal will do broadcast, sync will only do broadcast when state change")]
        [ApiAllowableValues("UpdateType", "sync", "def", "force")]
        public string UpdateType { get; set; }
        
        /// <summary>
        /// With EmitDefaultValue = false, a State of 0 is left out of the serialized request, and
        /// the receiver reads the missing value back as 0.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        [ApiMember(IsRequired = true, Name = "User State", Description = "Offline: 0, Away: 1, Available: 2, Do not disturb: 3")]
        public int State { get; set; }
        
        [DataMember(EmitDefaultValue = false)]
        public string[] Channels { get; set; }
    }

    [DataContract]
    public class UpdateUserStateResponse: IPerformanceCounter
    {
        /// <summary>
        /// Serialized under the short key "d" rather than "Duration", unlike the Duration in
        /// UserLeaveChatRoomResponse.
        /// </summary>
        [DataMember(Name="d")]
        public double Duration { get; set; }

        [ApiMember(Description = "Updated state, auto update cannot overwrite do not disturb.")]
        [DataMember]
        public int State { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public ResponseStatus ResponseStatus { get; set; }
    }
}
