/*
 * Carries the string entity ID for fetching a single recommendation.
 */
namespace CaltaVex.Models.Server.RESTful
{
	public class GetRecommendationRequest
	{
		public string EntityId { get; set; }
	}
}
