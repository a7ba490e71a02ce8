// Stand-in for the Unity engine: WWW, a real HTTP request (GET, or POST with a form or bytes) run in the background
// to the address the GAME_SERVER setting gives (see stubs/UnityEngine.Networking/ServerAddress.cs); a coroutine that
// yields it waits until it is done.
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine.Networking;

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction, IDisposable
    {
        private readonly HttpExchange exchange;

        public WWW(string url)
            : this(url, null, null)
        {
        }

        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            this.url = url;
            exchange = HttpExchange.Start(postData == null ? "GET" : "POST", url, postData, headers, 0);
        }

        public string url { get; private set; }

        public bool isDone
        {
            get { return exchange.IsDone; }
        }

        public override bool keepWaiting
        {
            get { return !exchange.IsDone; }
        }

        public byte[] bytes
        {
            get { return exchange.IsDone ? exchange.Body : new byte[0]; }
        }

        public string text
        {
            get { return Encoding.UTF8.GetString(bytes); }
        }

        /// <summary>
        /// null while running and on success; the network error, or "404 Not Found" for an HTTP error status
        /// </summary>
        public string error
        {
            get
            {
                if (!exchange.IsDone)
                {
                    return null;
                }
                if (exchange.NetworkError != null)
                {
                    return exchange.NetworkError;
                }
                return exchange.ResponseCode >= 400 ? exchange.ResponseCode + " " + exchange.ReasonPhrase : null;
            }
        }

        public void Dispose()
        {
        }
    }
}
