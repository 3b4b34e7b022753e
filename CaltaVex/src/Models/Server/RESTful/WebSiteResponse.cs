/*
 * Pairs a URL with a CookieSet from the General models namespace.
 */
using CaltaVex.Models.Server.General;

namespace CaltaVex.Models.Server.RESTful
{
    public class WebSiteResponse
    {
        public string Url { get; set; }
        public CookieSet CookieSet { get; set; }
    }
}
