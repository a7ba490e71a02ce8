// Stand-in for the Unity engine: HorizontalOrVerticalLayoutGroup (a LayoutGroup that stacks children in a row or column).
namespace UnityEngine.UI
{
    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        private float m_Spacing;

        public float spacing
        {
            get { return this.m_Spacing; }
            set { this.m_Spacing = value; }
        }
    }
}
