/*
 * Request for the current user's room subscriptions, accepted by GET or POST on /user/subs, with
 * an optional RoomIds filter. The response returns ChatRoom entries and omits Rooms when null.
 */
using System.Runtime.Serialization;
using BrideMex.Common;
using ServiceStack;
using ServiceStack.DataAnnotations;
using BrideMex.Messaging.ServiceModel.Types;

namespace BrideMex.Messaging.ServiceModel
{
    #region Data Structure
    [DataContract]
    [Route("/user/subs", "GET POST", Summary = "Retrieve current user's room subscription list.",
        Notes = "Authentication required")]
    public class RoomSubscriptions : IReturn<RoomSubscriptionsResponse>
    {
        [DataMember(EmitDefaultValue = false)]
        public string[] RoomIds { get; set; }
    }

    [DataContract]
    public class RoomSubscriptionsResponse
    {
        //Return null if RoomIds is not specific
        [DataMember(EmitDefaultValue = false)]
        public ChatRoom[] Rooms { get; set; }
    }
    #endregion
}
