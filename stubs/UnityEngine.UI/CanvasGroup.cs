// Stand-in for the Unity engine: CanvasGroup (alpha and interaction switches for a UI subtree).
namespace UnityEngine
{
    public sealed class CanvasGroup : Behaviour
    {
        private float m_Alpha = 1f;

        public float alpha
        {
            get { return this.m_Alpha; }
            set { this.m_Alpha = System.Math.Clamp(value, 0f, 1f); }
        }

        public bool blocksRaycasts { get; set; } = true;
    }
}
