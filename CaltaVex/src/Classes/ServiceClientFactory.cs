/*
 * Keeps the service's login cookies in step across three stores: a shared cookie container from
 * the IoC-resolved ICache, a static raw cookie string plus the persisted Config.AuthCookie, and
 * the WinINet cookie store used by the embedded browser. SetCookies moves a raw header string into
 * the container, while SetCookiesForDdService moves the container's cookies back into a string.
 * Both paths then copy the container's cookies into WinINet through SetCookieForBrowserControl.
 * For that reason, the container must be filled before that copy runs. The cookie string is
 * persisted only when savePassword is true; otherwise Config.AuthCookie is set to an empty string.
 */
namespace CaltaVex.Classes
{
    using System;
    using System.Diagnostics;
    using System.Linq;
    using System.Net;
    using System.Text;

    using Caliburn.Micro;

    using BrideMex.Common;

    using CaltaVex.Models.Server.General;

    using ServiceStack.Logging;
    using ILog = ServiceStack.Logging.ILog;
    using LogManager = ServiceStack.Logging.LogManager;

    /// <summary>
    ///  The service client factory.
    /// </summary>
    public class ServiceClientFactory
    {
        #region Static Fields

        /// <summary>
        ///  The _cookies.
        /// </summary>
        private static string _cookies;

        /// <summary>
        /// The log.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(typeof(ServiceClientFactory));

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// The internet set cookie ex.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("wininet.dll", SetLastError = true)]
        public static extern bool InternetSetCookieEx(
            string url, string cookieName, string cookieData, int dwFlags, IntPtr lpReserved);

        /// <summary>
        /// The set cookies.
        /// </summary>
        /// <param name="cookies">
        /// The cookies.
        /// </param>
        /// <param name="savePassword">
        /// The save password.
        /// </param>
        public static void SetCookies(string cookies, bool savePassword)
        {            
            // The raw string is kept even when the service URL cannot be parsed and nothing is
            // copied to the container.
            _cookies = cookies;

            // Save cookie to dd service
            var uri = Config.GetServiceUrl().ToUri();
            if (uri != null)
            {
                ParseCookies(_cookies, uri);
                SetCookieForBrowserControl(uri);
            }

            Config.AuthCookie = savePassword ? cookies : string.Empty;
        }

        /// <summary>
        /// Unlike SetCookies, this method reads from the container rather than writing to it. A
        /// missing or invalid service URL throws here instead of being skipped.
        /// </summary>
        public static void SetCookiesForDdService(bool savePassword)
        {
            // Parse cookies to cookie container.
            var ddServiceUrl = Config.GetServiceUrl().ToUri();
            if (ddServiceUrl == null)
            {
                throw new Exception("ServiceUrl not found or invalid");
            }

            var cache = IoC.Get<ICache>();
            var cookies = cache.Cookies.GetCookies(ddServiceUrl);
            Log.Debug(string.Format("Set cookies for: {0}. Num of cookies: {1}", ddServiceUrl, cookies.Count));

            // For example, container cookies a=1 and b=2 become "a=1;b=2", which ParseCookies can
            // split back into the same pairs.
            var cookieString = FormatCookie(cookies);
            Config.AuthCookie = savePassword ? cookieString : string.Empty;
            _cookies = cookieString;
            SetCookieForBrowserControl(ddServiceUrl);
        }

        private static string FormatCookie(CookieCollection cookies)
        {
            // A null collection yields an empty string, which then also clears the stored cookie.
            if (cookies == null)
            {
                return string.Empty;
            }

            return string.Join(";", cookies.Cast<Cookie>().Select(cookie => cookie.ToString()));
        }

        /// <summary>
        ///  The parse cookies.
        /// </summary>
        /// <param name="rawheader">
        ///  The rawheader.
        /// </param>
        /// <param name="uri">
        ///  The uri.
        /// </param>
        public static void ParseCookies(string rawheader, Uri uri)
        {
            // A null header or URI is ignored without logging.
            if (rawheader == null || uri == null)
            {
                return;
            }

            var cache = IoC.Get<ICache>();
            Log.Debug("Save cookie for host Uri: " + uri.Host);

            var split = rawheader.Split(';');

            // Splitting "a=1; b=2" gives "a=1" and " b=2", and both are kept. A piece such as "=x"
            // is dropped because its '=' is at index 0, and a piece with no '=' is dropped as
            // well.
            foreach (var cookieStr in split.Where(item => !string.IsNullOrWhiteSpace(item) && item.IndexOf('=') > 0))
            {
                var cleaned = cookieStr.Trim();
                cache.Cookies.SetCookies(
                    uri, cookieStr);
                // Only the text before the first '=' is logged, so cookie values never reach the
                // log.
                Log.Debug("SetCookie: " + cleaned.Substring(0, Math.Max(0, cleaned.IndexOf('='))) + " At Host: " + uri.Host);
            }
        }

        public static void StoreCookie(CookieSet cookieSet)
        {
            // A set with a blank CookieDomain is ignored entirely, even if it carries a URL and
            // cookies.
            if (cookieSet == null || string.IsNullOrWhiteSpace(cookieSet.CookieDomain))
            {
                return;
            }

            var cache = IoC.Get<ICache>();
            var uri = NetEx.GetHostUri(cookieSet.Url.ToUri());

            if (uri == null)
            {
                Log.Warn("Set Cookies by CookieSet fail because of URL cannot be parsed. URL: " + cookieSet.Url);
                return;
            }

            // Entries are skipped when NetEx.AnyNullOrWhiteSpace reports a problem with the name
            // or value. Each remaining entry is written as a bare "name=value" with no domain,
            // path or expiry attributes.
            foreach (var item in cookieSet.Cookies.OrEmpty().Where(value => !NetEx.AnyNullOrWhiteSpace(value.Name, value.Value)))
            {
                cache.Cookies.SetCookies(
                    uri, 
                    string.Format("{0}={1}", item.Name, item.Value));
                Log.Debug(string.Format("SetCookie: Domain: {0}, Name: {1}", cookieSet.CookieDomain, item.Name));
            }
        }

        /// <summary>
        ///  The set cookies for browser control.
        /// </summary>
        /// <param name="uri">
        ///  The uri.
        /// </param>
        public static void SetCookieForBrowserControl(Uri uri)
        {
            var cache = IoC.Get<ICache>();
            // Port and path are dropped, so a URI with a port and a path reduces to just its
            // scheme and host. The cookies are then read and written for that host root.
            var domain = uri.Scheme + Uri.SchemeDelimiter + uri.Host;
            var hostUri = new Uri(domain);

            var cookies = cache.Cookies.GetCookies(hostUri);
            foreach (Cookie item in cookies)
            {
                // A cookie whose Expires is DateTime.MinValue is passed without an expiry. Any
                // other cookie gets an RFC 1123 UTC "Expires" attribute appended to its value.
                var success = item.Expires != DateTime.MinValue
                                                  ? InternetSetCookieEx(
                                                      domain,
                                                      item.Name,
                                                      item.Value + "; Expires = " + item.Expires.ToUniversalTime().ToString("R"),
                                                      0,
                                                      IntPtr.Zero)
                                                  : InternetSetCookieEx(domain, item.Name, item.Value, 0, IntPtr.Zero);
                                                      
            }
        }

        private static void TryRecordDllImportError(string dllMethod)
        {
            // The error code is only meaningful right after a failing import declared with
            // SetLastError = true, because any later call can overwrite it.
            var lastError = System.Runtime.InteropServices.Marshal.GetLastWin32Error();
            Log.Error(string.Format("Dll Method {0} fail with Error Code: {1}", dllMethod, lastError));
        }

        public static void SetUriCookie(Uri uri, CookieCollection cookies, DateTime expires) 
        {
            foreach (Cookie item in cookies)
            {
                // Every cookie gets the same caller-supplied expiry, whatever the cookie's own
                // Expires value is.
                InternetSetCookie(string.Format("{0}{1}{2}", uri.Scheme, Uri.SchemeDelimiter, uri.Host), item.Name, string.Format("{0}; Expires={1}", item.Value, expires.ToString("R")));
            }
        }

        /// <summary>
        /// CharSet.Auto lets the marshaller choose the string encoding for this import.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("wininet.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto, SetLastError = true)]
        static extern bool InternetSetCookie(string lpszUrl, string lpszCookieName, string lpszCookieData);

        #endregion

        [System.Runtime.InteropServices.DllImport("wininet.dll", SetLastError = true)]
        private static extern bool InternetGetCookie(string url, string cookieName, StringBuilder cookieData, ref Int32 size);
    }
}
