/*
 * Shows a break room's doctor count against the minimum size of its holder, and the size of the
 * active hospital's waiting queue. Awake finds the text fields by name, hides the waiting-queue
 * panel and its button, and subscribes to queue additions and removals. Setup binds the room,
 * subscribes to its swap and holder-change events and performs the first refresh. Setup must run
 * before any queue event arrives, because RefreshCount and OnDestroy dereference room.
 */
using PelnoLor.Hospital.Data;
using PelnoLor.Language;
using PelnoLor.UI;
using NonPlayerCharacter;
using UnityEngine;
using UnityEngine.UI;


namespace PelnoLor.Hospital.UI
{
    public class RoomBreak : UIItem
    {
        Text doctorsCount;
        Text waitingQueueCount;

        HospitalRoom room;
        Image notification;
        int currentDoctors;
        /// <summary>
        /// True while the doctor circle and the waiting count are rotated for a left-side room; it
        /// keeps Setup and OnSwapped from rotating them twice.
        /// </summary>
        bool flipped;

        protected sealed override void Awake()
        {
            base.Awake();
            waitingQueueCount = this.GetComponentInAnchestorsByName<Text>("txt_DoctorsWaitingCount");
            doctorsCount = this.GetComponentInAnchestorsByName<Text>("txt_DoctorCount");
            notification = this.GetComponentInAnchestorsByName<Image>("img_Notification");

            //disable waitingqueue panel
            this.GetComponentInAnchestorsByName<RectTransform>("panel_WaitingQueue").gameObject.SetActive(false);

            //disable waitingqueue panel button
            Button button = this.GetComponentInAnchestorsByName<Button>("btn_DoctorCount");
            button.gameObject.SetActive(false);

            // Subscribes to whichever hospital is active at Awake; OnDestroy removes the handlers
            // from the hospital active at that later time, so both must be the same hospital.
            HospitalController.Instance.Active.Data.Waitingqueue.Added += OnWaitingQueueEvent;
            HospitalController.Instance.Active.Data.Waitingqueue.Removed += OnWaitingQueueEvent;
        }

        private void OnDestroy()
        {
            HospitalController.Instance.Active.Data.Waitingqueue.Added -= OnWaitingQueueEvent;
            HospitalController.Instance.Active.Data.Waitingqueue.Removed -= OnWaitingQueueEvent;
            room.Swapped -= OnSwapped;
            room.Data.Holder.HasChanged -= RefreshCount;
        }

        public void Setup(HospitalRoom room)
        {
            this.room = room;

            // Mirroring these two elements turns them back after the panel has been mirrored with
            // a left-side room.
            if (this.room.Data.IsLeft && !flipped)//Flip img_DoctorCircle, txt_DoctorsWaitingCount
            {
                Vector3 rotAmount = new Vector3(0, 180, 0);
                //flip img_DoctorCircle
                Image DoctorWalk = this.GetComponentInAnchestorsByName<Image>("img_DoctorCircle");
                DoctorWalk.transform.Rotate(rotAmount);
                //flip txt_DoctorsWaitingCount
                Text waitlistcount = this.GetComponentInAnchestorsByName<Text>("txt_DoctorsWaitingCount");
                waitlistcount.transform.Rotate(rotAmount);
                flipped = true;
            }
            this.room.Swapped += OnSwapped;
            room.Data.Holder.HasChanged += RefreshCount;

            // An initial refresh is needed because the counts otherwise update only on holder or
            // queue events.
            RefreshCount();
        }

        /// <summary>
        /// After a swap of this room, each queued doctor is snapped to the destination point the
        /// waiting queue now returns for it, and then the mirroring is matched to the room's new
        /// side.
        /// </summary>
        private void OnSwapped(HospitalRoom trigger)
        {
            if (trigger != this.room)
            {
                return;
            }

            //reset waitingqueue destination points on swap
            foreach(NPCData doctor in HospitalController.Instance.Active.Data.Waitingqueue.All)
            {
                (doctor.Parent as Doctor).SnapTo(HospitalController.Instance.Active.Data.Waitingqueue.GetDestinationPoint(doctor));
            }

            // The rotation happens only when the side changes: left needs flipped to be true and
            // right needs it false.
            if (this.room.Data.IsLeft)
            {
                if (!flipped)
                {
                    Vector3 rotAmount = new Vector3(0, 180, 0);
                    //flip img_DoctorCircle
                    Image DoctorWalk = this.GetComponentInAnchestorsByName<Image>("img_DoctorCircle");
                    DoctorWalk.transform.Rotate(rotAmount);
                    //flip txt_DoctorsWaitingCount
                    Text waitlistcount = this.GetComponentInAnchestorsByName<Text>("txt_DoctorsWaitingCount");
                    waitlistcount.transform.Rotate(rotAmount);
                    flipped = true;
                }
            } else
            {
                if (flipped)
                {
                    // A -180 degree turn undoes the earlier flip.
                    Vector3 rotAmount = new Vector3(0, -180, 0);
                    //flip img_DoctorCircle
                    Image DoctorWalk = this.GetComponentInAnchestorsByName<Image>("img_DoctorCircle");
                    DoctorWalk.transform.Rotate(rotAmount);
                    //flip txt_DoctorsWaitingCount
                    Text waitlistcount = this.GetComponentInAnchestorsByName<Text>("txt_DoctorsWaitingCount");
                    waitlistcount.transform.Rotate(rotAmount);
                    flipped = false;
                }
            }
        }

        public void RefreshCount()
        {
            // Doctors occupying holder slots are shown against the holder's minimum size; for
            // example, 2 doctors and a minimum of 3 give "2/3".
            currentDoctors = room.Data.Holder.Slots.CountOfType<DoctorData>();
            doctorsCount.text = currentDoctors + "/" + room.Data.Holder.MinSize;
            // The queue count belongs to the whole active hospital, not to this room.
            waitingQueueCount.text = HospitalController.Instance.Active.Data.Waitingqueue.Count.ToString();

            //show waitingqueue only if it is not empty
            this.GetComponentInAnchestorsByName<RectTransform>("panel_WaitingQueue").gameObject.SetActive(HospitalController.Instance.Active.Data.Waitingqueue.Count > 0);
            
        }

        /// <summary>
        /// Adapter that ignores the NPC argument and refreshes both counts.
        /// </summary>
        private void OnWaitingQueueEvent(NPCData npcData)
        {
            RefreshCount();
        }

        /// <summary>
        /// Toggles the doctors dialog: closes it when it is open, otherwise opens it on the break
        /// tab; does nothing while this panel is inactive.
        /// </summary>
        private void OpenDialog()
        {
            if (!isActiveAndEnabled)
            {
                return;
            }

            DoctorsDialog dialog = DialogContainer.Instance.Get<DoctorsDialog>();
            if (dialog == null) return;
            if (dialog.IsOpen)
            {
                dialog.Close();
                return;
            }

            dialog.Open();
            dialog.SetActiveTab(DoctorTabTypes.Break, string.Empty);
        }
    }
}
