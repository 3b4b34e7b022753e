// Stand-in for the Telerik UI for WPF data types (not served here): IPagedCollectionView (the
// program uses no member through it; ViewModels/ConductorPagedCollectionView has its own paging
// members) and PageChangingEventArgs, which that class raises.
using System.ComponentModel;

namespace Telerik.Windows.Data
{
    public interface IPagedCollectionView
    {
    }

    public class PageChangingEventArgs : CancelEventArgs
    {
        public PageChangingEventArgs(int newPageIndex)
        {
            NewPageIndex = newPageIndex;
        }

        public int NewPageIndex { get; private set; }
    }
}
