/*
 * Shows one recommendation. Activation fetches its full details by EntityId and replaces the local
 * copy, the caption and, when the quote link parses, the Url. After a successful load the main
 * window may be maximized, unless settings forbid resizing; its prior state is published first.
 * Flagging asks for a note in a dialog, then sends it, and marks the item flagged on success.
 * IsBusy brackets each request and is cleared on every outcome.
 */
using Caliburn.Micro;
using CaltaVex.Models.Messaging;
using CaltaVex.Models.Server;
using CaltaVex.Models.Server.Recommendations;
using CaltaVex.Models.Server.RESTful;
using CaltaVex.Repository.Server;
using ServiceStack.Logging;

using System;
using System.Threading;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using ILog = ServiceStack.Logging.ILog;
using LogManager = ServiceStack.Logging.LogManager;

namespace CaltaVex.ViewModels {
    public class RecommendationViewModel : Screen {
        private static readonly ILog Log = LogManager.GetLogger(typeof(RecommendationViewModel));

        private ChatSessionsIndicator _indicator;
        private Recommendation _recommendation;

        private string _url;

        private bool _isBusy;
        private bool _isFlagged;
        private bool _showFlag;

        public RecommendationViewModel() { }
        /// <summary>
        /// The caption starts from the summary passed in, and is replaced when the detailed load
        /// completes.
        /// </summary>
        public RecommendationViewModel(Recommendation r) {
            Recommendation = r;

            DisplayName = Recommendation.Summary;
        }

        /// <summary>
        /// Resolved from IoC on first read, then cached in the field.
        /// </summary>
        public ChatSessionsIndicator Indicator {
            get {
                return _indicator ?? (_indicator = IoC.Get<ChatSessionsIndicator>());
            }
        }

        /// <summary>
        /// Each activation reloads details, so a reopened screen gets fresh data and its Url back.
        /// </summary>
        protected override Task OnActivatedAsync(CancellationToken cancellationToken) {
            LoadRecommendationDetails();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Publishes the main window's current state. OnLoadSuccess calls this just before
        /// maximizing, so the published state is the one before the change.
        /// </summary>
        private static void PublishWindowState() {
            var aggregator = IoC.Get<IEventAggregator>();
            aggregator.PublishOnUIThreadAsync(
                new SetupOriginWindowState {
                    OriginalState = Application.Current.MainWindow.WindowState
                });
        }

        /// <summary>
        /// Clears the link on deactivate; the next activation sets it again only if the reload
        /// succeeds.
        /// </summary>
        protected override Task OnDeactivateAsync(bool close, CancellationToken cancellationToken) {
            Url = null;
            return base.OnDeactivateAsync(close, cancellationToken);
        }
        public void LoadRecommendationDetails() {
            // The parameterless constructor leaves Recommendation null, and in that case nothing
            // is loaded.
            if (Recommendation == null) return;
            IsBusy = true;
            var recommendationApi = IoC.Get<HttpRecommendationApi>();
            var request = new GetRecommendationRequest {
                EntityId = Recommendation.EntityId
            };

            recommendationApi.GetRecommendationAsync(request)
                .Success(OnLoadSuccess, false, TaskContinuationOptions.OnlyOnRanToCompletion)
                .Error(OnLoadError, false, TaskContinuationOptions.OnlyOnFaulted);
        }

        private void OnLoadSuccess(GetRecommendationResponse result) {
            Execute.OnUIThread(() => {
                // An empty response keeps the existing Recommendation and caption, and only ends
                // the busy state.
                if (result == null || result.Result == null) {
                    IsBusy = false;
                    return;
                }

                Recommendation = result.Result;

                DisplayName = Recommendation.Summary;

                var link = NetEx.ToUri(Recommendation.QuoteLink);

                // If the quote link does not convert to a URI, Url keeps its earlier value and the
                // window is not maximized.
                if (link == null) {
                    IsBusy = false;
                    return;
                }

                Url = Recommendation.QuoteLink;

                IsBusy = false;
                
                //if maximize not allowed per settings, just short-circuit this
                if (Config.DisableResizeScreen) return;
                // Runs only with a valid link and resizing allowed, and publishes the window state
                // before the maximize call changes it.
                PublishWindowState();
                AppBootstrapper.ChangeRootViewStatus(WindowState.Maximized, false);
            });
        }

        /// <summary>
        /// Logs with the EntityId when one is known, and clears busy so the view is not stuck
        /// loading.
        /// </summary>
        private void OnLoadError(Exception ex) {
            NetEx.ErrorByTask(Log, "Unable to retrieve recommendation: " + (Recommendation != null ? Recommendation.EntityId: string.Empty), ex);
            Execute.OnUIThread(() => {
                IsBusy = false;
            });
        }

        #region Properties
        public Recommendation Recommendation {
            get { return _recommendation; }
            set {
                _recommendation = value;
                NotifyOfPropertyChange(() => Recommendation);
            }
        }

        public string Url {
            get { return _url; }
            set {
                _url = value;
                NotifyOfPropertyChange(() => Url);
            }
        }

        public bool IsBusy {
            get { return _isBusy; }
            set {
                _isBusy = value;
                NotifyOfPropertyChange(() => IsBusy);
            }
        }


        public bool IsFlagged {
            get { return _isFlagged; }
            set {
                _isFlagged = value;
                NotifyOfPropertyChange(() => IsFlagged);
            }
        }

        public bool ShowFlag {
            get { return _showFlag; }
            set {
                _showFlag = value;
                NotifyOfPropertyChange(() => ShowFlag);
            }
        }
        #endregion

        #region Actions

        public void FlagRecommendation() {
            // Once flagged, the action does nothing, so the dialog is not shown again.
            if (IsFlagged) return;

            var noteVm = new NoteViewModel(
                $"Flag recommendation '{Recommendation.Summary}' for review",
                "Why would you like to flag this for review?") {
                HelpText = "This will create an activity for the sales person to review this recommendation. Your text will be added as a note to this activity."
            };
            
            var result = AppBootstrapper.WindowManager.ShowDialog(noteVm);

            // ShowDialog returns a nullable bool, and only an explicit true continues. Cancelling
            // or closing sends nothing and leaves IsBusy untouched.
            if (result != true) return;

            IsBusy = true;

            var recommendationApi = IoC.Get<HttpRecommendationApi>();
            var request = new FlagRecommendationRequest() {
                EntityId = Recommendation.EntityId,
                Note = noteVm.GetNote()
            };

            recommendationApi.FlagRecommendationAsync(request)
                .Success(OnFlagSuccess, false, TaskContinuationOptions.OnlyOnRanToCompletion)
                .Error(OnFlagError, false, TaskContinuationOptions.OnlyOnFaulted);
        }

        /// <summary>
        /// Sets IsFlagged only after the server accepts, which blocks later flag attempts.
        /// </summary>
        private void OnFlagSuccess() {
            Execute.OnUIThread(() => {
                IsBusy = false;
                IsFlagged = true;
            });
        }

        /// <summary>
        /// IsFlagged stays false on failure, so the user can try flagging again.
        /// </summary>
        private void OnFlagError(Exception ex) {
            NetEx.ErrorByTask(Log,"Unable to flag recommendation: " + (Recommendation != null ? Recommendation.EntityId : string.Empty), ex);
            Execute.OnUIThread(() => {
                IsBusy = false;
            });
        }

        #endregion
    }
}
