// Stand-in for the Unity engine: LayoutElement (size wishes of one element for its layout group; -1 means unset).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class LayoutElement : UIBehaviour
    {
        private float m_MinWidth = -1f;

        private float m_MinHeight = -1f;

        public virtual float minWidth
        {
            get { return this.m_MinWidth; }
            set { this.m_MinWidth = value; }
        }

        public virtual float minHeight
        {
            get { return this.m_MinHeight; }
            set { this.m_MinHeight = value; }
        }
    }
}
