/*
 * Caliburn.Micro screen for a single learning lesson whose Url drives a browser view. Activation
 * calls LoadLearningDetails, which fetches the full lesson by the id of the lesson it was built
 * with. On success the Lesson setter replaces the lesson and derives Url. Then, unless resizing is
 * disabled in Config, the main window's current state is published and the root view is maximised.
 * AvoidLoad makes one activation only re-notify Url instead of fetching again. GetFormQuery
 * returns the query part of the lesson URL when it matches DdAssist.FormRegex.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using CaltaVex.Models;
using CaltaVex.Models.Messaging;
using CaltaVex.Models.Server.Learnings;
using CaltaVex.Models.Server.RESTful;
using CaltaVex.Repository.Server;
using Caliburn.Micro;
using ServiceStack;
using ServiceStack.Logging;
using ILog = ServiceStack.Logging.ILog;
using LogManager = ServiceStack.Logging.LogManager;

namespace CaltaVex.ViewModels
{
    public class LearningLessonViewModel : Screen, IFormQuery
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(LearningLessonViewModel));
	
		/// <summary>
		/// One-shot flag consumed by the next LoadLearningDetails call.
		/// </summary>
		public bool AvoidLoad = false;
        public LearningLessonViewModel()
        {
        }

        
        public LearningLessonViewModel(Learning lesson)
        {
            // The lesson must not be null, because its Name is read right after.
            Lesson = lesson;

            DisplayName = lesson.Name;
        }

	    private ChatSessionsIndicator _indicator;
        public ChatSessionsIndicator Indicator
	    {
            // Resolved from IoC on first access and cached after that.
            get { return _indicator ?? (_indicator = IoC.Get<ChatSessionsIndicator>()); }
	    }


        protected override Task OnActivatedAsync(CancellationToken cancellationToken)
        {
            LoadLearningDetails();
            return Task.CompletedTask;
        }

		/// <summary>
		/// Captures the main window's current state in a SetupOriginWindowState message; OnSuccess
		/// calls this before maximising the root view. The publish task is not awaited.
		/// </summary>
		private static void PublishWindowState()
	    {
	        var eventAgg = IoC.Get<IEventAggregator>();
	        eventAgg.PublishOnUIThreadAsync(new SetupOriginWindowState
	        {
	            OriginalState = System.Windows.Application.Current.MainWindow.WindowState
	        });
		}

        private string _url;
        public void LoadLearningDetails()
        {
           	if(AvoidLoad)
			{
				AvoidLoad = false;
				//The AvoidLoad = true case would trigger LoadLearningDetails method twice, which then cause the browser's
				//view to reload again after display. And when the user click the link on the browser,
				//browser will be refresh to the default value again. To avoid this issue, when AvoidLoad is equal 
				//to true, then only focus on laod Learning's url. 
				NotifyOfPropertyChange(() => Url);
				return;
			}
                
            // Without a lesson nothing is fetched and IsBusy is left unchanged.
            if (Lesson == null) return;
            IsBusy = true;
            var httpLearningApi = IoC.Get<HttpLearningApi>();
            httpLearningApi.GetLearningByIdAsync(Lesson.Id)
                    .Success(OnSuccess)
                    .Error(OnError);
        }

        public void OnSuccess(LearningByIdRespond respond)
        {
            IsBusy = false;
            // IsBusy is cleared first so a null response still ends the busy state.
            if (respond == null || respond.Learning == null) return;
            Execute.BeginOnUIThread(() =>
            {
                // Replacing Lesson also recomputes Url through its setter.
                Lesson = respond.Learning;

				// With resizing disabled, the window state is neither published nor changed.
				if(Config.DisableResizeScreen)
				{
					return;
				}
                PublishWindowState();
                AppBootstrapper.ChangeRootViewStatus(System.Windows.WindowState.Maximized, false);
            });
        }

        public void OnError(Exception ex)
        {
            IsBusy = false;
            // The id in the log message is an empty string when Lesson is null.
            NetEx.ErrorByTask(Log, "Get Learning Detail by Learning ID Fail. ID: " + (Lesson == null ? String.Empty : Lesson.Id), ex);
        }

        public string Url
        {
            get { return _url; }
            set
            {
                _url = value;
                NotifyOfPropertyChange(() => Url);
            }
        }

        private Learning _learning;
        public Learning Lesson
        {
            get { return _learning; }
            set
            {
                _learning = value;
                NotifyOfPropertyChange(() => Lesson);
                // A null lesson or an empty UrlString gives "about:blank", so Url is never null
                // after Lesson is set.
                if (value == null || string.IsNullOrEmpty(value.UrlString))
                    Url = "about:blank";
                else
                    Url = value.UrlString;
            }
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

        public void Back()
        {
            // Acts only when the attached view implements IBrowser; otherwise it does nothing.
            var browser = GetView() as IBrowser;
            if (browser != null)
                browser.GoBack();
        }

        /// <summary>
        /// The URL is trimmed and must match FormRegex. The result is empty when there is no lesson
        /// or URL, when the regex does not match, or when NetEx.ToUri returns null.
        /// </summary>
        public string GetFormQuery()
        {
            var url = Lesson == null ? string.Empty : Lesson.UrlString;
            if (string.IsNullOrEmpty(url)) return string.Empty;

            var formUrl = url.Trim();
            if (!DdAssist.FormRegex.IsMatch(formUrl)) return string.Empty;

            var parseUrl = NetEx.ToUri(formUrl);
            return parseUrl == null ? string.Empty : parseUrl.Query;
        }
    }
}
