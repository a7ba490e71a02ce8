/*
 * Controls the add-patient button on a hospital room and opens the assign-patient dialog for that
 * room when clicked. The button hides while the room is full or locked, during the main tutorial,
 * and during patient assignment. Setup must run before any refresh, since RefreshPanel reads the
 * stored room; Setup also subscribes to room, cabinet and swap events and mirrors the button for
 * left-side rooms. Cabinet and swap events toggle whether the button's image receives clicks.
 */
using PelnoLor.Hospital.Data;
using PelnoLor.UI;
using NonPlayerCharacter;
using Tutorial;
using UnityEngine;
using UnityEngine.UI;


namespace PelnoLor.Hospital.UI
{
	public class RoomPatient: PelnoLor.UI.UIItem
	{
		private HospitalRoom room;
		private bool isInAssignMode;
		private bool isFlipped;

		/// <summary>
		/// The static assignment events are hooked here for the object's whole life; room events
		/// wait until Setup supplies the room.
		/// </summary>
		protected override sealed void Awake()
		{
			base.Awake();

			// register
			GetComponentInChildren<Button>().onClick.AddListener(OnClick);
			HospitalRoom.Assign.Enabled += OnAssignEnabled;
			HospitalRoom.Assign.Disabled += OnAssignDisabled;
			HospitalRoom.Assign.Aborted += OnAssignDisabled;
		}

		private void OnAssignEnabled()
		{
			this.isInAssignMode = true;
			this.RefreshPanel();
		}

		private void OnAssignDisabled()
		{
			this.isInAssignMode = false;
			this.RefreshPanel();
		}

		/// <summary>
		/// Ignores its argument and runs the parameterless refresh, so a handler that receives room
		/// data gives the same result.
		/// </summary>
		public void RefreshPanel(HospitalDataRoom data)
		{
			this.RefreshPanel();
		}

		public void RefreshPanel()
		{
            // In the main tutorial the button is hidden before the room is even read.
            if (Controller.Instance.IsActive && Controller.Instance.IsInMainTutorial)
            {
                this.gameObject.SetActive(false);
                return;
            }
            // By default one patient fills the room; observation rooms fill at three patients and
            // waiting rooms at four.
            bool isFull = this.room.Data.Holder.Slots.Contains<PatientData>();
            if (this.room.Data.IsObservation)
            {
                isFull = this.room.Data.Holder.Slots.OfType<PatientData>().Length == 3;
            } else if (this.room.Data.IsWaiting) {
                isFull = this.room.Data.Holder.Slots.OfType<PatientData>().Length == 4;
            }

            if (isFull) {
                this.gameObject.SetActive(false);
            }else {
			    // When the room is not full, the button shows only for unlocked rooms outside
			    // assignment mode.
			    this.gameObject.SetActive(this.room.Data.Unlocked && !this.isInAssignMode);
            }
		}

		public void Setup(HospitalRoom room)
		{
			if (room.Data.IsLobby || room.Data.IsBreak) {
				Destroy(this.gameObject);
			}
			this.room = room;
			this.room.Data.BuildFinished += this.RefreshPanel;
			this.room.Holder.HasChanged += this.RefreshPanel;
			this.room.Swapped += this.OnSwapped;

			// Left-side rooms are mirrored by a 180 degree turn about Y. isFlipped records this so
			// OnSwapped never turns the button twice.
			if (this.room.Data.IsLeft)
			{
				transform.Rotate(new Vector3(0f, 180f));
				this.isFlipped = true;
			}

            this.RefreshPanel();

            CabinetMedicines.Opened += this.Deactivate;
            CabinetMedicines.Closed += this.Activate;
            HospitalRoom.Swap.Enabled += this.Deactivate;
            HospitalRoom.Swap.Disabled += this.Activate;
        }

        /// <summary>
        /// Only swaps of this panel's own room matter; the mirror is then turned to match whether
        /// the room now sits on the left.
        /// </summary>
        private void OnSwapped(HospitalRoom trigger)
		{
			if (this.room != trigger) return;

			if (this.room.Data.IsLeft)
			{
				if (!this.isFlipped)
				{
					transform.Rotate(new Vector3(0f, 180f));
					this.isFlipped = true;
				}
			}
			else
			{
				if (this.isFlipped)
				{
					transform.Rotate(new Vector3(0f, -180f));
					this.isFlipped = false;
				}
			}
		}

		/// <summary>
		/// Toggling raycastTarget on the btn_AddPatient image lets clicks pass through while the
		/// cabinet or swap mode is active, without hiding the button.
		/// </summary>
		public void Activate()
		{
			this.GetComponentInAnchestorsByName<Image>("btn_AddPatient").raycastTarget = true;
		}

		public void Deactivate()
		{
			this.GetComponentInAnchestorsByName<Image>("btn_AddPatient").raycastTarget = false;
		}

		/// <summary>
		/// The overloads with a cabinet parameter ignore it; method-group binding picks whichever
		/// overload matches each event's delegate.
		/// </summary>
		public void Activate(CabinetMedicines trigger)
		{
			this.GetComponentInAnchestorsByName<Image>("btn_AddPatient").raycastTarget = true;
		}

		public void Deactivate(CabinetMedicines trigger)
		{
			this.GetComponentInAnchestorsByName<Image>("btn_AddPatient").raycastTarget = false;
		}

		private void OnClick()
		{
            // A click is ignored while another dialog is open.
            if (DialogContainer.Instance.IsDialogOpen)
            {
                return;
            }

			AssignPatientDialog dialog = DialogContainer.Instance.Get<AssignPatientDialog>();
			if (dialog == null) return;

			// The dialog is opened before Setup hands it this room.
			dialog.Open();
			dialog.Setup(this.room);
		}

		private void OnDestroy()
		{
            HospitalRoom.Assign.Enabled -= OnAssignEnabled;
			HospitalRoom.Assign.Disabled -= OnAssignDisabled;
			HospitalRoom.Assign.Aborted -= OnAssignDisabled;
            CabinetMedicines.Opened -= this.Deactivate;
            CabinetMedicines.Closed -= this.Activate;
            HospitalRoom.Swap.Enabled -= this.Deactivate;
            HospitalRoom.Swap.Disabled -= this.Activate;

            // Room subscriptions exist only after Setup, so they are removed only when a room and
            // its holder are present.
            if (this.room == null) return;
            if (this.room.Holder == null) return;
			this.room.Holder.HasChanged -= this.RefreshPanel;
			this.room.Data.BuildFinished -= this.RefreshPanel;
			this.room.Swapped -= this.OnSwapped;
        }
	}
}
