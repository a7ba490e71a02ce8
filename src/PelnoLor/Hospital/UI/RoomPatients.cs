/*
 * Shows a room's patient count against its free capacity as text, refreshed whenever the room's
 * holder changes. Awake finds the count and timer texts and hides the timer's parent. Setup stores
 * the room, then either shows that timer and shifts the panel in the lobby, or counter-rotates the
 * child images and texts in left rooms. It then subscribes and draws the first count.
 */
using UnityEngine;
using UnityEngine.UI;

namespace PelnoLor.Hospital.UI
{
	public class RoomPatients: PelnoLor.UI.UIItem
	{
		private Text patientCount;
		private Text timer;
		private GameObject patientTimer;
		private HospitalRoom room;

		protected override sealed void Awake()
		{
			base.Awake();

			// setup
			this.patientCount = this.GetComponentInAnchestorsByName<Text>("txt_PatientCount");
			this.timer = this.GetComponentInAnchestorsByName<Text>("txt_PatientTimer");
			if (this.timer != null) {
				// The timer text's parent is the object that is shown or hidden as a whole.
				this.patientTimer = this.timer.transform.parent.gameObject;
				this.patientTimer.SetActive( false );
			}
		}

		private void OnDestroy()
		{
			if (this.room == null) return;
            if (this.room.Data == null) return;
            if (this.room.Data.Holder == null) return;
            this.room.Data.Holder.HasChanged -= this.RefreshCount;
		}

		public void Setup(HospitalRoom room)
		{
			this.room = room;

			if (room.Data.IsLobby) {
				this.patientTimer.SetActive(true);
				transform.localPosition += new Vector3( Height * 2 - 3, 2, 0 );
			} else if (this.room.Data.IsLeft) {
				// rotate images by 180 degrees
				foreach (UnityEngine.UI.Image image in this.GetComponentsInChildren<UnityEngine.UI.Image>()) {
					// Each child image and text is turned on its own, so the panel's own
					// orientation stays unchanged.
					image.transform.Rotate(new Vector3(0f, 180f, 0f));
				}

				// rotate texts by 180 degrees
				foreach (UnityEngine.UI.Text text in this.GetComponentsInChildren<UnityEngine.UI.Text>()) {
					text.transform.Rotate(new Vector3(0f, 180f, 0f));
				}
			}

			this.room.Data.Holder.HasChanged += this.RefreshCount;
			this.RefreshCount();
		}

        public void RefreshTimer() {

        }

		public void RefreshCount()
		{
			int available = this.room.Data.Holder.Slots.CountOfType<NonPlayerCharacter.PatientData>();
			// Capacity is the holder's MinSize minus the doctors present, and in the lobby at
			// least one slot is always subtracted. For example, MinSize 5 with no doctor shows 0/4
			// in the lobby, while a room with MinSize 5, one doctor and two patients shows 2/4.
			int given = this.room.Data.Holder.MinSize - this.room.Data.Holder.Slots.CountOfType<NonPlayerCharacter.DoctorData>();
            
            if (this.room.Data.IsLobby) {
                given = this.room.Data.Holder.MinSize - Mathf.Max( 1, this.room.Data.Holder.Slots.CountOfType<NonPlayerCharacter.DoctorData>() );
            }
			this.patientCount.text = string.Format("{0}/{1}", available, given);
		}
	}
}
