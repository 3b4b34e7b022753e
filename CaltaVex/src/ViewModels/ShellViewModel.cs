/*
 * Acts as the main window's view model: it logs the user in, then builds the list of menu tabs
 * from the server configuration and keeps it current. On activation it either opens the password
 * login window (Shift held), runs a passwordless deep-link action, or tries the saved auth cookie
 * and then Active Directory in the background. On failure it shows the login window. Once a
 * configuration exists, UpdateShellViewMenu rebuilds Items on the UI thread, reusing existing tab
 * view models. Selecting through Menus.MoveCurrentTo raises OnSelectChanged, which sets
 * ActiveItem. Two fields carry state between calls: _onStartActions is run once after the first
 * menu rebuild, and _originWindowState is consumed by AutoResizeScreen.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Caliburn.Micro;
using BrideMex.Common;
using CaltaVex.Classes;
using CaltaVex.Common;
using CaltaVex.Common.LowLevelHooks;
using CaltaVex.Models;
using CaltaVex.Models.Messaging;
using CaltaVex.Models.Server.RESTful;
using CaltaVex.Repository;
using CaltaVex.Repository.Server;
using CaltaVex.Views;
using ServiceStack.Logging;
using ILog = ServiceStack.Logging.ILog;
using LogManager = ServiceStack.Logging.LogManager;

namespace CaltaVex.ViewModels
{
	/// <summary>
	/// Conducts the menu tabs with one active at a time, hosts the chat sessions panel, and handles
	/// the aggregator messages listed here.
	/// </summary>
	public class ShellViewModel : Conductor<IMenu>.Collection.OneActive, IChatSessionsContainer, IHandle<KeyMsg>, IHandle<ServerConfigUpdated>, IHandle<LoginWindowClosed>, IHandle<SetupOriginWindowState>, IHandle<BackToOriginWindowState>, IHandle<NotificationCountMsg>, IHandle<ConnectionStateChanged>
	{
		private static readonly ILog Log = LogManager.GetLogger(typeof (ShellViewModel));

		/// <summary>
		/// Starts the caption in its disconnected form and wraps Items in the default collection
		/// view grouped by MenuGroup. Selection changes in that view decide the active tab.
		/// </summary>
		public ShellViewModel()
		{
			SetupDisplayName(false);
			Menus = CollectionViewSource.GetDefaultView(Items);
			Menus.GroupDescriptions.Add(new PropertyGroupDescription("MenuGroup"));
			Menus.CurrentChanged += OnSelectChanged;
		}

		public ShellViewModel(IEventAggregator eventAggregator, IEnumerable<DeepLinkingAction> onStartActions = null)
			: this()
		{
			_onStartActions = onStartActions;
			IsSidebarCollapsed = false;
			EventAggregator = eventAggregator;
			// Container = this lets the chat sessions call back into HasContentUpdated and
			// ShowPanelUpdated.
			ChatSessions = new ChatSessionsViewModel(eventAggregator) {Container = this};

			if (eventAggregator != null)
			{
				// Handlers run on the publisher's thread, so those that touch the view marshal
				// their work with Execute.BeginOnUIThread.
				eventAggregator.SubscribeOnPublishedThread(this);
			}

			// Arguments passed on by a second launch are acted on only while this shell is active.
			// With no parsable deep link the window is just restored; otherwise each action runs
			// as a non-start action before the restore.
			AppBootstrapper.SingleInstanceManager.MessageReceived += (s, messages) =>
			{
				if (!IsActive) return;
				Log.Debug("Messages Recieved.");
				Execute.BeginOnUIThread(() =>
				{
					var deepLinkingActions = DeepLinking.ParseArgs(messages)
						.ToArray();

					if (!deepLinkingActions.Any())
					{
						AppBootstrapper.ChangeRootViewStatus(WindowState.Normal, false);
						return;
					}

					foreach (DeepLinkingAction action in deepLinkingActions)
						action.Execute(this, startAction: false);

					AppBootstrapper.ChangeRootViewStatus(WindowState.Normal, false);
				});
			};
		}

		private KeyboardHook GlobalKeyHook { get; set; }

		public ICollectionView Menus { get; private set; }
		public ChatSessionsViewModel ChatSessions { get; private set; }
		public IEventAggregator EventAggregator { get; private set; }

		public bool IsSidebarCollapsed
		{
			get { return _isSidebarCollapsed; }
			set
			{
				_isSidebarCollapsed = value;
				NotifyOfPropertyChange(() => IsSidebarCollapsed);
			}
		}

		public bool ShowChatSessions
		{
			// False while ChatSessions is null, so bindings never read HasContent from a missing
			// object.
			get { return ChatSessions != null && ChatSessions.HasContent; }
		}
		public string BackgroundColor
		{
			get
			{
				return Config.GetDefaultBackground();
			}
		}

		public ImageSource Icon
		{
			get { return AppBootstrapper.Icon; }
		}

		public BitmapImage Logo
		{
			get { return AppBootstrapper.Logo; }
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
		/// A single login view model instance is shown for every login prompt, so its state
		/// (UsePassword, LoginResult) carries across prompts.
		/// </summary>
		private readonly LoginViewModel _loginViewModel = new LoginViewModel();
		private bool _isBusy;
		private bool _isSidebarCollapsed;
		/// <summary>
		/// Deep-link actions from startup, run once with startAction true after the first menu
		/// rebuild and then set to null.
		/// </summary>
		private IEnumerable<DeepLinkingAction> _onStartActions;
		/// <summary>
		/// Window state to restore, set by SetupOriginWindowState and cleared once AutoResizeScreen
		/// uses it.
		/// </summary>
		private WindowState? _originWindowState;
		/// <summary>
		/// Cache for the Active Directory profile, filled on first access by
		/// GetActiveDirectoryProfile.
		/// </summary>
		private ActiveDirectoryProfile _userProfile;

		private ActiveDirectoryProfile ActiveDirectoryUser { get { return GetActiveDirectoryProfile(); } }

		public Task HandleAsync(BackToOriginWindowState message, CancellationToken cancellationToken)
		{
			AutoResizeScreen();
			return Task.CompletedTask;
		}

		public Task HandleAsync(KeyMsg message, CancellationToken cancellationToken)
		{
			// Key-up events are ignored so the hotkey acts once per press rather than on both
			// press and release.
			if (message.KeyboardEventName == KeyboardEventNames.KeyUp || message.KeyboardEventName == KeyboardEventNames.SystemKeyUp) return Task.CompletedTask;

			if (message.Modifier == Config.ActivateKeyModifier && message.Key == Config.ActivateKey)
			{
				Execute.BeginOnUIThread(() => AppBootstrapper.ChangeRootViewStatus(WindowState.Normal, false));
			}
			return Task.CompletedTask;
		}

		public Task HandleAsync(LoginWindowClosed message, CancellationToken cancellationToken)
		{
          // A null message or a false result closes the whole application; a successful login
          // loads the user configuration and activates the view.
          if (message == null || !message.Result) Execute.BeginOnUIThread(() => System.Windows.Application.Current.Shutdown());
          else GetUserConfig(isManualLogin: true);
          return Task.CompletedTask;
		}

		public Task HandleAsync(NotificationCountMsg message, CancellationToken cancellationToken)
		{
			// If no shell view is attached yet, the count is simply dropped.
			var view = GetView() as IShellView;
			if (view == null) return Task.CompletedTask;
			Execute.BeginOnUIThread(() => view.DisplayCount(message.Total));
			return Task.CompletedTask;
		}

		public Task HandleAsync(ServerConfigUpdated message, CancellationToken cancellationToken)
		{
			Execute.BeginOnUIThread(() => UpdateAction());
			return Task.CompletedTask;
		}

		public Task HandleAsync(SetupOriginWindowState message, CancellationToken cancellationToken)
		{
			_originWindowState = message.OriginalState;
			return Task.CompletedTask;
		}

		public Task HandleAsync(ConnectionStateChanged message, CancellationToken cancellationToken)
		{
			Execute.BeginOnUIThread(() => SetupDisplayName(message.IsConnected));
			return Task.CompletedTask;
		}

		private void SetupDisplayName(bool connected)
		{
			// With caption C and build string B, the title is "C B" when connected and "C B*" when
			// not, so the asterisk marks a lost connection.
			DisplayName = connected ? string.Format("{0} {1}", Config.GetWindowCaption(), AssemblyVersion.BuildString) : string.Format("{0} {1}*", Config.GetWindowCaption(), AssemblyVersion.BuildString);
		}
		protected override void OnViewLoaded(object view)
		{
			// The global hotkey is hooked only once a view exists, again on each view load.
			RegisterHotKey();
			base.OnViewLoaded(view);
		}

		private void OnSelectChanged(object sender, System.EventArgs e)
		{
			// CurrentItem can be null, for example while Items is being cleared, and then the
			// active tab is left as is.
			var selected = Menus.CurrentItem as IMenu;
			if (selected == null) return;

			ActiveItem = selected;
			AutoResizeScreen();
		}

		/// <summary>
		/// Takes and clears the saved state first so a single saved state is restored at most once.
		/// The restore runs after a 500 ms wait on a worker thread, then switches to the UI thread.
		/// </summary>
		public void AutoResizeScreen()
		{
			var state = _originWindowState;
			_originWindowState = null;
         if (!state.HasValue) return;
			Task.Factory.StartNew(() =>
			{
				Thread.Sleep(500);
				ChangeBackWindowState(state.Value);
			});
		}

		private void ChangeBackWindowState(WindowState state)
		{
			Execute.BeginOnUIThread(() =>
			{
				System.Windows.Application.Current.MainWindow.WindowState = state;
				_originWindowState = null;
			});
		}
		/// <summary>
		/// Initializes the UI setting cache and sets IsBusy, which stays true until the first menu
		/// rebuild clears it.
		/// </summary>
		protected override Task OnActivatedAsync(CancellationToken cancellationToken)
		{
			var clientUiSettingCache = IoC.Get<ClientUiSettingCache>();
			clientUiSettingCache.Initialize();

			IsBusy = true;
			// Holding Shift skips every automatic login and opens the login window in password
			// mode.
			if (KeyboardEx.CheckShift())
			{
				_loginViewModel.UsePassword = true;
				Execute.BeginOnUIThread(() => AppBootstrapper.WindowManager.ShowWindow(_loginViewModel));
			}
			else
			{
				if (_onStartActions != null)
				{
					// The passwordless action is removed from the pending list so it is not run a
					// second time after the menu rebuild; the other actions stay pending.
					var pwdlessAction = _onStartActions.FirstOrDefault(a => a.IsPasswordless());
					if (pwdlessAction != null)
					{
						_onStartActions = _onStartActions.Where(a => !a.IsPasswordless()).ToArray();
						PasswordlessAction(pwdlessAction);
						return Task.CompletedTask;
					}
				}
				//First Time Login.
				_loginViewModel.GetClientLoginSettingAsync();
				// The first continuation turns a fault, an exception or a false result into false.
				// The second then loads the configuration or shows the login window.
				AttemptLoginAsync().ContinueWith(result =>
				{
					if (result.IsFaulted || result.Exception != null || !result.Result)
					{
						// Handle with a predicate returning true marks every inner exception as
						// handled, so the failed task's exception is treated as observed.
						if (result.Exception != null) result.Exception.Handle(ex => true);
						return false;
					}
					return true;
				}).ContinueWith(result =>
				{
					if (result.Result) GetUserConfig(isManualLogin: false);
					else Execute.BeginOnUIThread(() => AppBootstrapper.WindowManager.ShowWindow(_loginViewModel));
				});
			}
			return Task.CompletedTask;
		}

      /// <summary>
      /// Shows the login window and then hands the action this shell, so it can call
      /// NavigateToLogin with its credential.
      /// </summary>
      private void PasswordlessAction(DeepLinkingAction action)
		{
            Execute.BeginOnUIThread(() => AppBootstrapper.WindowManager.ShowWindow(_loginViewModel));
			action.Execute(this, startAction: false);
		}

		/// <summary>
		/// Tries the stored auth cookie first and Active Directory second, on a worker thread. The
		/// result is true as soon as one of them succeeds.
		/// </summary>
		private Task<bool> AttemptLoginAsync()
		{
			return Task.Factory.StartNew(() =>
			{
				// Attempt login with auth cookie
				string authToken = Config.AuthCookie;
				if (!string.IsNullOrEmpty(authToken))
				{
					ServiceClientFactory.SetCookies(authToken, true);
					var serverConfig = IoC.Get<ServerConfig>();
					// The cookie counts as valid only if retrieving the server configuration with
					// it leaves a configuration in place.
					serverConfig.SafeRetrieveConfig(true);
					if (serverConfig.IsConfigExist)
					{
						return true;
					}
				}

				// Attempt login with AD
				if (ActiveDirectoryUser.ActiveDirectoryStatus == ActiveDirectoryStatus.HaveActiveDirectory && !string.IsNullOrWhiteSpace(ActiveDirectoryUser.EmailAddress))
				{
					Log.Debug("AD Login with " + ActiveDirectoryUser.EmailAddress);

					var api = IoC.Get<HttpAuthApi>();
					// If the AD login fails but the server allows creating the account, a contact
					// is created from the AD profile and the login is tried once more.
					AuthResponse result = api.Login(ActiveDirectoryUser.EmailAddress, ActiveDirectoryUser.Sid.Value, true);
					if (!result.Result)
					{
						if (!result.CanCreate || !CreateContact()) return false;
						result = api.Login(ActiveDirectoryUser.EmailAddress, ActiveDirectoryUser.Sid.Value, true);
						if (result == null || !result.Result) return false;
					}

					return true;
				}

				return false;
			});
		}

		/// <summary>
		/// Without a configuration yet, it is retrieved in the background and then applied;
		/// otherwise the existing one is applied and the help window check runs. Only a manual
		/// login asks the view to activate itself.
		/// </summary>
		public void GetUserConfig(bool isManualLogin)
		{
			var serverConfig = IoC.Get<ServerConfig>();
         if (!serverConfig.IsConfigExist) ForceUpdateShellView();
         else
         {
				Log.Debug("GetUserConfig on UserConfig Not Null - Before InitializeShellView");
				ForceUpdateAction();
				Execute.BeginOnUIThread(HelpWindowCheck);
			}
			
         if (isManualLogin) ActivateShellView();
		}

		private void ActivateShellView()
		{
			var view = GetView() as IShellView;
			if (view != null) view.ConditionActivate();
		}

		private void HelpWindowCheck()
		{
			var view = GetView() as IShellView;
			if (view != null) view.HelpWindowCheck();
		}

		/// <summary>
		/// Only tabs implementing IRefresh are refreshed. Menus.Refresh re-evaluates the grouped
		/// view on the UI thread.
		/// </summary>
		public void RefreshChildrenViewModels(bool heavy)
		{
			foreach (IRefresh item in Items.OfType<IRefresh>())
			{
				item.UiRefresh(heavy);
			}

			Execute.BeginOnUIThread(() => Menus.Refresh());
		}

		// Check what UI changes server has done before refreshing all children view model
		private void ForceUpdateAction()
		{
			var serverConfig = IoC.Get<ServerConfig>();
			if (!serverConfig.IsConfigExist) return;
			// ShellUiUpdated is called before the rebuild, so later calls refresh the tabs instead
			// of rebuilding the menu again.
			if (serverConfig.RequireUiUpdate)
			{
				serverConfig.ShellUiUpdated();
				UpdateShellView();
			}
			else
			{
				RefreshChildrenViewModels(true);
			}
		}

		/// <summary>
		/// Reached on the UI thread from ServerConfigUpdated, with the same rebuild-or-refresh
		/// choice as ForceUpdateAction.
		/// </summary>
		private void UpdateAction()
		{
			var serverConfig = IoC.Get<ServerConfig>();
			if (!serverConfig.IsConfigExist) return;
			if (serverConfig.RequireUiUpdate)
			{
				serverConfig.ShellUiUpdated();
				UpdateShellView();
			}
			else
			{
				RefreshChildrenViewModels(true);
			}
		}

		public void RefreshShellView()
		{
			ForceUpdateShellView();
		}

		private void ForceUpdateShellView()
		{
			// Retrieval runs on a worker thread; the rebuild it may lead to is marshalled back by
			// UpdateShellView.
			Task.Factory.StartNew(() =>
			{
				var serverConfig = IoC.Get<ServerConfig>();
				serverConfig.SafeRetrieveConfig(false);
				ForceUpdateAction();
			});
		}

		/// <summary>
		/// Rebuilds only when the server flags a UI change; UpdateShellView still checks that a
		/// configuration exists.
		/// </summary>
		public void CheckConfigUpdate()
		{
			var serverConfig = IoC.Get<ServerConfig>();
			if (!serverConfig.RequireUiUpdate)  return;
			serverConfig.ShellUiUpdated();
			UpdateShellView();
		}

      private void UpdateShellView()
		{
			var serverConfig = IoC.Get<ServerConfig>();
         if (!serverConfig.IsConfigExist) return;
			// The rebuild runs on the UI thread because it changes Items, which the view is bound
			// to.
			Execute.BeginOnUIThread(() => UpdateShellViewMenu(serverConfig));
		}

		/// <summary>
		/// Items is replaced in full, and the previous selection is kept if it survives. Pending
		/// start actions then run once, busy ends, all tabs refresh, and the chat sessions are
		/// activated.
		/// </summary>
		private void UpdateShellViewMenu(ServerConfig config)
		{
			var updates = GetUpdatedMenus(config);
			var active = ActiveItem; //Save acitve item before changing menu.
			// Compared by reference: reused view model instances stay open, and only instances
			// dropped from the new list are closed.
			var removes = Items.Where(item => !updates.Any(update=> update == item)).ToArray();
         foreach (var item in removes)
			{
				item.TryCloseAsync();
			}
			Items.Clear();
			Items.AddRange(updates);
			// Moving the current item raises OnSelectChanged, which sets ActiveItem. If the old
			// active tab is gone the first tab is chosen, or nothing when the list is empty.
			Menus.MoveCurrentTo(Items.Any(item => item == active) ? active : Items.FirstOrDefault());

			if (_onStartActions != null)
			{
				foreach (var action in _onStartActions)
				{
					action.Execute(this, startAction: true);
				}
			}
			_onStartActions = null;
			IsBusy = false;
			RefreshChildrenViewModels(true);
			ScreenExtensions.TryActivateAsync(ChatSessions);
		}
		/// <summary>
		/// Each fixed tab reuses its existing instance when there is one, so its state survives a
		/// rebuild. The order built here is the tab order. A null UserConfig gives an empty list,
		/// so every tab is closed.
		/// </summary>
		private IEnumerable<IMenu> GetUpdatedMenus(ServerConfig config)
		{
			if (config.UserConfig == null) return Enumerable.Empty<IMenu>();
			// Link menus are keyed by Id. GetLinkMenus removes each reused entry, and
			// DestroyLeftOver disposes the rest. AddRange enumerates each lazy GetLinkMenus call
			// at once, so all removals happen before that disposal.
			var exist = Items.OfType<LinkMenuViewModel>()
				.ToDictionaryEx(vm => vm.Id);

			var menus = new List<IMenu>
			{
				Items.OfType<ProfileViewModel>().FirstOrDefault() ?? new ProfileViewModel(EventAggregator) { Parent = this },
			};

			if (config.UserConfig.ShowNotifications) menus.Add(Items.OfType<NotificationsViewModel>().FirstOrDefault() ?? new NotificationsViewModel(EventAggregator, IoC.Get<GlobalNotificationsViewModel>()) { Parent = this });

			menus.Add((Items.OfType<RequestSupportViewModel>().FirstOrDefault() ?? new RequestSupportViewModel(IoC.Get<GlobalNotificationsViewModel>()){ Parent = this}));

			// Approval tickets are a kind of TicketsViewModel, so they are excluded here to keep
			// the approval tab from being reused as the plain tickets tab.
			menus.Add(Items.OfType<TicketsViewModel>().FirstOrDefault(vm=>!(vm is ApprovalTicketsViewModel)) ?? new TicketsViewModel() { Parent = this});

			if (config.UserConfig.ShowApproval) menus.Add(Items.OfType<ApprovalTicketsViewModel>().FirstOrDefault() ?? new ApprovalTicketsViewModel() { Parent = this });

			menus.AddRange(GetLinkMenus(exist, config.MainMenus, Constants.MenuGroupMain));

			if (config.UserConfig.ShowLearning)
			{
				// DisableCentre hides only the learning centre tab; the category tabs are still
				// added.
				if(!config.DisableCentre) menus.Add(Items.OfType<LearningCentreViewModel>().FirstOrDefault() ?? new LearningCentreViewModel() { Parent = this});
				menus.AddRange(GetLearningMenus(config.LearningTabs));
			}

			menus.AddRange(GetLinkMenus(exist, config.LearningMenus, Constants.MenuGroupLearning));

			if (config.UserConfig.ShowRecommendations) menus.Add(Items.OfType<RecommendationsViewModel>().FirstOrDefault() ?? new RecommendationsViewModel() { Parent = this });

			menus.AddRange(GetLinkMenus(exist, config.RecommendationMenus, Constants.MenuGroupRecommendation));

			if (config.UserConfig.ShowInvoice)
			{
				// With ShowConnectBooster the ConnectBooster tab takes the place of the invoices
				// tab.
				if (config.UserConfig.ShowConnectBooster) menus.Add(Items.OfType<ConnectBoosterViewModel>().FirstOrDefault() ?? new ConnectBoosterViewModel() { Parent = this });
				else menus.Add(Items.OfType<InvoicesViewModel>().FirstOrDefault() ?? new InvoicesViewModel() { Parent = this });
			}
			
			menus.AddRange(GetLinkMenus(exist, config.InvoiceMenus, Constants.MenuGroupInvoices));

			DestroyLeftOver(exist);
			return menus;
		}

		/// <summary>
		/// Matches category tabs by category Id, updating a reused tab with the new category data.
		/// A null list yields no tabs.
		/// </summary>
		private IEnumerable<IMenu> GetLearningMenus(IEnumerable<CaltaVex.Models.Server.Learnings.LearningCategory> learningMenus)
		{
			if(learningMenus == null) yield break;
			var exist = Items.OfType<LearningCategoryViewModel>()
				.ToArray();
			foreach (var learningMenu in learningMenus)
			{
				var vm = exist.FirstOrDefault(category => category.LearningCategory.Id == learningMenu.Id);
				if (vm == null) yield return new LearningCategoryViewModel(learningMenu) { Parent = this };
				else
				{
					vm.SetLearningCategory(learningMenu);
					yield return vm;
				}
			}
		}
		/// <summary>
		/// Menus with a null Id are skipped. A reused tab is moved to the group it is listed under
		/// now.
		/// </summary>
		private IEnumerable<IMenu> GetLinkMenus(Dictionary<string,LinkMenuViewModel> exist , Models.Server.General.ClientLinkMenu[] menus, int menuGroup)
		{
			if (menus.IsEmpty()) yield break;
			foreach (var menu in menus.Where(m=>m.Id != null))
			{
				var vm = exist.TryGet(menu.Id);
				if (vm == null) yield return new LinkMenuViewModel(menu, menuGroup);
				else
				{
					// Removing the entry leaves only unmatched link menus in the dictionary for
					// DestroyLeftOver.
					exist.Remove(menu.Id);
					vm.MenuGroup = menuGroup;
					yield return vm;
				}
			}
		}

		private void DestroyLeftOver(Dictionary<string, LinkMenuViewModel> exist)
		{
			if (exist.IsEmpty()) return;
			foreach (var orphan in exist.Values)
			{
				orphan.Dispose();
			}
		}
		/// <summary>
		/// Builds the contact from the cached AD profile, using its SID as the account key, and
		/// returns the server's answer. Without a profile it returns false.
		/// </summary>
		public bool CreateContact()
		{
			if (ActiveDirectoryUser == null) return false;
			var api = IoC.Get<HttpAuthApi>();
			var request = new CreateContactBySidRequest
			{
				FirstName = ActiveDirectoryUser.GivenName,
				LastName = ActiveDirectoryUser.Surname,
				Title = ActiveDirectoryUser.Title,
				Email = ActiveDirectoryUser.EmailAddress,
				Phone = ActiveDirectoryUser.Phone,
				AccountSid = ActiveDirectoryUser.Sid.Value
			};
			return api.CreateContact(request);
		}

		/// <summary>
		/// Only a non-null profile is cached. If the DAO returns null, the lookup is repeated on
		/// the next access.
		/// </summary>
		private ActiveDirectoryProfile GetActiveDirectoryProfile()
		{
			if (_userProfile != null) return _userProfile;
			var context = IoC.Get<ActiveDirectoryDao>();
			_userProfile = context.ActiveDirectoryUser;

			return _userProfile;
		}

		/// <summary>
		/// Ignored once the login view model reports success or a server configuration exists, so a
		/// late passwordless link cannot log in again.
		/// </summary>
		public void NavigateToLogin(PasswordlessCredential credential)
		{
			var serverConfig = IoC.Get<ServerConfig>();
			if (_loginViewModel == null || _loginViewModel.LoginResult || serverConfig.IsConfigExist) return;
			_loginViewModel.Process(credential);
		}

		public void NavigateToTicketId(int ticketid)
		{
			var menu = Items.OfType<TicketsViewModel>().FirstOrDefault();
			if (menu == null) return;
			// Set before selecting the tab so its activation does not reload over the ticket about
			// to be shown.
			menu.IgnoreLoadOnce = true;
			Menus.MoveCurrentTo(menu);
			menu.ShowTicketById(ticketid);

			var serverConfig = IoC.Get<ServerConfig>();

			if (!serverConfig.IsConfigExist) return;
			// After showing the ticket, the approval tab's count is updated, only when approvals
			// are enabled and the tab exists.
			if (!serverConfig.UserConfig.ShowApproval) return;
			var tab = Items.OfType<ApprovalTicketsViewModel>().FirstOrDefault();
			if(tab != null) {tab.UpdateApprovalTicketCount(false);}
		}

		public void NavigateToInvoiceId(string invoiceid)
		{
			var menu = Items.OfType<InvoicesViewModel>().FirstOrDefault();
			if (menu == null) return;
         // ByPass is set before selection so activating the tab does not replace the requested
         // invoice.
         menu.ByPass = true;
         Menus.MoveCurrentTo(menu);
			menu.ShowInvoiceById(invoiceid);
		}

		public void NavigateToRecommendationId(string entityId)
		{
			var menu = Items.OfType<RecommendationsViewModel>().FirstOrDefault();
			if (menu == null) return;
			// ByPass is set before selection so activating the tab does not replace the requested
			// recommendation.
			menu.ByPass = true;
			Menus.MoveCurrentTo(menu);
			menu.ShowRecommendationById(entityId);
	    }

		public void NavigateToNotifications()
		{
			var menu = Items.OfType<NotificationsViewModel>().FirstOrDefault();
			if (menu == null)
			{
				Log.Info("Cannot navigate to notifications tab. It doesn't exist");
				return;
			}
			Menus.MoveCurrentTo(menu);
		}

      public void NavigateToMyTickets()
      {
			var menu = Items.OfType<TicketsViewModel>().FirstOrDefault();
			if (menu == null) return;
			// Clears any pending skip so the tickets tab loads normally, filtered by the first
			// owner filter.
			menu.IgnoreLoadOnce = false;
			menu.SelectedTicketOwnerFilter = menu.TicketOwnerFilters.FirstOrDefault();

			Menus.MoveCurrentTo(menu);
        }

        public void NavigateToRequestSupport()
      {
         var menu = Items.OfType<RequestSupportViewModel>().FirstOrDefault();
         if (menu == null) return;

         Menus.MoveCurrentTo(menu);
      }

		/// <summary>
		/// Fetches the learning asynchronously; the success path chooses where it is shown, and
		/// errors are only logged.
		/// </summary>
		public void NavigateToLearning(string learningid)
		{
			var api = IoC.Get<HttpLearningApi>();
			api.GetLearningByIdAsync(learningid)
				.Success(OnLoadLearningByIdSuccess)
				.Error(OnLoadLearningByIdError);
		}

		private void OnLoadLearningByIdSuccess(LearningByIdRespond respond)
		{
			// Needs both the learning and its parent category. A matching category tab is
			// preferred, and the learning centre is the fallback.
			if (respond == null || NetEx.AnyNull(new object[] { respond.Learning, respond.ParentCategory })) return;
			if (TryLoadLearningRespondToCategoryMenu(respond)) return;
			Execute.BeginOnUIThread(() => LoadLearningRespondToCentre(respond));
		}

		/// <summary>
		/// Returns true when a category tab matches the parent category, with the lesson opened
		/// inside it on the UI thread; false sends the caller to the centre.
		/// </summary>
		private bool TryLoadLearningRespondToCategoryMenu(LearningByIdRespond respond)
		{
			var categoryVm = Items.OfType<LearningCategoryViewModel>()
				.FirstOrDefault(vm => vm.LearningCategory.Id.EqualsEx(respond.ParentCategory.Id));

			if (categoryVm == null) return false;
         Execute.BeginOnUIThread(() =>
			{
				// Selecting the tab activates it, and its activation would load the lesson list
				// over the linked lesson; an already active tab is not activated again.
				if (ActiveItem != categoryVm) categoryVm.AvoidLoad = true;
				Menus.MoveCurrentTo(categoryVm);
				var lesson = new LearningLessonViewModel(respond.Learning);
				categoryVm.ActivateItemAsync(lesson);
			});
			return true;
		}
		/// <summary>
		/// Runs on the UI thread and gives up with a log entry when the learning centre tab is not
		/// present.
		/// </summary>
		private void LoadLearningRespondToCentre(LearningByIdRespond respond)
		{
			var menu = Items.OfType<LearningCentreViewModel>().FirstOrDefault();
			if (menu == null)
			{
				Log.Info("Load learning by id fail. Learning exist but there is no category fits for learning and learning centre not exist");
				return;
			}
			// The centre's activation would reload its categories over the linked one.
			if (ActiveItem != menu) menu.ByPass = true;
			Menus.MoveCurrentTo(menu);
			menu.ShowLearning(respond);
		}
		private static void OnLoadLearningByIdError(System.Exception ex)
		{
			Log.ErrorByTask("Get learning by Id Fail on show learning Method. (By deep linking.)", ex);
		}
		/// <summary>
		/// The hook is created once and reused, and Hook is called on each view load.
		/// </summary>
		private void RegisterHotKey()
		{
			if (GlobalKeyHook == null) GlobalKeyHook = new KeyboardHook(EventAggregator);
			GlobalKeyHook.Hook();
		}

		/// <summary>
		/// The global keyboard hook is released before the shell closes.
		/// </summary>
		public override Task TryCloseAsync(bool? dialogResult = null)
		{
			if (GlobalKeyHook != null) GlobalKeyHook.Dispose();
			return base.TryCloseAsync(dialogResult);
		}

		/// <summary>
		/// Called by the chat sessions when their content changes. It updates the binding and then
		/// the view's layering.
		/// </summary>
		public void HasContentUpdated()
		{
			NotifyOfPropertyChange(() => ShowChatSessions);
			UpdateLayer();
		}

		public void ShowPanelUpdated()
		{
			UpdateLayer();
		}

		/// <summary>
		/// Passes the chat sessions' content and panel flags to the view on the UI thread; nothing
		/// happens without a view.
		/// </summary>
		private void UpdateLayer()
		{
			Execute.BeginOnUIThread(() =>
			{
				var view = GetView() as IShellView;
				if (view == null) return;
				view.UpdateLayer(ChatSessions.HasContent, ChatSessions.ShowPanel);
			});
		}

		public void ClosePanel()
		{
			ChatSessions.ClosePanel();
		}
	}
}
