// A plain stand-in for the Unity engine's WWW, not Unity's code: a real HTTP GET through
// System.Net.Http, started at once.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWW : IDisposable
    {
        private static readonly HttpClient Client = new HttpClient();
        private readonly CancellationTokenSource _cancel = new CancellationTokenSource();

        public WWW(string url)
        {
            this.url = url;
            _ = GetAsync();
        }

        public string url { get; }
        public bool isDone { get; private set; }
        public float progress => isDone ? 1 : 0;
        public byte[] bytes { get; private set; } = new byte[0];
        public string error { get; private set; }

        /// <summary>
        /// The status line under "STATUS" beside the response's own headers; empty when no server
        /// answered.
        /// </summary>
        public Dictionary<string, string> responseHeaders { get; } = new Dictionary<string, string>();

        private async Task GetAsync()
        {
            try
            {
                using (var response = await Client.GetAsync(url, _cancel.Token))
                {
                    foreach (var header in response.Headers.Concat(response.Content.Headers))
                    {
                        responseHeaders[header.Key] = string.Join(", ", header.Value);
                    }
                    responseHeaders["STATUS"] = $"HTTP/{response.Version} {(int)response.StatusCode} {response.ReasonPhrase}";
                    bytes = await response.Content.ReadAsByteArrayAsync();
                    if (!response.IsSuccessStatusCode) error = responseHeaders["STATUS"];
                }
            }
            catch (Exception e)
            {
                error = e.Message;
            }
            isDone = true;
        }

        public void Dispose() => _cancel.Cancel();
    }
}
