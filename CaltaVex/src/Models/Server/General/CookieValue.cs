/*
 * One cookie as a Name and Value string pair, held in CookieSet.Cookies.
 */
namespace CaltaVex.Models.Server.General {
    public class CookieValue {
        public string Name { get; set; }
        public string Value { get; set; }
    }
}
