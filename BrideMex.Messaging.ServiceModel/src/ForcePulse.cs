/*
 * Request DTO that starts a timed pulse, visible only to internal network access. Its target comes
 * from one of three GET routes.
 */
using ServiceStack;

namespace BrideMex.Messaging.ServiceModel
{
    /// <summary>
    /// Force initialize timed pulse against channel or user
    /// </summary>
    [Restrict(VisibilityTo = RequestAttributes.InternalNetworkAccess)]
    [Route("/forcepulse/channel/{Channel}", "GET", Summary="Initialize Pulse against channel")]
    [Route("/forcepulse/{Channel}", "GET", Summary="Initialize Pulse against channel")]
    [Route("/forcepulse/userId/{UserId}", "GET", Summary="Initialize Pulse against User")]
    public class ForcePulse : IReturnVoid
    {
        /// <summary>
        /// Bound by the "/forcepulse/channel/{Channel}" and "/forcepulse/{Channel}" routes; UserId
        /// is bound only by the userId route.
        /// </summary>
        public string Channel { get; set; }

        public string UserId { get; set; }
    }
}
