// Stand-in for the Unity engine: RectOffset (padding of a layout, in pixels per side).
using System;

namespace UnityEngine
{
    [Serializable]
    public class RectOffset
    {
        [SerializeField]
        private int m_Left;

        [SerializeField]
        private int m_Right;

        public int left
        {
            get { return this.m_Left; }
            set { this.m_Left = value; }
        }

        public int right
        {
            get { return this.m_Right; }
            set { this.m_Right = value; }
        }
    }
}
