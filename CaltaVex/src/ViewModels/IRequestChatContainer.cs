namespace CaltaVex.ViewModels
{
    /// <summary>
    /// The parent of a RequestChatViewModel (the ChatSessionViewModel's RequestChat region).
    /// </summary>
    public interface IRequestChatContainer
    {
        void QueueTimeout();
        void NavigateTo();
    }
}
