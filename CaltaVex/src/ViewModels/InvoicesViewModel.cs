using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using CaltaVex.Models.Messaging;
using CaltaVex.Models.Server;
using CaltaVex.Models.Server.RESTful;
using CaltaVex.Repository;
using CaltaVex.Repository.Server;
using ServiceStack.Logging;
using ILog = ServiceStack.Logging.ILog;
using LogManager = ServiceStack.Logging.LogManager;

namespace CaltaVex.ViewModels
{
    /// <summary>
    /// Pages of invoices for the menu, with at most one invoice (its PDF page) open. Loads run
    /// through LoadFunction, which skips any request made while one is still in flight.
    /// </summary>
    public class InvoicesViewModel : ConductorPagedCollectionView<InvoiceViewModel>, IMenu, IMenuGroup, IRefresh
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(InvoicesViewModel));

        public InvoicesViewModel()
        {
            UiRefresh();
        }

        public int MenuGroup
        {
            get { return Constants.MenuGroupInvoices; }
        }

        public string IconName
        {
            get { return ClientUiSettingCache.GetMenuItem(Constants.MenuItemInvoices).Icon; }
        }

        public string DefaultIconName
        {
            get { return Constants.DefaultMenuItemInfos[Constants.MenuItemInvoices].Icon; }
        }

        /// <summary>
        /// A one-shot skip: the next activation keeps the current page instead of reloading (set
        /// before a deep link opens an invoice).
        /// </summary>
        public bool ByPass { get; set; }

        protected override Task OnActivatedAsync(CancellationToken cancellationToken)
        {
            // Clears any open invoice so activation always shows the list.
            ActiveItem = null;

            if (ByPass)
                ByPass = false;
            else
                MoveToFirstPage();

            return base.OnActivatedAsync(cancellationToken);
        }

        /// <summary>
        /// Returning null stops the conductor from opening a sibling when the open invoice is
        /// closed; the list is shown again.
        /// </summary>
        protected override InvoiceViewModel DetermineNextItemToActivate(IList<InvoiceViewModel> list, int lastIndex)
        {
            return null;
        }

        /// <summary>
        /// Closing an invoice returns to the list, and the published message restores the window
        /// state saved before it opened.
        /// </summary>
        public override Task DeactivateItemAsync(InvoiceViewModel item, bool close, CancellationToken cancellationToken = default(CancellationToken))
        {
            ActiveItem = null;

            var eventAgg = IoC.Get<IEventAggregator>();
            return eventAgg.PublishOnUIThreadAsync(new BackToOriginWindowState());
        }

        public override void LoadFunction(int newpageindex)
        {
            if (Execute.InDesignMode) return;
            // Drops a page request while another is in flight; the flag is cleared only in
            // EndRequest, on success or error.
            if (IsPageChanging) return;

            IsBusy = true;
            IsPageChanging = true;
            OnPageChanging(newpageindex);

            IoC.Get<HttpInvoiceApi>()
                .GetInvoices(new GetInvoicesRequest
                {
                    Skip = PageSize * newpageindex,
                    Take = PageSize
                })
                .Success(OnSuccess)
                .Error(OnError);
        }

        private void EndRequest()
        {
            IsBusy = false;
            IsPageChanging = false;
            Items.Clear();
        }

        private void OnSuccess(PaginationResult<Invoice> result)
        {
            Execute.OnUIThread(() =>
            {
                EndRequest();

                if (result == null || result.Data == null || result.Data.Count == 0)
                    return;

                var serverConfig = IoC.Get<ServerConfig>();
                var showFlag = serverConfig.UserConfig != null && serverConfig.UserConfig.ShowFlag;

                Items.AddRange(result.Data
                    .Where(invoice => invoice != null)
                    .Select(invoice => new InvoiceViewModel(invoice) { ShowFlag = showFlag }));

                // The page index comes from the server's Skipped value, not the requested index.
                PageIndex = result.Skipped / PageSize;
                ItemCount = result.Count ?? 0;
                OnPageChanged();
                OnCollectionChanged();
            });
        }

        private void OnError(Exception ex)
        {
            NetEx.ErrorByTask(Log, "Get invoices error", ex);
            Execute.OnUIThread(EndRequest);
        }

        /// <summary>
        /// Opens an invoice known only by its number (deep link); its page is built from the
        /// number.
        /// </summary>
        public void ShowInvoiceById(string invoiceId)
        {
            if (string.IsNullOrWhiteSpace(invoiceId)) return;

            var serverConfig = IoC.Get<ServerConfig>();
            var showFlag = serverConfig.UserConfig != null && serverConfig.UserConfig.ShowFlag;

            ActivateItemAsync(new InvoiceViewModel(new Invoice { InvoiceNumber = invoiceId }) { ShowFlag = showFlag });
        }

        public void UiRefresh(bool heavy = false)
        {
            DisplayName = ClientUiSettingCache.GetMenuItem(Constants.MenuItemInvoices).Name;
            NotifyOfPropertyChange(() => IconName);
        }
    }
}
