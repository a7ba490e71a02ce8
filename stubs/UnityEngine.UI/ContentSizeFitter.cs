// Stand-in for the Unity engine: ContentSizeFitter (sizes an element to its content; the settings are kept).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class ContentSizeFitter : UIBehaviour
    {
        public enum FitMode
        {
            Unconstrained = 0,
            MinSize = 1,
            PreferredSize = 2
        }

        private FitMode m_HorizontalFit;

        public FitMode horizontalFit
        {
            get { return this.m_HorizontalFit; }
            set { this.m_HorizontalFit = value; }
        }
    }
}
