// Stand-in for the Unity engine: UnityEvent<T0> (an event with one argument and runtime listeners).
using System;

namespace UnityEngine.Events
{
    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call)
        {
            this.AddCall(call);
        }

        public void Invoke(T0 arg0)
        {
            foreach (Delegate call in this.Calls())
            {
                ((UnityAction<T0>)call)?.Invoke(arg0);
            }
        }
    }
}
