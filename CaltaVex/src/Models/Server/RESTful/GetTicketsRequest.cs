/*
 * Paged ticket request that adds a MyTickets flag and a nullable ClosedTickets flag.
 */
namespace CaltaVex.Models.Server.RESTful
{
  public class GetTicketsRequest : GeneralPaginationRequest
  {
    public bool MyTickets { get; set; }
    public bool? ClosedTickets { get; set; }
  }
}
