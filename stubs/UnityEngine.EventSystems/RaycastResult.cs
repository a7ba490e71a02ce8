// Stand-in for the Unity engine: RaycastResult (one UI object found under the pointer).
namespace UnityEngine.EventSystems
{
    public struct RaycastResult
    {
        private GameObject m_GameObject;

        public GameObject gameObject
        {
            get { return this.m_GameObject; }
            set { this.m_GameObject = value; }
        }
    }
}
