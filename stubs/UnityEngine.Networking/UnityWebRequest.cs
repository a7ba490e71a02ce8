// Stand-in for the Unity engine's networking: UnityWebRequest, a real HTTP request run in the background to the
// address the GAME_SERVER setting gives (see ServerAddress.cs); Send() returns the AsyncOperation a coroutine yields.
using System;
using System.Collections.Generic;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        private readonly Dictionary<string, string> requestHeaders = new Dictionary<string, string>();
        private byte[] body;
        private HttpExchange exchange;

        public UnityWebRequest(string url, string method)
        {
            this.url = url;
            this.method = method;
            downloadHandler = new DownloadHandler();
        }

        public static UnityWebRequest Post(string uri, WWWForm formData)
        {
            var request = new UnityWebRequest(uri, "POST");
            request.body = formData.data;
            foreach (var header in formData.headers)
            {
                request.requestHeaders[header.Key] = header.Value;
            }
            return request;
        }

        public string url { get; set; }

        public string method { get; set; }

        /// <summary>
        /// kept for the caller; the stand-in always sends the body in one piece
        /// </summary>
        public bool chunkedTransfer { get; set; }

        /// <summary>
        /// kept for the caller; the stand-in never sends "Expect: 100-continue"
        /// </summary>
        public bool useHttpContinue { get; set; }

        public DownloadHandler downloadHandler { get; private set; }

        public AsyncOperation Send()
        {
            var operation = new AsyncOperation();
            exchange = HttpExchange.Start(method, url, body, requestHeaders, 0, operation.SetDone);
            downloadHandler.Exchange = exchange;
            return operation;
        }

        public bool isDone
        {
            get { return exchange != null && exchange.IsDone; }
        }

        public bool isNetworkError
        {
            get { return isDone && exchange.NetworkError != null; }
        }

        public bool isHttpError
        {
            get { return isDone && exchange.NetworkError == null && exchange.ResponseCode >= 400; }
        }

        /// <summary>
        /// null while running and on success; the network error, or e.g. "HTTP/1.1 404 Not Found"
        /// </summary>
        public string error
        {
            get
            {
                if (isNetworkError)
                {
                    return exchange.NetworkError;
                }
                return isHttpError ? "HTTP/1.1 " + exchange.ResponseCode + " " + exchange.ReasonPhrase : null;
            }
        }

        public void Dispose()
        {
        }
    }
}
