using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using CaltaVex.Models.Server.RESTful;
using CaltaVex.Repository;
using CaltaVex.Repository.Server;
using ServiceStack.Logging;
using ILog = ServiceStack.Logging.ILog;
using LogManager = ServiceStack.Logging.LogManager;

namespace CaltaVex.ViewModels
{
    /// <summary>
    /// The learning centre tab: lists every learning category and opens one category, with its
    /// lessons, at a time. Closing the open category (its Back action) returns to the list.
    /// </summary>
    public class LearningCentreViewModel : Conductor<LearningCategoryViewModel>.Collection.OneActive, IMenu, IMenuGroup, IRefresh
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(LearningCentreViewModel));

        private bool _isBusy;

        public LearningCentreViewModel()
        {
            UiRefresh();
        }

        public int MenuGroup
        {
            get { return Constants.MenuGroupLearning; }
        }

        public string IconName
        {
            get { return ClientUiSettingCache.GetMenuItem(Constants.MenuItemLearningCentre).Icon; }
        }

        public string DefaultIconName
        {
            get { return Constants.DefaultMenuItemInfos[Constants.MenuItemLearningCentre].Icon; }
        }

        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                _isBusy = value;
                NotifyOfPropertyChange(() => IsBusy);
            }
        }

        /// <summary>
        /// A one-shot skip: the next activation keeps the current categories instead of reloading
        /// them (set before a deep link opens a lesson here).
        /// </summary>
        public bool ByPass { get; set; }

        protected override Task OnActivatedAsync(CancellationToken cancellationToken)
        {
            if (ByPass)
                ByPass = false;
            else
                LoadCategories();
            return base.OnActivatedAsync(cancellationToken);
        }

        /// <summary>
        /// Returning null keeps the conductor from opening another category when one closes; the
        /// list shows again.
        /// </summary>
        protected override LearningCategoryViewModel DetermineNextItemToActivate(IList<LearningCategoryViewModel> list, int lastIndex)
        {
            return null;
        }

        /// <summary>
        /// A closed category only leaves the active slot; it stays in the list.
        /// </summary>
        public override Task DeactivateItemAsync(LearningCategoryViewModel item, bool close, CancellationToken cancellationToken = default(CancellationToken))
        {
            ActiveItem = null;
            return Task.CompletedTask;
        }

        public void LoadCategories()
        {
            // Ignores a new request while one is pending; IsBusy is cleared on success or error.
            if (IsBusy) return;

            IsBusy = true;
            var httpLearningApi = IoC.Get<HttpLearningApi>();
            httpLearningApi.GetLearningCategoriesAsync()
                .Success(OnSuccess)
                .Error(OnError);
        }

        private void OnSuccess(LearningCategoriesRespond respond)
        {
            IsBusy = false;
            if (respond == null || respond.Data == null) return;

            Execute.BeginOnUIThread(() =>
            {
                Items.Clear();
                Items.AddRange(respond.Data
                    .Where(category => category != null)
                    .Select(category => new LearningCategoryViewModel(category)));
            });
        }

        private void OnError(Exception ex)
        {
            IsBusy = false;
            NetEx.ErrorByTask(Log, "Get learning categories fail.", ex);
        }

        /// <summary>
        /// Opens the lesson of a learning found by id (deep link) inside its parent category. The
        /// category keeps that lesson open instead of loading its list (AvoidLoad); going back
        /// from the lesson loads the category's lessons.
        /// </summary>
        public async void ShowLearning(LearningByIdRespond respond)
        {
            if (respond == null || respond.Learning == null || respond.ParentCategory == null) return;

            var category = Items.FirstOrDefault(vm => vm.LearningCategory != null && vm.LearningCategory.Id == respond.ParentCategory.Id)
                           ?? new LearningCategoryViewModel(respond.ParentCategory);
            // An already open category is not activated again, so it would not use up the flag.
            if (category != ActiveItem) category.AvoidLoad = true;
            await ActivateItemAsync(category);
            await category.ActivateItemAsync(new LearningLessonViewModel(respond.Learning));
        }

        public void UiRefresh(bool heavy = false)
        {
            DisplayName = Config.GetGroupItemLearningCentreName();
            NotifyOfPropertyChange(() => IconName);
        }
    }
}
