/*
 * Carries a ticket id and a note for closing that ticket.
 */
namespace CaltaVex.Models.Server.RESTful
{
    public class CloseTicketRequest
    {
        public int TicketId { get; set; }
        public string Note { get; set; }
    }
}
