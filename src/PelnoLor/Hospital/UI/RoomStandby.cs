/*
 * Shows or hides a room's standby indicator according to the room's state. Setup binds it to a
 * HospitalRoom and subscribes Check and related handlers to room-assignment, medicine and room
 * events. Check sends treatment-type rooms to CheckTreatmentRoom and pharmacies to CheckPharmacy,
 * and both of these call Open or Close. Separately, cabinet open and close events toggle whether
 * the indicator's CanvasGroup blocks raycasts. OnDestroy reads parent to remove the handlers Setup
 * added.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace PelnoLor.Hospital.UI
{
    public class RoomStandby : PelnoLor.UI.UIItem, PelnoLor.UI.IOpenClose
    {
        public bool IsOpen { get; private set; }

        public void Close()
        {
            if (IsOpen)
            {
                this.IsOpen = false;
            }

            // Hides the GameObject on every call, even when IsOpen was already false.
            this.GetComponent<Image>().gameObject.SetActive(false);
        }

        public void Open()
        {
            // While the tutorial is active, the indicator never opens and IsOpen keeps its
            // previous value.
            if (Tutorial.Controller.Instance.IsActive == true) return;

            if (!IsOpen)
            {
                this.IsOpen = true;
            }
            this.GetComponent<Image>().gameObject.SetActive(true);
        }

        public void Activate(PelnoLor.UI.CabinetMedicines trigger)
        {
            this.GetComponent<CanvasGroup>().blocksRaycasts = true;
        }

        public void Deactivate(PelnoLor.UI.CabinetMedicines trigger)
        {
            // A cabinet inside this room leaves the raycast setting unchanged; a cabinet anywhere
            // else makes the indicator ignore raycasts.
            if (trigger.transform.IsChildOf(this.parent.transform))
            {
                return;    
            }
            this.GetComponent<CanvasGroup>().blocksRaycasts = false;
        }

        private void ListenToCabinet()
        {
            PelnoLor.UI.CabinetMedicines.Opened += Deactivate;
            PelnoLor.UI.CabinetMedicines.Closed += Activate;
        }

        private HospitalRoom parent;

        public void Setup(HospitalRoom room)
        {
            this.parent = room;
            // As the first sibling, the indicator is drawn behind the other UI elements under the
            // same parent.
            this.transform.SetAsFirstSibling();
            // Assign mode closes the indicator when it is enabled and re-evaluates it when it is
            // disabled or aborted.
            HospitalRoom.Assign.Enabled += this.Close;
            HospitalRoom.Assign.Disabled += this.Check;
            HospitalRoom.Assign.Aborted += this.Check;

            if (this.parent.Data.IsPharmacy)
            {
                // Pharmacies react to global medicine changes, while treatment rooms react to
                // their own holder slots and the end of a rest period.
                Medicine.Medicines.Instance.HasChanged += this.Check;
            }
            else if (this.parent.Data.IsTreatment)
            {
                this.parent.Holder.HasChanged += this.OnHolderHasChanged;
                this.parent.Data.RestEnded += this.OnRoomFinished;
            }
            this.parent.Data.BuildFinished += this.OnRoomFinished;
            // Close followed by Check sets the starting state; for room types that Check ignores,
            // the indicator stays closed.
            this.Close();
            this.Check();

            this.ListenToCabinet();
        }

        private void OnDestroy()
        {
            HospitalRoom.Assign.Enabled -= this.Close;
            HospitalRoom.Assign.Disabled -= this.Check;
            HospitalRoom.Assign.Aborted -= this.Check;

            PelnoLor.UI.CabinetMedicines.Opened -= Deactivate;
            PelnoLor.UI.CabinetMedicines.Closed -= Activate;

            this.parent.Data.BuildFinished -= this.OnRoomFinished;
            if (this.parent.Data.IsTreatment)
            {
                this.parent.Holder.HasChanged -= this.OnHolderHasChanged;
                this.parent.Data.RestEnded -= this.OnRoomFinished;
            }
            else if (this.parent.Data.IsPharmacy)
            {
                Medicine.Medicines.Instance.HasChanged -= this.Check;
            }
        }

        private void Check()
        {

            // Intensive care and special treatment rooms use the treatment check as well, although
            // Setup subscribes holder changes only for IsTreatment rooms.
            if (parent.Data.IsTreatment || parent.Data.IsIntensiveCareUnit || parent.Data.IsSpecialTreatment)
            {
                this.CheckTreatmentRoom();
            }
            else if (parent.Data.IsPharmacy)
            {
                this.CheckPharmacy();
            }
        }

        private void CheckTreatmentRoom()
        {
            // Special treatment rooms hide the indicator as soon as a patient is present; with no
            // patient, nothing changes.
            if (parent.Data.IsSpecialTreatment)
            {
                if (this.parent.Holder.Slots.Contains<NonPlayerCharacter.PatientData>())
                {
                    this.Close();
                }
            }
            else
            {
                // Other treatment rooms hide the indicator only when both a patient and a doctor
                // occupy slots; for example, a patient alone keeps it open.
                if (this.parent.Holder.Slots.Contains<NonPlayerCharacter.PatientData>() && this.parent.Holder.Slots.Contains<NonPlayerCharacter.DoctorData>())
                {
                    this.Close();
                }
                else
                {
                    this.Open();
                }
            }
        }

        private void CheckPharmacy()
        {
            // A pharmacy shows the indicator while idle and hides it while producing.
            if (this.parent.Data.IsProducing)
            {
                this.Close();
            }
            else
            {
                this.Open();
            }
        }

        private void OnNPCLeft(NonPlayerCharacter.NPC trigger)
        {
            this.CheckTreatmentRoom();
        }

        private void OnNPCArrived(NonPlayerCharacter.NPC trigger)
        {
            this.CheckTreatmentRoom();
        }

        private void OnHolderHasChanged()
        {
            this.CheckTreatmentRoom();
        }

        private void OnProductionStarted()
        {
            
        }

        private void OnProductionCollected()
        {

        }

        /// <summary>
        /// A finished build or rest period reopens the indicator directly, without running Check.
        /// </summary>
        private void OnRoomFinished(Data.HospitalDataRoom trigger)
        {
            this.Open();
        }
    }
}
