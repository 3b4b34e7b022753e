namespace CaltaVex.ViewModels
{
    /// <summary>
    /// The parent of a ChatSessionViewModel.
    /// </summary>
    public interface IChatSessionContainer
    {
        void MemberJoinChat(ChatSessionViewModel session);
        void ClosePanel();
    }
}
