/*
 * Base request that pairs a pagination request with a NoCount flag, which derived requests extend.
 */
namespace CaltaVex.Models.Server.RESTful
{
	public class GeneralPaginationRequest
	{
		public bool NoCount { get; set; }
		public PaginationRequest Pagin { get; set; }
	}
}
