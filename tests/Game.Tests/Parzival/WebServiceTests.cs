/*
 * Runs WebServiceManager and the UnityObjectUtils HTTP loaders against a local HttpListener. The
 * listener records each request and replies with a status, body and delay chosen by path. Each
 * test sends requests and waits with RunUntil until a success or error callback has filled an
 * Outcome. It then checks the parsed data, the recorded request, the error kind or the events
 * announced on EventManager. Addresses with nothing listening come from FreePort.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Pellabex.Outpost.Model.Net;
using Pellabex.Parzival.Coroutines;
using Pellabex.Parzival.Event;
using Pellabex.Parzival.Net;
using Pellabex.Parzival.UnityObject;
using UnityEngine;
using Xunit;

namespace Game.Tests.Parzival
{
    public class WebServiceTests : EngineTest
    {
        /// <summary>An HTTP listener on a free 127.0.0.1 port: records each request and answers what the test says.</summary>
        private sealed class Listener : IDisposable
        {
            private readonly HttpListener listener = new HttpListener();
            /// <summary>
            /// Maps a request path, with its leading slash removed, to the reply's status, body and
            /// delay in milliseconds.
            /// </summary>
            private readonly Func<string, (int Status, string Body, int DelayMs)> answer;

            /// <summary>
            /// Filled by server tasks while the test thread reads it, hence a concurrent queue.
            /// </summary>
            public readonly ConcurrentQueue<(string Method, string Path, string ContentType, string Body)> Received =
                new ConcurrentQueue<(string, string, string, string)>();

            public Listener(Func<string, (int, string, int)> answer)
            {
                this.answer = answer;
                // The base has no trailing slash, while an HttpListener prefix must end in one.
                BaseUri = "http://127.0.0.1:" + FreePort();
                listener.Prefixes.Add(BaseUri + "/");
                listener.Start();
                // Serving runs on a background task, so the constructor returns with the listener
                // already accepting requests.
                Task.Run(Serve);
            }

            public string BaseUri { get; }

            private async Task Serve()
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try
                    {
                        // Closing the listener in Dispose makes this await throw, which ends the
                        // loop.
                        context = await listener.GetContextAsync();
                    }
                    catch (Exception)
                    {
                        return;
                    }
                    // Each request gets its own task, so a delayed reply does not hold back the
                    // next request.
                    _ = Task.Run(async () =>
                    {
                        var path = context.Request.Url.AbsolutePath.TrimStart('/');
                        // The request is recorded before the answer is chosen, so the test sees it
                        // even if the reply is never delivered.
                        var body = new StreamReader(context.Request.InputStream).ReadToEnd();
                        Received.Enqueue((context.Request.HttpMethod, path, context.Request.ContentType, body));
                        var (status, text, delay) = answer(path);
                        try
                        {
                            // The delay lets a reply outlast the client's timeout; a write that
                            // throws, for instance after the client stops waiting, is ignored.
                            await Task.Delay(delay);
                            context.Response.StatusCode = status;
                            var bytes = Encoding.UTF8.GetBytes(text);
                            await context.Response.OutputStream.WriteAsync(bytes);
                            context.Response.Close();
                        }
                        catch (Exception)
                        {
                        }
                    });
                }
            }

            public void Dispose()
            {
                listener.Close();
            }
        }

        private static int FreePort()
        {
            // Port 0 lets the system pick a free loopback port. Stopping the socket at once leaves
            // nothing listening there, so a connection to it is expected to be refused.
            var socket = new TcpListener(IPAddress.Loopback, 0);
            socket.Start();
            var port = ((IPEndPoint)socket.LocalEndpoint).Port;
            socket.Stop();
            return port;
        }

        /// <summary>
        /// Filled by whichever of the two callbacks runs; Done lets RunUntil wait for either one.
        /// </summary>
        private sealed class Outcome
        {
            public bool Done;
            public object Data;
            public string Text;
            public object Extra;
            public RequestError Error;
            public int Status;
            public string Message;
        }

        private static RequestCompleteCallback Completed(Outcome outcome) => (request, data, text, extra) =>
        {
            outcome.Done = true;
            outcome.Data = data;
            outcome.Text = text;
            outcome.Extra = extra;
        };

        private static RequestErrorCallback Failed(Outcome outcome) => (request, error, status, message, extra) =>
        {
            outcome.Done = true;
            outcome.Error = error;
            outcome.Status = status;
            outcome.Message = message;
            outcome.Extra = extra;
        };

        [Fact]
        public void GetParsesAMappedRouteIntoItsTypeAndAnEmptyBodyIntoNothing()
        {
            using var server = new Listener(path => path == "game/server"
                ? (200, "{\"HostIPV4\":\"127.0.0.1\",\"TcpPort\":7100,\"UdpPort\":7101}", 0)
                : (200, "", 0));
            var manager = new WebServiceManager(server.BaseUri, new HashSet<int> { 460 });
            manager.AddHeader("content-type", "application/json");
            // A route mapped to a type has its JSON reply parsed into that type. Shop is mapped
            // too, but its empty body is expected to yield null data.
            manager.AddRouteTypeMap("game/server", typeof(GameServerResponse));
            manager.AddRouteTypeMap("shop", typeof(ShopResponse));
            var announced = new List<object>();
            EventManager.On(WebServiceManager.EventRequestComplete, (source, route, text) => announced.Add(route));
            var outcome = new Outcome();
            var empty = new Outcome();
            // The trailing argument comes back unchanged as the callback's extra. Requests without
            // a body are expected to go out as GET.
            manager.Request("game/server", Completed(outcome), Failed(outcome), -1, "extra");
            manager.Request("shop", Completed(empty), Failed(empty));
            RunUntil(() => outcome.Done && empty.Done, "no answer", 5);

            var response = Assert.IsType<GameServerResponse>(outcome.Data);
            Assert.Equal("127.0.0.1", response.HostIPV4);
            Assert.Equal(7100u, response.TcpPort);
            Assert.Equal(7101u, response.UdpPort);
            Assert.Equal("extra", outcome.Extra);
            Assert.Null(empty.Data);
            Assert.Contains("game/server", announced);
            Assert.All(server.Received, r => Assert.Equal("GET", r.Method));
        }

        [Fact]
        public void PostSendsTheBodyAsJsonAndHandsAnUnmappedRouteBackAsBytes()
        {
            using var server = new Listener(path => (200, "stored", 0));
            var manager = new WebServiceManager(server.BaseUri);
            manager.AddHeader("content-type", "application/json");
            var outcome = new Outcome();

            // Passing a request object makes this a POST. Its body is the object as JSON with its
            // property names, and the unmapped route's reply comes back as raw bytes.
            manager.Request("user/update/platform", new UserUpdatePlatformRequest("p-1", "Scout"),
                Completed(outcome), Failed(outcome));
            RunUntil(() => outcome.Done, "no answer", 5);

            Assert.Equal("stored", Encoding.UTF8.GetString(Assert.IsType<byte[]>(outcome.Data)));
            Assert.True(server.Received.TryDequeue(out var received));
            Assert.Equal("POST", received.Method);
            Assert.Equal("user/update/platform", received.Path);
            Assert.Equal("application/json", received.ContentType);
            Assert.Equal("{\"PlatformUserId\":\"p-1\",\"PlatformUserName\":\"Scout\"}", received.Body);
        }

        /// <summary>
        /// Status 460 is in the constructor's set, so that reply is a Command error with the body
        /// as message. Status 500 is not, which gives a Response error with an empty message. A
        /// released port gives a Request error, and a 3000 ms reply against a 300 ms timeout gives
        /// TimedOut, both with status -1.
        /// </summary>
        [Theory]
        [InlineData("custom", RequestError.Command, 460, "banned")]
        [InlineData("status", RequestError.Response, 500, "")]
        [InlineData("refused", RequestError.Request, -1, null)]
        [InlineData("slow", RequestError.TimedOut, -1, null)]
        public void FailuresReachTheErrorCallbackWithTheirKind(string kind, RequestError error, int status, string message)
        {
            using var server = new Listener(path => kind == "custom" ? (460, "banned", 0)
                : kind == "slow" ? (200, "late", 3000) : (500, "broken", 0));
            // The refused case targets a fresh port with nothing listening on it, not the
            // listener.
            var manager = new WebServiceManager(kind == "refused" ? "http://127.0.0.1:" + FreePort() : server.BaseUri,
                new HashSet<int> { 460 });
            if (kind == "slow")
            {
                manager.RequestTimeout = TimeSpan.FromMilliseconds(300);
            }
            var announced = new List<object>();
            EventManager.On(WebServiceManager.EventRequestError, (source, e, code) => announced.Add(e));
            var outcome = new Outcome();
            manager.Request("game/server", Completed(outcome), Failed(outcome), -1, 7);
            RunUntil(() => outcome.Done, "no answer", 5);

            Assert.Equal(error, outcome.Error);
            Assert.Equal(status, outcome.Status);
            Assert.Equal(7, outcome.Extra);
            // Rows with a null message leave the message unchecked.
            if (message != null)
            {
                Assert.Equal(message, outcome.Message);
            }
            Assert.Contains(error, announced);
        }

        [Fact]
        public void LoadWithBestHttpSucceedsOnlyForAnOkStatus()
        {
            // Expected to succeed only on a 200 reply, handing over the body as bytes; a 404 and a
            // refused connection both give (false, null).
            using var server = new Listener(path => path == "news.png" ? (200, "image", 0) : (404, "missing", 0));
            var results = new Dictionary<string, (bool, object)>();

            UnityObjectUtils.LoadWithBestHTTP(server.BaseUri + "/news.png", (ok, data) => results["found"] = (ok, data));
            UnityObjectUtils.LoadWithBestHTTP(server.BaseUri + "/gone.png", (ok, data) => results["missing"] = (ok, data));
            UnityObjectUtils.LoadWithBestHTTP("http://127.0.0.1:" + FreePort() + "/x.png",
                (ok, data) => results["refused"] = (ok, data));
            RunUntil(() => results.Count == 3, "not every load ended", 5);

            Assert.True(results["found"].Item1);
            Assert.Equal("image", Encoding.UTF8.GetString((byte[])results["found"].Item2));
            Assert.Equal((false, null), results["missing"]);
            Assert.Equal((false, null), results["refused"]);
        }

        [Fact]
        public void LoadWithWwwHandsOverTheServedFileOrTheErrorOfAMissingOne()
        {
            // As in the other tests that span frames, a CoroutineManager is created before the
            // loads start.
            new GameObject("CoroutineManager").AddComponent<CoroutineManager>();
            using var server = new Listener(path => path == "news.txt" ? (200, "news", 0) : (404, "missing", 0));
            var results = new Dictionary<string, (WWW Www, object Data)>();

            UnityObjectUtils.LoadWithWWW<string>(server.BaseUri + "/news.txt", (www, data) => results["found"] = (www, data));
            UnityObjectUtils.LoadWithWWW<string>(server.BaseUri + "/gone.txt", (www, data) => results["missing"] = (www, data));
            RunUntil(() => results.Count == 2, "not every load ended", 5);

            // A served file comes back with no WWW error and its text. A missing one comes back
            // with the 404 status line as error and no data.
            Assert.Equal((null, "news"), (results["found"].Www.error, results["found"].Data));
            Assert.Equal(("404 Not Found", null), (results["missing"].Www.error, results["missing"].Data));
        }
    }
}
