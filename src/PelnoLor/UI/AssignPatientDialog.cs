/*
 * Lists the waiting patients of the lobby that fit a room, opened from the room's add-patient
 * button (RoomPatient). Each entry is a PatientItem; its assign button starts the assign mode for
 * that patient on the room and closes this dialog. txt_Empty shows when no patient fits.
 */
using System.Linq;
using PelnoLor.Hospital;
using NonPlayerCharacter;
using UnityEngine;
using UnityEngine.UI;

namespace PelnoLor.UI
{
    public class AssignPatientDialog : Dialog
    {
        private static GameObject itemPrefab;

        private VerticalList items;

        protected override void InitializeCustom()
        {
            if (itemPrefab == null)
            {
                itemPrefab = PrefabResources.Instance.Get("Prefabs/UI/Dialogs/Items/panel_PatientItem");
            }

            if (items == null)
            {
                items = this.GetComponentInAnchestorsByName<VerticalList>("panel_ListContainer");
            }
        }

        public void Setup(HospitalRoom room)
        {
            items.Clear();

            foreach (Patient patient in NPCController.Instance.GetPatientsInLobby().Where(p => p != null && p.FitsTo(room)))
            {
                PatientItem item = Instantiate(itemPrefab).GetComponent<PatientItem>();

                item.Setup(room, patient);

                items.Add(item);
            }

            this.GetComponentInAnchestorsByName<Text>("txt_Empty").gameObject.SetActive(items.Count == 0);
        }
    }
}
