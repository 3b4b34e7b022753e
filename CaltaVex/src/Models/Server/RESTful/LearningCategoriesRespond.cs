/*
 * Paged result whose Data holds learning categories, with no added members.
 */
using CaltaVex.Models.Server.Learnings;

namespace CaltaVex.Models.Server.RESTful
{
	public class LearningCategoriesRespond : PaginationResult<LearningCategory>
	{
	}
}
