/*
 * Shows a help button once observation rooms matter and toggles the help dialog on its observation
 * page. The button starts hidden in Awake, decides visibility when the hospital finishes building
 * and, if it is still hidden, rechecks on every level-up until it becomes visible.
 */
using PelnoLor.Core;
using PelnoLor.Hospital;
using PelnoLor.Prototype;
using UnityEngine;
using UnityEngine.UI;

namespace PelnoLor.UI
{
    public class HelpButton : UIItem
    {
        private bool isVisible;

        public HelpButton()
        {
        }

        /// <summary>
        /// Visible when the hospital has at least one observation room, or when none exists yet but
        /// one is currently buildable.
        /// </summary>
        private bool GetVisibility()
        {
            if (HospitalController.Instance.Active.Data.Count("observation") == 0)
            {
                return Prototypes.Instance.GetIsCurrentlyBuildable("observation", HospitalController.Instance.Active.Data.Count("observation"));
            }
            return true;
        }

        private void OnClicked()
        {
            if (!this.isVisible)
            {
                return;
            }
            HelpDialog helpDialog = DialogContainer.Instance.Get<HelpDialog>();
            if (helpDialog == null)
            {
                return;
            }
            // A second click while the dialog is open closes it instead of reopening it.
            if (helpDialog.IsOpen)
            {
                helpDialog.Close();
                return;
            }
            helpDialog.Open();
            helpDialog.Show("Observation", false);
        }

        private void OnIsInitialized()
        {
            this.isVisible = this.GetVisibility();
            base.gameObject.SetActive(this.isVisible);
            if (!this.isVisible)
            {
                GameController.Instance.Player.LeveledUp += this.OnPlayerLeveledUp;
            }
            // Unhooks itself, so visibility is decided only on the first build event.
            HospitalController.Instance.BuildedHospital -= this.OnIsInitialized;
        }

        private void OnPlayerLeveledUp(Player player)
        {
            this.isVisible = this.GetVisibility();
            if (this.isVisible)
            {
                // Stops listening once visible, since nothing here hides the button again.
                GameController.Instance.Player.LeveledUp -= this.OnPlayerLeveledUp;
            }
            base.gameObject.SetActive(this.isVisible);
        }

        protected override void Awake()
        {
            base.Awake();
            HospitalController.Instance.BuildedHospital += this.OnIsInitialized;
            base.GetComponent<Button>().onClick.AddListener(this.OnClicked);
            // isVisible is still false here, so the button stays hidden until the build event.
            base.gameObject.SetActive(this.isVisible);
        }
    }
}
