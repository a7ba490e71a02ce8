/*
 * Base of the requests to the game's servers (TimeRequest, ConfigRequest): the server's IP, the
 * URL to ask and the MonoBehaviour that runs the request's coroutines. Listeners follow a request
 * through its OnConnection event, whose sender is the request.
 */
using System;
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
    }
}
