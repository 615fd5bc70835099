// Stand-in for BestHTTP: a real HTTP client over System.Net.Http; the callback runs on the engine's frame loop.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using BestHTTP.Forms;
using UnityEngine;

namespace BestHTTP
{
    public enum HTTPMethods { Get, Head, Post, Put, Delete, Patch }

    // A failed request (no answer from the server) calls back with a null response.
    public delegate void OnRequestFinishedDelegate(HTTPRequest originalRequest, HTTPResponse response);

    public static class HTTPManager
    {
        // Every request goes to this server instead of the host its address names (path and query are kept):
        // the environment variable GAME_HTTP_SERVER, by default this machine.
        public static string Server = Environment.GetEnvironmentVariable("GAME_HTTP_SERVER") ?? "http://127.0.0.1:8080";

        static readonly HttpClient s_client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
        static readonly ConcurrentQueue<Action> s_finished = new ConcurrentQueue<Action>();
        static Runner s_runner;

        internal static void Send(HTTPRequest request, HttpRequestMessage message)
        {
            if (s_runner == null)
            {
                GameObject go = new GameObject("HTTPManager");
                go.hideFlags = HideFlags.HideInHierarchy;
                UnityEngine.Object.DontDestroyOnLoad(go);
                s_runner = go.AddComponent<Runner>();
            }
            s_client.SendAsync(message).ContinueWith(task =>
            {
                HTTPResponse response = null;
                if (task.Status == System.Threading.Tasks.TaskStatus.RanToCompletion)
                {
                    HttpResponseMessage m = task.Result;
                    response = new HTTPResponse((int)m.StatusCode, m.ReasonPhrase, m.Content.ReadAsStringAsync().Result);
                }
                s_finished.Enqueue(() => request.Finished(response));
            });
        }

        // Hands the finished requests to their callbacks, once a frame.
        class Runner : MonoBehaviour
        {
            void Update()
            {
                Action finished;
                while (s_finished.TryDequeue(out finished)) finished();
            }
        }
    }

    public class HTTPRequest
    {
        readonly OnRequestFinishedDelegate m_callback;
        readonly Dictionary<string, string> m_headers = new Dictionary<string, string>();
        RawJsonForm m_form;

        public HTTPRequest(Uri uri, OnRequestFinishedDelegate callback)
        {
            Uri = uri;
            m_callback = callback;
        }

        public Uri Uri { get; private set; }
        public HTTPMethods MethodType { get; set; }

        public void SetHeader(string name, string value) { m_headers[name] = value; }
        public void SetForm(RawJsonForm form) { m_form = form; }

        public HTTPRequest Send()
        {
            UriBuilder target = new UriBuilder(new Uri(HTTPManager.Server));
            target.Path = Uri.AbsolutePath;
            target.Query = Uri.Query.TrimStart('?');
            HttpRequestMessage message = new HttpRequestMessage(new HttpMethod(MethodType.ToString().ToUpperInvariant()), target.Uri);
            string contentType = null;
            // A Content-Type header is sent only with a form body in this stub and is dropped on a
            // request without one, unlike BestHTTP, which sends every header set through
            // SetHeader.
            foreach (KeyValuePair<string, string> h in m_headers)
            {
                if (string.Equals(h.Key, "Content-Type", StringComparison.OrdinalIgnoreCase)) contentType = h.Value;
                else message.Headers.TryAddWithoutValidation(h.Key, h.Value);
            }
            if (m_form != null)
            {
                message.Content = new ByteArrayContent(Encoding.UTF8.GetBytes(m_form.ToJson()));
                message.Content.Headers.ContentType = MediaTypeHeaderValue.Parse(contentType ?? "application/json");
            }
            HTTPManager.Send(this, message);
            return this;
        }

        internal void Finished(HTTPResponse response)
        {
            if (m_callback != null) m_callback(this, response);
        }
    }

    public class HTTPResponse
    {
        internal HTTPResponse(int statusCode, string message, string text)
        {
            StatusCode = statusCode;
            Message = message;
            DataAsText = text;
        }

        public int StatusCode { get; private set; }
        public string Message { get; private set; }
        public string DataAsText { get; private set; }
    }
}

namespace BestHTTP.Forms
{
    // The fields are sent as one JSON object.
    public class RawJsonForm
    {
        readonly Dictionary<string, string> m_fields = new Dictionary<string, string>();

        public void AddField(string fieldName, string value) { m_fields[fieldName] = value; }

        internal string ToJson() { return System.Text.Json.JsonSerializer.Serialize(m_fields); }
    }
}
