namespace CaltaVex.Models
{
    /// <summary>
    /// A paged request; Skip counts items, not pages, as in PaginationRequest.
    /// </summary>
    public interface IPaginationRequest
    {
        int Take { get; set; }
        int Skip { get; set; }
    }
}
