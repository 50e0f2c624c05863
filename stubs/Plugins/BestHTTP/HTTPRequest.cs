// Stand-in for BestHTTP's HTTPRequest: sends the request with System.Net.Http and hands the result to its callback once, on the main thread.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace BestHTTP
{
    public delegate void OnRequestFinishedDelegate(HTTPRequest originalRequest, HTTPResponse response);

    public class HTTPRequest
    {
        private readonly Uri uri;
        private readonly HTTPMethods methodType;
        private readonly bool isKeepAlive;
        private readonly OnRequestFinishedDelegate callback;

        private readonly List<KeyValuePair<string, string>> headers = new List<KeyValuePair<string, string>>();
        private readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();

        public HTTPRequest(Uri uri, OnRequestFinishedDelegate callback)
            : this(uri, HTTPMethods.Get, true, false, callback)
        {
        }

        /// <summary>
        /// disableCache has nothing to switch off: no response is ever cached.
        /// </summary>
        public HTTPRequest(Uri uri, HTTPMethods methodType, bool isKeepAlive, bool disableCache,
            OnRequestFinishedDelegate callback)
        {
            this.uri = uri;
            this.methodType = methodType;
            this.isKeepAlive = isKeepAlive;
            this.callback = callback;
        }

        /// <summary>
        /// Kept, not used: requests are sent as soon as Send is called.
        /// </summary>
        public int Priority { get; set; }

        public object Tag { get; set; }

        /// <summary>
        /// The body, sent as it is; when set, the added fields are not sent.
        /// </summary>
        public byte[] RawData { get; set; }

        public HTTPRequestStates State { get; private set; }

        /// <summary>
        /// Why the request failed or timed out; null when it finished.
        /// </summary>
        public Exception Exception { get; private set; }

        /// <summary>
        /// A form field; the fields are sent url-encoded as the body when there's no RawData.
        /// </summary>
        public void AddField(string fieldName, string value)
        {
            fields.Add(new KeyValuePair<string, string>(fieldName, value));
        }

        /// <summary>
        /// A header; content-* headers go on the body, so a request without a body drops them.
        /// </summary>
        public void AddHeader(string name, string value)
        {
            headers.Add(new KeyValuePair<string, string>(name, value));
        }

        public HTTPRequest Send()
        {
            State = HTTPRequestStates.Processing;

            Task.Run(SendAsync);

            return this;
        }

        private async Task SendAsync()
        {
            HTTPResponse response = null;

            using (var timeout = new CancellationTokenSource(HTTPManager.RequestTimeout))
            {
                try
                {
                    using (HttpRequestMessage message = CreateMessage())
                    using (HttpResponseMessage httpResponse = await HTTPManager.Client.SendAsync(message,
                        HttpCompletionOption.ResponseContentRead, timeout.Token))
                    {
                        // The body is read whatever the status, the game reads error bodies too.
                        byte[] data = await httpResponse.Content.ReadAsByteArrayAsync();
                        response = new HTTPResponse((int)httpResponse.StatusCode, data);
                        State = HTTPRequestStates.Finished;
                    }
                }
                catch (Exception exception)
                {
                    Exception = exception;

                    if (timeout.IsCancellationRequested)
                        State = HTTPRequestStates.TimedOut;
                    else if (IsConnectTimeout(exception))
                        State = HTTPRequestStates.ConnectionTimedOut;
                    else
                        State = HTTPRequestStates.Error;
                }
            }

            FrameLoop.Post(() => callback?.Invoke(this, response));
        }

        private HttpRequestMessage CreateMessage()
        {
            var message = new HttpRequestMessage(methodType == HTTPMethods.Post ? HttpMethod.Post : HttpMethod.Get, uri);

            if (RawData != null)
                message.Content = new ByteArrayContent(RawData);
            else if (fields.Count > 0)
                message.Content = new FormUrlEncodedContent(fields);

            foreach (KeyValuePair<string, string> header in headers)
            {
                if (header.Key.StartsWith("content-", StringComparison.OrdinalIgnoreCase))
                {
                    if (message.Content == null)
                        continue;

                    message.Content.Headers.Remove(header.Key);
                    message.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
                }
                else
                    message.Headers.TryAddWithoutValidation(header.Key, header.Value);
            }

            if (!isKeepAlive)
                message.Headers.ConnectionClose = true;

            return message;
        }

        // The handler reports an expired connect time-out as a TimeoutException somewhere in the chain.
        private static bool IsConnectTimeout(Exception exception)
        {
            for (Exception inner = exception; inner != null; inner = inner.InnerException)
            {
                if (inner is TimeoutException)
                    return true;
            }

            return false;
        }
    }
}
