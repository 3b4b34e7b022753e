/*
 * A paged list of recommendations that is also a menu entry. Activation clears the active item and
 * calls MoveToFirstPage unless ByPass is set. LoadFunction requests one page through
 * HttpRecommendationApi, using a skip/take window and the selected open/closed filter. OnSuccess
 * refills Items on the UI thread and updates PageIndex and ItemCount. IsPageChanging blocks a new
 * page request while one is pending, and both callbacks clear it through EndRequest. Changing
 * SelectedFilter while active restarts from the first page. ShowRecommendationById opens one
 * recommendation built from its entity id alone.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Linq;
using System.Collections.Generic;
using CaltaVex.Models;
using CaltaVex.Models.Server.RESTful;
using CaltaVex.Repository;
using ServiceStack;
using CaltaVex.Models.Server.Recommendations;
using CaltaVex.Repository.Server;
using ServiceStack.Logging;
using ILog = ServiceStack.Logging.ILog;
using LogManager = ServiceStack.Logging.LogManager;
using Caliburn.Micro;

namespace CaltaVex.ViewModels
{
	public class RecommendationsViewModel : ConductorPagedCollectionView<RecommendationViewModel>, IMenu, IRefresh
	{
	    private static readonly ILog Log = LogManager.GetLogger(typeof(RecommendationsViewModel));

	    public struct Filter
	    {
	        /// <summary>
	        /// Null means no open/closed restriction, as in the "All" filter.
	        /// </summary>
	        public bool? Closed;
	        public string DisplayName { get; set; }
	    }

	    private Filter _selectedFilter;
	    private int _menuGroup = Constants.MenuGroupRecommendation;

		public RecommendationsViewModel()
		{
			UiRefresh();
			// Filters is ordered Open, Closed, All, so the initial selection is "Open".
			_selectedFilter = Filters.First();
		}

		public int MenuGroup
		{
			get { return _menuGroup; }
			set
			{
				_menuGroup = value;
				NotifyOfPropertyChange(() => MenuGroup);
			}
		}
		public string IconName
		{
			get { return ClientUiSettingCache.GetMenuItem(Constants.MenuItemRecommendations).Icon; }
		}
		public string DefaultIconName
		{
			get { return Constants.DefaultMenuItemInfos[Constants.MenuItemRecommendations].Icon; }
		}
		public IIcon Icon
		{
            get { return this; }
		}
		public string ArrowColor
		{
			get { return "#FFF"; }
		}

        public int? CountOnMenu
        {
            get { return null; }
            set { }
        }

        /// <summary>
        /// One-shot flag: the next activation clears it and skips loading.
        /// </summary>
        private bool _byPass;

        public bool ByPass { get => _byPass; set => _byPass = value; }

        protected override Task OnActivatedAsync(CancellationToken cancellationToken)
		{
		    // Cleared on every activation, including bypassed ones.
		    ActiveItem = null;

		    if (ByPass)
            {
                ByPass = false;
                return Task.CompletedTask;
            }

		    MoveToFirstPage();
		    return Task.CompletedTask;
		}

		protected override RecommendationViewModel DetermineNextItemToActivate(IList<RecommendationViewModel> list, int lastIndex)
		{
		    // Returning null means deactivating an item leaves none active, instead of activating
		    // a neighbour.
		    return null;
		}

        /// <summary>
        /// Replaces the base deactivation: the arguments are not used. ActiveItem is cleared and a
        /// BackToOriginWindowState message is published.
        /// </summary>
        public override Task DeactivateItemAsync(RecommendationViewModel item, bool close, CancellationToken cancellationToken = default)
		{
		    ActiveItem = null;

		    var eventAgg = IoC.Get<IEventAggregator>();
		    return eventAgg.PublishOnUIThreadAsync(new Models.Messaging.BackToOriginWindowState());
		}

        public override void LoadFunction(int newpageindex)
        {
            if (Execute.InDesignMode) return;
            // A call made while a request is pending is dropped, not queued.
            if (IsPageChanging) return;

            IsBusy = true;
            IsPageChanging = true;
            OnPageChanging(newpageindex);

            // Example: with PageSize 20 and newpageindex 2, the request is Skip 40, Take 20.
            var pagin = new PaginationRequest
            {
                Skip = PageSize * newpageindex,
                Take = PageSize
            };
            IoC.Get<HttpRecommendationApi>()
                .GetRecommendationsAsync(new GetRecommendationsRequest
                {
                    Pagin = pagin,
                    Closed = SelectedFilter.Closed
                })
                .Success(OnSuccess)
                .Error(OnError);
        }
        /// <summary>
        /// Shared by both callbacks, so Items is empty after an error and is refilled only on
        /// success.
        /// </summary>
        void EndRequest()
        {
            IsBusy = false;
            IsPageChanging = false;
            Items.Clear();
        }

        void OnSuccess(PaginationResult<Recommendation> result)
        {
            Execute.OnUIThread(() =>
            {
                EndRequest();

                // A null or empty result leaves Items empty, and PageIndex, ItemCount and the
                // change notifications untouched.
                if (result == null ||
                    result.Data == null ||
                    result.Data.Count == 0)
                    return;

                var serverConfig = IoC.Get<ServerConfig>();
                var showFlag = serverConfig.UserConfig != null && serverConfig.UserConfig.ShowFlag;

                Items.AddRange(result.Data.Select(rec => new RecommendationViewModel(rec) { ShowFlag = showFlag }));

                // The page index comes from the server's Skipped value, not from the requested
                // index. Example: Skipped 40 with PageSize 20 gives 2, using integer division.
                var newpageindex = result.Skipped / PageSize;
                PageIndex = newpageindex;
                // A missing total count becomes 0.
                ItemCount = result.Count ?? 0;
                OnPageChanged();
                OnCollectionChanged();
            });
        }

        void OnError(Exception ex)
        {
            NetEx.ErrorByTask(Log, "Get recommendations error", ex);
            // EndRequest runs on the UI thread, so the busy flags are reset and the page is
            // emptied.
            Execute.OnUIThread(EndRequest);
        }

        public IEnumerable<Filter> Filters
        {
            get
            {
                // A new array is built on every read.
                return new[]
                {
                    new Filter {DisplayName = "Open", Closed = false},
                    new Filter {DisplayName = "Closed", Closed = true},
                    new Filter {DisplayName = "All"},
                };
            }
        }

        public Filter SelectedFilter
        {
            get { return _selectedFilter; }
            set
            {
                _selectedFilter = value;
                NotifyOfPropertyChange(() => SelectedFilter);
                // Reloads only while active; otherwise the next activation loads anyway, unless
                // ByPass is set.
                if (IsActive) MoveToFirstPage();
            }
        }

	    public void ShowRecommendationById(string entityId)
	    {
	        var serverConfig = IoC.Get<ServerConfig>();
	        var showFlag = serverConfig.UserConfig != null && serverConfig.UserConfig.ShowFlag;

	        // Built from the entity id alone, with ShowFlag taken from the server config as in
	        // OnSuccess.
	        var vm = new RecommendationViewModel(new Recommendation {EntityId = entityId})
	        {
                ShowFlag = showFlag
            };

            ActivateItemAsync(vm);
	    }

        public void UiRefresh(bool heavy = false)
		{
            // Name and icon come from the cached client UI settings, so calling this again picks
            // up changed settings.
            DisplayName = ClientUiSettingCache.GetMenuItem(Constants.MenuItemRecommendations).Name;
            NotifyOfPropertyChange(() => IconName);
        }
    }
}
