/*
 * Paged recommendation request whose nullable Closed can be true, false or null.
 */
namespace CaltaVex.Models.Server.RESTful
{
	public class GetRecommendationsRequest : GeneralPaginationRequest
	{
		public bool? Closed { get; set; }
	}
}
