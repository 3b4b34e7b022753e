/*
 * Carries a ticket id and a note for the fast-track request.
 */
namespace CaltaVex.Models.Server.RESTful
{
    public class FastTrackTicketRequest
    {
        public int TicketId { get; set; }
        public string Note { get; set; }
    }
}
