// Stand-in for ServiceStack (not served here): the server-events client. It reads the server's text/event-stream
// over HTTP (through its service client, so with the same cookies, headers and credentials), dispatches each
// "[channel@]op.target json" message to cmd handlers or to the named receiver's method, keeps the connection info
// from cmd.onConnect, posts heartbeats, reopens the stream after it fails or ends, and stops.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ServiceStack.Logging;
using ServiceStack.Text;

namespace ServiceStack
{
    public delegate void ServerEventCallback(ServerEventsClient source, ServerEventMessage args);

    /// <summary>
    /// A named receiver: its public one-parameter methods are called for the messages addressed to it.
    /// </summary>
    public interface IReceiver
    {
    }

    public abstract class ServerEventReceiver : IReceiver
    {
    }

    public class ServerEventMessage
    {
        public long EventId { get; set; }

        /// <summary>The event's whole data: "[channel@]selector json".</summary>
        public string Data { get; set; }

        public string Channel { get; set; }

        public string Selector { get; set; }

        public string Json { get; set; }

        /// <summary>The part of the selector before the dot: "cmd" or a receiver name.</summary>
        public string Op { get; set; }

        /// <summary>The part of the selector after the dot: the command or the receiver's method.</summary>
        public string Target { get; set; }
    }

    public class ServerEventConnect : ServerEventMessage
    {
        /// <summary>The subscription id.</summary>
        public string Id { get; set; }

        public string UnRegisterUrl { get; set; }

        public string HeartbeatUrl { get; set; }

        public long HeartbeatIntervalMs { get; set; }

        public long IdleTimeoutMs { get; set; }
    }

    public class ServerEventsClient
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(ServerEventsClient));

        private readonly Dictionary<string, Func<IReceiver>> _receivers = new Dictionary<string, Func<IReceiver>>();

        // The running connection; replaced by Start, cleared by Stop.
        private CancellationTokenSource _connection;

        // The wait before reopening a failed or ended stream doubles from the first to the longest.
        private static readonly TimeSpan FirstRetryDelay = TimeSpan.FromSeconds(1);
        private static readonly TimeSpan LongestRetryDelay = TimeSpan.FromSeconds(30);

        public ServerEventsClient(string baseUri, params string[] channels)
        {
            Channels = channels;
            EventStreamUri = baseUri.CombineWith("event-stream");
            if (channels != null && channels.Length > 0)
                EventStreamUri = EventStreamUri.AddQueryParam("channel", string.Join(",", channels));
            ServiceClient = new JsonServiceClient(baseUri);
            Handlers = new Dictionary<string, ServerEventCallback>();
        }

        /// <summary>Sends the stream request, heartbeats and the other calls; JsonServiceClient on the base URI by default.</summary>
        public IServiceClient ServiceClient { get; set; }

        public string EventStreamUri { get; set; }

        public string[] Channels { get; set; }

        /// <summary>Callbacks for cmd.X messages, by X.</summary>
        public Dictionary<string, ServerEventCallback> Handlers { get; private set; }

        public Action<ServerEventConnect> OnConnect { get; set; }

        public Action<Exception> OnException { get; set; }

        /// <summary>Set by cmd.onConnect; null while no stream is connected.</summary>
        public ServerEventConnect ConnectionInfo { get; private set; }

        /// <summary>The id of the latest subscription.</summary>
        public string SubscriptionId { get; private set; }

        public AuthenticateResponse Authenticate(Authenticate request)
        {
            return ServiceClient.Post(request);
        }

        public Task<AuthenticateResponse> AuthenticateAsync(Authenticate request)
        {
            return ServiceClient.PostAsync(request);
        }

        /// <summary>
        /// Messages "name.Method json" go to a new TReceiver's public method Method, with the JSON read as its
        /// parameter type.
        /// </summary>
        public ServerEventsClient RegisterNamedReceiver<TReceiver>(string receiverName) where TReceiver : IReceiver, new()
        {
            _receivers[receiverName] = () => new TReceiver();
            return this;
        }

        /// <summary>
        /// Opens the event stream and reads it on a background task, reopening it whenever it fails or ends until
        /// Stop; a connection already running is dropped.
        /// </summary>
        public ServerEventsClient Start()
        {
            CancellationTokenSource connection = new CancellationTokenSource();
            CancellationTokenSource previous = Interlocked.Exchange(ref _connection, connection);
            if (previous != null)
                previous.Cancel();

            Task.Run(() => RunAsync(connection));
            return this;
        }

        /// <summary>
        /// Closes the stream, forgets the connection and unregisters the subscription when the server gave its URL.
        /// </summary>
        public Task Stop()
        {
            CancellationTokenSource connection = Interlocked.Exchange(ref _connection, null);
            if (connection != null)
                connection.Cancel();

            ServerEventConnect info = ConnectionInfo;
            ConnectionInfo = null;
            if (info == null || string.IsNullOrEmpty(info.UnRegisterUrl))
                return Task.CompletedTask;

            return ServiceClient.PostAsync<string>(info.UnRegisterUrl, null)
                .ContinueWith(t =>
                {
                    if (t.IsFaulted)
                        Log.Warn("Unregister of the event stream failed", t.Exception.GetBaseException());
                });
        }

        private bool IsCurrent(CancellationTokenSource connection)
        {
            return ReferenceEquals(Volatile.Read(ref _connection), connection);
        }

        /// <summary>
        /// Reads the stream and, while this connection is neither stopped nor replaced, reopens it after a delay
        /// that grows with each failed attempt and starts again from the first once a stream has connected.
        /// </summary>
        private async Task RunAsync(CancellationTokenSource connection)
        {
            TimeSpan delay = FirstRetryDelay;
            while (true)
            {
                bool connected = await ReadStreamAsync(connection).ConfigureAwait(false);
                if (connection.IsCancellationRequested)
                    return;

                if (connected)
                    delay = FirstRetryDelay;
                Log.Info("Event stream ended; reconnecting in " + delay.TotalSeconds + " s");
                try
                {
                    await Task.Delay(delay, connection.Token).ConfigureAwait(false);
                }
                catch (OperationCanceledException)
                {
                    return;
                }

                delay = TimeSpan.FromTicks(Math.Min(delay.Ticks * 2, LongestRetryDelay.Ticks));
            }
        }

        /// <summary>
        /// Reads one opening of the stream to its end; true when it connected (cmd.onConnect).
        /// </summary>
        private async Task<bool> ReadStreamAsync(CancellationTokenSource connection)
        {
            // This opening's own token also ends its heartbeats when the stream ends.
            CancellationTokenSource opening = CancellationTokenSource.CreateLinkedTokenSource(connection.Token);
            CancellationToken token = opening.Token;
            bool connected = false;
            try
            {
                ServiceClientBase client = (ServiceClientBase)ServiceClient;
                using (HttpRequestMessage request = client.CreateRequest(HttpMethod.Get, EventStreamUri, null, "text/event-stream"))
                using (HttpResponseMessage response = await client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, token).ConfigureAwait(false))
                {
                    if (!response.IsSuccessStatusCode)
                    {
                        string body = await response.Content.ReadAsStringAsync(token).ConfigureAwait(false);
                        throw client.ToException(response, body, null);
                    }

                    using (Stream stream = await response.Content.ReadAsStreamAsync(token).ConfigureAwait(false))
                    using (StreamReader reader = new StreamReader(stream, Encoding.UTF8))
                    {
                        long eventId = 0;
                        StringBuilder data = null;
                        string line;
                        while ((line = await reader.ReadLineAsync(token).ConfigureAwait(false)) != null)
                        {
                            // A blank line ends an event.
                            if (line.Length == 0)
                            {
                                if (data != null)
                                    Process(eventId, data.ToString(), connection, opening);
                                data = null;
                                continue;
                            }

                            // A line starting with a colon is a comment.
                            if (line[0] == ':')
                                continue;

                            int colon = line.IndexOf(':');
                            string field = colon < 0 ? line : line.Substring(0, colon);
                            string value = colon < 0 ? string.Empty : line.Substring(colon + 1);
                            if (value.StartsWith(" ", StringComparison.Ordinal))
                                value = value.Substring(1);

                            if (field == "data")
                            {
                                if (data == null)
                                    data = new StringBuilder(value);
                                else
                                    data.Append('\n').Append(value);
                            }
                            else if (field == "id")
                            {
                                long.TryParse(value, out eventId);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (!token.IsCancellationRequested)
                    RaiseException(ex);
            }
            finally
            {
                // The stream has ended: unless a newer connection has taken over, there is none any more.
                opening.Cancel();
                opening.Dispose();
                if (IsCurrent(connection))
                {
                    connected = ConnectionInfo != null;
                    ConnectionInfo = null;
                }
            }

            return connected;
        }

        private void Process(long eventId, string data, CancellationTokenSource connection, CancellationTokenSource opening)
        {
            ServerEventMessage message = Parse(eventId, data);
            try
            {
                if (message.Op == "cmd")
                {
                    if (message.Target == "onConnect")
                    {
                        Connected(message, connection, opening);
                        return;
                    }

                    ServerEventCallback handler;
                    if (Handlers.TryGetValue(message.Target, out handler))
                        handler(this, message);
                    return;
                }

                Func<IReceiver> createReceiver;
                if (message.Op != null && _receivers.TryGetValue(message.Op, out createReceiver))
                    Receive(createReceiver(), message);
            }
            catch (Exception ex)
            {
                Log.Error("Handling server event '" + message.Selector + "' failed", ex);
            }
        }

        private static ServerEventMessage Parse(long eventId, string data)
        {
            int space = data.IndexOf(' ');
            string selector = space < 0 ? data : data.Substring(0, space);
            string json = space < 0 ? null : data.Substring(space + 1);

            string channel = null;
            int at = selector.IndexOf('@');
            if (at >= 0)
            {
                channel = selector.Substring(0, at);
                selector = selector.Substring(at + 1);
            }

            int dot = selector.IndexOf('.');
            return new ServerEventMessage
            {
                EventId = eventId,
                Data = data,
                Channel = channel,
                Selector = selector,
                Json = json,
                Op = dot < 0 ? null : selector.Substring(0, dot),
                Target = dot < 0 ? selector : selector.Substring(dot + 1),
            };
        }

        private void Connected(ServerEventMessage message, CancellationTokenSource connection, CancellationTokenSource opening)
        {
            ServerEventConnect info = string.IsNullOrEmpty(message.Json)
                ? new ServerEventConnect()
                : JsonSerializer.DeserializeFromString<ServerEventConnect>(message.Json);
            info.EventId = message.EventId;
            info.Data = message.Data;
            info.Channel = message.Channel;
            info.Selector = message.Selector;
            info.Json = message.Json;
            info.Op = message.Op;
            info.Target = message.Target;

            if (!IsCurrent(connection))
                return;

            SubscriptionId = info.Id;
            ConnectionInfo = info;

            if (!string.IsNullOrEmpty(info.HeartbeatUrl) && info.HeartbeatIntervalMs > 0)
                Task.Run(() => HeartbeatAsync(info, opening));

            Action<ServerEventConnect> onConnect = OnConnect;
            if (onConnect != null)
                onConnect(info);
        }

        private void Receive(IReceiver receiver, ServerEventMessage message)
        {
            MethodInfo method = receiver.GetType()
                .GetMethods(BindingFlags.Public | BindingFlags.Instance)
                .FirstOrDefault(m => m.Name == message.Target && m.GetParameters().Length == 1);
            if (method == null)
            {
                Log.Warn("No receiver method for server event '" + message.Selector + "'");
                return;
            }

            Type parameterType = method.GetParameters()[0].ParameterType;
            object argument = string.IsNullOrEmpty(message.Json)
                ? null
                : JsonSerializer.DeserializeFromString(message.Json, parameterType);
            method.Invoke(receiver, new[] { argument });
        }

        /// <summary>
        /// A failed heartbeat ends this opening of the stream, so the connection is opened again.
        /// </summary>
        private async Task HeartbeatAsync(ServerEventConnect info, CancellationTokenSource opening)
        {
            CancellationToken token = opening.Token;
            try
            {
                while (true)
                {
                    await Task.Delay(TimeSpan.FromMilliseconds(info.HeartbeatIntervalMs), token).ConfigureAwait(false);
                    await ServiceClient.PostAsync<string>(info.HeartbeatUrl, null).ConfigureAwait(false);
                }
            }
            catch (Exception ex)
            {
                if (token.IsCancellationRequested) return;
                RaiseException(ex);
                try
                {
                    opening.Cancel();
                }
                catch (ObjectDisposedException)
                {
                    // The stream ended meanwhile.
                }
            }
        }

        private void RaiseException(Exception ex)
        {
            Action<Exception> onException = OnException;
            if (onException != null)
                onException(ex);
            else
                Log.Error("Server events failure", ex);
        }
    }
}
