/*
 * Bundles an array of CookieValue pairs with Url, Path and CookieDomain strings.
 */
namespace CaltaVex.Models.Server.General {
    public class CookieSet {
        public string Url { get; set; }
        public string Path { get; set; }
        public string CookieDomain { get; set; }
        public CookieValue[] Cookies { get; set; }
    }
}
