// Stand-in for the Unity engine: SpriteState (the sprites a Selectable swaps in per state).
namespace UnityEngine.UI
{
    public struct SpriteState
    {
        private Sprite m_PressedSprite;

        private Sprite m_DisabledSprite;

        public Sprite pressedSprite
        {
            get { return this.m_PressedSprite; }
            set { this.m_PressedSprite = value; }
        }

        public Sprite disabledSprite
        {
            get { return this.m_DisabledSprite; }
            set { this.m_DisabledSprite = value; }
        }
    }
}
