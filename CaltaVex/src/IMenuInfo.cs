namespace CaltaVex
{
    /// <summary>
    /// Display name and icon key of a menu group or menu item.
    /// </summary>
    public interface IMenuInfo
    {
        string Name { get; }
        string Icon { get; }
    }
}
