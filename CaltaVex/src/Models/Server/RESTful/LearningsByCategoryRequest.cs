/*
 * Adds a string Id, not an integer, to what GeneralPaginationRequest already carries.
 */
namespace CaltaVex.Models.Server.RESTful
{
    public class LearningsByCategoryRequest : GeneralPaginationRequest
    {
        public string Id { get; set; }
    }
}
