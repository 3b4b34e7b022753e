/*
 * Holds two recommendation models: a response wrapping one Recommendation result, and a flag
 * request naming an entity id and a note.
 */
namespace CaltaVex.Models.Server.RESTful
{
    public class GetRecommendationResponse
    {
        public Recommendations.Recommendation Result { get; set; }
    }

    public class FlagRecommendationRequest
    {
        public string EntityId { get; set; }
        public string Note { get; set; }
    }
}
