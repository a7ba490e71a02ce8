// Stand-in for the Unity engine: Button (a control that raises onClick when clicked).
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Button : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent
        {
        }

        private ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick
        {
            get { return this.m_OnClick; }
            set { this.m_OnClick = value; }
        }

        /// <summary>
        /// A left click runs onClick while the button is active, enabled and interactable.
        /// </summary>
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left)
            {
                return;
            }
            if (!this.IsActive() || !this.IsInteractable())
            {
                return;
            }
            this.m_OnClick.Invoke();
        }
    }
}
