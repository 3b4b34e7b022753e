/*
 * Shows the tickets awaiting approval as a menu entry. It reuses the paged list and the shared
 * success and error handlers of TicketsViewModel, but fetches pages through
 * GetApprovalTicketsAsync with no owner, status or search filter. A separate zero-size request
 * fetches only the total, so the menu badge can show a count, and that count is set on the UI
 * thread through CountOnMenu. UiRefresh re-reads the menu name and icon from the settings cache
 * and, when heavy, also refreshes the count.
 */
using System;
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

namespace CaltaVex.ViewModels
{
    public class ApprovalTicketsViewModel : TicketsViewModel
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(ApprovalTicketsViewModel));


        public ApprovalTicketsViewModel()
        {
            DisplayName = ClientUiSettingCache.GetMenuItem(Constants.MenuItemApproval).Name;
        }


        #region imenugroup
        
        private int _menuGroup = Constants.MenuGroupMain;
        public override string IconName { get { return ClientUiSettingCache.GetMenuItem(Constants.MenuItemApproval).Icon; } }
        public override string DefaultIconName { get { return Constants.DefaultMenuItemInfos[Constants.MenuItemApproval].Icon; } }

        public override int MenuGroup
        {
            get { return _menuGroup; }
            set
            {
                _menuGroup = value;
                NotifyOfPropertyChange(() => MenuGroup);
            }
        }
        #endregion


        public override IIcon Icon { get { return this; } }

        /// <summary>
        /// Replaces the base loader so that search mode and the filters play no part here.
        /// IsPageChanging stops overlapping loads and is cleared only by the inherited handlers,
        /// which also set CountOnMenu from the page total. Page n asks for Skip = PageSize * n, so
        /// page 2 with a page size of 20 skips 40 rows.
        /// </summary>
        public override void LoadFunction(int newpageindex)
        {
            if(Execute.InDesignMode)
                return;

            if (IsPageChanging)
                return;

            IsPageChanging = true;
            OnPageChanging(newpageindex);

            IsBusy = true;
            var request = new PaginationRequest { Skip = PageSize * newpageindex, Take = PageSize };
            var api = IoC.Get<HttpTicketApi>();
                    api.GetApprovalTicketsAsync(new GeneralPaginationRequest {Pagin = request,})
                       .Success(OnGetOrSearchTicketsSuccess)
                       .Error(OnGetOrSearchTicketsError);
            }



        /// <summary>
        /// Skipped while a page load is pending, because that load sets the count itself.
        /// silentUpdate is not read here.
        /// </summary>
        public void UpdateApprovalTicketCount(bool silentUpdate = false)
        {
            if (IsPageChanging)
                return;

            var api = IoC.Get<HttpTicketApi>();
            // Take = 0 asks for no rows, and only the result's Count is used.
            api.GetApprovalTicketsAsync(new GeneralPaginationRequest { Pagin = new PaginationRequest { Skip = 0, Take = 0 } })
                .Success(OnGetCountSuccess)
                .Error(OnGetCountError);
        }

        private void OnGetCountSuccess(PaginationResult<Ticket> result)
        {
            // A null result sets the badge to null rather than zero.
            Execute.OnUIThread(()=> CountOnMenu = result?.Count);
        }

        private static void OnGetCountError(Exception ex)
        {
            NetEx.ErrorByTask(Log, "Get Approval Count Error", ex);
        }

        private int? _countOnMenu;

        public override int? CountOnMenu
        {
            get { return _countOnMenu; }
            set
            {
                _countOnMenu = value;
                NotifyOfPropertyChange(() => CountOnMenu);
            }
        }

        public override void UiRefresh(bool heavy = false)
        {
            if(heavy) UpdateApprovalTicketCount();

            DisplayName = ClientUiSettingCache.GetMenuItem(Constants.MenuItemApproval).Name;
            NotifyOfPropertyChange(()=>IconName);
        }
    }
}
