// Stand-in for the Unity engine: Selectable (base of the UI controls the player can interact with).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Selectable : UIBehaviour
    {
        public enum Transition
        {
            None = 0,
            ColorTint = 1,
            SpriteSwap = 2,
            Animation = 3
        }

        private bool m_Interactable = true;

        private Transition m_Transition = Transition.ColorTint;

        private SpriteState m_SpriteState;

        public bool interactable
        {
            get { return this.m_Interactable; }
            // Unlike Unity, this only stores the flag; no visual state change follows, and the
            // control is not deselected when it is disabled.
            set { this.m_Interactable = value; }
        }

        public Transition transition
        {
            get { return this.m_Transition; }
            set { this.m_Transition = value; }
        }

        public SpriteState spriteState
        {
            get { return this.m_SpriteState; }
            set { this.m_SpriteState = value; }
        }
    }
}
