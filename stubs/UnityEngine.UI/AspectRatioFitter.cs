// Stand-in for the Unity engine: AspectRatioFitter (keeps a width:height ratio; the settings are kept, nothing is resized).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class AspectRatioFitter : UIBehaviour
    {
        public enum AspectMode
        {
            None = 0,
            WidthControlsHeight = 1,
            HeightControlsWidth = 2,
            FitInParent = 3,
            EnvelopeParent = 4
        }

        private AspectMode m_AspectMode;

        private float m_AspectRatio = 1f;

        public AspectMode aspectMode
        {
            get { return this.m_AspectMode; }
            set { this.m_AspectMode = value; }
        }

        public float aspectRatio
        {
            get { return this.m_AspectRatio; }
            set { this.m_AspectRatio = value; }
        }
    }
}
