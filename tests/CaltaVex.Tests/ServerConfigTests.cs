using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using CaltaVex.Classes.Cache;
using CaltaVex.Common.Interface;
using CaltaVex.Messaging;
using CaltaVex.Models;
using CaltaVex.Models.Interface;
using CaltaVex.Models.Messaging;
using CaltaVex.Models.Server.General;
using CaltaVex.Models.Server.Learnings;
using CaltaVex.Models.Server.RESTful;
using CaltaVex.Repository;
using Xunit;

namespace CaltaVex.Tests
{
    /// <summary>
    /// ServerConfig's constructor reads Config (registry, and the WPF Key type in Config's fields),
    /// which cannot load here; the config response only arrives through HttpGeneralApi, whose URL
    /// also comes from Config. So the instance is given the constructor's field values without it
    /// (no timers), and SetupResponse is called as OnSuccess/SafeRetrieveConfig call it.
    /// </summary>
    [Collection("Program")]
    public class ServerConfigTests
    {
        private static ServerConfig NewServerConfig(ICache cache, IEventAggregator eventAggregator)
        {
            var config = (ServerConfig)RuntimeHelpers.GetUninitializedObject(typeof(ServerConfig));
            typeof(ServerConfig).GetField("_cache", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(config, cache);
            typeof(ServerConfig).GetField("_eventAggregator", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(config, eventAggregator);
            typeof(ServerConfig).GetProperty("UiSetting").SetValue(config, ClientUISetting.MockUp(null));
            typeof(ServerConfig).GetProperty("LearningTabs").SetValue(config, LearningCategory.EmptyArray);
            config.HelpPage = new ClientHelpPage();
            return config;
        }

        private static void SetupResponse(ServerConfig config, ClientConfigResponse response)
        {
            typeof(ServerConfig).GetMethod("SetupResponse", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(config, new object[] { response });
        }

        private static ClientConfigResponse Response(Action<UserConfig> user = null, params LearningCategory[] tabs)
        {
            var userConfig = new UserConfig { Username = "ann", ShowApproval = true, ShowLearning = true };
            if (user != null) user(userConfig);
            return new ClientConfigResponse
            {
                UserConfig = userConfig,
                LearningTabs = tabs.Length == 0 ? new[] { Tab("a", "Guides"), Tab("b", "Videos") } : tabs
            };
        }

        private static LearningCategory Tab(string id, string name, string icon = "i", bool autoNavigate = false)
        {
            return new LearningCategory { Id = id, DisplayName = name, IconName = icon, IsAutoNavigate = autoNavigate };
        }

        private static TokenValuePair<UiNameToken, string>[] AllNames(Func<UiNameToken, string> name)
        {
            return Enum.GetValues(typeof(UiNameToken)).Cast<UiNameToken>().Select(token => new TokenValuePair<UiNameToken, string>(token, name(token))).ToArray();
        }

        [Fact]
        public void ConfigResponseIsStoredAndOnlyTheFirstOneRequiresAUiBuild()
        {
            ICache cache = new MemCache(new MemoryCacheClient());
            ServerConfig config = NewServerConfig(cache, null);

            SetupResponse(config, null);
            Assert.False(cache.Authenticated);
            Assert.False(config.IsConfigExist);

            ClientConfigResponse response = Response();
            var link = new ClientLinkMenu { Id = "7", Name = "Portal" };
            response.CustomMenus = new ClientMenus { Main = new[] { link } };
            response.HelpPage = new ClientHelpPage { Url = "https://desk.example/help" };
            SetupResponse(config, response);

            Assert.True(cache.Authenticated);
            Assert.True(config.RequireUiUpdate);
            Assert.Same(response.UserConfig, config.UserConfig);
            Assert.Same(response.LearningTabs, config.LearningTabs);
            Assert.Same(response.HelpPage, config.HelpPage);
            Assert.Equal(new[] { link }, config.MainMenus);
            Assert.Null(config.LearningMenus);
            Assert.NotNull(config.UiSetting.Learning);

            config.ShellUiUpdated();
            SetupResponse(config, Response());
            Assert.False(config.RequireUiUpdate);
            Assert.NotNull(config.HelpPage);
        }

        [Fact]
        public void OnlyAChangedTabSwitchOrLearningTabRequiresARebuild()
        {
            ServerConfig config = NewServerConfig(new MemCache(new MemoryCacheClient()), null);
            Func<ClientConfigResponse, bool> requiresRebuild = response =>
            {
                SetupResponse(config, Response());
                config.ShellUiUpdated();
                SetupResponse(config, response);
                return config.RequireUiUpdate;
            };

            Action<UserConfig>[] tabSwitches =
            {
                u => u.ShowApproval = false, u => u.ShowLearning = false, u => u.ShowRecommendations = true,
                u => u.ShowInvoice = true, u => u.ShowConnectBooster = true, u => u.ShowNotifications = true
            };
            Assert.All(tabSwitches, change => Assert.True(requiresRebuild(Response(change))));
            Assert.False(requiresRebuild(Response(u => { u.ShowChat = true; u.Firstname = "Ann"; })));

            // A response without a user config keeps the stored one.
            Assert.False(requiresRebuild(new ClientConfigResponse { LearningTabs = Response().LearningTabs }));
            Assert.Equal("ann", config.UserConfig.Username);

            Assert.False(requiresRebuild(Response(null, Tab("b", "Videos"), Tab("a", "Guides"))));
            Assert.True(requiresRebuild(Response(null, Tab("a", "Guides"), Tab("b", "Films"))));
            Assert.True(requiresRebuild(Response(null, Tab("a", "Guides"), Tab("b", "Videos", "j"))));
            Assert.True(requiresRebuild(Response(null, Tab("a", "Guides", "i", true), Tab("b", "Videos"))));
            Assert.True(requiresRebuild(Response(null, Tab("a", "Guides"), Tab("c", "Videos"))));
            Assert.True(requiresRebuild(Response(null, Tab("a", "Guides"))));
            Assert.True(requiresRebuild(new ClientConfigResponse { UserConfig = Response().UserConfig }));
            Assert.Same(LearningCategory.EmptyArray, config.LearningTabs);
        }

        [Fact]
        public void TheLearningUiSettingDecidesDisableCentreAndADisabledCentreAlwaysRebuilds()
        {
            ServerConfig config = NewServerConfig(new MemCache(new MemoryCacheClient()), null);
            SetupResponse(config, Response());

            ClientConfigResponse response = Response();
            response.DisableCentre = true;
            SetupResponse(config, response);
            Assert.True(config.DisableCentre);

            response.UISetting = new ClientUISetting { Learning = new LearningUISetting { DisableCentre = false } };
            SetupResponse(config, response);
            Assert.False(config.DisableCentre);

            response.DisableCentre = false;
            response.UISetting.Learning.DisableCentre = true;
            config.ShellUiUpdated();
            SetupResponse(config, response);
            Assert.True(config.DisableCentre);
            Assert.True(config.RequireUiUpdate);
            Assert.Same(response.UISetting, config.UiSetting);
            Assert.NotNull(config.UiSetting.Recommendation);
        }

        [Fact]
        public void ServerLabelsReplaceTheDefaultNamesAndANullSetKeepsThem()
        {
            ServerConfig config = NewServerConfig(new MemCache(new MemoryCacheClient()), null);
            UiHelper.UiNameDic = null;
            try
            {
                Assert.Equal("Board", UiHelper.GetName(UiNameToken.Board));

                ClientConfigResponse response = Response();
                response.UiNameSet = AllNames(token => token == UiNameToken.Ticket ? "Job" : token.ToString())
                    .Concat(new[] { new TokenValuePair<UiNameToken, string>(0, "none") }).ToArray();
                SetupResponse(config, response);
                Assert.Equal("Job", UiHelper.GetName(UiNameToken.Ticket));
                Assert.Equal("job", UiHelper.GetNameLower(UiNameToken.Ticket));
                Assert.False(UiHelper.GetNameDic().ContainsKey(0));

                SetupResponse(config, Response());
                Assert.Equal("Job", UiHelper.GetName(UiNameToken.Ticket));
            }
            finally
            {
                UiHelper.UiNameDic = null;
            }
        }

        private class ConfigUpdatedHandler : IHandle<ServerConfigUpdated>
        {
            public readonly TaskCompletionSource<bool> Received = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);

            public Task HandleAsync(ServerConfigUpdated message, CancellationToken cancellationToken)
            {
                Received.TrySetResult(true);
                return Task.CompletedTask;
            }
        }

        [Fact]
        public void UpdatedUserDetailsAreStoredAndPublishedAsServerConfigUpdated()
        {
            var aggregator = new EventAggregator();
            var handler = new ConfigUpdatedHandler();
            aggregator.SubscribeOnPublishedThread(handler);
            ServerConfig config = NewServerConfig(new MemCache(new MemoryCacheClient()), aggregator);
            var details = new UpdateClientInfoRespond { FirstName = "Ann", LastName = "Lee", Title = "CTO", Phone = "555" };

            config.UpdateUserConfig(details);
            Assert.False(handler.Received.Task.IsCompleted);

            SetupResponse(config, Response());
            config.UpdateUserConfig(details);
            Assert.True(handler.Received.Task.Wait(TimeSpan.FromSeconds(5)));
            Assert.Equal("Ann Lee", config.UserConfig.FullName);
            Assert.Equal("CTO", config.UserConfig.Title);
            Assert.Equal("555", config.UserConfig.Phone);

            ServerConfig silent = NewServerConfig(new MemCache(new MemoryCacheClient()), null);
            SetupResponse(silent, Response());
            silent.UpdateUserConfig(details);
            Assert.Equal("Ann", silent.UserConfig.Firstname);
        }

        /// <summary>
        /// ServerConfig.ApiKeyOnSuccess cannot be compiled here (it reads App.ProcessId, and App is a
        /// WPF Application), so its steps are called in its order: Mock, Apply, IsValid.
        /// </summary>
        [Fact]
        public void AMessagingKeyStartsTheEngineOnlyWithUrlUserKeyAndAChannel()
        {
            MessagingConfig messaging = MessagingHelper.Mock(null);
            Assert.Same(messaging, MessagingHelper.Mock(messaging));
            Assert.False(MessagingHelper.IsValid(messaging));

            var key = new GetMessagingApiKeyResponse { ConnectionUrl = "https://chat.desk.example/", Msp = "acme", UserAuthId = "u1", ApiKey = "k1", Channels = new[] { "acme~all" }, StateBroadcast = "acme~member" };
            messaging.Apply(key);
            Assert.True(MessagingHelper.IsValid(messaging));
            Assert.True(messaging.RequireReconnect && messaging.ApiKeyChanged);
            Assert.Equal(new[] { "https://chat.desk.example/", "acme", "u1", "k1", "acme~member" },
                new[] { messaging.ConnectionUrl, messaging.Msp, messaging.UserAuthId, messaging.ApiKey, messaging.StateBroadcast });

            messaging.RequireReconnect = messaging.ApiKeyChanged = false;
            messaging.Apply(new GetMessagingApiKeyResponse { ConnectionUrl = key.ConnectionUrl, Msp = "other", UserAuthId = "u1", ApiKey = "k1", Channels = new[] { "acme~all" }, StateBroadcast = "x" });
            Assert.False(messaging.RequireReconnect || messaging.ApiKeyChanged);
            messaging.Apply(new GetMessagingApiKeyResponse { ConnectionUrl = key.ConnectionUrl, UserAuthId = "u1", ApiKey = "k1", Channels = new[] { "acme~all", "acme~client" } });
            Assert.True(messaging.RequireReconnect);
            Assert.False(messaging.ApiKeyChanged);

            // Without channels the key itself is complete, but the engine is not started.
            var noChannels = new GetMessagingApiKeyResponse { ConnectionUrl = key.ConnectionUrl, UserAuthId = "u1", ApiKey = "k2" };
            messaging.Apply(noChannels);
            Assert.True(MessagingHelper.IsValid(noChannels));
            Assert.False(MessagingHelper.IsValid(messaging));
            Assert.True(messaging.ApiKeyChanged);
            Assert.False(MessagingHelper.IsValid(new GetMessagingApiKeyResponse { ConnectionUrl = key.ConnectionUrl, UserAuthId = "u1", ApiKey = " " }));
            Assert.False(MessagingHelper.IsValid(new GetMessagingApiKeyResponse { UserAuthId = "u1", ApiKey = "k1" }));
        }
    }
}
