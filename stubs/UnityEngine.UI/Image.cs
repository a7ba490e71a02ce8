// Stand-in for the Unity engine: Image (a sprite shown in the UI, with its fill settings).
namespace UnityEngine.UI
{
    public class Image : MaskableGraphic
    {
        public enum FillMethod
        {
            Horizontal = 0,
            Vertical = 1,
            Radial90 = 2,
            Radial180 = 3,
            Radial360 = 4
        }

        private Sprite m_Sprite;

        private FillMethod m_FillMethod = FillMethod.Radial360;

        private float m_FillAmount = 1f;

        private bool m_PreserveAspect;

        public Sprite sprite
        {
            get { return this.m_Sprite; }
            // Unlike Unity, setting the sprite only stores it here; the image is not marked for
            // redraw or a new layout.
            set { this.m_Sprite = value; }
        }

        public FillMethod fillMethod
        {
            get { return this.m_FillMethod; }
            set { this.m_FillMethod = value; }
        }

        public float fillAmount
        {
            get { return this.m_FillAmount; }
            set { this.m_FillAmount = System.Math.Clamp(value, 0f, 1f); }
        }

        public bool preserveAspect
        {
            get { return this.m_PreserveAspect; }
            set { this.m_PreserveAspect = value; }
        }
    }
}
