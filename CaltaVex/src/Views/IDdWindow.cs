namespace CaltaVex.Views
{
    /// <summary>
    /// The main window, flashed by the chat view models when a message arrives.
    /// </summary>
    public interface IDdWindow
    {
        bool IsActive { get; }
        void FlashIfNotActive();
    }
}
