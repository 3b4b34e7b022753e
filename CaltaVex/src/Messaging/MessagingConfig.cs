using System.Linq;
using CaltaVex.Models.Server.RESTful;

namespace CaltaVex.Messaging
{
    /// <summary>
    /// The messaging key the service last gave (GetMessagingApiKeyResponse), plus what the
    /// MessagingEngine must do about a change. Both flags stay set until the engine has applied a
    /// new connection and clears them.
    /// </summary>
    public class MessagingConfig : GetMessagingApiKeyResponse
    {
        /// <summary>
        /// Set when the connection URL, user, key or channels changed, so an open connection
        /// must be replaced.
        /// </summary>
        public bool RequireReconnect { get; set; }

        public bool ApiKeyChanged { get; set; }

        /// <summary>
        /// Takes over every value of the response and raises the flags for what changed. Msp and
        /// StateBroadcast are sent with each request, so they need no reconnect.
        /// </summary>
        public void Apply(GetMessagingApiKeyResponse response)
        {
            var apiKeyChanged = ApiKey != response.ApiKey;
            var requireReconnect = apiKeyChanged
                                   || ConnectionUrl != response.ConnectionUrl
                                   || UserAuthId != response.UserAuthId
                                   || !(Channels ?? new string[0]).SequenceEqual(response.Channels ?? new string[0]);

            ConnectionUrl = response.ConnectionUrl;
            Msp = response.Msp;
            UserAuthId = response.UserAuthId;
            ApiKey = response.ApiKey;
            Channels = response.Channels;
            StateBroadcast = response.StateBroadcast;

            if (apiKeyChanged) ApiKeyChanged = true;
            if (requireReconnect) RequireReconnect = true;
        }
    }
}
