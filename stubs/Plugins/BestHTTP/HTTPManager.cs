// Stand-in for BestHTTP's HTTPManager: the time-outs, and the one HttpClient (with its cookies) every request goes through.
using System;
using System.Net;
using System.Net.Http;

namespace BestHTTP
{
    public static class HTTPManager
    {
        private static readonly object clientLock = new object();

        // Cookies the server sets are kept for the whole run and sent back with later requests.
        private static readonly CookieContainer cookies = new CookieContainer();

        private static TimeSpan connectTimeout = TimeSpan.FromSeconds(20);
        private static HttpClient client;

        /// <summary>
        /// How long opening the connection may take; a request that can't connect in time ends as
        /// ConnectionTimedOut.
        /// </summary>
        public static TimeSpan ConnectTimeout
        {
            get { return connectTimeout; }
            set
            {
                lock (clientLock)
                {
                    connectTimeout = value;
                    // A handler's connect time-out is fixed once it has sent, so the next request
                    // gets a new client (over the same cookies).
                    client = null;
                }
            }
        }

        /// <summary>
        /// How long a whole request may take, connecting included; past it the request ends as TimedOut.
        /// </summary>
        public static TimeSpan RequestTimeout { get; set; } = TimeSpan.FromSeconds(60);

        internal static HttpClient Client
        {
            get
            {
                lock (clientLock)
                {
                    if (client == null)
                        client = new HttpClient(CreateHandler()) { Timeout = System.Threading.Timeout.InfiniteTimeSpan };

                    return client;
                }
            }
        }

        private static HttpMessageHandler CreateHandler()
        {
            // The project targets netstandard2.1, which has no SocketsHttpHandler type; the runtime
            // that runs the game (.NET) has it, and only it takes a connect time-out.
            Type socketsHandlerType = Type.GetType("System.Net.Http.SocketsHttpHandler, System.Net.Http");

            if (socketsHandlerType == null)
                return new HttpClientHandler { UseCookies = true, CookieContainer = cookies };

            var handler = (HttpMessageHandler)Activator.CreateInstance(socketsHandlerType);
            socketsHandlerType.GetProperty("ConnectTimeout").SetValue(handler, connectTimeout);
            socketsHandlerType.GetProperty("UseCookies").SetValue(handler, true);
            socketsHandlerType.GetProperty("CookieContainer").SetValue(handler, cookies);

            return handler;
        }
    }
}
