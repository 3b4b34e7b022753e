/*
 * Carries a ticket id and a note for reopening that ticket.
 */
namespace CaltaVex.Models.Server.RESTful
{
    public class ReopenTicket
    {
        public int TicketId { get; set; }
        public string Note { get; set; }
    }
}
