namespace CaltaVex.Views
{
    /// <summary>
    /// What ShellViewModel asks of its window.
    /// </summary>
    public interface IShellView
    {
        void DisplayCount(int? count);
        void ConditionActivate();
        void HelpWindowCheck();
        void UpdateLayer(bool showChat, bool showPanel);
    }
}
