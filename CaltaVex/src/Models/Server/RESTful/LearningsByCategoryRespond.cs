/*
 * Paged result whose Data holds learnings, with no members of its own.
 */
using CaltaVex.Models.Server.Learnings;

namespace CaltaVex.Models.Server.RESTful
{
	public class LearningsByCategoryRespond : PaginationResult<Learning>
	{
	}
}
