/*
 * Carries a ticket id, a note and a flag saying whether approval is granted.
 */
namespace CaltaVex.Models.Server.RESTful
{
    public class ApproveTicketRequest
    {
        public int TicketId { get; set; }
        public string Note { get; set; }
        public bool IsGranted { get; set; }
    }
}
