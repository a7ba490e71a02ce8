/*
 * Base of the components that show the pins of an NPC or a room. A handler has at most one pin at
 * a time: SpawnPin replaces the current pin with a new one of the given kind, which the subclass
 * customizes. A click on the pin (or PerformClick) is announced with the static Clicked event and
 * handled by the subclass. While the handler is inactive (e.g. its NPC walks) its pin is hidden.
 * While the AutoPin booster is active, an activity pin is collected for the player, using up one use.
 * The handler attaches to processes as the process panels do (ProcessListenerUserInterface).
 */
using PelnoLor.Boosters;
using PelnoLor.UI;

namespace PelnoLor.Hospital.UI
{
    public abstract class PinHandler : ProcessListenerUserInterface
    {
        protected Pin currentPin;

        private bool isActive;
        private bool isListeningToNPCs;

        /// <summary>
        /// Raised when the pin of any handler is clicked.
        /// </summary>
        public static event PinEventHandler Clicked;

        /// <summary>
        /// Gets whether the handler shows its pin and takes clicks.
        /// </summary>
        public bool IsActive
        {
            get { return isActive; }
        }

        /// <summary>
        /// Clicks the given pin for the player (auto collecting), if it is still the pin of its handler.
        /// </summary>
        public static void AutoCollect(Pin pin)
        {
            if (pin == null || pin.Handler == null || pin.Handler.currentPin != pin)
            {
                return;
            }

            pin.Handler.PerformClick();
        }

        protected override void Awake()
        {
            isActive = true;
        }

        /// <summary>
        /// Shows or hides the pin and lets the handler take clicks or not.
        /// </summary>
        public void SetActive(bool active)
        {
            isActive = active;

            if (currentPin != null)
            {
                currentPin.gameObject.SetActive(active);
            }
        }

        /// <summary>
        /// Clicks the current pin.
        /// </summary>
        public void PerformClick()
        {
            if (currentPin == null)
            {
                return;
            }

            if (Clicked != null)
            {
                Clicked(this, new PinEventArgs(currentPin));
            }

            Click();
        }

        /// <summary>
        /// Replaces the current pin with a new pin of the given kind.
        /// </summary>
        public Pin SpawnPin(PinTypes type)
        {
            DestroyCurrentPin();

            currentPin = PinFactory.Create(type, transform);
            currentPin.Handler = this;
            currentPin.gameObject.SetActive(isActive);

            if (type == PinTypes.Activity && BoosterController.Instance.HasActive(Boosts.AutoPin))
            {
                BoosterController.Instance.Reduce(Boosts.AutoPin, 1);
                GameController.Instance.AddAutoCollectable(currentPin);
            }

            CustomizeSpawnedPin(type);

            return currentPin;
        }

        /// <summary>
        /// Removes the current pin.
        /// </summary>
        public void DestroyCurrentPin()
        {
            if (currentPin == null)
            {
                return;
            }

            Destroy(currentPin.gameObject);
            currentPin = null;
        }

        /// <summary>
        /// Gets whether the handler still has to start listening to the NPCs (true only once).
        /// </summary>
        protected bool ShallListenToNPCs()
        {
            if (isListeningToNPCs)
            {
                return false;
            }

            isListeningToNPCs = true;
            return true;
        }

        /// <summary>
        /// Handles a click on the current pin.
        /// </summary>
        protected abstract void Click();

        /// <summary>
        /// Customizes the pin that was just spawned (currentPin).
        /// </summary>
        protected abstract void CustomizeSpawnedPin(PinTypes type);

        protected abstract void ListenToNPCs();
    }
}
