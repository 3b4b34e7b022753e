/*
 * Wraps the server's general client endpoints: version, configuration, client info, UI settings,
 * messaging key, link menus and member photos. Each method turns a fixed relative path, plus any
 * query pairs, into a URI with GetQueryUri and sends it through the ServiceClient of the shared
 * ContextBase, so every call carries its version header and cookies. The async methods hand back a
 * null argument or an unbuildable URI through TaskAsyncHelper.FromError as the returned task
 * instead of throwing. GetConfig returns null when no URI can be built. DownloadMemberPhoto skips
 * ServiceClient, fetches raw bytes and adds the cached cookies itself through RequestFilter.
 */
using System;
using System.Collections.Specialized;
using System.Globalization;
using System.Net;
using System.Threading.Tasks;
using Caliburn.Micro;
using BrideMex.Common;
using CaltaVex.Models.Server.General;
using CaltaVex.Models.Server.RESTful;
using ServiceStack;
using ServiceStack.Logging;
using ILog = ServiceStack.Logging.ILog;
using LogManager = ServiceStack.Logging.LogManager;

namespace CaltaVex.Repository.Server
{
    public class HttpGeneralApi
    {
        /// <summary>
        /// One static logger serves all instances, both for cookie debugging and for the photo
        /// error paths.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(typeof (HttpGeneralApi));

        /// <summary>
        /// The /api paths are read as JSON through ServiceClient. The /mvc photo path is fetched as
        /// raw bytes by DownloadMemberPhoto.
        /// </summary>
        private const string PathConfig = "/api/ClientGeneral/GetConfig";
        private const string PathClientInfo = "/api/ClientGeneral/GetClientInfo";
        private const string PathUpdateClientInfo = "/api/ClientGeneral/UpdateClientInfo";
        private const string PathDownloadMemberPhoto = "/mvc/File/MemberPhoto";
        private const string PathServerVersion = "/api/General/GetVersion";
        private const string PathClientUiSettings = "/api/General/GetClientUi";
        private const string PathMessagingApiKey = "/api/General/GetMessagingApiKey";
        private const string PathClientLinkMenu = "/api/ClientGeneral/ClientLinkMenu";

        /// <summary>
        /// This class only reads the client and the query factory from this object. Headers and
        /// cookies are set once, in the ContextBase constructor.
        /// </summary>
        private readonly ContextBase _contextBase;

        public HttpGeneralApi(ContextBase contextBase)
        {
            _contextBase = contextBase;
        }

        /// <summary>
        /// The version is the response body read as a string. Callers see failures when they await
        /// the task, not as an exception from this call.
        /// </summary>
        public Task<string> GetServerVersionAsync()
        {
            var queryUri = PathServerVersion.GetQueryUri();
            if (queryUri == null)
                return TaskAsyncHelper.FromError<string>(new NullReferenceException("queryUri is null"));

            return _contextBase.ServiceClient.GetAsync<string>(queryUri.ToString());
        }

        /// <summary>
        /// Async form of GetConfig. It sends the same query but skips the cookie logging.
        /// </summary>
        public Task<ClientConfigResponse> GetConfigAsync()
        {
            var queryUri = GetConfigUri();

            if (queryUri == null)
                return TaskAsyncHelper.FromError<ClientConfigResponse>(new NullReferenceException("queryUri is null"));

            return _contextBase.ServiceClient.GetAsync<ClientConfigResponse>(queryUri.ToString());
        }

        /// <summary>
        /// Blocking form of the config request. It returns null when no URI can be built, and any
        /// error from the client call comes out of Get.
        /// </summary>
        public ClientConfigResponse GetConfig()
        {
            Uri queryUri = GetConfigUri();
            if (queryUri == null)
                return null;

            // Logs only the cookie count and names, not their values, before the blocking call.
            LogCookie(queryUri);

            return _contextBase.ServiceClient.Get<ClientConfigResponse>(queryUri.ToString());
        }

        /// <summary>
        /// Builds the config query string with IsSs set to "True" and the current UI culture name
        /// (for example "en-US"); the client version goes in ContextBase's DdVersion header.
        /// GetConfigAsync and GetConfig both call this, so the two always send the same query.
        /// </summary>
        private Uri GetConfigUri()
        {
            NameValueCollection query = _contextBase.GetHttpNameValueCollection();
            query.Add("IsSs", true.ToString());

            query.Add("Lang", CultureInfo.CurrentUICulture.Name);

            return PathConfig.GetQueryUri(query);
        }

        private void LogCookie(Uri queryUri)
        {
            // CookieContainer.GetCookies returns only the cookies whose domain and path match this
            // URI, so the count is what this request will send.
            CookieCollection cookies = _contextBase.ServiceClient.CookieContainer.GetCookies(queryUri);

            Log.DebugFormat("Num Cookies: {0}, Url: {1}", cookies.Count, queryUri);
            foreach (Cookie cookie in cookies)
            {
                Log.Debug("HttpGeneralApi => Cookie:" + cookie.Name);
            }
        }

        /// <summary>
        /// A blank or whitespace menuId is rejected inside the returned task. Otherwise the trimmed
        /// id goes into the Id query pair, so " 42 " is sent as Id=42.
        /// </summary>
        public Task<GetClientLinkMenuResponse> GetClientLinkAsync(string menuId)
        {
            if (string.IsNullOrWhiteSpace(menuId))
            {
                Log.Error("Get menu link fail, MenuId is empty");
                return TaskAsyncHelper.FromError<GetClientLinkMenuResponse>(new ArgumentNullException("menuId"));
            }

            NameValueCollection query = _contextBase.GetHttpNameValueCollection();
            query.Add("Id", menuId.Trim());

            var queryUri = PathClientLinkMenu.GetQueryUri(query);
            if (queryUri == null)
                return TaskAsyncHelper.FromError<GetClientLinkMenuResponse>(new NullReferenceException("queryUri is null"));

            return _contextBase.ServiceClient.GetAsync<GetClientLinkMenuResponse>(queryUri.ToString());
        }

        /// <summary>
        /// Plain GET with no query. The client's identity comes only from the header and cookies
        /// that ServiceClient adds.
        /// </summary>
        public Task<ClientInfo> GetClientInfoAsync()
        {
            var queryUri = PathClientInfo.GetQueryUri();

            if (queryUri == null)
                return TaskAsyncHelper.FromError<ClientInfo>(new NullReferenceException("queryUri is null"));

            return _contextBase.ServiceClient.GetAsync<ClientInfo>(queryUri.ToString());
        }

        /// <summary>
        /// The request object is posted as the JSON body to a path with no query string.
        /// </summary>
        public Task<UpdateClientInfoRespond> UpdateClientInfoAsync(UpdateClientInfoRequest req)
        {
            if (req == null)
                return TaskAsyncHelper.FromError<UpdateClientInfoRespond>(new ArgumentNullException("req"));

            var queryUri = PathUpdateClientInfo.GetQueryUri();

            if (queryUri == null)
                return TaskAsyncHelper.FromError<UpdateClientInfoRespond>(new NullReferenceException("queryUri is null"));

            return _contextBase.ServiceClient.PostAsync<UpdateClientInfoRespond>(queryUri.ToString(), req);
        }

        /// <summary>
        /// Returns the photo bytes, or null for a blank memberId, an unbuildable URI or a failed
        /// fetch. Failures are logged rather than thrown, so callers only need a null check. Unlike
        /// menuId, memberId is not trimmed.
        /// </summary>
        public byte[] DownloadMemberPhoto(string memberId)
        {
            if (string.IsNullOrWhiteSpace(memberId))
            {
                Log.Error("Cannot retrieve photo for empty member name.");
                return null;
            }

            NameValueCollection query = _contextBase.GetHttpNameValueCollection();
            query.Add("memberId", memberId);

            var queryUri = PathDownloadMemberPhoto.GetQueryUri(query);
            if (queryUri == null)
            {
                Log.Error("Query url is null for download member photo.");
                return null;
            }

            try
            {
                return queryUri.ToString().GetBytesFromUrl("*/*", RequestFilter);
            }
            catch (Exception ex)
            {
                Log.Error("Get member photo fail. MemberId : " + memberId, ex);
                return null;
            }
        }

        /// <summary>
        /// Adds the cached cookies for this URI to the raw request. Without them, the photo request
        /// would carry no session cookies and would not be authenticated the way ServiceClient
        /// calls are.
        /// </summary>
        private static void RequestFilter(System.Net.Http.HttpRequestMessage request)
        {
            var cache = IoC.Get<ICache>();
            string cookies = cache.Cookies.GetCookieHeader(request.RequestUri);
            // An empty header string means no cached cookie matches this URI, and then no Cookie
            // header is added.
            if (cookies.Length > 0) request.Headers.Add("Cookie", cookies);
        }

        /// <summary>
        /// Only a null req is rejected. Lang and ETag are copied into the query unchecked.
        /// </summary>
        public Task<GetClientUiResponse> GetClientUiSettingsAsync(GetClientUiRequest req)
        {
            if (req == null)
                return TaskAsyncHelper.FromError<GetClientUiResponse>(new ArgumentNullException("req"));

            NameValueCollection query = _contextBase.GetHttpNameValueCollection();
            query.Add("Lang", req.Lang);
            query.Add("ETag", req.ETag);

            var queryUri = PathClientUiSettings.GetQueryUri(query);

            if (queryUri == null)
                return TaskAsyncHelper.FromError<GetClientUiResponse>(new NullReferenceException("queryUri is null"));

            return _contextBase.ServiceClient.GetAsync<GetClientUiResponse>(queryUri.ToString());
        }

        /// <summary>
        /// Async form of the messaging key request. Like the others, it reports a null URI through
        /// the returned task.
        /// </summary>
        public Task<GetMessagingApiKeyResponse> GetMessagingApiAsync()
        {
            var queryUri = PathMessagingApiKey.GetQueryUri();

            if (queryUri == null)
                return TaskAsyncHelper.FromError<GetMessagingApiKeyResponse>(new NullReferenceException("queryUri is null"));

            return _contextBase.ServiceClient.GetAsync<GetMessagingApiKeyResponse>(queryUri.ToString());
        }

        /// <summary>
        /// Blocking form that sends the same GET as GetMessagingApiAsync.
        /// </summary>
        public GetMessagingApiKeyResponse GetMessagingApi()
        {
            var queryUri = PathMessagingApiKey.GetQueryUri();
            return _contextBase.ServiceClient.Get<GetMessagingApiKeyResponse>(queryUri.ToString());
        }
    }
}
