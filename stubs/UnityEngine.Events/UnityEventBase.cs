// Stand-in for the Unity engine: UnityEventBase (the listener list shared by all UnityEvents).
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    [Serializable]
    public abstract class UnityEventBase
    {
        // Runtime listeners only: like Unity, they are not serialized and so not copied by Instantiate.
        [NonSerialized]
        private List<Delegate> listeners;

        private List<Delegate> Listeners
        {
            get { return this.listeners ?? (this.listeners = new List<Delegate>()); }
        }

        public void RemoveAllListeners()
        {
            this.Listeners.Clear();
        }

        internal void AddCall(Delegate call)
        {
            this.Listeners.Add(call);
        }

        internal void RemoveCall(Delegate call)
        {
            // Unity drops every registration of the same target and method.
            this.Listeners.RemoveAll(l => l.Equals(call));
        }

        internal Delegate[] Calls()
        {
            // A snapshot, so listeners added or removed while invoking take effect on the next Invoke.
            return this.Listeners.ToArray();
        }
    }
}
