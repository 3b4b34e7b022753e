/*
 * Holds a paged ticket list that doubles as a menu entry, with owner and status filters and a
 * free-text search mode. All loads go through LoadFunction, an override of the paging base class.
 * It picks SearchTicketsAsync or GetTicketsAsync, and both feed OnGetOrSearchTicketsSuccess or
 * OnGetOrSearchTicketsError, which clear IsPageChanging; on success the handler rebuilds Items on
 * the UI thread. IgnoreLoadOnce and LoadUtc are shared state that let activation, leaving search
 * mode or closing a ticket skip one reload. Closing a ticket also skips its reload within 60
 * seconds of a successful load. At most one ticket detail is active, and deactivating it only
 * clears ActiveItem.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using BrideMex.Common;
using CaltaVex.Common;
using CaltaVex.Common.Interface;
using CaltaVex.Models;
using CaltaVex.Models.Interface;
using CaltaVex.Models.Server.RESTful;
using CaltaVex.Models.Server.Tickets;
using CaltaVex.Repository;
using CaltaVex.Repository.Server;
using ServiceStack;
using ServiceStack.Logging;
using ILog = ServiceStack.Logging.ILog;
using LogManager = ServiceStack.Logging.LogManager;
using Caliburn.Micro;
using System.Linq;

namespace CaltaVex.ViewModels
{
    public class TicketsViewModel : ConductorPagedCollectionView<TicketViewModel>, IMenu, ITicketsContainer, IRefresh
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(TicketsViewModel));
       
        public struct TicketOwnerFilter
        {
            public string DisplayName { get; set; }
            public bool MyTickets;
        }

        /// <summary>
        /// ClosedTickets is passed straight into GetTicketsRequest, and the default set pairs false
        /// with Open, true with Closed and null with All.
        /// </summary>
        public struct TicketStatusFilter
        {
            public string DisplayName { get; set; }
            public bool? ClosedTickets;
        }

        private static readonly TicketOwnerFilter TicketOwnerFilterMyTickets = new TicketOwnerFilter { DisplayName = "My tickets", MyTickets = true };
        private static readonly TicketOwnerFilter TicketOwnerFilterAllTickets = new TicketOwnerFilter { DisplayName = "All tickets", MyTickets = false };
        private static readonly TicketStatusFilter[] TicketStatusFiltersDefault = new[]
            {
                new TicketStatusFilter {DisplayName = "Open", ClosedTickets = false},
                new TicketStatusFilter {DisplayName = "Closed", ClosedTickets = true},
                new TicketStatusFilter {DisplayName = "All", ClosedTickets = null}
            };

        public TicketsViewModel()
        {
            DisplayName = ClientUiSettingCache.GetMenuItem(Constants.MenuItemTickets).Name;

            // The first entry of each list becomes the default, so a new list starts on My tickets
            // and Open.
            SelectedTicketOwnerFilter = TicketOwnerFilters.FirstOrDefault();
            SelectedTicketStatusFilter = TicketStatusFilters.FirstOrDefault();
        }

        #region imenugroup

        private int _menuGroup = Constants.MenuGroupMain;

        public virtual int MenuGroup
        {
            get { return _menuGroup; }
            set
            {
                _menuGroup = value;
                NotifyOfPropertyChange(() => MenuGroup);
            }
        }

        #endregion
        #region IIcon

        public virtual string IconName { get { return ClientUiSettingCache.GetMenuItem(Constants.MenuItemTickets).Icon; } }
        public virtual string DefaultIconName { get { return Constants.DefaultMenuItemInfos[Constants.MenuItemTickets].Icon; } }

        #endregion

        #region IMenu

        public virtual IIcon Icon { get { return this; } }
        public virtual string ArrowColor { get { return "#FFF"; } }
        public virtual int? CountOnMenu { get { return null; } set { } }
        #endregion

        public bool IgnoreLoadOnce { get; set; }
        public DateTime LoadUtc { get; set; }

        private void SetLoadUtc()
        {
            LoadUtc = DateTime.UtcNow;
        }
        /// <summary>
        /// Sets LoadUtc two minutes in the past so that IsJustLoaded is false after a failed load
        /// and the next TicketDeactivated refreshes.
        /// </summary>
        private void DisableLoadUtc()
        {
            LoadUtc = DateTime.UtcNow.AddMinutes(-2);
        }

        private bool IsJustLoaded()
        {
            // Requiring Kind Utc makes a LoadUtc that was never set, which has Unspecified kind,
            // count as not loaded. A load 30 seconds ago gives true, and one 90 seconds ago gives
            // false.
            return LoadUtc.Kind == DateTimeKind.Utc && Math.Abs((DateTime.UtcNow - LoadUtc).TotalSeconds) < 60;
        }

        /// <summary>
        /// Drops any open detail first. The current list is then kept once if IgnoreLoadOnce is
        /// set; otherwise search mode is switched off and page 0 is reloaded.
        /// </summary>
        protected override Task OnActivatedAsync(CancellationToken cancellationToken)
        {
            ActiveItem = null;

            if (IgnoreLoadOnce)
            {
                IgnoreLoadOnce = false;
            }
            else
            {
                IsSearchMode = false;
                MoveToFirstPage();
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// Returning null keeps the conductor from opening another ticket after one closes.
        /// </summary>
        protected override TicketViewModel DetermineNextItemToActivate(IList<TicketViewModel> list, int lastIndex)
        {
            return null;
        }

        public override Task DeactivateItemAsync(TicketViewModel item, bool close, CancellationToken cancellationToken = default)
        {
            ActiveItem = null;
            return Task.CompletedTask;
        }

        /// <summary>
        /// Does nothing if that ticket is already shown. Otherwise it opens a detail built from the
        /// id alone, with navigation disabled, as the single active item. The activation task is
        /// not awaited.
        /// </summary>
        public void ShowTicketById(int ticketid)
        {
            if (ActiveItem != null && ActiveItem.Ticket != null && ActiveItem.Ticket.TicketId == ticketid)
                return;

            var config = IoC.Get<ServerConfig>();
            bool showFlag = config.UserConfig != null && config.UserConfig.ShowFlag;

            var detail = new TicketViewModel(new Ticket { TicketId = ticketid }, IoC.Get<IEventAggregator>()) { ShowFlag = showFlag, DisableNavigate = true, BoardName = UiHelper.GetName(UiNameToken.Board), ContactName = UiHelper.GetName(UiNameToken.Contact) };
            ActivateItemAsync(detail);

        }



        /// <summary>
        /// My tickets is always offered, and All tickets only when the server user config has
        /// ShowAllTickets. The list is built lazily on each enumeration, so a config change shows
        /// up on the next read.
        /// </summary>
        public IEnumerable<TicketOwnerFilter> TicketOwnerFilters
        {
            get
            {
                yield return TicketOwnerFilterMyTickets;

                var config = IoC.Get<ServerConfig>();
                if (config.UserConfig != null && config.UserConfig.ShowAllTickets)
                    yield return TicketOwnerFilterAllTickets;
            }
        }


        public IEnumerable<TicketStatusFilter> TicketStatusFilters
        {
            get { return TicketStatusFiltersDefault; }
        }

        private TicketOwnerFilter _selectedTicketOwnerFilter;
        public TicketOwnerFilter SelectedTicketOwnerFilter
        {
            get { return _selectedTicketOwnerFilter; }
            set
            {
                _selectedTicketOwnerFilter = value;
                NotifyOfPropertyChange(() => SelectedTicketOwnerFilter);
                // A filter change while active and not searching reloads from page 0. Filter
                // changes made during search mode wait until search mode ends.
                if (IsActive && !IsSearchMode) MoveToFirstPage();
            }
        }
        private TicketStatusFilter _selectedTicketStatusFilter;
        public TicketStatusFilter SelectedTicketStatusFilter
        {
            get { return _selectedTicketStatusFilter; }
            set
            {
                _selectedTicketStatusFilter = value;
                NotifyOfPropertyChange(() => SelectedTicketStatusFilter);
                if (IsActive && !IsSearchMode) MoveToFirstPage();
            }
        }

        private string _searchText;
        public string SearchText
        {
            get { return _searchText; }
            set
            {
                _searchText = value;
                NotifyOfPropertyChange(() => SearchText);
            }
        }

        private bool _isSearchMode;

        /// <summary>
        /// Gives bindings the inverse of the search flag, and setting it runs the same
        /// SetSearchMode path.
        /// </summary>
        public bool IsNormalMode
        {
            get { return !_isSearchMode; }
            set { SetSearchMode(!value); }
        }


        /// <summary>
        /// Items is copied before clearing so each old ticket view model can be closed after it has
        /// left the collection. The close tasks are not awaited.
        /// </summary>
        private void ClearItems()
        {
            TicketViewModel[] olds = Items.ToArray();
            Items.Clear();
            foreach (var item in olds.Where(item => item != null))
            {
                item.TryCloseAsync();
            }
        }
        /// <summary>
        /// Entering search mode empties the list and resets paging without sending a request, so
        /// the list waits for Search. Leaving search mode reloads page 0 unless IgnoreLoadOnce is
        /// set.
        /// </summary>
        private void SetSearchMode(bool isSearchMode)
        {
            _isSearchMode = isSearchMode;
            NotifyOfPropertyChange(()=>IsSearchMode);
            NotifyOfPropertyChange(()=>IsNormalMode);

            if (isSearchMode)
            {
                ClearItems();
                ItemCount = 0;
                PageIndex = 0;
                OnPageChanged();
                OnCollectionChanged();
            }
            else if (!IgnoreLoadOnce)
            {
                MoveToFirstPage();
            }
        }
        public bool IsSearchMode
        {
            get { return _isSearchMode; }
            set
            {
                SetSearchMode(value);
            }
        }

        public void Search()
        {
            // With empty text no request is made.
            if (string.IsNullOrEmpty(SearchText)) return;
            MoveToFirstPage();
        }

        /// <summary>
        /// Returns early in design mode, in search mode with no text, or while a load is pending.
        /// IsPageChanging is set here and cleared only by the success or error handler.
        /// </summary>
        public override void LoadFunction(int newpageindex)
        {
            if(Execute.InDesignMode)
                return;

            if (IsSearchMode && string.IsNullOrEmpty(SearchText))
                return;

            if (IsPageChanging)
                return;

            IsPageChanging = true;
            OnPageChanging(newpageindex);

                IsBusy = true;
               // Page n asks for PageSize rows after PageSize * n, so page 2 with a size of 20
               // asks for Skip 40, Take 20.
               var request = new PaginationRequest {Skip = PageSize*newpageindex, Take = PageSize};
                var api = IoC.Get<HttpTicketApi>();
                if (IsSearchMode)
                {
                    api.SearchTicketsAsync(new SearchTicketsRequest
                        {
                            Pagin = request,
                            SearchText = SearchText
                        })
                       .Success(OnGetOrSearchTicketsSuccess)
                       .Error(OnGetOrSearchTicketsError);
                }
                else
                {
                    api.GetTicketsAsync(new GetTicketsRequest
                            {
                                Pagin = request,
                                MyTickets = SelectedTicketOwnerFilter.MyTickets,
                                ClosedTickets = SelectedTicketStatusFilter.ClosedTickets
                            })
                       .Success(OnGetOrSearchTicketsSuccess)
                       .Error(OnGetOrSearchTicketsError);
                }
            
        }

        /// <summary>
        /// The body runs on the UI thread because it changes Items and bound properties. A null
        /// result only clears the busy flags and keeps the current list.
        /// </summary>
        protected void OnGetOrSearchTicketsSuccess(PaginationResult<Ticket> result)
        {
            Execute.OnUIThread(()=>
                {
                    IsBusy = false;
                    IsPageChanging = false;
                    if (result == null)
                        return;

                    IgnoreLoadOnce = false;

                    var config = IoC.Get<ServerConfig>();
                    bool showFlag = config.UserConfig != null && config.UserConfig.ShowFlag;
                    string boardName = UiHelper.GetName(UiNameToken.Board);
                    string contactName = UiHelper.GetName(UiNameToken.Contact);
                    ClearItems();
                    var aggregator = IoC.Get<IEventAggregator>();
                    // Null tickets are dropped, and each new view model gets this list as its
                    // Parent.
                    Items.AddRange(result.Data.OrEmpty()
                                         .Where(ticket => ticket!=null)
                                         .Select(ticket => new TicketViewModel(ticket, aggregator) { ShowFlag = showFlag, BoardName = boardName, ContactName = contactName, Parent = this }));


                    // The page index comes from the server's Skipped value, so Skipped 40 with a
                    // page size of 20 gives page 2. A missing Count becomes 0, and the same total
                    // goes to CountOnMenu, whose setter does nothing in this class.
                    PageIndex = result.Skipped / PageSize;
                    ItemCount = result.Count ?? 0;
                    CountOnMenu = ItemCount;
                    // Stamps the load time so that a TicketDeactivated within the next minute
                    // skips its reload.
                    SetLoadUtc();
                    OnPageChanged();
                    OnCollectionChanged();
                });
        }

        /// <summary>
        /// Unlike the success path, this runs on the calling thread. It pushes LoadUtc back so the
        /// next closed ticket triggers a refresh.
        /// </summary>
        protected void OnGetOrSearchTicketsError(Exception ex)
        {
            IsBusy = false;
            IsPageChanging = false;
            DisableLoadUtc();
            NetEx.ErrorByTask(Log, "Get Or Search Tickets Fail", ex);
        }



        /// <summary>
        /// Re-reads the name and icon from the settings cache, and heavy is not used here.
        /// </summary>
        public virtual void UiRefresh(bool heavy = false)
        {
            DisplayName = ClientUiSettingCache.GetMenuItem(Constants.MenuItemTickets).Name;
            NotifyOfPropertyChange(()=>IconName);
        }

        /// <summary>
        /// Called when a ticket detail goes away. It reloads the collection unless IgnoreLoadOnce
        /// is set or a load succeeded within the last minute; in that case it only clears
        /// IgnoreLoadOnce.
        /// </summary>
        public void TicketDeactivated()
        {
            if (IgnoreLoadOnce || IsJustLoaded())
            {
                IgnoreLoadOnce = false;
            }
            else
                RefreshCollection();
        }
    }
}
