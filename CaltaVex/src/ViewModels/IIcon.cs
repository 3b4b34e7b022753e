namespace CaltaVex.ViewModels
{
    /// <summary>
    /// Icon key of a menu tab, and the built-in one to fall back to.
    /// </summary>
    public interface IIcon
    {
        string IconName { get; }
        string DefaultIconName { get; }
    }
}
