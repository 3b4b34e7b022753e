/*
 * Request data carrying one string id for a link menu lookup.
 */
namespace CaltaVex.Models.Server.RESTful
{
    public class GetClientLinkMenu
    {
        public string Id { get; set; }
    }
}
