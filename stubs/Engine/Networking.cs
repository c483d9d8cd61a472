// Stand-in for the engine's UnityWebRequest (UnityEngine.Networking): a HEAD request handed on to
// HttpClient. A failed request, or an empty or missing address, ends in an error result.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError }

        static readonly HttpClient client = new HttpClient();
        readonly string url;
        readonly Dictionary<string, string> headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        volatile bool done;

        UnityWebRequest(string url) => this.url = url;

        public static UnityWebRequest Head(string uri) => new UnityWebRequest(uri);

        public bool isDone => done;
        public Result result { get; private set; }

        /// <summary>
        /// In this stub the method returns nothing, unlike Unity, whose SendWebRequest returns an
        /// asynchronous operation object.
        /// </summary>
        public void SendWebRequest() => Task.Run(async () =>
        {
            try
            {
                using var response = await client.SendAsync(new HttpRequestMessage(HttpMethod.Head, url));
                foreach (var header in response.Headers.Concat(response.Content.Headers))
                    headers[header.Key] = string.Join(", ", header.Value);
                result = response.IsSuccessStatusCode ? Result.Success : Result.ProtocolError;
            }
            catch (Exception)
            {
                result = Result.ConnectionError;
            }
            done = true;
        });

        public string GetResponseHeader(string name) => headers.TryGetValue(name, out var value) ? value : null;

        public void Dispose() { }
    }
}
