/*
 * Paged ticket search request that adds a free-text search string.
 */
namespace CaltaVex.Models.Server.RESTful
{
	public class SearchTicketsRequest : GeneralPaginationRequest
	{
		public string SearchText { get; set; }
	}
}
