namespace CaltaVex.Models
{
    /// <summary>
    /// A view model whose web form the view posts with this query.
    /// </summary>
    public interface IFormQuery
    {
        string GetFormQuery();
    }
}
