// Stand-in for the Unity engine: Shadow (a drop shadow behind a Graphic; its colour is kept).
namespace UnityEngine.UI
{
    public class Shadow : BaseMeshEffect
    {
        private Color m_EffectColor = new Color(0f, 0f, 0f, 0.5f);

        public Color effectColor
        {
            get { return this.m_EffectColor; }
            set { this.m_EffectColor = value; }
        }
    }
}
