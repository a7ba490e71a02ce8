// Stand-in for the Unity engine: LayoutGroup (base of the components that arrange their children; nothing is
// laid out here, the settings are kept).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract class LayoutGroup : UIBehaviour
    {
        private RectOffset m_Padding = new RectOffset();

        public RectOffset padding
        {
            get { return this.m_Padding; }
            set { this.m_Padding = value; }
        }
    }
}
