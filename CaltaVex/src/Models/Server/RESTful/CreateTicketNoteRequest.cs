/*
 * Carries a ticket id and the note text to add to it.
 */
namespace CaltaVex.Models.Server.RESTful
{
    public class CreateTicketNoteRequest
    {
        public int TicketId { get; set; }
        public string Note { get; set; }
    }
}
