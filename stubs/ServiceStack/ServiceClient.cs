// Stand-in for ServiceStack (not served here): the service clients, doing real HTTP through HttpClient with
// ServiceStack.Text JSON bodies, the client's headers, credentials and cookie container on every request.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using ServiceStack.Text;

namespace ServiceStack
{
    public interface IServiceClient
    {
        TResponse Post<TResponse>(IReturn<TResponse> requestDto);
        Task<TResponse> GetAsync<TResponse>(string relativeOrAbsoluteUrl);
        Task<TResponse> PostAsync<TResponse>(IReturn<TResponse> requestDto);
        Task<TResponse> PostAsync<TResponse>(string relativeOrAbsoluteUrl, object request);
        Task DeleteAsync(IReturnVoid requestDto);
        Task<TResponse> DeleteAsync<TResponse>(IReturn<TResponse> requestDto);
    }

    public abstract class ServiceClientBase : IServiceClient
    {
        // Cookies are handled here, not by the handler, so that the container can be swapped at any time.
        private static readonly HttpClient Http = new HttpClient(new SocketsHttpHandler { UseCookies = false });

        private static readonly Regex Placeholder = new Regex(@"\{(\w+)\*?\}");

        private string _userName;
        private string _password;

        protected ServiceClientBase()
        {
            Headers = new NameValueCollection();
            CookieContainer = new CookieContainer();
        }

        protected ServiceClientBase(string baseUri) : this()
        {
            SetBaseUri(baseUri);
        }

        internal string BaseUri { get; private set; }

        public CookieContainer CookieContainer { get; set; }

        public NameValueCollection Headers { get; private set; }

        internal abstract string ContentType { get; }

        internal abstract string Serialize(object request);

        internal abstract object Deserialize(string body, Type type);

        public void SetBaseUri(string baseUri)
        {
            BaseUri = baseUri;
        }

        public void SetCredentials(string userName, string password)
        {
            _userName = userName;
            _password = password;
        }

        public virtual TResponse Get<TResponse>(string relativeOrAbsoluteUrl)
        {
            return Sync(() => GetAsync<TResponse>(relativeOrAbsoluteUrl));
        }

        public virtual TResponse Post<TResponse>(string relativeOrAbsoluteUrl, object requestDto)
        {
            return Sync(() => PostAsync<TResponse>(relativeOrAbsoluteUrl, requestDto));
        }

        public virtual TResponse Post<TResponse>(IReturn<TResponse> requestDto)
        {
            return Sync(() => PostAsync(requestDto));
        }

        public virtual Task<TResponse> GetAsync<TResponse>(string relativeOrAbsoluteUrl)
        {
            return SendAsync<TResponse>(HttpMethod.Get, ResolveUrl(relativeOrAbsoluteUrl), null);
        }

        public virtual Task<TResponse> PostAsync<TResponse>(string relativeOrAbsoluteUrl, object request)
        {
            return SendAsync<TResponse>(HttpMethod.Post, ResolveUrl(relativeOrAbsoluteUrl), ToContent(request));
        }

        public virtual Task<TResponse> PostAsync<TResponse>(IReturn<TResponse> requestDto)
        {
            return SendAsync<TResponse>(HttpMethod.Post, ToUrl(requestDto, HttpMethod.Post), ToContent(requestDto));
        }

        public virtual Task DeleteAsync(IReturnVoid requestDto)
        {
            return SendForBodyAsync(HttpMethod.Delete, ToUrl(requestDto, HttpMethod.Delete), null, null);
        }

        public virtual Task<TResponse> DeleteAsync<TResponse>(IReturn<TResponse> requestDto)
        {
            return SendAsync<TResponse>(HttpMethod.Delete, ToUrl(requestDto, HttpMethod.Delete), null);
        }

        public virtual TResponse PostFileWithRequest<TResponse>(string relativeOrAbsoluteUrl, FileInfo fileToUpload, object request, string fieldName = "upload")
        {
            using (FileStream stream = fileToUpload.OpenRead())
            {
                return PostFileWithRequest<TResponse>(relativeOrAbsoluteUrl, stream, fileToUpload.Name, request, fieldName);
            }
        }

        /// <summary>
        /// Sends multipart/form-data: each public property of the request with a value as a form field, then the file
        /// under the field name.
        /// </summary>
        public virtual TResponse PostFileWithRequest<TResponse>(string relativeOrAbsoluteUrl, Stream fileToUpload, string fileName, object request, string fieldName = "upload")
        {
            MultipartFormDataContent content = new MultipartFormDataContent();
            if (request != null)
            {
                foreach (PropertyInfo property in ReadableProperties(request.GetType()))
                {
                    object value = property.GetValue(request, null);
                    if (value == null) continue;
                    content.Add(new StringContent(FormatValue(value)), property.Name);
                }
            }

            StreamContent file = new StreamContent(fileToUpload);
            file.Headers.ContentType = MediaTypeHeaderValue.Parse(MimeTypes.GetMimeType(fileName));
            content.Add(file, fieldName, fileName);

            string url = ResolveUrl(relativeOrAbsoluteUrl);
            return Sync(() => SendAsync<TResponse>(HttpMethod.Post, url, content));
        }

        /// <summary>
        /// A request carrying this client's accept type, headers, credentials and cookies.
        /// </summary>
        internal HttpRequestMessage CreateRequest(HttpMethod method, string url, HttpContent content, string accept)
        {
            HttpRequestMessage request = new HttpRequestMessage(method, url) { Content = content };
            request.Headers.Accept.ParseAdd(accept);
            if (_userName != null)
            {
                string pair = _userName + ":" + _password;
                request.Headers.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(pair)));
            }

            foreach (string name in Headers.AllKeys)
            {
                if (name == null || Headers[name] == null) continue;
                request.Headers.TryAddWithoutValidation(name, Headers[name]);
            }

            CookieContainer cookies = CookieContainer;
            if (cookies != null)
            {
                string cookieHeader = cookies.GetCookieHeader(request.RequestUri);
                if (cookieHeader.Length > 0)
                    request.Headers.TryAddWithoutValidation("Cookie", cookieHeader);
            }

            return request;
        }

        /// <summary>
        /// Sends the request and stores the cookies the response sets in the cookie container.
        /// </summary>
        internal async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, HttpCompletionOption completionOption, CancellationToken token)
        {
            HttpResponseMessage response = await Http.SendAsync(request, completionOption, token).ConfigureAwait(false);

            CookieContainer cookies = CookieContainer;
            IEnumerable<string> setCookies;
            if (cookies != null && response.Headers.TryGetValues("Set-Cookie", out setCookies))
            {
                Uri uri = response.RequestMessage != null ? response.RequestMessage.RequestUri : request.RequestUri;
                foreach (string setCookie in setCookies)
                {
                    try
                    {
                        cookies.SetCookies(uri, setCookie);
                    }
                    catch (CookieException)
                    {
                        // A cookie the container refuses is dropped, as a browser would.
                    }
                }
            }

            return response;
        }

        /// <summary>
        /// The exception for an error response: the body is kept, read as the expected response type when it is JSON,
        /// and its responseStatus gives the message.
        /// </summary>
        internal WebServiceException ToException(HttpResponseMessage response, string body, Type responseType)
        {
            ResponseStatus status = null;
            object dto = null;
            if (body != null && body.TrimStart().StartsWith("{", StringComparison.Ordinal))
            {
                try
                {
                    ErrorBody error = (ErrorBody)Deserialize(body, typeof(ErrorBody));
                    status = error == null ? null : error.ResponseStatus;
                }
                catch (Exception)
                {
                    status = null;
                }

                if (responseType != null && responseType != typeof(string))
                {
                    try
                    {
                        dto = Deserialize(body, responseType);
                    }
                    catch (Exception)
                    {
                        dto = null;
                    }
                }
            }

            string description = response.ReasonPhrase ?? response.StatusCode.ToString();
            string message = status != null && !string.IsNullOrEmpty(status.Message) ? status.Message : description;
            return new WebServiceException(message)
            {
                StatusCode = (int)response.StatusCode,
                StatusDescription = description,
                ResponseBody = body,
                ResponseDto = dto,
                ResponseStatus = status,
            };
        }

        private async Task<TResponse> SendAsync<TResponse>(HttpMethod method, string url, HttpContent content)
        {
            string body = await SendForBodyAsync(method, url, content, typeof(TResponse)).ConfigureAwait(false);
            if (typeof(TResponse) == typeof(string))
                return (TResponse)(object)body;
            if (string.IsNullOrEmpty(body))
                return default(TResponse);
            return (TResponse)Deserialize(body, typeof(TResponse));
        }

        private async Task<string> SendForBodyAsync(HttpMethod method, string url, HttpContent content, Type responseType)
        {
            using (HttpRequestMessage request = CreateRequest(method, url, content, ContentType))
            using (HttpResponseMessage response = await SendAsync(request, HttpCompletionOption.ResponseContentRead, CancellationToken.None).ConfigureAwait(false))
            {
                string body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                if (!response.IsSuccessStatusCode)
                    throw ToException(response, body, responseType);
                return body;
            }
        }

        private HttpContent ToContent(object request)
        {
            if (request == null)
                return null;
            string text = request as string ?? Serialize(request);
            return new StringContent(text, Encoding.UTF8, ContentType);
        }

        private string ResolveUrl(string relativeOrAbsoluteUrl)
        {
            if (relativeOrAbsoluteUrl.IndexOf("://", StringComparison.Ordinal) > 0)
                return relativeOrAbsoluteUrl;
            return BaseUri.CombineWith(relativeOrAbsoluteUrl);
        }

        /// <summary>
        /// The URL of a request DTO from its [Route] attributes: of the routes whose verbs allow the method (none
        /// listed means any) and whose placeholders all have values, the one filling the most placeholders. For
        /// GET and DELETE the other properties with a value go in the query string.
        /// </summary>
        private string ToUrl(object requestDto, HttpMethod method)
        {
            Type type = requestDto.GetType();
            string path = null;
            List<string> used = new List<string>();
            foreach (RouteAttribute route in type.GetCustomAttributes(typeof(RouteAttribute), true))
            {
                if (!AllowsVerb(route.Verbs, method.Method)) continue;

                List<string> names = Placeholder.Matches(route.Path).Cast<Match>().Select(m => m.Groups[1].Value).ToList();
                if (names.Any(name => GetValue(requestDto, name) == null)) continue;
                if (path != null && names.Count <= used.Count) continue;

                path = Placeholder.Replace(route.Path, m => Uri.EscapeDataString(FormatValue(GetValue(requestDto, m.Groups[1].Value))));
                used = names;
            }

            // Without a matching route the request goes to the server's predefined route for its type.
            string url = ResolveUrl(path ?? "/json/reply/" + type.Name);

            if (method == HttpMethod.Get || method == HttpMethod.Delete)
            {
                foreach (PropertyInfo property in ReadableProperties(type))
                {
                    if (used.Any(name => string.Equals(name, property.Name, StringComparison.OrdinalIgnoreCase))) continue;
                    object value = property.GetValue(requestDto, null);
                    if (value == null) continue;
                    url = url.AddQueryParam(property.Name, FormatValue(value));
                }
            }

            return url;
        }

        private static bool AllowsVerb(string verbs, string verb)
        {
            if (string.IsNullOrWhiteSpace(verbs))
                return true;
            return verbs.Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries)
                .Any(v => string.Equals(v, verb, StringComparison.OrdinalIgnoreCase));
        }

        private static object GetValue(object instance, string propertyName)
        {
            PropertyInfo property = instance.GetType().GetProperty(propertyName, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
            return property == null ? null : property.GetValue(instance, null);
        }

        private static IEnumerable<PropertyInfo> ReadableProperties(Type type)
        {
            return type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.CanRead && p.GetIndexParameters().Length == 0);
        }

        /// <summary>
        /// A value as a URL or form field: strings as they are, anything else in ServiceStack.Text's JSV form.
        /// </summary>
        private static string FormatValue(object value)
        {
            string text = value as string;
            return text ?? TypeSerializer.SerializeToString(value, value.GetType());
        }

        private static T Sync<T>(Func<Task<T>> call)
        {
            return Task.Run(call).GetAwaiter().GetResult();
        }

        private class ErrorBody
        {
            public ResponseStatus ResponseStatus { get; set; }
        }
    }

    public class JsonServiceClient : ServiceClientBase
    {
        public JsonServiceClient() { }

        public JsonServiceClient(string baseUri) : base(baseUri) { }

        internal override string ContentType
        {
            get { return "application/json"; }
        }

        internal override string Serialize(object request)
        {
            return JsonSerializer.SerializeToString(request, request.GetType());
        }

        internal override object Deserialize(string body, Type type)
        {
            return JsonSerializer.DeserializeFromString(body, type);
        }
    }
}
