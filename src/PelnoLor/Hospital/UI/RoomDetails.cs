/*
 * Draws the row of icons above a hospital room: one slot per medicine a pharmacy produces or per
 * disease a treatment room treats. Awake collects and hides the slot images; Setup then binds to a
 * room, mirrors the panel for left-side rooms, fills the slots and subscribes to the room's focus
 * and swap events. Focus changes open or close the panel, and swap events re-mirror the icons when
 * the room changes side. ShowActiveDisease and ResetDiseaseIcons restyle the slots for a patient's
 * disease, and OnDestroy removes the handlers from the room that Setup stored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PelnoLor.Prototype;
using PelnoLor.UI;
using UnityEngine;
using UnityEngine.UI;

// Required File Dependencies:
using NonPlayerCharacter;
using Disease = PelnoLor.Prototype.Disease;
using Prototypes = PelnoLor.Prototype.Prototypes;

namespace PelnoLor.Hospital.UI
{
    public class RoomDetails : UIItem, IOpenClose
    {
        // Private variables
        private HospitalRoom parent;
        /// <summary>
        /// Slots in hierarchy order, so index i here lines up with index i of the sprite list built
        /// in Setup and of the disease array searched in ShowActiveDisease.
        /// </summary>
        private List<Image> icons = new List<Image>();
        /// <summary>
        /// Records whether the counter-rotation for a left-side room is applied, so OnSwapped
        /// applies or undoes it once per side change.
        /// </summary>
        private bool isFlipped;

        // Public properties
        public bool IsOpen { get; private set; }

        protected sealed override void Awake()
        {
            // Call parent
            base.Awake();

            // Detect icons
            foreach (var tmp in GetComponentsInChildren<Image>())
            {
                // Only images named img_Background count as slots; each one's child named img_Icon
                // receives the sprite later.
                if (tmp.name == "img_Background")
                {
                    icons.Add(tmp); // add icon
                    // Slots stay hidden until Setup activates one per medicine or disease; slots
                    // past that count stay hidden.
                    tmp.gameObject.SetActive(false); // deactivate ALL at the beginning
                }

            }

            // Close at the beginning
            Close();


        }

        private void OnDestroy()
        {
            this.parent.Focused -= this.Focused;
            this.parent.LostFocus -= this.Focused;
            this.parent.Swapped -= this.OnSwapped;
        }

        public void Setup(HospitalRoom room)
        {
            try
            {
                // Set information
                this.parent = room;
                // Both events go to the same handler, which reads room.HasFocus to decide between
                // opening and closing.
                this.parent.Focused += Focused;
                this.parent.LostFocus += Focused;

                // Turning the parent -180 about Y mirrors the whole panel for a left room; the
                // icons and the RoomBuildOverview get +180 so their net turn is 0 and they read
                // unmirrored.
                if (room.Data.IsLeft)
                {
                    transform.parent.Rotate(new Vector3(0, -180, 0));

                    foreach (var icon in icons)
                        icon.transform.Rotate(new Vector3(0, 180, 0));

                    transform.parent.GetComponentInChildren<RoomBuildOverview>().transform.Rotate(new Vector3(0, 180, 0));
                    isFlipped = true;
                }

                parent.Swapped += OnSwapped;

                // Retrieve Sprited from Prototype
                List<Sprite> returns = new List<Sprite>();

                switch (room.Entry.Type)
                {
                    case "pharmacy":
                        // Pharmacy rooms get one icon per medicine produced by this room's id,
                        // with the path built from each medicine's Room value.
                        Prototype.Medicine[] _medicines = Prototypes.Instance.GetMedicinesByProductionRoom(parent.Entry.Id);
                        foreach (Prototype.Medicine medicine in _medicines)
                        {
                            returns.Add(SpriteResources.Instance.GetFromPath("Art/Medicines/icon_" + medicine.Room));
                        }
                        // The first returns.Count slots also swap their background to the medicine
                        // cabinet sprite.
                        for ( int i =0; i < returns.Count; i++)

                        {
                            icons[i].sprite = SpriteResources.Instance.GetFromPath( "Art/MedicineCabinet/bg_medicine_normal" );
                        }

                        break;
                    case "treatment":
                        // Treatment rooms get one icon per disease listed for this room's id.
                        Disease[] _diseases = Prototypes.Instance.GetDiseases(parent.Entry.Id);
                        foreach (Disease disease in _diseases)
                            returns.Add(SpriteResources.Instance.GetFromPath("Art/Diseases/icon_" + disease.Id));
                        break;
                    // Any other room type leaves the list empty, so every slot stays hidden.
                    default:
                        break;
                }

                // More entries than slots throws an index error, which the catch below turns into
                // a warning, leaving the later slots unfilled.
                for (int index = 0; index < returns.Count; index++)
                {
                    icons[index].gameObject.SetActive(true);
                    // The search includes inactive children, so img_Icon is found even if it is
                    // disabled.
                    var image = icons[index].GetComponentsInChildren<Image>(true).Where(img => img.name == "img_Icon").FirstOrDefault();
                    image.sprite = returns[index];
                    
                    // Pharmacy icons are reset to scale 1 with a zero top-right offset, so they
                    // stretch to their background's corner.
                    if (room.Data.IsPharmacy)
                    {
                        // Change size
                        image.transform.localScale = new Vector3( 1, 1 );
                        image.transform.GetComponent<RectTransform>().offsetMax = new Vector3( 0, 0 );
                    }
                }
            }
            catch (System.Exception ex)
            {
                // Any failure only logs its message; steps already done, such as event
                // subscriptions and rotations, stay in place.
                Debug.LogWarning("[RoomDetails.Setup(" + ex.Message + ")]");
            }
        }

        private void OnSwapped(HospitalRoom trigger)
        {
            if (parent != trigger) return;

            // Nothing happens while side and isFlipped already agree. Only treatment rooms turn
            // their icons, but isFlipped follows the side for every room type.
            if (parent.Data.IsLeft && isFlipped == false)
            {
                if (parent.Data.IsTreatment)
                {
                    foreach (var icon in icons)
                        icon.transform.Rotate(new Vector3(0, 180, 0));

                    if (transform.parent.GetComponentInChildren<RoomBuildOverview>() != null)
                        transform.parent.GetComponentInChildren<RoomBuildOverview>().transform.Rotate(new Vector3(0, 180, 0));
                }

                isFlipped = true;
            }
            else if (parent.Data.IsLeft == false && isFlipped == true)
            {
                if (parent.Data.IsTreatment)
                {
                    foreach (var icon in icons)
                        icon.transform.Rotate(new Vector3(0, -180, 0));

                    if (transform.parent.GetComponentInChildren<RoomBuildOverview>() != null)
                        transform.parent.GetComponentInChildren<RoomBuildOverview>().transform.Rotate(new Vector3(0, -180, 0));
                }

                isFlipped = false;
            }
        }

        private void ShowActiveDisease(NPC npc)
        {
            // Set Object Active
            gameObject.SetActive(true);

            // Select
            PatientData _patientData = (npc as Patient).Data as PatientData;
            // If no disease matches the patient's, the index stays 0 and the first slot is styled.
            int _diseaseIndex = 0;
            int _index = 0;

            Disease[] _diseases = Prototypes.Instance.GetDiseases(parent.Entry.Id);
            foreach (Disease _disease in _diseases)
            {
                if (_disease.Equals(_patientData.Disease))
                    _diseaseIndex = _index;
                _index++;
            }

            // Improved Search
            Image[] _images = icons[_diseaseIndex].gameObject.GetComponentsInChildren<Image>();
            // GetComponentsInChildren includes the slot's own Image, so the match can be the slot
            // background itself.
            Image _diseaseImage = _images.Where(img => img.name.Contains("Background")).FirstOrDefault();
            // The background sprite is picked by the patient's disease quality value and shown at
            // 11 by 11, larger than the 8 by 8 that ResetDiseaseIcons restores.
            _diseaseImage.sprite = SpriteResources.Instance.GetFromPath(string.Format("Art/RoomUI/disease_bg_quality_{0}", _patientData.DiseaseQualityValue));
            _diseaseImage.GetComponent<LayoutElement>().minWidth = 11;
            _diseaseImage.GetComponent<LayoutElement>().minHeight = 11;
        }

        private void ResetDiseaseIcons()
        {
             // Every slot is reactivated and set back to the unknown background, including slots
             // Setup left hidden.
             for ( int _indexIcon = 0; _indexIcon < icons.Count; _indexIcon++ )
            {
                Image _icon = icons[_indexIcon];
                _icon.gameObject.SetActive( true );
                _icon.sprite = SpriteResources.Instance.GetFromPath( "Art/RoomUI/disease_bg_unknown" );
                _icon.GetComponent<LayoutElement>().minWidth = 8;
                _icon.GetComponent<LayoutElement>().minHeight = 8;
            }

        }

        public void TransformDiseasePanel(int num = 1)
        {
            // Hides every slot except index num (1 by default) and adds a treatment panel as this
            // object's first child for that index; a num at or past the slot count hides all slots
            // and adds nothing.
            for (int i = 0; i < icons.Count; i++)
            {
                if (i != num)
                    icons[i].gameObject.SetActive(false);
                else
                {
                    GameObject _go = Instantiate(PrefabResources.Instance.Get("Prefabs/IngameUI/Room/panel_Treatment"));
                    _go.transform.SetParent(transform, false);
                    _go.transform.SetAsFirstSibling();
                }
            }
        }

        private void Focused(HospitalRoom room)
        {
            // Opens only while the room has focus and its holder has no PatientData in its slots.
            if (room.HasFocus && !room.Holder.Slots.Contains<PatientData>())
                Open();
            else
                Close();
        }

        public void Open()
        {
            gameObject.SetActive(true);
            IsOpen = true;
        }

        public void Close()
        {
            gameObject.SetActive(false);
            IsOpen = false;
        }

        private void Enable(NPC npc)
        {
            if (npc is Doctor) return;
            // Doctors and NPCs that don't fit this room are ignored; opening comes before
            // ShowActiveDisease so the panel is active when restyled.
            if (!npc.FitsTo(parent)) return;

            Open();

            ShowActiveDisease(npc);
        }

        private void Disable(NPC npc)
        {
            if (npc is Doctor) return;
            // Does nothing if the panel is already closed, so the icons are reset only once.
            if (!IsOpen) return;

            ResetDiseaseIcons();

            Close();
        }
    }
}
