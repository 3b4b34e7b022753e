/*
 * Holds the client configuration fetched from the server and keeps it current. Outside design
 * mode, the constructor starts two timers: one reloads the configuration every configured number
 * of minutes, and the other re-reads the messaging API key every five minutes. Both skip their
 * work until the cache reports authentication. Fetched responses pass through SetupResponse, which
 * updates user settings, learning tabs, UI setting, UI names, help page and menus. It also raises
 * RequireUiUpdate when visible features or tabs changed, and the shell clears that flag through
 * ShellUiUpdated. Changes are announced by publishing ServerConfigUpdated on the UI thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using CaltaVex.Classes;
using CaltaVex.Common.Interface;
using CaltaVex.Messaging;
using CaltaVex.Models;
using CaltaVex.Models.Interface;
using CaltaVex.Models.Messaging;
using CaltaVex.Models.Server.General;
using CaltaVex.Models.Server.Learnings;
using CaltaVex.Models.Server.RESTful;
using CaltaVex.Repository.Server;
using BrideMex.Common;
using ServiceStack;
using ServiceStack.Logging;
using ILog = ServiceStack.Logging.ILog;
using LogManager = ServiceStack.Logging.LogManager;

namespace CaltaVex.Repository
{
  public class ServerConfig
  {
    private static readonly ILog Log = LogManager.GetLogger(typeof(ServerConfig));

    private readonly IEventAggregator _eventAggregator;
    /// <summary>
    /// Both timer fields stay null in design mode, because the constructor returns before creating
    /// them.
    /// </summary>
    private readonly Timer _timer;
    private readonly Timer _apiKeyTimer;
    private readonly ICache _cache;

    /// <summary>
    /// Set by SetupResponse when feature flags, learning tabs or the learning-centre switch call
    /// for rebuilding the shell; only ShellUiUpdated resets it.
    /// </summary>
    public bool RequireUiUpdate { get; private set; }

    public UserConfig UserConfig { get; private set; }

    public ClientHelpPage HelpPage { get; set; }

    public ClientUISetting UiSetting { get; private set; }

    public IList<LearningCategory> LearningTabs { get; private set; }

    public MessagingConfig Messaging { get; private set; }

    public ClientLinkMenu[] MainMenus { get; private set; }
    public ClientLinkMenu[] LearningMenus { get; private set; }
    public ClientLinkMenu[] RecommendationMenus { get; private set; }
    public ClientLinkMenu[] InvoiceMenus { get; private set; }

    public bool DisableCentre { get; set; }

    public ServerConfig(IEventAggregator eventAggregator, ICache cache)
    {
      _cache = cache;
      // These defaults are assigned before the design-mode return, so the designer also gets
      // non-null settings, tabs and help page.
      UiSetting = ClientUISetting.MockUp(null);
      _eventAggregator = eventAggregator;
      LearningTabs = LearningCategory.EmptyArray;
      HelpPage = new ClientHelpPage();
      int refresh = Config.GetDefaultConfigRefreshRate();
      if(Execute.InDesignMode)return;
      TimeSpan span = TimeSpan.FromMinutes(refresh);
      // Due time equals period, so the first reload comes one interval after construction, not
      // immediately; for example, a rate of 10 gives reloads at 10, 20 and 30 minutes.
      _timer = new Timer(OnRefreshTimer, null, span, span);
      _apiKeyTimer = new Timer(SyncApiKey, null, TimeSpan.FromMinutes(5), TimeSpan.FromMinutes(5));
    }

    private void OnRefreshTimer(object stateInfo)
    {
      if(!_cache.Authenticated)return;
      RetrieveConfigAsync();
    }

    public void UpdateUserConfig(UpdateClientInfoRespond infoUpdatedRespond)
    {
      // Only the name, title and phone fields are copied; without a loaded UserConfig the update
      // is dropped and nothing is broadcast.
      if(NetEx.AnyNull(UserConfig, infoUpdatedRespond))return;
      UserConfig.Firstname = infoUpdatedRespond.FirstName;
      UserConfig.Lastname = infoUpdatedRespond.LastName;
      UserConfig.Title = infoUpdatedRespond.Title;
      UserConfig.Phone = infoUpdatedRespond.Phone;
      Broadcast();
    }

    public void ShellUiUpdated()
    {
      RequireUiUpdate = false;
    }

    public bool IsConfigExist
    {
      get { return UserConfig != null; }
    }


    /// <summary>
    /// Loads the configuration synchronously and, unlike OnSuccess, does not broadcast. The
    /// messaging key request runs only if the config request did not throw. With triggerInfo, a
    /// failure diagnosed as informational is shown in a dialog on the UI thread; every other
    /// failure is only logged.
    /// </summary>
    public void SafeRetrieveConfig(bool triggerInfo = false)
    {
      HttpGeneralApi generalApi = IoC.Get<HttpGeneralApi>();
      try
      {
        ClientConfigResponse response = generalApi.GetConfig();
        SetupResponse(response);
        //retrieve messaging API
        GetMessagingApiKeyResponse apiRes = generalApi.GetMessagingApi();
        if(apiRes != null)ApiKeyOnSuccess(apiRes);
      }
      catch (Exception e)
      {
        Log.Error("Get user config fail", e);
        if(triggerInfo == false)return;
        ExceptionDetail detail = e.DiagnoseException();
        if(detail.Status != ExceptionStatus.Info)return;
        Execute.BeginOnUIThread(() => AppBootstrapper.ShowInformationDialog(detail.Title, detail.Message));
      }
    }

    public void RetrieveConfigAsync()
    {
      HttpGeneralApi generalApi = IoC.Get<HttpGeneralApi>();
      // The config request completes later, where OnSuccess applies and broadcasts it and OnError
      // logs failures; the UI setting cache is refreshed straight away without waiting.
      generalApi.GetConfigAsync().Success(OnSuccess).Error(OnError);
      ClientUiSettingCache uiSettingCache = IoC.Get<ClientUiSettingCache>();
      uiSettingCache.Refresh();
    }

    public Task RetrieveApiKeyAsync()
    {
      HttpGeneralApi generalApi = IoC.Get<HttpGeneralApi>();
      return generalApi.GetMessagingApiAsync().Success(ApiKeyOnSuccess).Error(ApiKeyOnError);
    }

    private void SyncApiKey(object state)
    {
      Log.Info("[SyncApiKey] start");
      // The start is logged even when the sync is skipped because the user is not authenticated.
      if(!_cache.Authenticated)return;
      try
      {
        HttpGeneralApi generalApi = IoC.Get<HttpGeneralApi>();
        GetMessagingApiKeyResponse apiRes = generalApi.GetMessagingApi();
        if(apiRes != null)ApiKeyOnSuccess(apiRes);
      }
      catch (Exception e)
      {
        Log.Error("[SyncApiKey] sync fail", e);
      }
    }

    private void OnSuccess(ClientConfigResponse response)
    {
      SetupResponse(response);
      Broadcast();
    }

    private void SetupResponse(ClientConfigResponse response)
    {
      if(response == null)return;
      // Any non-null response marks the cache authenticated, which also lets the timer callbacks
      // start doing work.
      _cache.Authenticated = true;
      // This comparison must run before UserConfig is overwritten on the next line. On first load
      // UserConfig is null, so an update is always required.
      RequireUiUpdate = GetRequireUiChange(response.UserConfig);
      // A response without UserConfig keeps the previous one.
      UserConfig = response.UserConfig ?? UserConfig;
      DisableCentre = GetDisableCentre(response);
      if(RequireUiUpdate == false)
        RequireUiUpdate = GetRequireUiChange(response.LearningTabs);

      LearningTabs = response.LearningTabs ?? LearningCategory.EmptyArray;

      UiSetting = ClientUISetting.MockUp(response.UISetting);

      if (RequireUiUpdate == false)
      {
        // If nothing else changed, an enabled learning-centre switch in the UI setting still
        // requests a UI update.
        RequireUiUpdate = UiSetting.Learning.DisableCentre;
      }

      SetupUiNameDic(response.UiNameSet);

      HelpPage = response.HelpPage ?? new ClientHelpPage();

      // A response without custom menus falls back to a new ClientMenus, and the four menu
      // properties take its values.
      ClientMenus menus = response.CustomMenus ?? new ClientMenus();
      MainMenus = menus.Main;
      LearningMenus = menus.Learning;
      RecommendationMenus = menus.Recommendation;
      InvoiceMenus = menus.Invoice;
    }

    private static bool GetDisableCentre(ClientConfigResponse response)
    {
      // When the UI setting has a learning section, both branches of the conditional return its
      // DisableCentre. For example, a response value of true with a learning value of false gives
      // false.
      if (response.UISetting == null || response.UISetting.Learning == null)
        return response.DisableCentre;
      return response.DisableCentre == response.UISetting.Learning.DisableCentre
        ? response.DisableCentre
        : response.UISetting.Learning.DisableCentre;
    }

    private static void SetupUiNameDic(IEnumerable<TokenValuePair<UiNameToken, string>> set)
    {
      // A null set leaves the previous dictionary in place.
      if (set == null)
        return;
      // Entries with token 0 or a blank value are dropped, and the result replaces
      // UiHelper.UiNameDic as a whole.
      IDictionary<UiNameToken, string> dict =
        set.Where(value => value.Token != 0 && string.IsNullOrWhiteSpace(value.Value) == false)
          .ToDictionaryEx(value => value.Token, value => value.Value);
      UiHelper.UiNameDic = dict;
    }

    /// <summary>
    /// Only the six Show flags are compared, so other UserConfig changes never require a UI
    /// rebuild; a null new config is kept out by SetupResponse, so it counts as no change.
    /// </summary>
    private bool GetRequireUiChange(UserConfig newConfig)
    {
      if(UserConfig == null)return true;
      if(newConfig == null)return false;
      
      if(UserConfig.ShowApproval != newConfig.ShowApproval)return true;
      if(UserConfig.ShowLearning != newConfig.ShowLearning)return true;
      if(UserConfig.ShowRecommendations != newConfig.ShowRecommendations)return true;
      if(UserConfig.ShowInvoice != newConfig.ShowInvoice)return true;
      if(UserConfig.ShowConnectBooster != newConfig.ShowConnectBooster)return true;
      if(UserConfig.ShowNotifications != newConfig.ShowNotifications)return true;
      return false;
    }

    private bool GetRequireUiChange(IList<LearningCategory> newLearningTabs)
    {
      if(LearningTabs == null)return true;
      if(newLearningTabs == null)return true;
      // Counts are compared first, because the loop below only looks up old tabs in the new list.
      // For example, old tabs {1,2} and new tabs {1,2,3} differ in count, while old {1,2} and new
      // {1,3} fail the lookup for 2.
      if(LearningTabs.Count() != newLearningTabs.Count())return true;
      foreach(LearningCategory category in LearningTabs)
      {
        LearningCategory newCate = newLearningTabs.FirstOrDefault(tab => tab.Id == category.Id);
        if(newCate == null)return true;
        if(newCate.IsAutoNavigate != category.IsAutoNavigate)return true;
        if(newCate.IconName != category.IconName)return true;
        if(newCate.DisplayName != category.DisplayName)return true;
      }
      return false;
    }

    private static void OnError(Exception ex)
    {
      Log.Error("Retrieve Server side config fail with exception", ex);
    }

    private void ApiKeyOnSuccess(GetMessagingApiKeyResponse res)
    {
      if(res == null)return;
      // The current Messaging is handed to MessagingHelper.Mock, and the reply is applied to the
      // object it returns, which becomes Messaging.
      Messaging = MessagingHelper.Mock(Messaging);
      Messaging.Apply(res);
      // The engine is started on every sync that yields a valid config, including the five-minute
      // timer runs, not just the first.
      if (MessagingHelper.IsValid(Messaging))
      {
        //only start if valid
        MessagingEngine messagingEngine = IoC.Get<MessagingEngine>();
        messagingEngine.Start(false);
        Log.Info(string.Format("Pid: {0} Server supports messaging apikey. Connection: {1} UserAuthId: {2}. Channels: {3}",
                               App.ProcessId,
                               res.ConnectionUrl, res.UserAuthId,
                               string.Join(",", res.Channels ?? new string[] { })));
      }
    }

    private static void ApiKeyOnError(Exception ex)
    {
      NetEx.ErrorByTask(Log, "Get messaging api key", ex);
    }

    private void Broadcast()
    {
      // Without an event aggregator, changes are applied without any notification.
      if(_eventAggregator == null)return;
      _eventAggregator.PublishOnUIThreadAsync(new ServerConfigUpdated());
    }
  }
}
