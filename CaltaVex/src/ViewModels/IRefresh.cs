namespace CaltaVex.ViewModels
{
    /// <summary>
    /// Re-reads the menu name and icon after the UI settings change (ShellViewModel
    /// RefreshChildrenViewModels).
    /// </summary>
    public interface IRefresh
    {
        void UiRefresh(bool heavy = false);
    }
}
