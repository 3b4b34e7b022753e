/*
 * Shows one link menu entry whose web address is fetched from the server each time the screen is
 * activated. The constructor copies name, icon, id and group from a ClientLinkMenu; activation
 * calls Load, which sets IsBusy and asks HttpGeneralApi for the link, and the success or error
 * handler clears IsBusy again. Url starts as about:blank and falls back to it when the server
 * sends none. Disposing with managed resources asks the attached view, if it implements IClose, to
 * close.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using CaltaVex.Models;
using CaltaVex.Models.Server.General;
using CaltaVex.Models.Server.RESTful;
using CaltaVex.Repository.Server;
using ServiceStack;
using ServiceStack.Logging;
using ILog = ServiceStack.Logging.ILog;
using LogManager = ServiceStack.Logging.LogManager;

namespace CaltaVex.ViewModels
{
    public class LinkMenuViewModel : Screen, IMenu, IIsBusy, IIcon, IMenuGroup, IDisposable
    {
        private bool _isBusy;
        private string _iconName;
        private int _menuGroup = 1;
        private ChatSessionsIndicator _indicator;
        /// <summary>
        /// Leaves Id null and the field defaults in place; the menu constructor runs this first.
        /// </summary>
        public LinkMenuViewModel()
        {
            
        }

        public LinkMenuViewModel(ClientLinkMenu menu, int menuGroup): this()
        {
            DisplayName = menu.Name;
            IconName = menu.Icon;
            Id = menu.Id;
            MenuGroup = menuGroup;
        }

        public ChatSessionsIndicator Indicator
        {
            // Resolved from the IoC container on first access and then reused for the life of this
            // object.
            get { return _indicator ?? (_indicator = IoC.Get<ChatSessionsIndicator>()); }
        }

        public string Id { get; private set; }

        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                _isBusy = value;
                
                NotifyOfPropertyChange(()=>IsBusy);
            }
        }

        public string IconName
        {
            // A null icon from the server falls back to the same name that DefaultIconName
            // returns.
            get { return _iconName ?? "icon-std-folder"; }
            private set
            {
                if (_iconName == value)
                    return;

                _iconName = value;
                
                NotifyOfPropertyChange(()=>IconName);
            }
        }

        public string DefaultIconName
        {
            get { return "icon-std-folder"; }
        }

        public IIcon Icon
        {
            get { return this; }
        }


        public int MenuGroup
        {
            get { return _menuGroup; }
            set
            {
                if (_menuGroup == value)
                    return;
                _menuGroup = value;
                NotifyOfPropertyChange(()=>MenuGroup);
            }
        }

        public string ArrowColor{
            get { return "#FFF"; }
        }

        public int? CountOnMenu { get; set; }

        private string _url = "about:blank";
        public string Url
        {
            get { return _url; }
            set
            {
                if (_url == value) return;
                _url = value;
                NotifyOfPropertyChange(()=>Url);
            }
        }

        protected override Task OnActivatedAsync(CancellationToken cancellationToken)
        {
            Load();

            return base.OnActivatedAsync(cancellationToken);
        }

        private void Load()
        {
            // Prevents a second request while one is in flight, e.g. when the screen is activated
            // again before the first answer arrives.
            if (IsBusy) return;

            IsBusy = true;

            var client=IoC.Get<HttpGeneralApi>();

            // The success handler runs only for a completed task, and the error handler for a
            // faulted or cancelled one.
            client.GetClientLinkAsync(Id)
                .Success(OnSuccess, false, TaskContinuationOptions.OnlyOnRanToCompletion)
                .Error(OnError, false, TaskContinuationOptions.OnlyOnFaulted);
        }

        private void OnError(Exception ex)
        {
            IsBusy = false;

            Log.Error("Get Link Menu fail.",ex);

            // IsBusy is cleared once on the calling thread and once more on the UI thread.
            Execute.OnUIThread(() => IsBusy = false);
        }

        private static readonly ILog Log = LogManager.GetLogger(typeof(LinkMenuViewModel));
        private void OnSuccess(GetClientLinkMenuResponse res)
        {
            IsBusy = false;

            // A null response leaves the current Url unchanged.
            if (res == null) return;

            Url = res.Url ?? "about:blank";
        }

        #region Dispose

        private bool _disposed;

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The finalizer path passes false, so it only marks the object disposed and does not touch
        /// the view.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // Repeated calls return here, so the view is asked to close at most once.
            if (_disposed)
                return;

            if (disposing)
            {
                var view = GetView() as IClose;

                if (view != null)
                    view.TryCloseAsync();
            }

            _disposed = true;
        }

        ~LinkMenuViewModel()
        {
            Dispose(false);
        }

        #endregion
    }
}
