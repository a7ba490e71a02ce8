// Stand-in for the Unity engine: Behaviour, a component that can be enabled and disabled.
namespace UnityEngine
{
    public class Behaviour : Component
    {
        internal bool m_Enabled = true;

        public bool enabled
        {
            get { return m_Enabled; }
            set
            {
                if (m_Enabled == value)
                {
                    return;
                }
                m_Enabled = value;
                if (!isDestroyed)
                {
                    RefreshState();
                }
            }
        }

        public bool isActiveAndEnabled
        {
            get { return m_Enabled && !isDestroyed && (object)m_GameObject != null && m_GameObject.activeInHierarchy; }
        }

        // Brings the lifecycle in line with the current active/enabled state (MonoBehaviour sends the messages).
        internal virtual void RefreshState()
        {
        }
    }
}
