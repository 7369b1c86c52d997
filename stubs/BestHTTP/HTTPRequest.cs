// Stand-in for the BestHTTP client library: form requests sent through System.Net.Http, with callbacks on the frame loop.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using EngineStub;

namespace BestHTTP
{
    public enum HTTPMethods { Get, Head, Post, Put, Delete, Patch }

    public enum HTTPRequestStates { Initial, Queued, Processing, Finished, Error, Aborted, ConnectionTimedOut, TimedOut }

    public delegate void OnRequestFinishedDelegate(HTTPRequest originalRequest, HTTPResponse response);

    public class HTTPResponse
    {
        public int StatusCode { get; internal set; }
        public string Message { get; internal set; }
        public bool IsSuccess => StatusCode >= 200 && StatusCode < 300;
        public string DataAsText { get; internal set; }
    }

    public class HTTPRequest
    {
        private static readonly HttpClient s_client = new HttpClient();
        private static readonly ConcurrentQueue<Action> s_finished = new ConcurrentQueue<Action>();
        private readonly List<KeyValuePair<string, string>> m_fields = new List<KeyValuePair<string, string>>();

        static HTTPRequest()
        {
            World.Ticking += () =>
            {
                while (s_finished.TryDequeue(out var callback))
                    World.Guard(callback);
            };
        }

        public HTTPRequest(Uri uri, HTTPMethods method) : this(uri, method, null) { }

        public HTTPRequest(Uri uri, HTTPMethods method, OnRequestFinishedDelegate callback)
        {
            Uri = uri;
            MethodType = method;
            Callback = callback;
        }

        public Uri Uri { get; }
        public HTTPMethods MethodType { get; }
        public OnRequestFinishedDelegate Callback { get; set; }
        public HTTPRequestStates State { get; private set; }
        public HTTPResponse Response { get; private set; }
        public Exception Exception { get; private set; }
        public TimeSpan Timeout { get; set; } = TimeSpan.FromSeconds(60);

        public void AddField(string name, string value) => m_fields.Add(new KeyValuePair<string, string>(name, value ?? ""));

        /// <summary>
        /// Sends at once and waits for the answer, so a server on this machine answers within the frame; the callback
        /// runs on the frame loop, on the next frame.
        /// </summary>
        public HTTPRequest Send()
        {
            // Unlike BestHTTP, whose Send returns at once while the transfer runs on other
            // threads, this call holds the calling thread through the whole exchange, so a slow
            // server stalls the frame for up to Timeout.
            State = HTTPRequestStates.Processing;
            try
            {
                var message = new HttpRequestMessage(new HttpMethod(MethodType.ToString().ToUpperInvariant()), Uri);
                if (m_fields.Count > 0) message.Content = new FormUrlEncodedContent(m_fields);
                using (var cts = new System.Threading.CancellationTokenSource(Timeout))
                using (var reply = s_client.Send(message, cts.Token))
                {
                    var body = new System.IO.StreamReader(reply.Content.ReadAsStream()).ReadToEnd();
                    Response = new HTTPResponse { StatusCode = (int)reply.StatusCode, Message = reply.ReasonPhrase, DataAsText = body };
                }
                State = HTTPRequestStates.Finished;
            }
            catch (TaskCanceledException e)
            {
                Exception = e;
                State = HTTPRequestStates.TimedOut;
            }
            catch (Exception e)
            {
                Exception = e;
                State = HTTPRequestStates.Error;
            }
            s_finished.Enqueue(() =>
            {
                Callback?.Invoke(this, Response);
            });
            return this;
        }
    }
}
