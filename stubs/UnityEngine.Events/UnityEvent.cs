// Stand-in for the Unity engine: UnityEvent (a parameterless event with runtime listeners).
using System;

namespace UnityEngine.Events
{
    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call)
        {
            this.AddCall(call);
        }

        public void RemoveListener(UnityAction call)
        {
            this.RemoveCall(call);
        }

        public void Invoke()
        {
            foreach (Delegate call in this.Calls())
            {
                ((UnityAction)call)?.Invoke();
            }
        }
    }
}
