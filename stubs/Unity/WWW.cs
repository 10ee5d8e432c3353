// Engine stand-in (not Unity): WWW and WWWForm over .NET's HttpClient. It honours the default proxy
// (http_proxy), does not decompress answers (the game unzips gzip itself) and gives the response
// header names upper-cased, as Unity's WWW does.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWWForm
    {
        readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();

        public void AddField(string fieldName, string value) { fields.Add(new KeyValuePair<string, string>(fieldName, value ?? "")); }
        public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString()); }

        public byte[] data { get { return Encoding.UTF8.GetBytes(string.Join("&", fields.Select(f => WebUtility.UrlEncode(f.Key) + "=" + WebUtility.UrlEncode(f.Value)))); } }
    }

    public class WWW
    {
        static readonly HttpClient client = new HttpClient(new SocketsHttpHandler { AutomaticDecompression = DecompressionMethods.None, UseProxy = true })
        {
            Timeout = Timeout.InfiniteTimeSpan
        };

        public readonly string url;
        public byte[] bytes { get; private set; }
        public string error { get; private set; }
        public bool isDone { get; private set; }
        public Dictionary<string, string> responseHeaders { get; } = new Dictionary<string, string>();
        public string text { get { return bytes == null ? "" : Encoding.UTF8.GetString(bytes); } }

        internal bool timedOut;

        /// <summary>
        /// The constructor here only stores the URL, and SendAsync sends the request. Unity's
        /// public WWW constructor starts the download itself.
        /// </summary>
        internal WWW(string url) { this.url = url; }

        /// <summary>Sends the request; a form makes it a POST. Errors end up in error, a time-out in timedOut.</summary>
        internal async Task SendAsync(WWWForm form, Dictionary<string, string> headers, TimeSpan? timeout)
        {
            using var cancel = timeout.HasValue ? new CancellationTokenSource(timeout.Value) : new CancellationTokenSource();
            try
            {
                var request = new HttpRequestMessage(form == null ? HttpMethod.Get : HttpMethod.Post, url);
                if (form != null)
                {
                    request.Content = new ByteArrayContent(form.data);
                    request.Content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/x-www-form-urlencoded");
                }
                foreach (var header in headers ?? new Dictionary<string, string>()) request.Headers.TryAddWithoutValidation(header.Key, header.Value);
                using HttpResponseMessage response = await client.SendAsync(request, cancel.Token);
                foreach (var header in response.Headers.Concat(response.Content.Headers))
                {
                    responseHeaders[header.Key.ToUpperInvariant()] = string.Join(", ", header.Value);
                }
                bytes = await response.Content.ReadAsByteArrayAsync(cancel.Token);
                if (!response.IsSuccessStatusCode) error = (int)response.StatusCode + " " + response.ReasonPhrase;
            }
            catch (OperationCanceledException) when (cancel.IsCancellationRequested)
            {
                timedOut = true;
                error = "Request timeout";
            }
            catch (Exception e)
            {
                error = e.GetBaseException().Message;
            }
            isDone = true;
        }
    }
}
