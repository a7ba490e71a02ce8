/*
 * Drives a room's head-of-department button: it hides while the global assign mode is active, and
 * it stops blocking raycasts while the medicine cabinet is open. A click opens the
 * head-of-department info dialog unless another dialog is already showing. Setup mirrors the
 * button once for a left-side room.
 */
using PelnoLor.Prototype;
using PelnoLor.UI;
using UnityEngine;
using UnityEngine.UI;

// Required File Dependencies:
using NonPlayerCharacter;
using Prototypes = PelnoLor.Prototype.Prototypes;

namespace PelnoLor.UI
{
    public class RoomHeadOfDepartment : UIItem
    {
        // Private variables
        private Hospital.HospitalRoom room;
        /// <summary>
        /// Set by the global assign-mode events and read by Refresh to hide the button.
        /// </summary>
        private bool isInAssignMode;
        public RoomHeadOfDepartment() : base()
        {
        }
        protected override void Awake()
        {
            base.Awake();

            Hospital.HospitalRoom.Assign.Enabled += OnAssignEnabled;
            Hospital.HospitalRoom.Assign.Disabled += OnAssignDisabled;
            Hospital.HospitalRoom.Assign.Aborted += OnAssignDisabled;
            CabinetMedicines.Opened += Deactivate;
            CabinetMedicines.Closed += Activate;

            this.GetComponent<Button>().onClick.AddListener(this.OnClicked);
        }

        public void Activate(CabinetMedicines trigger)
        {
            GetComponent<CanvasGroup>().blocksRaycasts = true;
        }

        public void Deactivate(CabinetMedicines trigger)
        {
            GetComponent<CanvasGroup>().blocksRaycasts = false;
        }

        public void Setup(Hospital.HospitalRoom room)
        {
            this.room = room;
            if (this.room.Data.IsLeft)
            {
                // A 180 turn about Y mirrors the button once at setup; side swaps don't change it
                // afterwards.
                transform.Rotate(new Vector3(0, 180));
            }
        }

        private void OnAssignEnabled()
        {
            isInAssignMode = true;

            Refresh();
        }

        private void OnAssignDisabled()
        {
            isInAssignMode = false;

            Refresh();
        }

        private void Refresh()
        {
            // Aborting assign mode counts as disabling it, so the button reappears in both cases.
            gameObject.SetActive(!isInAssignMode);
        }

        private void OnClicked()
        {
            // No info dialog opens while any dialog is open.
            if (DialogContainer.Instance.IsDialogOpen)
            {
                return;
            }

            DialogContainer.Instance.Get<HeadOfDepartmentInfoDialog>().Open();
        }

        private void OnDestroy()
        {
            // Each handler added in Awake is removed here, so these static events keep no
            // destroyed buttons.
            CabinetMedicines.Opened -= Deactivate;
            CabinetMedicines.Closed -= Activate;
            Hospital.HospitalRoom.Assign.Enabled -= OnAssignEnabled;
            Hospital.HospitalRoom.Assign.Disabled -= OnAssignDisabled;
            Hospital.HospitalRoom.Assign.Aborted -= OnAssignDisabled;
        }
    }
}
