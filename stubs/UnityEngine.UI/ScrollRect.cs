// Stand-in for the Unity engine: ScrollRect (a scrolled view; its position is kept and passed on to its scrollbars).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class ScrollRect : UIBehaviour
    {
        private Vector2 m_NormalizedPosition;

        private Scrollbar m_HorizontalScrollbar;

        private Scrollbar m_VerticalScrollbar;

        public Scrollbar horizontalScrollbar
        {
            get { return this.m_HorizontalScrollbar; }
            set { this.m_HorizontalScrollbar = value; }
        }

        public Scrollbar verticalScrollbar
        {
            get { return this.m_VerticalScrollbar; }
            set { this.m_VerticalScrollbar = value; }
        }

        /// <summary>
        /// Scroll position from (0, 0) bottom left to (1, 1) top right; moving it moves the scrollbars.
        /// </summary>
        public Vector2 normalizedPosition
        {
            get { return this.m_NormalizedPosition; }
            set
            {
                this.m_NormalizedPosition = value;
                if (this.m_HorizontalScrollbar != null)
                {
                    this.m_HorizontalScrollbar.value = this.m_NormalizedPosition.x;
                }
                if (this.m_VerticalScrollbar != null)
                {
                    this.m_VerticalScrollbar.value = this.m_NormalizedPosition.y;
                }
            }
        }
    }
}
