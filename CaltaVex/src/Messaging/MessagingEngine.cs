/*
 * Keeps a desktop client connected to a server-sent-events messaging server and tracks the user's
 * presence as offline, away or available. The constructor subscribes to aggregator events, starts
 * a self-rescheduling 30-second state sync, and starts a 3-second timer that polls connectivity.
 * Start queues StartSseClient on the pool, which wires receivers, cookies, stream URL, credentials
 * and authentication before starting the stream. Presence changes pass through the State setter
 * into OnStateChanged, which publishes a ConnectionStateChanged event and, when connected, posts
 * the state to the server. Chat operations post DTOs through the client's service client, stamping
 * the subscription id and Msp from config, and report results through continuations.
 */
using Caliburn.Micro;
using BrideMex.Messaging;
using CaltaVex.Classes;
using CaltaVex.Common;
using CaltaVex.Models.Messaging;
using CaltaVex.Repository;
using BrideMex.Messaging.ServiceModel;
using BrideMex.Messaging.ServiceModel.Chat;
using ServiceStack;
using ServiceStack.Logging;
using ILog = ServiceStack.Logging.ILog;
using LogManager = ServiceStack.Logging.LogManager;
using System;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using BrideMex.Messaging.ServiceModel.Command;
using ServiceStack.Text;
using BrideMex.Common;

namespace CaltaVex.Messaging
{
    /// <summary>
    /// NetworkAvailable messages start or restart the stream, and IdleCheckResult messages switch
    /// between away and available; both arrive once the constructor has subscribed this instance.
    /// </summary>
    public class MessagingEngine : IHandle<NetworkAvailable>, IHandle<IdleCheckResult>
    {
        /// <summary>
        /// Presence values sent as UpdateUserState.State; CalculateState only yields these three,
        /// but StateForceChanged stores whatever number the server sends.
        /// </summary>
        private const int OfflineState = 0;
        private const int AwayState = 1;
        private const int AvailableState = 2;

        private readonly ICache _cache;
        private readonly ServerConfig _config;
        private readonly IEventAggregator _eventAggregator;
        /// <summary>
        /// Set by Start before queuing StartSseClient and cleared in its continuation whether the
        /// task faulted or not, so Start calls made in between are dropped.
        /// </summary>
        private bool _starting;
        /// <summary>
        /// Backing value for State; StateForceChanged writes here directly to skip the server post
        /// the setter would trigger.
        /// </summary>
        private int _state;
        /// <summary>
        /// Counts 404 responses from the periodic sync and is cleared by any non-null sync result;
        /// ValidateUpdateStateError forces a restart once it exceeds 3.
        /// </summary>
        private int _updateStateError;
        /// <summary>
        /// Last connectivity seen by the polling timer; only a flip publishes an event, and that
        /// event has IsConnectedChanged set.
        /// </summary>
        private bool _connectedFlag;
        /// <summary>
        /// Kept in a field so the timer stays referenced and is not collected while the engine is
        /// alive.
        /// </summary>
        private readonly Timer _connectionTimer;

        /// <summary>
        /// One client instance serves the whole lifetime; restarts stop and reconfigure this same
        /// object, and every method reads it through this field.
        /// </summary>
        private readonly ServerEventsClient _client = new ServerEventsClient("https://chat.example/");

        private static readonly ILog Log = LogManager.GetLogger(typeof(MessagingEngine));

        public MessagingEngine(ServerConfig config, ICache cache, IEventAggregator eventAggregator)
        {
            _config = config;
            _eventAggregator = eventAggregator;
            _cache = cache;
            // Seeded before anything can call CalculateState, so a connect that happens before the
            // first IdleCheckResult still picks away or available correctly.
            IsUserActive = IdleDetection.IsUserActive();

            if (_eventAggregator != null)
                _eventAggregator.SubscribeOnPublishedThread(this);

            // Begins the sync loop; each cycle schedules the next one, so it keeps running after
            // this single call.
            SyncState();

            // First poll after 3 seconds, then every 3 seconds, on a pool thread; ConnectedFlag
            // turns this polling into an event only when the result changes.
            _connectionTimer = new Timer(OnConnectionTimer, null, TimeSpan.FromSeconds(3), TimeSpan.FromSeconds(3));
        }

        private void OnConnectionTimer(object state)
        {
            ConnectedFlag = IsConnected();
        }

        public IServiceClient ServiceClient
        {
            get { return _client.ServiceClient; }
        }

        /// <summary>
        /// Assigning a different value publishes the state and, if connected, posts it to the
        /// server; assigning the current value does nothing.
        /// </summary>
        public int State
        {
            get { return _state; }
            set
            {
                if (_state == value) return;
                _state = value;
                OnStateChanged(true);
            }
        }

        /// <summary>
        /// Write-only; the timer is its only writer.
        /// </summary>
        private bool ConnectedFlag
        {
            set
            {
                if (_connectedFlag == value) return;
                _connectedFlag = value;
                PublishState(true);
            }
        }

        public bool IsUserActive { get; private set; }

        /// <summary>
        /// Hides a stale presence while disconnected; for example, _state 2 with no ConnectionInfo
        /// reports 0.
        /// </summary>
        public int StateWithConnection
        {
            get { return IsConnected() ? State : OfflineState; }
        }

        /// <summary>
        /// Connected and inactive gives AwayState (1), connected and active gives AvailableState
        /// (2); the setter posts only if the value changed.
        /// </summary>
        public Task HandleAsync(IdleCheckResult message, CancellationToken cancellationToken)
        {
            IsUserActive = message.IsUserActive;
            State = CalculateState(IsConnected());
            return Task.CompletedTask;
        }

        /// <summary>
        /// True forces a restart, false is ignored, and an unknown availability starts without
        /// restart, but only when not already connected.
        /// </summary>
        public Task HandleAsync(NetworkAvailable message, CancellationToken cancellationToken)
        {
            if (message.IsAvailable.HasValue)
            {
                if (!message.IsAvailable.Value) return Task.CompletedTask;
                Start(true);
                return Task.CompletedTask;
            }

            if (IsConnected()) return Task.CompletedTask;
            Start(false);
            return Task.CompletedTask;
        }

        /// <summary>
        /// StateForceChanged passes false so a state imposed by the server is published locally
        /// without being posted back.
        /// </summary>
        private void OnStateChanged(bool notifyServer = true)
        {
            PublishState(false);
            if (!notifyServer) return;
            if (!IsConnected()) return;
            UpdateState("def");
        }

        /// <summary>
        /// Only the timer path passes true; State changes publish with false. Publishing is skipped
        /// when no aggregator was supplied.
        /// </summary>
        private void PublishState(bool isConnectedChanged)
        {
            if (_eventAggregator == null) return;

            var e = new ConnectionStateChanged
            {
                IsConnected = IsConnected(),
                StateName = StateInWord(),
                IsConnectedChanged = isConnectedChanged,
            };

            _eventAggregator.PublishOnBackgroundThreadAsync(e);
        }

        /// <summary>
        /// Reflects connectivity only, never away or available.
        /// </summary>
        public string StateInWord()
        {
            return IsConnected() ? "Online" : "Offline";
        }

        /// <summary>
        /// Connection is inferred solely from the client holding ConnectionInfo.
        /// </summary>
        public bool IsConnected()
        {
            var c = _client;
            return c != null && c.ConnectionInfo != null;
        }

        /// <summary>
        /// Returns before any connection attempt; failures surface only in the log, and a cancelled
        /// task is dropped without logging.
        /// </summary>
        public void Start(bool restart = false)
        {
            if (_starting) return;
            _starting = true;
            Task.Factory.StartNew(() => StartSseClient(restart))
                .ContinueWith(t =>
                {
                    _starting = false;
                    if (t.IsCanceled) return;
                    if (!t.IsFaulted && t.Exception == null) return;
                    Log.Handle("Start messaging fail", t.Exception);
                });
        }

        /// <summary>
        /// Returns the client's stop task; the presence state is left unchanged.
        /// </summary>
        public Task Stop()
        {
            return _client != null ? _client.Stop() : TaskAsyncHelper.Empty;
        }

        /// <summary>
        /// Needs a subscription id, which exists only after connecting, so calls made before then
        /// send nothing. Runs from OnConnect and from pulses that report no meta; company id and
        /// the GetParams id are sent as null when unavailable.
        /// </summary>
        private void UpdateMeta()
        {
            var client = _client;
            if (client == null) return;
            if (client.SubscriptionId == null) return;

            var sc = ScreenConnect.GetParams();
            IServiceClient service = client.ServiceClient;
            var payload = new UpdateMeta
            {
                From = client.SubscriptionId,
                Device = Environment.MachineName,
                Version = AssemblyVersion.BuildString,
                CompanyId = _config.UserConfig == null ? (int?)null : _config.UserConfig.CompanyId,
                ScreenConnect = sc == null ? null : sc.Uuid,
            };

            service
                .PostAsync(payload)
                .Success(res =>
                {
                    if (!Log.IsDebugEnabled || res == null) return;
                    Log.DebugFormat("Meta updated to server with duration of: {0}", res.Duration);
                }, executeSynchronously: false, options: TaskContinuationOptions.OnlyOnRanToCompletion)
                .Error(ex => Log.ErrorByTask("Update meta fail.", ex), executeSynchronously: false, options: TaskContinuationOptions.OnlyOnFaulted);
        }

        /// <summary>
        /// Runs on a pool thread started by Start, which sets _starting before queuing it; the flag
        /// stays true until the continuation there clears it, so overlapping Start calls return
        /// early.
        /// </summary>
        private void StartSseClient(bool restart)
        {
            var config = _config.Messaging;
            // With invalid config no connection is attempted and State stays as it was.
            if (!config.IsValid()) return;

            var client = _client;
            // Already connected: unless config demands a reconnect or the caller forced a restart,
            // the existing stream is kept and only presence is refreshed.
            if (client.ConnectionInfo != null)
            {
                if (!config.RequireReconnect && !restart)
                {
                    State = CalculateState(true);
                    return;
                }

                // The running stream is stopped so the same client can be reconfigured below.
                client.Stop();
            }

            // Marks offline for the duration of the reconnect; OnConnect later raises it again.
            State = OfflineState;

            // Receivers
            SetReceivers(client);

            // Share cookie container just for new client
            SetCookieContainer(client.ServiceClient as ServiceClientBase, _cache.Cookies);

            // Settings
            SetConnectionSetting(client, config.ConnectionUrl, config.Channels);

            // Credentials
            SetClientBase(client.ServiceClient as ServiceClientBase, config.ConnectionUrl, config.UserAuthId, config.ApiKey);

            // Authenticates synchronously with the same user id and API key that SetClientBase
            // set, before the stream starts.
            client.Authenticate(new Authenticate
            {
                provider = "credentials",
                UserName = config.UserAuthId,
                Password = config.ApiKey,
                RememberMe = true
            });

            // Callbacks are assigned on every start, so the handlers always point at this
            // instance.
            client.OnConnect = OnConnect;
            client.OnException = OnException;

            // Cleared before starting, so a later non-restart Start while connected takes the
            // early-return path above.
            config.RequireReconnect = false;
            config.ApiKeyChanged = false;

            client.Start();
        }

        /// <summary>
        /// Non-web errors and non-401 web errors are only logged. On a 401 with invalid config a
        /// new API key is requested; with valid config the client re-authenticates, and a failed
        /// re-authentication also falls back to requesting a key.
        /// </summary>
        private void OnException(Exception ex)
        {
            var webEx = ex as WebServiceException;
            if (webEx == null)
            {
                Log.Error("SSE exception", ex);
                return;
            }

            if (!HttpUtils.IsUnauthorized(webEx))
            {
                Log.Error("SSE WebException", webEx);
                return;
            }

            var config = _config.Messaging;
            if (!config.IsValid())
            {
                Log.Error("SSE encounter unauthorized exception and api key is invalid", webEx);
                ReAuthenticate();
            }
            else
            {
                var client = _client;
                if (client == null) return;

                client.AuthenticateAsync(new Authenticate
                {
                    provider = "credentials",
                    UserName = config.UserAuthId,
                    Password = config.ApiKey,
                    RememberMe = true
                }).Error(authEx =>
                {
                    Log.Error("Authenticate with messaging server fail", authEx);
                    ReAuthenticate();
                }, executeSynchronously: false,
                options: TaskContinuationOptions.OnlyOnFaulted);
            }
        }

        /// <summary>
        /// Resolves ServerConfig from the container because the method is static; the returned task
        /// is not awaited, so the key refresh finishes in the background.
        /// </summary>
        private static void ReAuthenticate()
        {
            var serverConfig = IoC.Get<ServerConfig>();
            serverConfig.RetrieveApiKeyAsync();
        }

        /// <summary>
        /// Events named chat and notify go to receiver classes, while onDdPulse events go to
        /// OnDdPulse.
        /// </summary>
        private void SetReceivers(ServerEventsClient client)
        {
            client.RegisterNamedReceiver<ChatReceiver>("chat");
            client.RegisterNamedReceiver<NotifyReceiver>("notify");
            client.Handlers["onDdPulse"] = OnDdPulse;
        }

        /// <summary>
        /// A pulse that parses and reports HasMeta false makes the client resend its metadata;
        /// empty or unparsable pulses are ignored.
        /// </summary>
        private void OnDdPulse(ServerEventsClient source, ServerEventMessage args)
        {
            var dd = ToDdPulse(args.Json);
            if (dd == null) return;
            if (dd.HasMeta) return;

            UpdateMeta();
        }

        /// <summary>
        /// Returns null for empty JSON or a parse failure, logging the raw text in the failure
        /// case.
        /// </summary>
        private static DdPulse ToDdPulse(string json)
        {
            if (string.IsNullOrEmpty(json)) return null;

            try
            {
                return json.FromJson<DdPulse>();
            }
            catch (Exception ex)
            {
                Log.Error("Parse DdPulse fail. Json: " + json, ex);
                return null;
            }
        }

        /// <summary>
        /// Points the client at the cached container so cookies set during authentication land
        /// there, where LogCookie later reads them; a null cache container leaves the client's own
        /// in place.
        /// </summary>
        private static void SetCookieContainer(ServiceClientBase client, CookieContainer cookies)
        {
            if (cookies == null) return;
            if (ReferenceEquals(client.CookieContainer, cookies))
                return;
            client.CookieContainer = cookies;
        }

        /// <summary>
        /// For channels a and b, the stream URI becomes the connection URL plus event-stream with a
        /// channel query parameter holding a,b; with no channels the bare path is used.
        /// </summary>
        private static void SetConnectionSetting(ServerEventsClient client, string connectionUrl, string[] channels)
        {
            if (client == null) return;
            
            client.EventStreamUri = connectionUrl.CombineWith("event-stream");
            client.Channels = channels;

            if (channels.IsEmpty()) return;
            client.EventStreamUri =
                client.EventStreamUri.AddQueryParam("channel", string.Join(",", channels));
        }

        /// <summary>
        /// Sets base URI, credentials and a DdVersion header built from the app assembly's version.
        /// </summary>
        private static void SetClientBase(ServiceClientBase clientBase, string connectionUrl, string username, string password)
        {
            if (clientBase == null) return;

            clientBase.SetBaseUri(connectionUrl);
            clientBase.SetCredentials(username, password);

            // Custom headers
            clientBase.Headers["DdVersion"] = RequestAssist.GetClientVersion(typeof(AppBootstrapper).Assembly);
        }

        /// <summary>
        /// The setter returns early when State is unchanged, so OnStateChanged is called again
        /// explicitly to make sure the server receives the state after every connect.
        /// </summary>
        private void OnConnect(ServerEventConnect connect)
        {
            State = CalculateState(IsConnected());
            UpdateMeta();
            OnStateChanged();
            if (connect == null) return;
            Log.Info($"[Messaging] OnConnect, Id: {connect.Id}, Heartbeat Interval: {connect.HeartbeatIntervalMs}, Idle Interval: {connect.IdleTimeoutMs}");
        }

        /// <summary>
        /// A null response, which UpdateStateAsync also produces when its preconditions fail, only
        /// logs a warning; details and cookies are logged only at debug level.
        /// </summary>
        private void OnUpdateStateSuccess(UpdateUserStateResponse res)
        {
            if (res == null)
                Log.WarnFormat("Update state success with response equal to null, SubscriptionId: {0}, isConnected: {1}",
                    _client == null ? null : _client.SubscriptionId,
                    IsConnected());
            else
            {
                if (!Log.IsDebugEnabled)
                    return;

                Log.DebugFormat("Update state success. Duration: {0}, State: {1}",
                    res.Duration,
                    res.State);
                LogCookie("stateUpdate");
            }
        }

        /// <summary>
        /// Lists the cached cookies that apply to the messaging connection URL.
        /// </summary>
        private void LogCookie(string stage)
        {
            var cc = _cache.Cookies;
            var cookies = cc.GetCookies(_config.Messaging.ConnectionUrl.ToUri());
            foreach (Cookie cookie in cookies)
            {
                Log.DebugFormat("Cookie for {0} is: {1}", stage, cookie);
            }
        }

        private void ClearUpdateStateError()
        {
            _updateStateError = 0;
        }

        private void IncrementUpdateStateError()
        {
            _updateStateError++;
        }

        /// <summary>
        /// Up to three 404s are tolerated; the fourth since the last success resets the counter and
        /// forces a restarted stream.
        /// </summary>
        private void ValidateUpdateStateError()
        {
            if (_updateStateError <= 3)
                return;

            ClearUpdateStateError();
            Start(true);
        }

        /// <summary>
        /// Each cycle waits 30 seconds and then posts state synchronously on the continuation
        /// thread. In finally it checks the error count and schedules the next cycle, so cycles
        /// never overlap and the loop survives any failure.
        /// </summary>
        private void SyncState()
        {
            try
            {
                Log.Info("[SyncState] start");

                // Per 30 seconds
                Task delay = TaskAsyncHelper.Delay(TimeSpan.FromSeconds(30));
                delay.ContinueWith(t =>
                {
                    try
                    {
                        UpdateUserStateResponse res = SyncState("sync");
                        if (res != null)
                        {
                            ClearUpdateStateError();
                        }
                    }
                    catch (WebServiceException wex)
                    {
                        // A 401 triggers a key refresh and is not logged as an error; a 404 is
                        // counted toward a restart; other web errors are logged.
                        if (HttpUtils.IsUnauthorized(wex))
                        {
                            ReAuthenticate();
                        }

                        if (HttpUtils.IsNotFound(wex))
                        {
                            IncrementUpdateStateError();
                        }
                        else if (!HttpUtils.IsUnauthorized(wex))
                        {
                            Log.Error("[SyncState] request fail", wex);
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Error("[SyncState] request fail", ex);
                    }
                    finally
                    {
                        ValidateUpdateStateError();
                        SyncState();
                    }
                })
                .Error(ex =>
                    {
                        Log.Error("[SyncState] error from ContinueWith", ex);
                    },
                    executeSynchronously: false,
                    options: TaskContinuationOptions.OnlyOnFaulted);
            }
            catch (Exception ex)
            {
                Log.Error("[SyncState] timer fail", ex);
                Log.Warn("[SyncState] sync end");
            }
        }

        /// <summary>
        /// Synchronous twin of UpdateStateAsync used by the sync loop; it returns null when config
        /// is invalid, Msp or subscription id is missing, or no client exists.
        /// </summary>
        private UpdateUserStateResponse SyncState(string updateType)
        {
            var client = _client;
            if (!_config.Messaging.IsValid() || client == null) return null;

            var msp = _config.Messaging == null ? null : _config.Messaging.Msp;
            var subId = client.SubscriptionId;
            if (string.IsNullOrEmpty(msp) || string.IsNullOrEmpty(subId)) return null;

            var broadcast = _config.Messaging.StateBroadcast;
            // A broadcast channel is sent only when StateBroadcast is set; otherwise Channels is
            // null.
            string[] channels = string.IsNullOrEmpty(broadcast) ? null : new[] {broadcast};

            return client.ServiceClient.Post(new UpdateUserState
            {
                Msp = msp,
                From = subId,
                UpdateType = updateType,
                State = State,
                Channels = channels
            });
        }

        /// <summary>
        /// Fire-and-forget: success goes to OnUpdateStateSuccess, and Catch logs any failure.
        /// </summary>
        public void UpdateState(string updateType)
        {
            UpdateStateAsync(updateType)
                .Success(OnUpdateStateSuccess, executeSynchronously: false, options: TaskContinuationOptions.OnlyOnRanToCompletion)
                .Catch(aex => Log.Handle("UpdateState fail", aex));
        }

        /// <summary>
        /// Same preconditions as the synchronous SyncState, but it returns a completed null result
        /// instead of posting.
        /// </summary>
        private Task<UpdateUserStateResponse> UpdateStateAsync(string updateType)
        {
            var client = _client;
            if (!_config.Messaging.IsValid() || client == null) return TaskAsyncHelper.FromResult<UpdateUserStateResponse>(null);

            var msp = _config.Messaging == null ? null : _config.Messaging.Msp;
            var subId = client.SubscriptionId;
            if (string.IsNullOrEmpty(msp) || string.IsNullOrEmpty(subId)) return TaskAsyncHelper.FromResult<UpdateUserStateResponse>(null);

            var broadcast = _config.Messaging.StateBroadcast;
            string[] channels = string.IsNullOrEmpty(broadcast) ? null : new[] { broadcast };

            return client.ServiceClient.PostAsync(new UpdateUserState
            {
                Msp = msp,
                From = subId,
                UpdateType = updateType,
                State = State,
                Channels = channels
            });
        }

        /// <summary>
        /// Connected users are available or away depending on idle detection; any disconnected
        /// state is offline.
        /// </summary>
        private int CalculateState(bool isConnected)
        {
            if (!isConnected)
                return OfflineState;

            return IsUserActive
                ? AvailableState
                : AwayState;
        }

        /// <summary>
        /// Stores the server-imposed value without the setter, so OnStateChanged(false) publishes
        /// it locally and does not echo it back.
        /// </summary>
        public void StateForceChanged(ForceChangeState dto)
        {
            if (State == dto.NewState) return;
            _state = dto.NewState;
            OnStateChanged(false);
        }

        /// <summary>
        /// Requires a room id, a connection and valid config; it fills From and Msp on the caller's
        /// own request object before posting.
        /// </summary>
        public void SendUserTypingInRoom(UserTypingInRoom req)
        {
            if (string.IsNullOrEmpty(req.RoomId))
            {
                Log.Warn("Perform typing event to messaging when roomId is not present.");
                return;
            }

            if (!IsConnected())
            {
                Log.Info("Typing event cannot be send because its not connect");
                return;
            }

            if (!_config.Messaging.IsValid())
            {
                Log.Info("Typing event cannot be send because messaging config is not valid.");
                return;
            }

            var client = _client;
            if (client == null) return;

            req.From = client.SubscriptionId;
            req.Msp = _config.Messaging.Msp;
            client.ServiceClient.PostAsync(req)
                   .Success(OnGeneralResponseSuccess, executeSynchronously: false, options: TaskContinuationOptions.OnlyOnRanToCompletion)
                   .Error(OnGeneralResponseError, executeSynchronously: false, options: TaskContinuationOptions.OnlyOnFaulted);
        }

        private static void OnGeneralResponseError(Exception ex)
        {
            Log.Error("Messaging (general) request fail", ex);
        }

        /// <summary>
        /// The typed success continuation discards the response; only failures are logged.
        /// </summary>
        private static void OnGeneralResponseSuccess(object obj)
        {
        }

        /// <summary>
        /// Disconnection is reported through the error callback. The request goes to an absolute
        /// URL built from the service URL, not the messaging base URI, and callbacks run on
        /// continuation threads.
        /// </summary>
        public void JoinTicketRoom(ClientJoinTicketChat joinChat, Action<ClientJoinTicketChatResponse> success, Action<string> error)
        {
            if (!IsConnected())
            {
                error("Chat is not connect at moment, please check your connection and try again.");
                return;
            }

            var client = _client;
            if (client == null) return;

            joinChat.From = client.SubscriptionId;
            var url = NetEx.ToUriWithPath(Config.GetServiceUrl(), "/api/Messaging/ClientJoinTicketChat").ToString();
            client.ServiceClient.PostAsync<ClientJoinTicketChatResponse>(url, joinChat)
                   .Success(success, executeSynchronously: false, options: TaskContinuationOptions.OnlyOnRanToCompletion)
                   .Error(ex => JoinRoomError(ex, error), executeSynchronously: false, options: TaskContinuationOptions.OnlyOnFaulted);
        }

        /// <summary>
        /// Non-web errors and 5xx responses get a generic message. Otherwise the server's
        /// FailMessage is shown when it is non-blank, and a connection hint is shown when it is
        /// not.
        /// </summary>
        private static void JoinRoomError(Exception ex, Action<string> error)
        {
            Log.ErrorByTask("Join chat room error", ex);
            var webEx = ex as WebServiceException;
            if (webEx == null || HttpUtils.IsAny500(webEx))
            {
                error("Join chat room fail, please try again later.");
                return;
            }

            var res = webEx.ResponseDto as ClientJoinTicketChatResponse;
            if (res != null && !string.IsNullOrWhiteSpace(res.FailMessage))
                error(res.FailMessage);
            else
                error("You are not connected to chat or current chat session is not available, please try again later.");
        }

        /// <summary>
        /// True means only that the request was sent; the outcome arrives later through
        /// OnSendMsgSuccess or OnSendMsgFail.
        /// </summary>
        public bool SendMsgToRoomAsync(UserSendMsgToRoom send)
        {
            if (string.IsNullOrEmpty(send.RoomId))
            {
                Log.Warn("Perform typing event to messaging when roomId is not present.");
                return false;
            }

            if (!IsConnected())
            {
                Log.Info("Message cannot be send because its not connect");
                return false;
            }

            if (!_config.Messaging.IsValid())
            {
                Log.Info("Message cannot be send because messaging config is not valid.");
                return false;
            }

            var client = _client;
            if (client == null) return false;

            send.From = client.SubscriptionId;
            send.Msp = _config.Messaging.Msp;
            client.ServiceClient.PostAsync(send)
                   .Success(OnSendMsgSuccess, executeSynchronously: false, options: TaskContinuationOptions.OnlyOnRanToCompletion)
                   .Error(OnSendMsgFail, executeSynchronously: false, options: TaskContinuationOptions.OnlyOnFaulted);
            return true;
        }

        /// <summary>
        /// A failed send can still carry a response DTO; a Badges message inside it is forwarded to
        /// the UI just as on success.
        /// </summary>
        private void OnSendMsgFail(Exception ex)
        {
            Log.Error("Send room message fail", ex);
            var webEx = ex as WebServiceException;
            if (webEx == null) return;

            var res = webEx.ResponseDto as UserSendMsgToRoomResponse;
            if (res == null) return;
            if (res.Message == null) return;
            if (res.Message.MsgType != ChatMessageType.Badges) return;

            _eventAggregator.PublishOnUIThreadAsync(res.Message);
        }

        /// <summary>
        /// Only Badges messages are published to the UI; other message types are ignored here.
        /// </summary>
        private void OnSendMsgSuccess(UserSendMsgToRoomResponse res)
        {
            if (res == null)
            {
                Log.Error("Send message return empty response");
                return;
            }
            if (res.Message == null) return;
            if (res.Message.MsgType != ChatMessageType.Badges) return;
            _eventAggregator.PublishOnUIThreadAsync(res.Message);
        }

        /// <summary>
        /// Needs only a room id and valid config; the DELETE carries no subscription id, and the
        /// outcome is logged.
        /// </summary>
        public void LeaveRoom(string roomId)
        {
            if (string.IsNullOrEmpty(roomId))
                return;
            
            var config = _config.Messaging;
            if (!config.IsValid())
            {
                Log.Info("Cannot leave room because messaging config is not valid.");
                return;
            }

            var payload = new UserLeaveChatRoom {Msp = config.Msp, RoomId = roomId};
            var client = _client;
            if (client == null) return;
            client.ServiceClient.DeleteAsync(payload)
                  .Success(res => Log.Info("Left room " + roomId), executeSynchronously: false, options: TaskContinuationOptions.OnlyOnRanToCompletion)
                  .Error(ex => Log.ErrorByTask("Leave room fail, Room: " + roomId, ex), executeSynchronously: false, options: TaskContinuationOptions.OnlyOnFaulted);
        }

        /// <summary>
        /// Removes this client's own subscription from the room's invite list; every precondition
        /// failure returns silently.
        /// </summary>
        public void LeaveInvite(string roomId)
        {
            if (!IsConnected()) return;
            if (!_config.Messaging.IsValid()) return;
            var client = _client;
            if (client == null) return;

            var payload = new RemoveUserFromChatRoomInvite
            {
                InviteSubId = client.SubscriptionId,
                Msp = _config.Messaging.Msp,
                RoomId = roomId
            };

            client.ServiceClient.DeleteAsync(payload)
                      .Error(ex => Log.ErrorByTask("Leave room invite fail, Room:" + roomId, ex), executeSynchronously: false, options: TaskContinuationOptions.OnlyOnFaulted);
        }

        /// <summary>
        /// Reaches the service client through the ServiceClient property; an empty room id or
        /// invalid config skips the request.
        /// </summary>
        public void LeaveQueue(string roomId)
        {
            if (string.IsNullOrEmpty(roomId))
                return;

            var client = ServiceClient;
            if (client == null) return;

            if (!_config.Messaging.IsValid()) return;

            var payload = new LeaveChatRoomQueue { Msp = _config.Messaging.Msp, RoomId = roomId };

            client.DeleteAsync(payload)
                      .Error(ex => Log.ErrorByTask("Leave chatroom from queue fail. Room: " + roomId, ex), executeSynchronously: false, options: TaskContinuationOptions.OnlyOnFaulted);
        }
    }
}
