/*
 * Runs a room's medicine cabinet pop-up, which holds a row with one premium item and a row of
 * normal medicine items. Awake finds both rows, makes any camera drag, zoom or focus loss close
 * the cabinet, and loads the shared item prefab once for all instances. Setup binds the room,
 * mirrors the view for left-hand rooms, follows swaps and, for intensive-care and
 * special-treatment rooms, data changes, and then leaves the cabinet closed. Open creates the
 * items on first use and points them at the current patient afterwards. Open and Close toggle the
 * cabinet raycaster and raise the static Opened and Closed events, but the object itself is
 * deactivated only when the close animation reports OutEnd.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using PelnoLor.Hospital;
using PelnoLor.Hospital.Data;

namespace PelnoLor.UI
{
    public class CabinetMedicines : UIItem, IOpenClose
    {
        public delegate void CabinetCallback(CabinetMedicines trigger);
        public static event CabinetCallback Opened;
        public static event CabinetCallback Closed;

        public bool IsOpen { get; private set; }

        private HorizontalLayoutGroup premiumMedicines;
        private HorizontalLayoutGroup normalMedicines;

        private bool initialized;
        private HospitalRoom room;
        /// <summary>
        /// Tracks whether the view is currently rotated by 180 degrees, so swaps rotate it only
        /// when the side actually changes.
        /// </summary>
        private bool isFlipped;

        /// <summary>
        /// Static, so the first instance loads the prefab and every later one reuses it.
        /// </summary>
        private static GameObject medPrefab;

        protected override void Awake()
        {
            base.Awake();

            this.premiumMedicines = this.GetComponentInAnchestorsByName<HorizontalLayoutGroup>("panel_MedPrem");
            this.normalMedicines = this.GetComponentInAnchestorsByName<HorizontalLayoutGroup>("panel_MedNormal");

            CameraControl.Instance.OnDrag += Close;
            CameraControl.Instance.OnZoom += Close;
            // Close checks IsOpen first, so these camera events do nothing while the cabinet is
            // already closed.
            CameraControl.Instance.OnLostFocus += Close;

            if (medPrefab == null)
            {
                medPrefab = PrefabResources.Instance.Get("Prefabs/IngameUI/Room/MedicineCabinet/item_CabinetMedicine");
            }
        }

        /** Initialize medicine cabinet UI. */
        public void Setup(HospitalRoom room)
        {

            this.room = room;
            if (this.room == null)
            {
                return;
            }

            if (this.room.Data.IsLeft)
            {
                base.transform.Rotate(new Vector3(0, 180, 0));
                this.GetComponentInAnchestorsByName<Image>("img_CabinetPointer").transform.parent.Rotate(new Vector3(0, 180, 0));
                this.isFlipped = true;
            }

            this.room.Swapped += this.OnSwapped;

            

            if (this.room.Data.IsIntensiveCareUnit || this.room.Data.IsSpecialTreatment)
            {
                // Only rooms whose medicine depends on the patient's disease are refreshed when
                // their data changes. OnDestroy removes this handler under the same condition.
                this.room.Data.Changed += Refresh;
            }

            // IsOpen is forced to true so that Close passes its guard and runs in full: it plays
            // the close animation, re-enables the raycaster and raises Closed. Close reads
            // room.HasFocus, so the room has to be assigned first, as it is above.
            this.IsOpen = true;
            this.Close();
        }

        /** Room swapped event handler. */
        private void OnSwapped(HospitalRoom trigger)
        {
            // Swaps of other rooms are ignored.
            if (this.room != trigger)
            {
                return;
            }

            if (this.room.Data.IsLeft)
            {
                if (!this.isFlipped)
                {
                    base.transform.Rotate(new Vector3(0, 180, 0));
                    this.GetComponentInAnchestorsByName<Image>("img_CabinetPointer").transform.parent.Rotate(new Vector3(0, 180, 0));
                    this.isFlipped = true;
                }
            }
            else
            {
                if (this.isFlipped)
                {
                    // Rotating by -180 undoes the earlier +180, on both the cabinet and the
                    // pointer's parent.
                    base.transform.Rotate(new Vector3(0, -180, 0));
                    this.GetComponentInAnchestorsByName<Image>("img_CabinetPointer").transform.parent.Rotate(new Vector3(0, -180, 0));
                    this.isFlipped = false;
                }
            }
        }

        private void OnDestroy()
        {
            if (CameraControl.Instance != null)
            {
                CameraControl.Instance.OnDrag -= Close;
                CameraControl.Instance.OnZoom -= Close;
                CameraControl.Instance.OnLostFocus -= Close;
            }

            if (this.room == null)
            {
                return;
            }

              if (this.room.Data.IsIntensiveCareUnit || this.room.Data.IsSpecialTreatment)
            {
                this.room.Data.Changed -= this.Refresh;
            }
        }

        /** Refresh UI content. */
        private void Refresh(HospitalDataRoom data)
        {
            // Before the first Open there are no items to update.
            if (!this.initialized)
            {
                return;
            }

            if (data.Holder.Slots.Count > 0)
            {
                NonPlayerCharacter.PatientData patient = data.Holder.Slots.First<NonPlayerCharacter.PatientData>();
                if (patient == null)
                {
                    return;
                }

                MedicineItem[] medItems = this.GetComponentsInChildren<MedicineItem>(true);
                for (int i = 0; i < medItems.Length; i++)
                {
                    // Each item keeps its own quality and only switches to the patient's disease
                    // room.
                    medItems[i].SetupForCabinetMedicines(0, patient.Disease.Room, medItems[i].Quality);
                }
            }
        }

        /** Instantiate medicine items. */
        private void Initialize()
        {
            // Later opens create no new items; they point the existing ones at the current
            // patient.
            if (this.initialized)
            {
                this.RefreshMeditems();
                return;
            }

            // Produces one premium item of quality 3, then normal items of quality 2, 1 and 0 as i
            // runs from 0 to 2.
            this.InstantiateMedItem(this.premiumMedicines, 3); 

            for (int i = 0; i < 3; i++)
            {
                this.InstantiateMedItem(this.normalMedicines, 3 - (i + 1));
            }

            this.initialized = true;
        }

        private void RefreshMeditems()
        {
            NonPlayerCharacter.PatientData patient = this.room.Holder.Slots.OfType<NonPlayerCharacter.PatientData>().FirstOrDefault();
            if (patient == null)
            {
                // Without a patient the items keep their previous setup.
                return;
            }

            MedicineItem[] medItems = this.GetComponentsInChildren<MedicineItem>(true);
            for (int i = 0; i < medItems.Length; i++)
            {
                medItems[i].SetupForCabinetMedicines(0, patient.Disease.Room, medItems[i].Quality);
            }
        }

        private void InstantiateMedItem(HorizontalLayoutGroup parent, int quality)
        {
            GameObject medItem = Instantiate(medPrefab);
            // Passing false keeps the prefab's local layout rather than its world position, so the
            // layout group can place it.
            medItem.transform.SetParent(parent.transform, false);

            if (this.room.Data.IsIntensiveCareUnit || this.room.Data.IsSpecialTreatment)
            {
                NonPlayerCharacter.PatientData patient = this.room.Holder.Slots.OfType<NonPlayerCharacter.PatientData>().FirstOrDefault();
                if (patient == null)
                {
                    // In such a room with no patient the item is still created and parented, but
                    // it stays unconfigured.
                    return;
                }

                medItem.GetComponent<MedicineItem>().SetupForCabinetMedicines(0, patient.Disease.Room, quality);
            }
            else
            {
                // Other rooms use their own entry id as the treatment room.
                medItem.GetComponent<MedicineItem>().SetupForCabinetMedicines(0, this.room.Entry.Id, quality);
            }
        }

        public void OnTransitionEvent(string transitionType = null)
        {
            // Null or empty transition names are ignored.
            if (transitionType == null || transitionType.Equals(""))
                return;


            switch (TransitionEvents.getEnumValue(transitionType))
            {
                case TransitionEvents.Events.InStart:
                    break;
                case TransitionEvents.Events.InEnd:
                    break;
                case TransitionEvents.Events.OutStart:
                    break;
                case TransitionEvents.Events.OutEnd:
                    // Deactivation waits for the end of the out transition so the close animation
                    // can finish playing.
                    gameObject.SetActive(false);
                    break;
                default:
                    break;
            }
        }

        /** Open cabinet medicines. */
        public void Open()
        {

            // Opening an already open cabinet does nothing.
            if (this.IsOpen) { return; }

            gameObject.SetActive(true);

            SoundManager.Instance.InvokeSound(SoundManager.Sounds.CabinetMedicinesIn);

            Animator animator = this.GetComponent<Animator>();
            if (animator != null)
            {
                animator.Play("CabinetUIOpen");                
            }

            // Set before Initialize runs and before Opened is raised, so handlers already see the
            // cabinet as open.
            this.IsOpen = true;
            this.Initialize();
            this.RefreshMaterials();

            // disable cabinet raycaster handler
            GameController.Instance.RaycastHandler.SetEnabled<CabinetRaycaster>(false);

            // invoke event
            if (Opened != null)
            {
                Opened(this);
            }            
          
        }

        /** Close cabinet medicines. */
        public void Close()
        {
           
            // Closing an already closed cabinet does nothing, so repeated calls from camera events
            // and from Setup have no effect.
            if (!this.IsOpen)
            {
                return;
            }

            Animator animator = this.GetComponent<Animator>();
            if (animator != null)
            {
                animator.Play("CabinetUIClose");
            }

            this.IsOpen = false;

            // enable cabinet raycaster handler
            GameController.Instance.RaycastHandler.SetEnabled<CabinetRaycaster>(true);

            // Unfocus room if player is in current room viewport
            if (this.room.HasFocus)
            {
                this.room.SetFocus();
            }

            // invoke event
            if (Closed != null)
            {
                Closed(this);
            }
        }
    }
}
