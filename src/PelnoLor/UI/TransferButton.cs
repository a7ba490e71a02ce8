/*
 * Shows the patient-transfer button from player level 5 and toggles the transfer dialog on click.
 * Visibility is decided when the hospital finishes building; while the button is hidden it
 * rechecks on each level-up and stops listening once shown. Focus moves the camera onto the
 * button.
 */
using PelnoLor.Core;
using PelnoLor.Hospital;
using UnityEngine;
using UnityEngine.UI;

namespace PelnoLor.UI
{
    public class TransferButton : UIItem
    {
        private bool hasFocus;

        private bool isVisible;

        public TransferButton()
        {
        }

        /// <summary>
        /// Enters camera focus mode at the button's world x and y, once; hasFocus is never cleared
        /// here, so later calls do nothing.
        /// </summary>
        public void Focus()
        {
            if (!this.hasFocus)
            {
                CameraControl.Instance.EnterFocusMode(base.transform.position.x, base.transform.position.y);
                this.hasFocus = true;
            }
        }

        private bool GetVisibility()
        {
            return GameController.Instance.Player.Level >= 5;
        }

        private void OnClicked()
        {
            if (!this.isVisible)
            {
                return;
            }
            TransferPatientsDialog transferPatientsDialog = DialogContainer.Instance.Get<TransferPatientsDialog>();
            if (transferPatientsDialog == null)
            {
                return;
            }
            // Clicking while the dialog is open closes it.
            if (transferPatientsDialog.IsOpen)
            {
                transferPatientsDialog.Close();
                return;
            }
            transferPatientsDialog.Open();
        }

        private void OnIsInitialized()
        {
            this.isVisible = this.GetVisibility();
            base.gameObject.SetActive(this.isVisible);
            if (!this.isVisible)
            {
                GameController.Instance.Player.LeveledUp += this.OnPlayerLeveledUp;
            }
            // Removed after the first build event, so later builds do not run this again.
            HospitalController.Instance.BuildedHospital -= this.OnIsInitialized;
        }

        private void OnPlayerLeveledUp(Player player)
        {
            this.isVisible = this.GetVisibility();
            if (this.isVisible)
            {
                // Unsubscribes once the level reaches 5, since the button stays visible
                // afterwards.
                GameController.Instance.Player.LeveledUp -= this.OnPlayerLeveledUp;
            }
            base.gameObject.SetActive(this.isVisible);
        }

        protected override void Awake()
        {
            base.Awake();
            HospitalController.Instance.BuildedHospital += this.OnIsInitialized;
            base.GetComponent<Button>().onClick.AddListener(this.OnClicked);
            // Hidden from Awake until OnIsInitialized runs, because isVisible starts false.
            base.gameObject.SetActive(this.isVisible);
        }
    }
}
