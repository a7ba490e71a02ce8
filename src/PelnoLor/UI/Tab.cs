/*
 * Tab button with an active state. A click activates it, which plays a tab sound, may advance the
 * tutorial, swaps its background sprite and reports (Index, true) through OnStateChanged; TabBar
 * listens for that to switch the other tabs off.
 */
using PelnoLor.Exception;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace PelnoLor.UI
{
    public class Tab : UIItem
    {
        private bool active;
        public delegate void StateDelegate(int index, bool active);
        public StateDelegate OnStateChanged;
        private Button interactingButton;

        public bool IsActive
        {
            get { return active; }
            set
            {
                // Setting the same value does nothing, so the sprite is only reloaded on a real
                // change; this setter raises no OnStateChanged.
                if (active == value)
                    return;

                active = value;
                GetComponent<Image>().sprite = SpriteResources.Instance.GetFromPath(active
                    ? "Art/BackgroundTabActive"
                    : "Art/BackgroundTabInactive");
            }
        }

        public int Index { get; set; }

        protected override void Awake()
        {
            interactingButton = GetComponent<Button>();

            if (interactingButton == null)
                throw new UIException("Unable to find Tab's button! " + this);

            // Existing click listeners are removed so Click is the only handler.
            interactingButton.onClick.RemoveAllListeners();
            interactingButton.onClick.AddListener(Click);
        }

        public void OnClick()
        {
            this.Click();
        }

        private void Click()
        {
            Activate();
        }

        public void Activate()
        {
            if (IsActive)
                return;
            
            // The sound depends on whether the MedShopDialog held by DialogContainer is open.
            SoundManager.Instance.InvokeSound(DialogContainer.Instance.Get<MedShopDialog>().IsOpen
                ? SoundManager.Sounds.MovingTabPressed
                : SoundManager.Sounds.SolidTabPressed);

            // While the tutorial runs, activating the tab named btn_TabBoosters moves it to the
            // next step.
            if (Tutorial.Controller.Instance.IsActive)
                if (name.Equals("btn_TabBoosters"))
                    Tutorial.Controller.Instance.SetToNextStep();

            IsActive = true;

            if (OnStateChanged != null)
                OnStateChanged(Index, true);
        }

        public void Deactivate()
        {
            if (!IsActive)
                return;

            IsActive = false;

            if (OnStateChanged != null)
                OnStateChanged(Index, false);
        }
    }

}
