using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ServiceStack.Text;

namespace CaltaVex.Tests
{
    /// <summary>One request the test server received.</summary>
    public class TestRequest
    {
        public string Method { get; set; }
        public string Path { get; set; }
        public string Query { get; set; }
        public string Body { get; set; }
        public NameValueCollection Headers { get; set; }

        public T Read<T>()
        {
            return JsonSerializer.DeserializeFromString<T>(Body);
        }
    }

    /// <summary>
    /// An HTTP server on 127.0.0.1 and a free port. Every request is recorded, then answered by Respond (by default
    /// 200 with "{}"). Stream answers with an open text/event-stream that writes each event given to Push.
    /// </summary>
    public sealed class TestServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly List<TestRequest> _requests = new List<TestRequest>();
        private readonly BlockingCollection<string> _events = new BlockingCollection<string>();
        private CancellationTokenSource _streams = new CancellationTokenSource();

        public TestServer(Action<TestRequest, HttpListenerResponse> respond = null)
        {
            Respond = respond ?? ((request, response) => Reply(response, 200, "{}"));
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Url = "http://127.0.0.1:" + port + "/";
            _listener.Prefixes.Add(Url);
            _listener.Start();
            Task.Run(Listen);
        }

        public string Url { get; private set; }

        public Action<TestRequest, HttpListenerResponse> Respond { get; set; }

        public TestRequest[] Requests
        {
            get { lock (_requests) return _requests.ToArray(); }
        }

        /// <summary>The first recorded request that matches, waiting up to the timeout; null if none came.</summary>
        public TestRequest WaitFor(Func<TestRequest, bool> match, int timeoutMs = 5000)
        {
            DateTime end = DateTime.UtcNow.AddMilliseconds(timeoutMs);
            do
            {
                TestRequest found = Requests.FirstOrDefault(match);
                if (found != null) return found;
                Thread.Sleep(20);
            } while (DateTime.UtcNow < end);
            return null;
        }

        public static void Reply(HttpListenerResponse response, int status, string json)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(json ?? string.Empty);
            response.StatusCode = status;
            response.ContentType = "application/json";
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
            response.Close();
        }

        /// <summary>A server event's data as a ServiceStack server writes it: "selector json".</summary>
        public static string Event(string selector, object dto)
        {
            return selector + " " + JsonSerializer.SerializeToString(dto, dto.GetType());
        }

        /// <summary>Queues events; the open stream (or the next one) writes them in order.</summary>
        public void Push(params string[] events)
        {
            foreach (string data in events) _events.Add(data);
        }

        /// <summary>
        /// Answers with an event stream that stays open until EndStreams, Dispose or the next stream (a client
        /// keeps one stream at a time).
        /// </summary>
        public void Stream(HttpListenerResponse response)
        {
            CancellationTokenSource streams = new CancellationTokenSource();
            Interlocked.Exchange(ref _streams, streams).Cancel();
            CancellationToken token = streams.Token;
            response.ContentType = "text/event-stream";
            response.SendChunked = true;
            try
            {
                response.OutputStream.Flush();
                foreach (string data in _events.GetConsumingEnumerable(token))
                {
                    byte[] bytes = Encoding.UTF8.GetBytes("data: " + data + "\n\n");
                    response.OutputStream.Write(bytes, 0, bytes.Length);
                    response.OutputStream.Flush();
                }
            }
            catch (OperationCanceledException) { }
            catch (HttpListenerException) { }
            catch (IOException) { }
            finally
            {
                try { response.Close(); } catch (Exception) { }
            }
        }

        /// <summary>Closes the open event streams.</summary>
        public void EndStreams()
        {
            Interlocked.Exchange(ref _streams, new CancellationTokenSource()).Cancel();
        }

        private async Task Listen()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try { context = await _listener.GetContextAsync().ConfigureAwait(false); }
                catch (Exception) { return; }
                _ = Task.Run(() => Handle(context));
            }
        }

        private void Handle(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            string body;
            using (StreamReader reader = new StreamReader(request.InputStream, Encoding.UTF8)) body = reader.ReadToEnd();
            TestRequest recorded = new TestRequest
            {
                Method = request.HttpMethod,
                Path = request.Url.AbsolutePath,
                Query = request.Url.Query,
                Body = body,
                Headers = new NameValueCollection(request.Headers),
            };
            lock (_requests) _requests.Add(recorded);
            try { Respond(recorded, context.Response); }
            catch (Exception) { try { context.Response.Abort(); } catch (Exception) { } }
        }

        public void Dispose()
        {
            _streams.Cancel();
            try { _listener.Stop(); _listener.Close(); } catch (Exception) { }
        }
    }
}
