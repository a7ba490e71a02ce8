/*
 * Makes the cabinet object in a room clickable and toggles that room's medicine cabinet pop-up.
 * The Room property finds the room UI beneath this object's grandparent once and caches it, and
 * IsOpen reads the CabinetMedicines beneath that UI. Click acts only when the room's first patient
 * is in a Treatment with medicine available. Closing is blocked during the main tutorial, and
 * opening is blocked while another treatment room with a patient has focus. Before opening, it
 * focuses the room unless the saved DisabledCamera flag is set, and it closes every other open
 * cabinet in the hospital.
 */
using UnityEngine;
using PelnoLor.Events;
using PelnoLor.Prototype;
using PelnoLor.Processes;
using PelnoLor.Hospital;
using PelnoLor.Hospital.UI;
using PelnoLor.UI;
using NonPlayerCharacter;
using UnityEngine.UI;
using System.Linq;
using Alvario.Modules.Processes;

public class RoomCabinet : MonoBehaviour, IClick, IInputEvent
{
    private PelnoLor.Hospital.UI.Room ui;

    public PelnoLor.Hospital.UI.Room Room
    {
        get
        {
            if (ui == null)
            {
                ui = transform.parent.parent.GetComponentInChildren<PelnoLor.Hospital.UI.Room>();
            }
            return ui;
        }
    }

    /// <summary>
    /// Always reports the cabinet as interactable; assignments are ignored.
    /// </summary>
    public bool Interactable { get { return true; } set { } }

    public bool IsOpen
    {
        get
        {
            CabinetMedicines cabinetUI = Room.GetComponentInChildren<CabinetMedicines>(true);
            if (cabinetUI == null)
            {
                return false;
            }

            return cabinetUI.IsOpen;
        }
    }

    private void Awake()
    {
        // set gameobject layer
        this.gameObject.layer = 10;
    }

    public void Click()
    {
        HospitalRoom room = Room.GetComponentInPredecessors<HospitalRoom>();
        // A room without a patient gives null here, and the click then does nothing.
        PatientData data = room.Data.Holder.Slots.First<PatientData>();
        if (data == null)
        {
            return;
        }

        Treatment treatment = data.Processor.Current as Treatment;
        if (treatment == null)
        {
            return;
        }

        if (!treatment.IsMedicineAvailable)
        {
            return;
        }

        CabinetMedicines cabinetUI = Room.GetComponentInChildren<CabinetMedicines>(true);
        if (cabinetUI != null)
        {
            if (cabinetUI.IsOpen)
            {
                if (Tutorial.Controller.Instance.IsActive && Tutorial.Controller.Instance.IsInMainTutorial)
                {
                    return;
                }

                // Close cabinet
                cabinetUI.Close();
                // Focus is not toggled when the camera is disabled in saved settings.
                if (room.HasFocus && !SaveHandler.Module.Get<bool>("DisabledCamera", false))
                {
                    room.SetFocus();
                }
            }
            else
            {
                bool _focus = false;
                // Checks the other treatment rooms that hold a patient. If any of them has focus,
                // this cabinet stays closed so the camera remains on that room.
                foreach (var patRoom in HospitalController.Instance.Active.Rooms.Where(r => r.Data.IsTreatment && r.Holder.Slots.Contains<PatientData>()).ToList())
                {
                    // Comparing instance ids keeps this cabinet's own room out of the check.
                    if (patRoom.GetInstanceID() == room.GetInstanceID())
                    {
                        continue;
                    }

                    if (patRoom.HasFocus)
                    {
                        _focus = true;
                    }
                }
                if (_focus) return;

                if (!room.HasFocus)
                {
                    // focus the room
                    if (!SaveHandler.Module.Get<bool>("DisabledCamera", false))
                    {
                        room.SetFocus();
                    }

                }
                // The hospital sits three levels above the room UI.
                Hospital hospital = Room.transform.parent.parent.parent.GetComponent<Hospital>();
                // close all open cabinets
                foreach (var cabinet in hospital.GetComponentsInChildren<CabinetMedicines>(true).Where(c => c.IsOpen))
                {
                    cabinet.Close();
                }

                // open cabinet
                cabinetUI.Open();
            }
        }
    }

    public void OnClick(Vector3 pos)
    {
        HospitalRoom room = Room.GetComponentInPredecessors<HospitalRoom>();
        // Raw clicks are forwarded to the room's pin handler instead of toggling the cabinet
        // directly.
        room.GetComponentInAnchestor<RoomPinHandler>().PerformClick();
    }
}
