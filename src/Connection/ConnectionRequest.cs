/*
 * Base of the requests to the game's servers (TimeRequest): the server's IP, the
 * URL to ask and the MonoBehaviour that runs the request's coroutines. Listeners follow a request
 * through its OnConnection event, whose sender is the request.
 */
using System;
using System.Collections;
using UnityEngine;

namespace Connection
{
    public abstract class ConnectionRequest
    {
        protected readonly MonoBehaviour coroutineHolder;
        protected readonly string ip;
        protected readonly string url;

        public event EventHandler<ConnectionEventArgs> OnConnection;

        protected ConnectionRequest(MonoBehaviour coroutineHolder, string ip, string url)
        {
            this.coroutineHolder = coroutineHolder;
            this.ip = ip;
            this.url = url;
        }

        /// <summary>
        /// Asks the server on the holder's coroutines: first whether the server at the IP answers (Available or
        /// NotAvailable, RefreshedCheck each frame while waiting), then the URL (Succeeded with the answer's text, or
        /// Failed, RefreshedLoad each frame while waiting). A failure is logged and ends the request.
        /// </summary>
        public void Request()
        {
            coroutineHolder.StartCoroutine(Requesting());
        }

        private IEnumerator Requesting()
        {
            int time = 0;
            WWW check = new WWW("http://" + ip + "/");
            while (!check.isDone)
            {
                Fire(ConnectionTypes.RefreshedCheck, null, time++);
                yield return null;
            }

            if (!string.IsNullOrEmpty(check.error))
            {
                Debug.LogWarning("Server " + ip + " is not available: " + check.error);
                Fire(ConnectionTypes.NotAvailable, null, time);
                yield break;
            }
            Fire(ConnectionTypes.Available, null, time);

            WWW load = new WWW(url);
            while (!load.isDone)
            {
                Fire(ConnectionTypes.RefreshedLoad, null, time++);
                yield return null;
            }

            if (!string.IsNullOrEmpty(load.error))
            {
                Debug.LogWarning("Request " + url + " failed: " + load.error);
                Fire(ConnectionTypes.Failed, null, time);
                yield break;
            }
            Fire(ConnectionTypes.Succeeded, load.text, time);
        }

        private void Fire(ConnectionTypes message, string result, int time)
        {
            if (OnConnection != null)
            {
                OnConnection(this, new ConnectionEventArgs(message, result, time));
            }
        }
    }
}
