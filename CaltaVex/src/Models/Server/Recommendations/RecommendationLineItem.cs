/*
 * One priced line of a recommendation; ExtPrice is stored on its own and nothing here computes it
 * from Quantity and UnitPrice.
 */
namespace CaltaVex.Models.Server.Recommendations
{
    public class RecommendationLineItem
    {
        public decimal Quantity { get; set; }

        public string Description { get; set; }

        public decimal UnitPrice { get; set; }

        public decimal ExtPrice { get; set; }
    }
}
