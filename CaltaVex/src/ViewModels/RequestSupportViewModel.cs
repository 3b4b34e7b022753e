/*
 * Builds the support-request menu screen from the ticket types the server returns. On each
 * activation it clears its children and asks the ticket API for ticket-type groups, then fills
 * Items from the reply on the UI thread. A group with exactly one config whose display name
 * matches the group's is added as a single ticket screen, other non-empty groups become nested
 * group conductors, and empty groups are skipped. A null or empty reply activates a blank
 * new-ticket screen instead. IsBusy is true while the request is pending.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Caliburn.Micro;
using CaltaVex.Models;
using CaltaVex.Models.Server;
using CaltaVex.Models.Server.Tickets;
using CaltaVex.Repository;
using CaltaVex.Repository.Server;
using ServiceStack;
using ServiceStack.Logging;
using ILog = ServiceStack.Logging.ILog;
using LogManager = ServiceStack.Logging.LogManager;

namespace CaltaVex.ViewModels
{
  public class RequestSupportViewModel : Conductor<Screen>.Collection.OneActive, IMenu, IIsBusy, IIcon, IMenuGroup, IRefresh
  {
    private static readonly ILog Log = LogManager.GetLogger(typeof(RequestSupportViewModel));
    private int? _countOnMenu;
    private bool _isBusy;
    private GlobalNotificationsViewModel _globals;
    public GlobalNotificationsViewModel Globals
    {
      get { return _globals; }
      private set { _globals = value; }
    }

    public RequestSupportViewModel()
    {
      _menuGroup = Constants.MenuGroupMain;
      DisplayName = ClientUiSettingCache.GetMenuItem(Constants.MenuItemRequest).Name;
    }
    private int _menuGroup;


    public RequestSupportViewModel(GlobalNotificationsViewModel globals) : this()
    {
      Globals = globals;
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
      get { return null; }
    }

    public string DefaultIconName
    {
      get { return Constants.DefaultMenuItemInfos[Constants.MenuItemRequest].Icon; }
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
    /// Returning null means that when the active child is deactivated or closed, no other child is
    /// activated in its place.
    /// </summary>
    protected override Screen DetermineNextItemToActivate(IList<Screen> list, int lastIndex)
    {
      return null;
    }

    /// <summary>
    /// The caller's close flag is ignored and false is always passed, so a deactivated screen stays
    /// in Items. ActiveItem is cleared first.
    /// </summary>
    public override Task DeactivateItemAsync(Screen item, bool close, CancellationToken cancellationToken = default)
    {
      ActiveItem = null;
      return base.DeactivateItemAsync(item, false, cancellationToken);
    }

    public int? CountOnMenu
    {
      get { return _countOnMenu; }
      set
      {
        _countOnMenu = value;
        NotifyOfPropertyChange(() => CountOnMenu);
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
      // Clearing before the request keeps entries from an earlier activation out of view while
      // loading.
      Items.Clear();
      LoadTicketConfigGroups();
      // Setting false and then true leaves the flag true, but it passes through a change even if
      // it was already true.
      Globals.ShowNotification = false;
      Globals.ShowNotification = true;
      return Task.CompletedTask;
    }

    private void LoadTicketConfigGroups()
    {
      IsBusy = true;
      var service = IoC.Get<HttpTicketApi>();
      // The call does not wait for the reply. OnSuccess or OnError runs when the reply arrives,
      // and each one clears IsBusy.
      service.GetTicketTypesAsync()
        .Success(OnSuccess)
        .Error(OnError);
    }

    private void OnSuccess(ICollection<TicketConfigGroup> respond)
    {
      IsBusy = false;
      Execute.BeginOnUIThread(() =>
      {
        // Clearing again here, inside the dispatched action, means the list holds only the entries
        // from this reply.
        Items.Clear();
        if (respond == null || !respond.Any())
        {
          CreateDefaultNewTicket();
        }
        else
        {
          foreach (var ticketConfigGroup in respond)
          {
            if (ticketConfigGroup.TicketConfigs == null || ticketConfigGroup.TicketConfigs.Length == 0)
            {
              continue;
            }
            // For example, a group "Billing" whose only config is "Billing" is added flat. A group
            // with one config "Refund" stays a group.
            if (ticketConfigGroup.TicketConfigs.Count() == 1 && ticketConfigGroup.TicketConfigs.First().DisplayName == ticketConfigGroup.DisplayName)
            {
              Items.Add(TicketConfig.Create(ticketConfigGroup.TicketConfigs.First()));
            }
            else
            {
              Items.Add(new TicketConfigGroupViewModel(ticketConfigGroup));
            }
          }
        }
      });
    }

    public void ChangeNotificationState()
    {
      Globals.ShowNotification = !Globals.ShowNotification;
    }

    /// <summary>
    /// On failure the error is logged and the list is left empty. No default ticket is created.
    /// </summary>
    private void OnError(Exception ex)
    {
      IsBusy = false;
      NetEx.ErrorByTask(Log, "Request for Ticket Types failed.", ex);
      Execute.BeginOnUIThread(() => { Items.Clear(); });
    }

    private void CreateDefaultNewTicket()
    {
      var item = new NewTicketViewModel();
      // ActivateItemAsync adds the screen to Items and makes it active. The returned task is not
      // awaited.
      ActivateItemAsync(item);
    }

    public void ResetCollection()
    {
      ActiveItem = null;
    }

    /// <summary>
    /// Re-reads the menu name from the cache, so a changed setting shows without reactivating the
    /// screen.
    /// </summary>
    public void UiRefresh(bool heavy = false)
    {
      NotifyOfPropertyChange(() => IconName);
      DisplayName = ClientUiSettingCache.GetMenuItem(Constants.MenuItemRequest).Name;
    }
  }

  /// <summary>
  /// Nested conductor for one group, filled once from the group's TicketConfigs. The parent only
  /// builds it for groups whose list is non-null and non-empty.
  /// </summary>
  public class TicketConfigGroupViewModel : Conductor<Screen>.Collection.OneActive
  {
    public TicketConfigGroupViewModel(TicketConfigGroup tcg)
    {
      DisplayName = tcg.DisplayName;
      foreach (var ticketConfig in tcg.TicketConfigs)
      {
        Items.Add(TicketConfig.Create(ticketConfig));
      }
    }

    protected override Screen DetermineNextItemToActivate(IList<Screen> list, int lastIndex)
    {
      return null;
    }

    public override Task DeactivateItemAsync(Screen item, bool close, CancellationToken cancellationToken = default)
    {
      ActiveItem = null;
      return base.DeactivateItemAsync(item, false, cancellationToken);
    }

    /// <summary>
    /// Clears the active child whenever this group is deactivated, so the group comes back with no
    /// ticket screen active.
    /// </summary>
    protected override Task OnDeactivateAsync(bool close, CancellationToken cancellationToken)
    {
      ActiveItem = null;
      return base.OnDeactivateAsync(close, cancellationToken);
    }
  }

}
