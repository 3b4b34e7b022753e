/*
 * Request data for listing notifications: a read filter, a page size and a starting id.
 */
namespace CaltaVex.Models.Server.RESTful
{
    public class ClientNotifications
    {
        public bool ShowRead { get; set; }

        public int Take { get; set; }

        public string ExclusiveStartId { get; set; }
    }
}
