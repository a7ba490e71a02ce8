/*
 * Base of the pins shown over NPCs and rooms. The pin handler that spawned a pin sets its type and
 * handler; Setup hands the pin its owner to customize itself (icon, sound), and a tap on the pin's
 * button is passed on to the handler.
 */
using UnityEngine;
using UnityEngine.UI;
using Alvario.Modules.Processes;

namespace PelnoLor.Hospital.UI
{
    public abstract class Pin : MonoBehaviour
    {
        [SerializeField]
        protected Image icon;

        [SerializeField]
        protected Image underlay;

        /// <summary>
        /// Gets or sets the handler that spawned this pin and handles its clicks.
        /// </summary>
        public PinHandler Handler { get; set; }

        /// <summary>
        /// Gets the kind of this pin.
        /// </summary>
        public PinTypes Type { get; internal set; }

        protected virtual void Awake()
        {
            Button button = GetComponent<Button>();
            if (button != null)
            {
                button.onClick.AddListener(OnClick);
            }
        }

        /// <summary>
        /// Customizes the pin for its owner (e.g. the patient data or the pin handler).
        /// </summary>
        public void Setup(object owner)
        {
            Customize(owner);
        }

        protected abstract void Customize(object obj);

        protected abstract void ListenTo(Process process, bool listen);

        private void OnClick()
        {
            if (Handler != null)
            {
                Handler.PerformClick();
            }
        }
    }
}
