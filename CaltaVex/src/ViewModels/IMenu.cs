using Caliburn.Micro;

namespace CaltaVex.ViewModels
{
    /// <summary>
    /// A screen shown as one tab of the shell's menu.
    /// </summary>
    public interface IMenu : IScreen, IIcon
    {
    }
}
