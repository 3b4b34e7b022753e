namespace CaltaVex.Models.Chat
{
    /// <summary>
    /// Told by its chat view when the chat document has scrolled.
    /// </summary>
    public interface IChatDocViewModel
    {
        void ScrollChanged();
    }
}
