// Stand-in for Unity's WWW and WWWForm: real HTTP through HttpClient, polled through isDone and
// progress. error is set for a transport failure or a non-2xx status; text holds the body either way.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;

namespace UnityEngine
{
    public sealed class WWWForm
    {
        readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();

        public void AddField(string fieldName, string value) { fields.Add(new KeyValuePair<string, string>(fieldName, value)); }
        public byte[] data
        {
            get { return Encoding.UTF8.GetBytes(string.Join("&", fields.Select(f => Uri.EscapeDataString(f.Key) + "=" + Uri.EscapeDataString(f.Value)))); }
        }
        public Dictionary<string, string> headers
        {
            get { return new Dictionary<string, string> { { "Content-Type", "application/x-www-form-urlencoded" } }; }
        }
    }

    public sealed class WWW : IDisposable
    {
        static readonly HttpClient client = new HttpClient { Timeout = System.Threading.Timeout.InfiniteTimeSpan };
        readonly CancellationTokenSource cancel = new CancellationTokenSource();
        volatile bool done;
        string _text, _error;

        public WWW(string url) : this(url, null, null) { }
        public WWW(string url, WWWForm form) : this(url, form.data, form.headers) { }
        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            var request = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, url);
            if (postData != null) request.Content = new ByteArrayContent(postData);
            foreach (var h in headers ?? new Dictionary<string, string>())
            {
                if (h.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase))
                {
                    if (request.Content != null) request.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                }
                else request.Headers.TryAddWithoutValidation(h.Key, h.Value);
            }
            Send(request);
        }

        async void Send(HttpRequestMessage request)
        {
            try
            {
                using (var response = await client.SendAsync(request, cancel.Token))
                {
                    _text = await response.Content.ReadAsStringAsync();
                    if (!response.IsSuccessStatusCode) _error = (int)response.StatusCode + " " + response.ReasonPhrase;
                }
            }
            catch (Exception e)
            {
                _error = e.Message;
                _text = _text ?? "";
            }
            done = true;
        }

        public bool isDone { get { return done; } }
        /// <summary>
        /// Progress here jumps from 0 straight to 1 when the request ends, whereas Unity's WWW
        /// reports the download fraction in between.
        /// </summary>
        public float progress { get { return done ? 1f : 0f; } }
        public string error { get { return done ? _error : null; } }
        public string text { get { return done ? _text : null; } }

        public void Dispose() { cancel.Cancel(); }
    }
}
