/*
 * Customizes a pin for a hospital room so it shows the medicine that the room's treatment uses,
 * then plays the pin's appear sound. For intensive-care and special-treatment rooms the department
 * comes from the first patient's disease; for other rooms it comes from the room id. The first
 * medicine prototype of that department supplies the icon, which is sized to its sprite. The pin
 * is then moved sideways, mirrored for left-hand rooms, and it reacts to no processes.
 */
using System.Linq;
using UnityEngine;
using PelnoLor.Hospital;
using Alvario.Modules.Processes;
using Process = Alvario.Modules.Processes.Process;
using PelnoLor.Prototype;
using UnityEngine.UI;

namespace PelnoLor.Hospital.UI
{
    public class CabinetPin : Pin
    {
        protected sealed override void Customize(object obj)
        {
            this.icon = this.GetComponentInAnchestorsByName<Image>("img_MedIcon");

            if (obj is HospitalRoom)
            {
                HospitalRoom room = obj as HospitalRoom;
                string department;

                if (room.Data.IsIntensiveCareUnit || room.Data.IsSpecialTreatment)
                {
                    NonPlayerCharacter.PatientData patient = room.Holder.Slots.OfType<NonPlayerCharacter.PatientData>().FirstOrDefault();
                    if (patient == null)
                    {
                        // With no patient in such a room the method leaves early, so no icon is
                        // set and no sound plays.
                        return;
                    }

                    department = patient.Disease.Room;
                }
                else
                {
                    department = room.Data.RoomId;
                }

                Prototype.Medicine medicine = Prototypes.Instance.GetMedicinesByTreatmentRoom(department).FirstOrDefault();
                this.icon.sprite = SpriteResources.Instance.GetMedicine(medicine.Id);
                this.icon.GetComponent<RectTransform>().sizeDelta = new Vector2(this.icon.sprite.rect.width, this.icon.sprite.rect.height);

                // set position
                Vector3 pos = this.transform.localPosition;
                float x = room.Data.IsSpecialTreatment ? 18 : 26.8f;
                // Special-treatment pins sit 18 units out and others 26.8, and left rooms negate
                // the value. For example, a left special room gives x = -18.
                pos.x = x * (room.Data.IsLeft ? -1 : 1);
                this.transform.localPosition = pos;
            }

            SoundManager.Instance.InvokeSound(SoundManager.Sounds.MedicinePinAppears);
        }

        protected override void ListenTo(Process process, bool listen)
        {
            // nothing to do yet
        }
    }
}
