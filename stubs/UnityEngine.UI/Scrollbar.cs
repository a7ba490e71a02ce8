// Stand-in for the Unity engine: Scrollbar (a position between 0 and 1 that raises onValueChanged when it moves).
using System;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Scrollbar : Selectable
    {
        [Serializable]
        public class ScrollEvent : UnityEvent<float>
        {
        }

        private float m_Value;

        private ScrollEvent m_OnValueChanged = new ScrollEvent();

        public ScrollEvent onValueChanged
        {
            get { return this.m_OnValueChanged; }
            set { this.m_OnValueChanged = value; }
        }

        public float value
        {
            get { return this.m_Value; }
            // Unlike Unity, there is no numberOfSteps rounding and no handle is moved; only the
            // clamp, the change check and the event remain.
            set
            {
                float previous = this.m_Value;
                this.m_Value = Math.Clamp(value, 0f, 1f);
                if (previous == this.m_Value)
                {
                    return;
                }
                this.m_OnValueChanged.Invoke(this.m_Value);
            }
        }
    }
}
