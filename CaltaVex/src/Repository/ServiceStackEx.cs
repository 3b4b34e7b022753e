using System;
using System.Collections.Specialized;

namespace CaltaVex.Repository
{
    public static class ServiceStackEx
    {
        public static Uri GetQueryUri(this string path, NameValueCollection param = null)
        {
            Uri uri = Config.GetServiceUrl().ToUri();
            if (uri == null) return null;
            UriBuilder uriBuilder = new UriBuilder(uri)
            {
                Path = path,
                Query = param == null ? string.Empty : param.ToString()
            };
            return uriBuilder.Uri;
        }
    }
}
