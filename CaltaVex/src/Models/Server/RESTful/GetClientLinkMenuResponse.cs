/*
 * Response data carrying one URL string for a link menu lookup.
 */
namespace CaltaVex.Models.Server.RESTful
{
    public class GetClientLinkMenuResponse
    {
        public string Url { get; set; }
    }
}
