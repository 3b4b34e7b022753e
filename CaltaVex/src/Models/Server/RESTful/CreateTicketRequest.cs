/*
 * Carries summary, description, internal note and machine name for a new ticket; TicketTypeId is
 * nullable, so the type can be left out.
 */
namespace CaltaVex.Models.Server.RESTful
{
    public class CreateTicketRequest
    {
        public string Summary { get; set; }
        public string Description { get; set; }
        public string InternalNote { get; set; }
        public string MachineName { get; set; }
        public int? TicketTypeId { get; set; }
    }
}
