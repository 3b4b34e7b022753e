/*
 * Builds the single JSON service client that every Http*Api class here sends its requests through,
 * and supplies the empty query collections they fill.
 */
using System;
using System.Collections.Specialized;
using System.Reflection;
using System.Web;
using Caliburn.Micro;
using ServiceStack;
using ServiceStack.Logging;
using ILog = ServiceStack.Logging.ILog;
using LogManager = ServiceStack.Logging.LogManager;

namespace CaltaVex.Repository.Server
{
    public class ContextBase
    {
        public readonly ServiceClientBase ServiceClient;

        public ContextBase()
        {
            ServiceClient = new JsonServiceClient();
            // Each request then carries the client version, taken from the assembly that holds
            // AppBootstrapper.
            ServiceClient.Headers["DdVersion"] =
                BrideMex.Messaging.ServiceModel.RequestAssist.GetClientVersion(
                    typeof(AppBootstrapper).Assembly);

            // The client shares the cached cookie container, so cookies set by one response are
            // sent again on later calls.
            var cache = IoC.Get<ICache>();
            ServiceClient.CookieContainer = cache.Cookies;
        }

        public NameValueCollection GetHttpNameValueCollection()
        {
            // Parsing an empty string gives an empty, writable collection for callers to add their
            // own query pairs to.
            return HttpUtility.ParseQueryString(String.Empty);
        }

    }
}
