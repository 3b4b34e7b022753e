/*
 * Caliburn.Micro conductor for one learning category: it is a menu entry and holds that category's
 * lesson view models, with at most one lesson active. Activating it, or closing a lesson, runs
 * ResetCollection. That clears the active lesson and fetches the category's lessons through
 * HttpLearningApi. OnSuccess then rebuilds Items on the UI thread, refreshes the version filter
 * list and resets the selection to the "All" entry. IsBusy stops a second fetch from starting
 * while one is pending, and AvoidLoad lets a caller skip exactly one reload. In an auto-navigating
 * category the first lesson opens after loading, except on the reload right after a lesson was
 * closed.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;
using CaltaVex.Models;
using CaltaVex.Models.Messaging;
using CaltaVex.Models.Server.Learnings;
using CaltaVex.Models.Server.RESTful;
using CaltaVex.Repository;
using CaltaVex.Repository.Server;
using Caliburn.Micro;
using ServiceStack;
using ServiceStack.Logging;
using ILog = ServiceStack.Logging.ILog;
using LogManager = ServiceStack.Logging.LogManager;

namespace CaltaVex.ViewModels
{
    public class LearningCategoryViewModel : Conductor<LearningLessonViewModel>.Collection.OneActive, IMenuGroup, IMenu
    {
		/// <summary>
		/// One-shot flag: when set, the next ResetCollection clears it and returns without clearing
		/// ActiveItem or reloading.
		/// </summary>
		public bool AvoidLoad = false;
        private static readonly ILog Log = LogManager.GetLogger(typeof(LearningCategoryViewModel));

		/// <summary>
		/// Set when a lesson is closed in an auto-navigating category, so the reload that follows
		/// does not reopen the first lesson; OnSuccess consumes it.
		/// </summary>
		private bool _avoidAutoNavigate;

		public LearningCategoryViewModel()
        {
        }

        public LearningCategoryViewModel(LearningCategory lc)
        {
            SetLearningCategory(lc);
        }

        /// <summary>
        /// A null category is ignored, so the previous category and DisplayName stay as they were.
        /// </summary>
        public void SetLearningCategory(LearningCategory lc)
        {
            if (lc == null) return;

            LearningCategory = lc;
            DisplayName = lc.DisplayName;
        }

        private LearningCategory _learningCategory;
        public LearningCategory LearningCategory
        {
            get { return _learningCategory; }
            private set
            {
                _learningCategory = value;
                NotifyOfPropertyChange(() => LearningCategory);
            }
        }

        /// <summary>
        /// Every activation reloads the lessons unless AvoidLoad is set.
        /// </summary>
        protected override Task OnActivatedAsync(CancellationToken cancellationToken)
        {
            ResetCollection();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Returning null means deactivating a lesson leaves no lesson active, instead of moving on
        /// to a neighbouring one.
        /// </summary>
        protected override LearningLessonViewModel DetermineNextItemToActivate(IList<LearningLessonViewModel> list, int lastIndex)
        {
            return null;
        }

        /// <summary>
        /// Replaces the base deactivation entirely: the item and close arguments are not used.
        /// Instead the list is reloaded and a BackToOriginWindowState message is published.
        /// </summary>
        public override Task DeactivateItemAsync(LearningLessonViewModel item, bool close, CancellationToken cancellationToken = default)
        {
            if (LearningCategory == null) return Task.CompletedTask;
			// Without this flag, the reload below would auto-open the first lesson again right
			// after the user left it.
			if (LearningCategory.IsAutoNavigate)
				_avoidAutoNavigate = true;

            ResetCollection();

            var eventAgg = IoC.Get<IEventAggregator>();
            return eventAgg.PublishOnUIThreadAsync(new BackToOriginWindowState());
        }

        public void LoadLessons()
        {
            if (LearningCategory == null) return;
            if (IsBusy) return;
            
            IsBusy = true;
            // Stale lessons are removed before the request, so the list stays empty while loading
            // or after an error.
            Items.Clear();

            var httpLearningApi = IoC.Get<HttpLearningApi>();
            // The result arrives later through the Success or Error callback; LoadLessons returns
            // before either runs.
            httpLearningApi.GetLearningsByCategoryAsync(LearningCategory.Id)
                .Success(OnSuccess)
                .Error(OnError);
        }

        public void OnSuccess(LearningsByCategoryRespond respond)
        {
            // IsBusy is cleared before the null check, so an empty response still allows the next
            // load.
            IsBusy = false;
            if (respond == null || respond.Data == null) return;

            Execute.BeginOnUIThread(() =>
            {
                // Cleared again on the UI thread so Items holds only this response's lessons.
                Items.Clear();
                Items.AddRange(respond.Data.Select(learning => new LearningLessonViewModel(learning)));

                // VersionFilters is computed from Items, so it is notified after Items is filled.
                // The null-name selection is what FilteredItems treats as "All".
                NotifyOfPropertyChange(() => VersionFilters);
                SelectedVersionFilter = new VersionFilter { DisplayName = null };

				// Example: the user closes a lesson in an auto-navigating category, so the flag is
				// true; nothing is activated and the flag goes back to false, and the next
				// activation auto-opens again. On a fresh activation the first lesson is
				// activated, or null if the list is empty.
				if (LearningCategory.IsAutoNavigate && !_avoidAutoNavigate)
                    ActivateItemAsync(Items.FirstOrDefault());
                else
                    _avoidAutoNavigate = false;
            });
        }

        public void OnError(Exception ex)
        {
            IsBusy = false;
            // Items was already cleared in LoadLessons, so after an error VersionFilters holds
            // only the default entry.
            NetEx.ErrorByTask(Log, "Get learning category fail. Id: " + (LearningCategory == null ? String.Empty : LearningCategory.Id), ex);
            Execute.BeginOnUIThread(() =>
            {
                NotifyOfPropertyChange(() => VersionFilters);
                SelectedVersionFilter = new VersionFilter { DisplayName = null };    
            });
        }

        private bool _isBusy;
        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                _isBusy = value;
                NotifyOfPropertyChange(() => IsBusy);
            }
        }

        public void ResetCollection()
        {
			if(AvoidLoad)
			{
				AvoidLoad = false;
				return;
			}

			// Clears the active lesson before loading so no stale lesson stays shown.
			ActiveItem = null;
            LoadLessons();
        }

        /// <summary>
        /// Back is offered only when the parent is not the shell; BackAction repeats the same
        /// check.
        /// </summary>
        public bool CanBackAction { get { return !(Parent is ShellViewModel); } }

        public void BackAction()
        {
            if (Parent is ShellViewModel) return;
            TryCloseAsync();
        }

        /// <summary>
        /// Wraps a lesson version string; a null or empty DisplayName means no filtering.
        /// </summary>
        public struct VersionFilter
        {
            public string DisplayName { get; set; }
        }

        private VersionFilter _selectedVersionFilter;
        public VersionFilter SelectedVersionFilter
        {
            get { return _selectedVersionFilter; }
            set
            {
                // FilteredItems depends on this selection, so it is notified as well.
                _selectedVersionFilter = value;
                NotifyOfPropertyChange(() => SelectedVersionFilter);
                NotifyOfPropertyChange(() => FilteredItems);
            }
        }

        public IEnumerable<VersionFilter> VersionFilters
        {
            get
            {
                // Example: lesson versions "2", "1", "2" give [All, "1", "2"], after Distinct and
                // an ordinal-free default string OrderBy.
                var result = new List<VersionFilter> {new VersionFilter()};    // default "All"
                result.AddRange(Items.Select(i => i.Lesson.Version)
                    .Distinct()
                    .OrderBy(s => s)
                    .Select(s => new VersionFilter { DisplayName = s }));
                return result;
            }
        }

        public IEnumerable<LearningLessonViewModel> FilteredItems
        {
            get
            {
                // A null or empty selection returns every item; otherwise only lessons whose
                // Version equals the selected name exactly.
                if (string.IsNullOrEmpty(SelectedVersionFilter.DisplayName))
                    return Items;
                return Items.Where(l => l.Lesson.Version == SelectedVersionFilter.DisplayName);
            }
        }

        private int _menuGroup = Constants.MenuGroupLearning;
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
            // Null while no category has been set.
            get { return LearningCategory == null ? null : LearningCategory.IconName; }
        }
        public string DefaultIconName
        {
            get { return Constants.DefaultMenuItemInfos[Constants.MenuItemLearningCategory].Icon; }
        }
        public IIcon Icon
        {
            get { return this; }
        }
        public string ArrowColor
        {
            get { return "#FFF"; }
        }

        /// <summary>
        /// Always null; assignments are discarded.
        /// </summary>
        public int? CountOnMenu
        {
            get { return null; }
            set { }
        }
    }
}
