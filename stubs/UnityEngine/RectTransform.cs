// Stand-in for the Unity engine: RectTransform, a Transform laid out as a rectangle inside its parent's rectangle
// (anchors, pivot, anchored position, size delta; plain math, no layout pass).
namespace UnityEngine
{
    public sealed class RectTransform : Transform
    {
        private Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f);
        private Vector2 m_AnchorMax = new Vector2(0.5f, 0.5f);
        private Vector2 m_AnchoredPosition = Vector2.zero;
        private Vector2 m_SizeDelta = new Vector2(100f, 100f);
        private Vector2 m_Pivot = new Vector2(0.5f, 0.5f);

        public enum Axis
        {
            Horizontal,
            Vertical
        }

        private RectTransform()
        {
        }

        // Replaces a plain Transform on the same GameObject (AddComponent<RectTransform>).
        internal void TakeOverFrom(Transform old)
        {
            m_Parent = old.m_Parent;
            m_LocalRotation = old.m_LocalRotation;
            m_LocalScale = old.m_LocalScale;
            children.AddRange(old.children);
            foreach (Transform child in children)
            {
                child.m_Parent = this;
            }
            old.children.Clear();
            if ((object)m_Parent != null)
            {
                int index = m_Parent.children.IndexOf(old);
                m_Parent.children[index] = this;
            }
            else
            {
                int index = FrameLoop.roots.IndexOf(old);
                if (index >= 0)
                {
                    FrameLoop.roots[index] = this;
                }
            }
            SetLocalPosition(old.m_LocalPosition);
        }

        // Copies the layout values (Instantiate).
        internal void CopyLayoutFrom(RectTransform source)
        {
            m_AnchorMin = source.m_AnchorMin;
            m_AnchorMax = source.m_AnchorMax;
            m_AnchoredPosition = source.m_AnchoredPosition;
            m_SizeDelta = source.m_SizeDelta;
            m_Pivot = source.m_Pivot;
        }

        public Vector2 anchorMin
        {
            get { return m_AnchorMin; }
            set { m_AnchorMin = value; }
        }

        public Vector2 anchorMax
        {
            get { return m_AnchorMax; }
            set { m_AnchorMax = value; }
        }

        public Vector2 anchoredPosition
        {
            get { return m_AnchoredPosition; }
            set { m_AnchoredPosition = value; }
        }

        public Vector2 sizeDelta
        {
            get { return m_SizeDelta; }
            set { m_SizeDelta = value; }
        }

        public Vector2 pivot
        {
            get { return m_Pivot; }
            set { m_Pivot = value; }
        }

        public Vector2 offsetMax
        {
            get { return m_AnchoredPosition + Vector2.Scale(m_SizeDelta, Vector2.one - m_Pivot); }
            set
            {
                Vector2 offset = value - offsetMax;
                m_SizeDelta += offset;
                m_AnchoredPosition += Vector2.Scale(offset, m_Pivot);
            }
        }

        // Sets the size along one axis, the anchors kept.
        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            Vector2 parentSize = ParentRect.size;
            if (axis == Axis.Horizontal)
            {
                m_SizeDelta.x = size - (m_AnchorMax.x - m_AnchorMin.x) * parentSize.x;
            }
            else
            {
                m_SizeDelta.y = size - (m_AnchorMax.y - m_AnchorMin.y) * parentSize.y;
            }
        }

        // The rectangle in local space (origin at the pivot).
        public Rect rect
        {
            get
            {
                Vector2 size = Size;
                return new Rect(-m_Pivot.x * size.x, -m_Pivot.y * size.y, size.x, size.y);
            }
        }

        private Rect ParentRect
        {
            get
            {
                RectTransform parentRect = m_Parent as RectTransform;
                return (object)parentRect == null ? new Rect(0f, 0f, 0f, 0f) : parentRect.rect;
            }
        }

        private Vector2 Size
        {
            get { return m_SizeDelta + Vector2.Scale(m_AnchorMax - m_AnchorMin, ParentRect.size); }
        }

        // Where the anchors put the pivot in the parent's space when anchoredPosition is zero.
        private Vector2 AnchorReference
        {
            get
            {
                Rect parentRect = ParentRect;
                Vector2 anchor = new Vector2(
                    m_AnchorMin.x + (m_AnchorMax.x - m_AnchorMin.x) * m_Pivot.x,
                    m_AnchorMin.y + (m_AnchorMax.y - m_AnchorMin.y) * m_Pivot.y);
                return parentRect.min + Vector2.Scale(parentRect.size, anchor);
            }
        }

        internal override Vector3 GetLocalPosition()
        {
            Vector2 p = AnchorReference + m_AnchoredPosition;
            return new Vector3(p.x, p.y, m_LocalPosition.z);
        }

        internal override void SetLocalPosition(Vector3 value)
        {
            m_AnchoredPosition = new Vector2(value.x, value.y) - AnchorReference;
            m_LocalPosition = new Vector3(0f, 0f, value.z);
        }
    }
}
