// Stand-in for the Unity engine: Toggle (an on/off control that raises onValueChanged when its state changes).
using System;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Toggle : Selectable
    {
        [Serializable]
        public class ToggleEvent : UnityEvent<bool>
        {
        }

        private bool m_IsOn;

        private ToggleEvent m_OnValueChanged = new ToggleEvent();

        public ToggleEvent onValueChanged
        {
            get { return this.m_OnValueChanged; }
            set { this.m_OnValueChanged = value; }
        }

        public bool isOn
        {
            get { return this.m_IsOn; }
            // There is no ToggleGroup in this stub, so turning a toggle on never turns off others
            // and no checkmark graphic is updated.
            set
            {
                if (this.m_IsOn == value)
                {
                    return;
                }
                this.m_IsOn = value;
                this.m_OnValueChanged.Invoke(value);
            }
        }
    }
}
