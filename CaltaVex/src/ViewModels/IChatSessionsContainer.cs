namespace CaltaVex.ViewModels
{
    /// <summary>
    /// The parent of ChatSessionsViewModel, told when its content or panel visibility changes.
    /// </summary>
    public interface IChatSessionsContainer
    {
        void HasContentUpdated();
        void ShowPanelUpdated();
    }
}
