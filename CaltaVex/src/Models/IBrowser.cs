namespace CaltaVex.Models
{
    /// <summary>
    /// A view that hosts a web page and can navigate it back.
    /// </summary>
    public interface IBrowser
    {
        void GoBack();
    }
}
