using System.Net;
using System.Net.Http;

namespace CaltaVex.Classes
{
    /// <summary>
    /// Makes the app's web requests go through the system proxy with the signed-in user's
    /// credentials, so an authenticating proxy does not refuse them.
    /// </summary>
    internal static class ProxyFix
    {
        private static readonly ServiceStack.Logging.ILog Log = ServiceStack.Logging.LogManager.GetLogger(typeof(ProxyFix));

        /// <summary>
        /// Runs once at start, before any request is made; HttpClient and WebRequest then share
        /// the same proxy.
        /// </summary>
        internal static void Check()
        {
            var proxy = WebRequest.GetSystemWebProxy();
            proxy.Credentials = CredentialCache.DefaultCredentials;
            WebRequest.DefaultWebProxy = proxy;
            HttpClient.DefaultProxy = proxy;
            Log.Debug("System proxy set with default credentials.");
        }
    }
}
