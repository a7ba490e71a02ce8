/*
 * Payload of a connection request's OnConnection event: the state (Message), the answer's text
 * (Result, once it succeeded) and the number of refresh ticks so far (Time).
 */
using System;

namespace Connection
{
    public class ConnectionEventArgs : EventArgs
    {
        public ConnectionEventArgs(ConnectionTypes message, string result, int time)
        {
            Message = message;
            Result = result;
            Time = time;
        }

        public ConnectionTypes Message { get; private set; }

        public string Result { get; private set; }

        public int Time { get; private set; }
    }
}
