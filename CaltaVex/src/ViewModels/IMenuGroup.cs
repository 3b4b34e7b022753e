namespace CaltaVex.ViewModels
{
    /// <summary>
    /// The menu group (a Constants.MenuGroup* key) a tab is listed under.
    /// </summary>
    public interface IMenuGroup
    {
        int MenuGroup { get; }
    }
}
