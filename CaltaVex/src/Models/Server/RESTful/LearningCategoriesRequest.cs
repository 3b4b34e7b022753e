/*
 * Paged request for learning categories that adds nothing to its base.
 */
namespace CaltaVex.Models.Server.RESTful
{
  public class LearningCategoriesRequest : GeneralPaginationRequest
  {
  }
}
