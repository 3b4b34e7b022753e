/*
 * Validity checks for messaging credentials and for messaging configuration, plus a helper that
 * replaces a null config with a new one.
 */
using BrideMex.Common;
using BrideMex.Messaging.ServiceModel;
using CaltaVex.Models.Server.RESTful;

namespace CaltaVex.Messaging
{
    public static class MessagingHelper
    {

        public static bool IsValid(this GetMessagingApiKeyResponse apiKey)
        {
            if (apiKey == null) return false;
            // The URL counts as valid when ToUri() yields a non-null Uri. UserAuthId and ApiKey
            // must also hold non-whitespace text.
            var urlIsValid = apiKey.ConnectionUrl.ToUri() != null;
            return urlIsValid
                   && !string.IsNullOrWhiteSpace(apiKey.UserAuthId)
                   && !string.IsNullOrWhiteSpace(apiKey.ApiKey);
        }

        public static bool IsValid(this MessagingConfig config)
        {
            if (config == null) return false;
           
            var urlIsValid = config.ConnectionUrl.ToUri() != null;
            return urlIsValid
                   && !string.IsNullOrWhiteSpace(config.UserAuthId)
                   && !string.IsNullOrWhiteSpace(config.ApiKey)
                   && !config.Channels.IsEmpty();
        }

        public static MessagingConfig Mock(this MessagingConfig config)
        {
            // Returns the given config untouched, and creates a new MessagingConfig only when null
            // is passed.
            config = config ?? new MessagingConfig();
            return config;
        }
    }
}
