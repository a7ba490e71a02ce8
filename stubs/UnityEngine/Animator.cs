// Stand-in for the Unity engine: Animator. It records the state last played and the triggers set (readable through
// GetCurrentAnimatorStateInfo and GetBool); there are no clips, so no transitions run, no animation events are sent
// and nothing moves. Like Unity's, it is initialized while active and enabled; Rebind returns it to its default state.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Animator : Behaviour
    {
        private readonly HashSet<string> triggers = new HashSet<string>();
        private string m_State;

        public bool isInitialized
        {
            get { return isActiveAndEnabled; }
        }

        public void Play(string stateName)
        {
            m_State = stateName;
        }

        public void SetTrigger(string name)
        {
            triggers.Add(name);
        }

        public void Rebind()
        {
            m_State = null;
            triggers.Clear();
        }
    }
}
