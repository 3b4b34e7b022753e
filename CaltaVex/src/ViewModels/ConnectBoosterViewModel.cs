/*
 * Shows a ConnectBooster web page as a menu screen. On activation it asks the invoice server API
 * for the site. A successful answer publishes the returned URL through ConnectBoosterUrl and
 * stores any returned cookies with the service client factory. IsBusy keeps requests from
 * overlapping: SetUpConnectBooster sets it before the request and both callbacks clear it.
 * Deactivation clears the URL so that the next activation loads it again, and the menu name and
 * icon come from the client UI setting cache, which UiRefresh reads again.
 */
using Caliburn.Micro;
using CaltaVex.Classes;
using CaltaVex.Models;
using CaltaVex.Models.Server.RESTful;
using CaltaVex.Repository;
using CaltaVex.Repository.Server;
using CaltaVex.Views;
using ServiceStack;
using ServiceStack.Logging;
using ILog = ServiceStack.Logging.ILog;
using LogManager = ServiceStack.Logging.LogManager;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Reactive.Linq;
using System.Windows;

namespace CaltaVex.ViewModels
{
    public class ConnectBoosterViewModel : Screen, IMenu, IIsBusy, IIcon, IMenuGroup, IRefresh
    {
        public const string PluginKey = "connectbooster";
        private static readonly ILog Log = LogManager.GetLogger(typeof(ConnectBoosterViewModel));

        private ChatSessionsIndicator _indicator;
        private string _connectBoosterUrl;
        private bool _isBusy;

        private int _menuGroup = Constants.MenuGroupInvoices;
        
        public ConnectBoosterViewModel()
        {
            // Sets DisplayName from the cached menu item at construction, so the menu entry has a
            // name before the screen is first activated.
            UiRefresh();
            IsBusy = false;
        }

        /// <summary>
        /// Resolved from the IoC container on first read and kept after that.
        /// </summary>
        public ChatSessionsIndicator Indicator => _indicator ?? (_indicator = IoC.Get<ChatSessionsIndicator>());

        public string ArrowColor => "#FFF";

        public int? CountOnMenu
        {
            // Always null, and the setter discards what it is given, so this menu item shows no
            // count.
            get { return null; }
            set { }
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

        /// <summary>
        /// IconName reads the current cache setting on each get, while DefaultIconName reads the
        /// fixed default table, so the two differ once the icon setting is changed.
        /// </summary>
        public string IconName => ClientUiSettingCache.GetMenuItem(Constants.MenuItemConnectBooster).Icon;
        public string DefaultIconName => Constants.DefaultMenuItemInfos[Constants.MenuItemConnectBooster].Icon;

        public IIcon Icon => this;

        public string ConnectBoosterUrl
        {
            get { return _connectBoosterUrl; }
            set
            {
                _connectBoosterUrl = value;
                NotifyOfPropertyChange(() => ConnectBoosterUrl);
            }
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

        protected override Task OnActivatedAsync(CancellationToken cancellationToken)
        {
            // Each activation starts a new request, because deactivation has cleared the URL.
            SetUpConnectBooster();
            return Task.CompletedTask;
        }
      
        protected override Task OnDeactivateAsync(bool close, CancellationToken cancellationToken)
        {
            // Clearing the URL lets the bound view drop the page; the next activation fetches it
            // again.
            ConnectBoosterUrl = null;
            return base.OnDeactivateAsync(close, cancellationToken);
        }

        public void SetUpConnectBooster()
        {
            // IsBusy stays true until OnSuccess or OnError runs, so activations while a request is
            // pending start no second request.
            if (IsBusy)
                return;

            IsBusy = true;

            var serverApi = IoC.Get<HttpInvoiceApi>();
            serverApi.GetConnectBoosterSite()
                .Success(OnSuccess)
                .Error(OnError);
        }

        void OnSuccess(WebSiteResponse response)
        {
            // Run on the UI thread because these properties raise change notifications that bound
            // views handle.
            Execute.OnUIThread(() =>
            {
                IsBusy = false;

                // A missing response or blank URL leaves ConnectBoosterUrl as it was, which after
                // a deactivation is null.
                if (response == null || string.IsNullOrWhiteSpace(response.Url))
                    return;

                ConnectBoosterUrl = response.Url;

                // Cookies are stored only after a URL has been set, and only when the response
                // carries them.
                if (response.CookieSet == null)
                    return;

                ServiceClientFactory.StoreCookie(response.CookieSet);
            });
        }

        void OnError(Exception ex)
        {
            IsBusy = false;
            Log.Error("Get connectbooster link fail.", ex);

            Execute.OnUIThread(() => IsBusy = false);
        }

        public void ResetCollection()
        {
            // do nothing
        }

        public void LoadComplete(object sender, EventArgs e)
        {
            // Called by the view when the browser finishes loading; the sender is passed on for a
            // CSS adjustment.
            BrowserFix.ConnectBoosterCssAdjust(sender);
        }

        /// <summary>
        /// The heavy flag is not read; every call rereads the name and raises a change for
        /// IconName.
        /// </summary>
        public void UiRefresh(Boolean heavy = false)
        {
            DisplayName = ClientUiSettingCache.GetMenuItem(Constants.MenuItemConnectBooster).Name;
            NotifyOfPropertyChange(() => IconName);
        }
    }
}
