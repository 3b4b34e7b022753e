using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using BrideMex.Messaging.ServiceModel;
using BrideMex.Messaging.ServiceModel.Chat;
using BrideMex.Messaging.ServiceModel.Notify;
using Caliburn.Micro;
using CaltaVex.Classes.Cache;
using CaltaVex.Messaging;
using CaltaVex.Models.Messaging;
using CaltaVex.Models.Server.RESTful;
using CaltaVex.Repository;
using CaltaVex.ViewModels;
using ServiceStack;
using Xunit;

namespace CaltaVex.Tests
{
    using ServiceModelConstants = BrideMex.Messaging.ServiceModel.Constants;

    /// <summary>
    /// The messaging part of the program against a messaging server served by the test: the container registered
    /// as AppBootstrapper.Configure registers these services, IoC pointed at it, and the engine started the way
    /// ServerConfig.ApiKeyOnSuccess starts it.
    /// </summary>
    internal sealed class MessagingProgram : IDisposable
    {
        public const string SubscriptionId = "sub1";

        public readonly TestServer Server;
        public readonly IContainer Container;
        public readonly Subscriber Subscriber = new Subscriber();

        /// <summary>The status the server answers a request with; an event stream answered 200 stays open.</summary>
        public Func<TestRequest, int> Status = request => 200;

        /// <summary>The body of a reply that is not an event stream.</summary>
        public Func<TestRequest, string> Body = request => "{}";

        public MessagingProgram()
        {
            // The event streams and the client's synchronous calls each hold a pool thread.
            ThreadPool.SetMinThreads(32, 32);
            Server = new TestServer((request, response) =>
            {
                int status = Status(request);
                if (status == 200 && request.Path == "/event-stream") Server.Stream(response);
                else TestServer.Reply(response, status, Body(request));
            });

            ContainerBuilder builder = new ContainerBuilder();
            builder.Register(c => new MemCache(c.Resolve<MemoryCacheClient>())).As<ICache>().SingleInstance();
            builder.Register(c => new EventAggregator()).As<IEventAggregator>().SingleInstance();
            builder.Register(c => new MessagingEngine(c.Resolve<ServerConfig>(), c.Resolve<ICache>(), c.Resolve<IEventAggregator>()))
                .SingleInstance();
            builder.Register(c => new NonBlockPublisher(c.Resolve<MessagingEngine>(), c.Resolve<IEventAggregator>()))
                .SingleInstance();
            builder.Register(c => new MemoryCacheClient()).SingleInstance();
            builder.Register(c => new ChatSessionsIndicator()).SingleInstance();
            // ServerConfig's constructor reads its refresh rate from the registry (Config, which names WPF's Key
            // and cannot load here), so the single instance is made without it.
            builder.RegisterInstance((ServerConfig)RuntimeHelpers.GetUninitializedObject(typeof(ServerConfig)));
            Container = builder.Build();
            IoC.GetInstance = (t, k) => Container.IsRegistered(t) ? Container.Resolve(t) : null;

            Aggregator.SubscribeOnPublishedThread(Subscriber);
        }

        public MessagingEngine Engine
        {
            get { return IoC.Get<MessagingEngine>(); }
        }

        public ServerConfig Config
        {
            get { return IoC.Get<ServerConfig>(); }
        }

        public IEventAggregator Aggregator
        {
            get { return IoC.Get<IEventAggregator>(); }
        }

        public GetMessagingApiKeyResponse Key(params string[] channels)
        {
            return new GetMessagingApiKeyResponse
            {
                ConnectionUrl = Server.Url,
                Msp = "msp1",
                UserAuthId = "me",
                ApiKey = "key1",
                Channels = channels.Length == 0 ? new[] { "acme~all", "acme~client" } : channels,
                StateBroadcast = "acme~state",
            };
        }

        /// <summary>
        /// What ServerConfig.ApiKeyOnSuccess does with the server's key (that method names App, a WPF
        /// Application, so it cannot run here): Mock, Apply, then start the engine.
        /// </summary>
        public void ReceiveKey(GetMessagingApiKeyResponse key)
        {
            MessagingConfig messaging = MessagingHelper.Mock(Config.Messaging);
            messaging.Apply(key);
            typeof(ServerConfig).GetProperty("Messaging").SetValue(Config, messaging);
            StartEngine();
        }

        public ServerEventsClient Client
        {
            get { return (ServerEventsClient)Field("_client").GetValue(Engine); }
        }

        private static FieldInfo Field(string name)
        {
            return typeof(MessagingEngine).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance);
        }

        /// <summary>
        /// MessagingEngine.Start(false), then the rest of its StartSseClient from SetClientBase on. SetClientBase
        /// names AppBootstrapper (a WPF Bootstrapper) for the DdVersion header and cannot load here, so the
        /// engine's start stops there (its task faults and is logged) once it has set the receivers, the cookies
        /// and the stream URL; the steps after it are done here as StartSseClient does them, with the engine's
        /// own OnConnect and OnException.
        /// </summary>
        public void StartEngine()
        {
            ServerEventsClient client = Client;
            string[] channels = client.Channels;
            client.Channels = null;
            Engine.Start(false);
            bool configured = Wait(() => client.Channels != null, 1000);
            Wait(() => !(bool)Field("_starting").GetValue(Engine));
            if (!configured)
            {
                client.Channels = channels;
                return;
            }

            MessagingConfig config = Config.Messaging;
            ServiceClientBase service = (ServiceClientBase)client.ServiceClient;
            service.SetBaseUri(config.ConnectionUrl);
            service.SetCredentials(config.UserAuthId, config.ApiKey);
            client.Authenticate(new Authenticate { provider = "credentials", UserName = config.UserAuthId, Password = config.ApiKey, RememberMe = true });
            client.OnConnect = (Action<ServerEventConnect>)Delegate.CreateDelegate(typeof(Action<ServerEventConnect>), Engine, "OnConnect");
            client.OnException = (Action<Exception>)Delegate.CreateDelegate(typeof(Action<Exception>), Engine, "OnException");
            config.RequireReconnect = false;
            config.ApiKeyChanged = false;
            client.Start();
        }

        /// <summary>Receives the key with the server ready to connect, and waits until the stream is up.</summary>
        public void Connect()
        {
            Server.Push("cmd.onConnect {\"id\":\"" + SubscriptionId + "\",\"heartbeatIntervalMs\":0,\"idleTimeoutMs\":30000}");
            ReceiveKey(Key());
            Assert.True(Wait(() => Engine.IsConnected()), "the engine did not connect");
            Assert.NotNull(Server.WaitFor(r => r.Path.EndsWith("/meta")));
        }

        public TestRequest[] StateUpdates
        {
            get { return Server.Requests.Where(r => r.Path == "/user/" + SubscriptionId + "/state").ToArray(); }
        }

        public static bool Wait(Func<bool> condition, int timeoutMs = 5000)
        {
            DateTime end = DateTime.UtcNow.AddMilliseconds(timeoutMs);
            while (!condition())
            {
                if (DateTime.UtcNow > end) return false;
                Thread.Sleep(20);
            }
            return true;
        }

        public void Dispose()
        {
            Engine.Stop();
            Server.Dispose();
        }
    }

    /// <summary>A subscriber of the program's aggregator that keeps every message it handles.</summary>
    internal class Subscriber :
        IHandle<NewNotification>, IHandle<NotificationExpired>, IHandle<ConnectionStateChanged>,
        IHandle<ChatMessageToRoom>, IHandle<UserTyping>, IHandle<RoomSubsChanged>, IHandle<UserStateUpdated>,
        IHandle<UserSubsUpdated>, IHandle<ChatRoomInvite>, IHandle<CancelChatRoomInvite>, IHandle<LeftQueue>,
        IHandle<RoomWaitingListUpdated>
    {
        private readonly List<object> _messages = new List<object>();

        public object[] Messages
        {
            get { lock (_messages) return _messages.ToArray(); }
        }

        public T WaitFor<T>(Func<T, bool> match = null, int timeoutMs = 5000) where T : class
        {
            T found = null;
            MessagingProgram.Wait(() => (found = Messages.OfType<T>().FirstOrDefault(m => match == null || match(m))) != null, timeoutMs);
            return found;
        }

        private Task Keep(object message)
        {
            lock (_messages) _messages.Add(message);
            return Task.CompletedTask;
        }

        public Task HandleAsync(NewNotification message, CancellationToken cancellationToken) { return Keep(message); }
        public Task HandleAsync(NotificationExpired message, CancellationToken cancellationToken) { return Keep(message); }
        public Task HandleAsync(ConnectionStateChanged message, CancellationToken cancellationToken) { return Keep(message); }
        public Task HandleAsync(ChatMessageToRoom message, CancellationToken cancellationToken) { return Keep(message); }
        public Task HandleAsync(UserTyping message, CancellationToken cancellationToken) { return Keep(message); }
        public Task HandleAsync(RoomSubsChanged message, CancellationToken cancellationToken) { return Keep(message); }
        public Task HandleAsync(UserStateUpdated message, CancellationToken cancellationToken) { return Keep(message); }
        public Task HandleAsync(UserSubsUpdated message, CancellationToken cancellationToken) { return Keep(message); }
        public Task HandleAsync(ChatRoomInvite message, CancellationToken cancellationToken) { return Keep(message); }
        public Task HandleAsync(CancelChatRoomInvite message, CancellationToken cancellationToken) { return Keep(message); }
        public Task HandleAsync(LeftQueue message, CancellationToken cancellationToken) { return Keep(message); }
        public Task HandleAsync(RoomWaitingListUpdated message, CancellationToken cancellationToken) { return Keep(message); }
    }

    [Collection("Program")]
    public class MessagingTests
    {
        // The engine's own part of the start: the stream URL with the channels, the connection, the meta.
        [Fact]
        public void StartOpensTheStreamWithTheChannelsAndConnects()
        {
            using (MessagingProgram program = new MessagingProgram())
            {
                program.Connect();

                TestRequest stream = program.Server.Requests.Single(r => r.Path == "/event-stream");
                Assert.Equal("?channel=acme~all,acme~client", WebUtility.UrlDecode(stream.Query));
                Assert.Equal("Online", program.Engine.StateInWord());
                Assert.False(program.Config.Messaging.RequireReconnect || program.Config.Messaging.ApiKeyChanged);
                UpdateMeta meta = program.Server.WaitFor(r => r.Path == "/user/sub1/meta").Read<UpdateMeta>();
                Assert.Equal(new object[] { "sub1", Environment.MachineName, null }, new object[] { meta.From, meta.Device, meta.ScreenConnect });

                // The connection timer (3 s) publishes the change of connectivity.
                Assert.NotNull(program.Subscriber.WaitFor<ConnectionStateChanged>(m => m.IsConnectedChanged && m.IsConnected));
            }
        }

        // Only a new key, URL, user or channel set replaces an open connection.
        [Fact]
        public void AConnectedEngineReconnectsOnlyWhenTheKeyOrChannelsChange()
        {
            using (MessagingProgram program = new MessagingProgram())
            {
                program.Connect();

                GetMessagingApiKeyResponse sameButMsp = program.Key();
                sameButMsp.Msp = "msp2";
                program.ReceiveKey(sameButMsp);
                Assert.Single(program.Server.Requests, r => r.Path == "/event-stream");
                Assert.True(program.Engine.IsConnected());
                Assert.Equal("msp2", program.Config.Messaging.Msp);

                program.ReceiveKey(program.Key("acme~all", "acme~company~5"));
                TestRequest reopened = program.Server.WaitFor(r => r.Path == "/event-stream" && r.Query.Contains("company"));
                Assert.NotNull(reopened);
                Thread.Sleep(100);
                program.Server.Push("cmd.onConnect {\"id\":\"sub2\"}");
                Assert.True(MessagingProgram.Wait(() => program.Engine.IsConnected() && program.Client.SubscriptionId == "sub2"));
            }
        }

        // An incomplete key (no channel, blank key) starts nothing and keeps the reconnect request.
        [Fact]
        public void AnIncompleteKeyOpensNoConnection()
        {
            using (MessagingProgram program = new MessagingProgram())
            {
                GetMessagingApiKeyResponse noChannel = program.Key();
                noChannel.Channels = new string[0];
                program.ReceiveKey(noChannel);
                GetMessagingApiKeyResponse blankKey = program.Key();
                blankKey.ApiKey = " ";
                program.ReceiveKey(blankKey);

                Assert.Empty(program.Server.Requests);
                Assert.True(program.Config.Messaging.RequireReconnect);
                Assert.False(program.Engine.IsConnected());
            }
        }

        // An unauthorized stream with a valid key signs in again with the key (MessagingEngine.OnException).
        [Fact]
        public void AnUnauthorizedStreamSignsInAgainWithTheKey()
        {
            using (MessagingProgram program = new MessagingProgram())
            {
                program.Status = request => request.Path == "/event-stream" ? 401 : 200;
                program.ReceiveKey(program.Key());
                Assert.True(MessagingProgram.Wait(() => program.Server.Requests.Count(r => r.Path == "/auth/credentials") >= 2));

                TestRequest again = program.Server.Requests.Last(r => r.Path == "/auth/credentials");
                Authenticate auth = again.Read<Authenticate>();
                Assert.Equal(new object[] { "POST", "credentials", "me", "key1", true }, new object[] { again.Method, auth.provider, auth.UserName, auth.Password, auth.RememberMe });
                Assert.False(program.Engine.IsConnected());
            }
        }

        [Fact]
        public void NotificationEventsFromTheStreamReachTheHandlers()
        {
            using (MessagingProgram program = new MessagingProgram())
            {
                program.Connect();
                program.Server.Push(
                    TestServer.Event(NewNotification.Selector, new NewNotification { New = new Notification { Id = "n1", Type = 1, TypeId = 42, Message = "Ticket updated" }, Timeout = 10 }),
                    TestServer.Event(NotificationExpired.Selector, new NotificationExpired { Id = "n0" }));

                NewNotification received = program.Subscriber.WaitFor<NewNotification>();
                Assert.NotNull(received);
                Assert.Equal(new object[] { "n1", 1, 42, "Ticket updated", 10 },
                    new object[] { received.New.Id, received.New.Type, received.New.TypeId, received.New.Message, received.Timeout });
                Assert.Equal("n0", program.Subscriber.WaitFor<NotificationExpired>().Id);
            }
        }

        // Connected gives the active state, idle gives available; each change is posted as "def" with the
        // broadcast channel (none when the key has no broadcast channel).
        [Fact]
        public void ConnectingAndIdlenessSetTheStatePostedToTheServer()
        {
            using (MessagingProgram program = new MessagingProgram())
            {
                program.Connect();
                Assert.Equal(ServiceModelConstants.StateAvailable, program.Engine.State);
                Assert.True(MessagingProgram.Wait(() => program.StateUpdates.Length > 0));
                UpdateUserState posted = program.StateUpdates[0].Read<UpdateUserState>();
                Assert.Equal(new object[] { "msp1", "sub1", "def", ServiceModelConstants.StateAvailable }, new object[] { posted.Msp, posted.From, posted.UpdateType, posted.State });
                Assert.Equal(new[] { "acme~state" }, posted.Channels);

                GetMessagingApiKeyResponse noBroadcast = program.Key();
                noBroadcast.StateBroadcast = null;
                program.ReceiveKey(noBroadcast);
                Thread.Sleep(300);
                int before = program.StateUpdates.Length;
                program.Aggregator.PublishOnBackgroundThreadAsync(new IdleCheckResult { IsUserActive = false });
                Assert.True(MessagingProgram.Wait(() => program.StateUpdates.Length > before));
                posted = program.StateUpdates.Last().Read<UpdateUserState>();
                Assert.Equal(new object[] { "def", ServiceModelConstants.StateAway, null },
                    new object[] { posted.UpdateType, posted.State, posted.Channels });
                Assert.Equal(ServiceModelConstants.StateAway, program.Engine.State);
            }
        }

        // A dropped stream is offline; state changes while offline are not posted.
        [Fact]
        public void ADroppedStreamIsOfflineAndPostsNothing()
        {
            int streams = 0;
            using (MessagingProgram program = new MessagingProgram())
            {
                program.Status = request => request.Path == "/event-stream" && Interlocked.Increment(ref streams) > 1 ? 503 : 200;
                program.Connect();
                Assert.NotNull(program.Subscriber.WaitFor<ConnectionStateChanged>(m => m.IsConnectedChanged && m.IsConnected));
                program.Server.EndStreams();
                Assert.True(MessagingProgram.Wait(() => !program.Engine.IsConnected()));
                int before = program.StateUpdates.Length;

                Assert.Equal(ServiceModelConstants.StateOffline, program.Engine.StateWithConnection);
                Assert.Equal("Offline", program.Engine.StateInWord());
                program.Aggregator.PublishOnBackgroundThreadAsync(new IdleCheckResult { IsUserActive = true });
                Assert.True(MessagingProgram.Wait(() => program.Engine.State == ServiceModelConstants.StateOffline));
                Assert.NotNull(program.Subscriber.WaitFor<ConnectionStateChanged>(m => m.IsConnectedChanged && !m.IsConnected && m.StateName == "Offline"));
                Assert.Equal(before, program.StateUpdates.Length);
            }
        }
    }
}
