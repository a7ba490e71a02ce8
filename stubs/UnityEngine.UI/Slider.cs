// Stand-in for the Unity engine: Slider (a value between 0 and 1 shown as a bar).
namespace UnityEngine.UI
{
    public class Slider : Selectable
    {
        private float m_Value;

        private RectTransform m_HandleRect;

        public virtual float value
        {
            get { return this.m_Value; }
            set { this.m_Value = System.Math.Clamp(value, 0f, 1f); }
        }

        public RectTransform handleRect
        {
            get { return this.m_HandleRect; }
            set { this.m_HandleRect = value; }
        }
    }
}
