/*
 * Carries only the integer ID of a newly created ticket.
 */
namespace CaltaVex.Models.Server.RESTful
{
	public class CreateTicketResponse
	{
		public int TicketID { get; set; }
	}
}
