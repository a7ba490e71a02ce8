// Stand-in for the Unity engine's networking: one real HTTP exchange (System.Net.Http) run on a background task, to
// the address ServerAddress.Redirect gives; WWW and UnityWebRequest read its result once IsDone.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    /// <summary>
    /// Each exchange runs on a thread-pool task, so done is called on that thread, unlike Unity,
    /// which reports a request's completion on the main thread.
    /// </summary>
    internal class HttpExchange
    {
        private static readonly HttpClient Client = new HttpClient(new HttpClientHandler { UseProxy = false })
        {
            Timeout = System.Threading.Timeout.InfiniteTimeSpan
        };

        private volatile bool isDone;

        public bool IsDone
        {
            get { return isDone; }
        }

        public long ResponseCode { get; private set; }

        public string ReasonPhrase { get; private set; }

        public byte[] Body { get; private set; } = new byte[0];

        public Dictionary<string, string> ResponseHeaders { get; private set; } = new Dictionary<string, string>();

        /// <summary>
        /// set when no HTTP answer came (refused, unreachable, timed out, malformed URL)
        /// </summary>
        public string NetworkError { get; private set; }

        /// <summary>
        /// starts the exchange; timeoutSeconds 0 waits as long as it takes; done (if given) is called when it ends
        /// </summary>
        public static HttpExchange Start(string method, string url, byte[] body, IDictionary<string, string> headers, int timeoutSeconds, Action done = null)
        {
            var exchange = new HttpExchange();
            var target = ServerAddress.Redirect(url);
            Task.Run(() => exchange.Run(method, target, body, headers, timeoutSeconds, done));
            return exchange;
        }

        private async Task Run(string method, string url, byte[] body, IDictionary<string, string> headers, int timeoutSeconds, Action done)
        {
            try
            {
                using (var request = new HttpRequestMessage(new HttpMethod(method), url))
                using (var cancel = new System.Threading.CancellationTokenSource())
                {
                    if (timeoutSeconds > 0)
                    {
                        cancel.CancelAfter(TimeSpan.FromSeconds(timeoutSeconds));
                    }

                    if (body != null)
                    {
                        request.Content = new ByteArrayContent(body);
                    }

                    if (headers != null)
                    {
                        foreach (var header in headers)
                        {
                            if (request.Content != null && header.Key.StartsWith("Content-", StringComparison.OrdinalIgnoreCase))
                            {
                                request.Content.Headers.Remove(header.Key);
                                request.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
                            }
                            else
                            {
                                request.Headers.TryAddWithoutValidation(header.Key, header.Value);
                            }
                        }
                    }

                    using (var response = await Client.SendAsync(request, cancel.Token))
                    {
                        Body = await response.Content.ReadAsByteArrayAsync(cancel.Token);
                        foreach (var header in response.Headers.Concat(response.Content.Headers))
                        {
                            ResponseHeaders[header.Key.ToUpperInvariant()] = string.Join(", ", header.Value);
                        }
                        ReasonPhrase = response.ReasonPhrase;
                        ResponseCode = (long)response.StatusCode;
                    }
                }
            }
            catch (OperationCanceledException)
            {
                NetworkError = "Request timeout";
            }
            catch (Exception e)
            {
                // Unity's error for this is the bare "Cannot connect to destination host"; here
                // the URL and the exception's message follow it.
                NetworkError = "Cannot connect to destination host (" + url + "): " + (e.InnerException ?? e).Message;
            }
            finally
            {
                isDone = true;
                if (done != null)
                {
                    done();
                }
            }
        }
    }
}
