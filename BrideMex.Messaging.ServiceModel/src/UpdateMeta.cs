/*
 * Contract for updating a subscriber's metadata, posted to /user/meta or /user/{From}/meta, where
 * From is the subscription id. Device, CompanyId, Version and ScreenConnect are optional and are
 * omitted from the payload when null. The response returns the timing and any error status.
 */
using System;
using System.Linq;
using System.Net;
using System.Runtime.Serialization;
using BrideMex.Common;
using ServiceStack;
using ServiceStack.DataAnnotations;
using BrideMex.Messaging.ServiceModel.Types;

namespace BrideMex.Messaging.ServiceModel
{
    #region Member Service
    [DataContract]
    [Route("/user/meta", "POST", Summary = "Use to update subscriber's metadata.", Notes = "Authentication required;")]
    [Route("/user/{From}/meta", "POST", Summary = "Use to update subscriber's metadata.", Notes = "Authentication required;")]
    [ApiResponse(HttpStatusCode.NotFound, "If request is not subscribed. (Subscribtion id from 'From' param is wrong)")]
    public class UpdateMeta : IReturn<UpdateMetaResponse>
    {
        [DataMember]
        [ApiMember(Name = "Subscription Id", Description = @"Once subscribe to SSE, it should present current subscription id.", IsRequired = true)]
        public string From { get; set; }

        [DataMember(EmitDefaultValue = false)]
        [ApiMember(Description = @"PC/Mac: Machine name; Web: Either indicate its web version or its browser short detail.")]
        public string Device { get; set; }
        
        /// <summary>
        /// Nullable, so an absent company id stays null rather than 0 and is not mistaken for a
        /// real id.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        [ApiMember(Description = "User's company id (integer), Can be retrieve from userconfig")]
        public int? CompanyId { get; set; }

        [DataMember(EmitDefaultValue = false)]
        [ApiMember(Description = @"Client's version.")]
        public string Version { get; set; }

        [DataMember(EmitDefaultValue = false)]
        [ApiMember(Description = @"ScreenConnect's UUID from target's PC")]
        public string ScreenConnect { get; set; }
    }

    [DataContract]
    public class UpdateMetaResponse : IPerformanceCounter
    {
        /// <summary>
        /// Duration is written under the short name "d" even when 0, while ResponseStatus appears
        /// only when set.
        /// </summary>
        [DataMember(Name = "d")]
        public double Duration { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public ResponseStatus ResponseStatus { get; set; }
    }
    #endregion
}
