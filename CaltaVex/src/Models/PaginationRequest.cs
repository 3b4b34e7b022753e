/*
 * Holds paging values: how many items to take and how many to skip.
 */
namespace CaltaVex.Models
{
    public class PaginationRequest
    {
        public int Take { get; set; }
        public int Skip { get; set; }
    }
}
