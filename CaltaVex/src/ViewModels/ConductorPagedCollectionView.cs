/*
 * A Caliburn.Micro conductor with one active screen that also serves as a Telerik paged collection
 * view over its Items. Every page move is passed to the abstract LoadFunction. This base never
 * changes PageIndex or TotalItemCount by itself and never raises its page or collection events.
 * Those are driven through the internal members and the ItemCount setter.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using Caliburn.Micro;
using Telerik.Windows.Data;

namespace CaltaVex.ViewModels
{
    public abstract class ConductorPagedCollectionView<T> : Conductor<T>.Collection.OneActive, IEnumerable, IPagedCollectionView,
       INotifyCollectionChanged where T : Screen
    {
        private bool _isBusy;
        private bool _isPageChanging;

        public abstract void LoadFunction(int newpageindex);

        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                _isBusy = value;
                NotifyOfPropertyChange(() => IsBusy);
            }
        }

        public bool CanChangePage
        {
            // Paging is only possible with more items than one page holds, that is 51 or more at
            // the fixed size of 50.
            get { return TotalItemCount > PageSize; }
        }

        public bool IsPageChanging
        {
            get { return _isPageChanging; }
            set
            {
                _isPageChanging = value;
                NotifyOfPropertyChange(() => IsPageChanging);
            }
        }

        /// <summary>
        /// ItemCount is the writable side of TotalItemCount, and setting it raises change notices
        /// for ItemCount, TotalItemCount and CanChangePage.
        /// </summary>
        public int ItemCount
        {
            get { return TotalItemCount; }
            set
            {
                TotalItemCount = value;
                NotifyOfPropertyChange(() => ItemCount);
                NotifyOfPropertyChange(() => TotalItemCount);
                NotifyOfPropertyChange(() => CanChangePage);
            }
        }

        public int TotalItemCount
        { get; private set; }

        public bool MoveToFirstPage()
        {
            return MoveToPage(0);
        }

        public bool MoveToLastPage()
        {
            // With zero items TotalNumOfPages is 0, so -1 is passed on.
            return MoveToPage(TotalNumOfPages - 1);
        }

        public int TotalNumOfPages
        {
            get
            {
                // Rounds up: 120 items gives 2 full pages and 20 left over, so 3 pages, while 100
                // gives exactly 2.
                var pages = Math.DivRem(TotalItemCount, PageSize, out var remainder);
                return remainder > 0 ? pages + 1 : pages;
            }
        }

        public bool MoveToNextPage()
        {
            // Worked out from the current PageIndex without clamping, like MoveToPreviousPage.
            return MoveToPage(PageIndex + 1);
        }

        /// <summary>
        /// The index is not checked against any bounds and the result is always true, so range
        /// handling is left to LoadFunction.
        /// </summary>
        public bool MoveToPage(int pageIndex)
        {
            LoadFunction(pageIndex);
            return true;
        }

        public bool MoveToPreviousPage()
        {
            return MoveToPage(PageIndex - 1);
        }

        internal void OnPageChanging(int newpageindex)
        {
            PageChanging?.Invoke(this, new PageChangingEventArgs(newpageindex));
        }

        internal void OnPageChanged()
        {
            PageChanged?.Invoke(this, new EventArgs());
        }
        public event EventHandler<EventArgs> PageChanged;
        public event EventHandler<PageChangingEventArgs> PageChanging;
        public int PageIndex { get; internal set; }
        /// <summary>
        /// The page size is fixed at 50, and any value assigned is discarded.
        /// </summary>
        public int PageSize { get { return 50; } set { } }
        public event NotifyCollectionChangedEventHandler CollectionChanged;
        internal void OnCollectionChanged()
        {
            // Always raises Reset rather than item-level changes, so listeners must re-read the
            // whole collection.
            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        public IEnumerator GetEnumerator()
        {
            // Enumerates the screens held in the conductor's Items.
            return Items.GetEnumerator();
        }

        public void ResetCollection()
        {
            // Clears the active screen before reloading from page 0.
            ActiveItem = null;
            MoveToFirstPage();
        }

        public void RefreshCollection()
        {
            // Reloads the current page at the same index.
            LoadFunction(PageIndex);
        }
    }
}
