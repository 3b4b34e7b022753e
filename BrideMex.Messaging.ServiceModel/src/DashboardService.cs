/*
 * Request and response shapes for the dashboard endpoint, which is reached with or without a
 * Channel segment. The response holds a channel list, a count, and users, each with an array of
 * subscription details. DdSubscriptionInfo carries the same detail fields flattened together with
 * the user, subscription and session ids.
 */
using System;
using BrideMex.Common;
using ServiceStack;

namespace BrideMex.Messaging.ServiceModel
{
    [Route("/dashboard", "GET", Summary = "This service is for test purpose")]
    [Route("/dashboard/{Channel}", "GET", Summary = "This service is for test purpose")]
    [Restrict(VisibilityTo = RequestAttributes.InternalNetworkAccess)]
    public class Dashboard : IReturn<DashboardResponse>
    {
        /// <summary>
        /// Optional: /dashboard leaves it null, and /dashboard/{Channel} fills it from the path.
        /// </summary>
        public string Channel { get; set; }
    }

    public class DashboardResponse
    {
        public string[] ChannelList { get; set; }
        public DdSubUser[] Users { get; set; }
        public ResponseStatus ResponseStatus { get; set; }
        public int Count { get; set; }
    }

    public class DdSubUser
    {
        public string UserId { get; set; }
        public string UserName { get; set; }
        public string DisplayName { get; set; }
        public DdSubscription[] Subs { get; set; }
    }

    public class DdSubscription
    {
        public DateTime CreateAt { get; set; }
        public DateTime LastPulseAt { get; set; }
        public string UserAddress { get; set; }
        /// <summary>
        /// Presence state number, meant to be one of the State constants in Constants.
        /// </summary>
        public int State { get; set; }
        public string Device { get; set; }
        public string Email { get; set; }
        public string ScreenConnect { get; set; }
        public string Version { get; set; }
    }

    public class DdSubscriptionInfo
    {
        public string UserId { get; set; }
        public string UserName { get; set; }
        public string DisplayName { get; set; }

        public string SubscriptionId { get; set; }
        public string SessionId { get; set; }
        public DateTime CreateAt { get; set; }
        public DateTime LastPulseAt { get; set; }
        public string UserAddress { get; set; }

        public int State { get; set; }
        public string Device { get; set; }
        public string Email { get; set; }
        public string ScreenConnect { get; set; }

        public string Version { get; set; }
    }
}
