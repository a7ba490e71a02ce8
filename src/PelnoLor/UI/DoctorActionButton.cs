/*
 * A single button on a doctor row whose look and click action depend on a state. Setup swaps in a
 * layout prefab for that state and copies its sprite onto the button, and SetPrice then fills
 * price text inside that layout. Perform runs on click and dispatches on the stored state to
 * collect, skip, train, send to the break room, assign, hire or focus a room. Layout prefabs are
 * listed once in a static table keyed by state and loaded from resources on first use; ParentItem
 * supplies the doctor data and offer every action works on and must be set before a click.
 */
using PelnoLor.Exception;
using PelnoLor.Hospital;
using NonPlayerCharacter;
using PelnoLor.Processes;
using PelnoLor.Prototype;
using System;
using System.Collections.Generic;
using System.Linq;
using Alvario.Modules.Processes;
using UnityEngine;
using UnityEngine.UI;

namespace PelnoLor.UI
{
    public class DoctorActionButton : Button
    {
        /// <summary>
        /// One entry per state that has a layout; Empty has none, so Setup never builds a layout
        /// for it.
        /// </summary>
        private static readonly List<DoctorActionButton.LayoutPrefabEntry> paths;

        /// <summary>
        /// Row that owns this button; Perform reads its Data, its Offer and the doctor behind
        /// Data.Parent.
        /// </summary>
        public DoctorUIItem ParentItem
        {
            get;
            internal set;
        }

        /// <summary>
        /// Set only by Setup; Perform and SetPrice switch on it.
        /// </summary>
        private DoctorActionButton.States state;

        /// <summary>
        /// Instance of the layout prefab for the current state, parented under this button; null
        /// while Empty or before the first Setup.
        /// </summary>
        private GameObject currentLayout;

        /// <summary>
        /// Sparkle effect created the first time the Ready state is set up and kept for later
        /// calls.
        /// </summary>
        private GameObject effect;

        static DoctorActionButton()
        {
            List<DoctorActionButton.LayoutPrefabEntry> layoutPrefabEntries = new List<DoctorActionButton.LayoutPrefabEntry>();
            DoctorActionButton.LayoutPrefabEntry layoutPrefabEntry = new DoctorActionButton.LayoutPrefabEntry(DoctorActionButton.States.Ready, "layout_Action_Ready");
            layoutPrefabEntries.Add(layoutPrefabEntry);
            DoctorActionButton.LayoutPrefabEntry layoutPrefabEntry1 = new DoctorActionButton.LayoutPrefabEntry(DoctorActionButton.States.Skip, "layout_Action_Skip");
            layoutPrefabEntries.Add(layoutPrefabEntry1);
            DoctorActionButton.LayoutPrefabEntry layoutPrefabEntry2 = new DoctorActionButton.LayoutPrefabEntry(DoctorActionButton.States.AddFromWaiting, "layout_Action_Add");
            layoutPrefabEntries.Add(layoutPrefabEntry2);
            DoctorActionButton.LayoutPrefabEntry layoutPrefabEntry3 = new DoctorActionButton.LayoutPrefabEntry(DoctorActionButton.States.StartTraining, "layout_Action_Train");
            layoutPrefabEntries.Add(layoutPrefabEntry3);
            DoctorActionButton.LayoutPrefabEntry layoutPrefabEntry4 = new DoctorActionButton.LayoutPrefabEntry(DoctorActionButton.States.TreatmentRoom, "layout_Action_TreatmentRoom");
            layoutPrefabEntries.Add(layoutPrefabEntry4);
            DoctorActionButton.LayoutPrefabEntry layoutPrefabEntry5 = new DoctorActionButton.LayoutPrefabEntry(DoctorActionButton.States.Assign, "layout_Action_Assign");
            layoutPrefabEntries.Add(layoutPrefabEntry5);
            DoctorActionButton.LayoutPrefabEntry layoutPrefabEntry6 = new DoctorActionButton.LayoutPrefabEntry(DoctorActionButton.States.Choose, "layout_Action_Choose");
            layoutPrefabEntries.Add(layoutPrefabEntry6);
            DoctorActionButton.LayoutPrefabEntry layoutPrefabEntry7 = new DoctorActionButton.LayoutPrefabEntry(DoctorActionButton.States.Assigned, "layout_Action_Assigned");
            layoutPrefabEntries.Add(layoutPrefabEntry7);
            DoctorActionButton.LayoutPrefabEntry layoutPrefabEntry8 = new DoctorActionButton.LayoutPrefabEntry(DoctorActionButton.States.BuyHC, "layout_Action_BuyHC");
            layoutPrefabEntries.Add(layoutPrefabEntry8);
            DoctorActionButton.LayoutPrefabEntry layoutPrefabEntry9 = new DoctorActionButton.LayoutPrefabEntry(DoctorActionButton.States.BuySC, "layout_Action_BuySC");
            layoutPrefabEntries.Add(layoutPrefabEntry9);
            DoctorActionButton.paths = layoutPrefabEntries;
        }

        protected override void Awake()
        {
            base.Awake();
            base.onClick.AddListener(this.Perform);
        }

        public GameObject CreateLayout(DoctorActionButton.States state)
        {
            // Takes the first entry matching the state and loads its prefab; a state with no entry
            // yields null here.
            GameObject prefab = DoctorActionButton.paths.Where<DoctorActionButton.LayoutPrefabEntry>((DoctorActionButton.LayoutPrefabEntry e) => e.State == state).Select<DoctorActionButton.LayoutPrefabEntry, GameObject>((DoctorActionButton.LayoutPrefabEntry e) => e.Prefab()).FirstOrDefault<GameObject>();
            GameObject layout = UnityEngine.Object.Instantiate<GameObject>(prefab);
            // Strips Unity's clone suffix so the instance keeps the prefab's name.
            layout.name = layout.name.Replace("(Clone)", string.Empty);
            // Passing false keeps the prefab's local layout instead of preserving its world
            // position under the new parent.
            layout.transform.SetParent(base.transform, false);
            return layout;
        }

        private void Perform()
        {
            // Disabled on every click so one press runs one action; Setup turns it back on.
            base.interactable = false;
            // Ignores clicks on a button that was never set up or is Empty.
            if (this.currentLayout == null)
            {
                return;
            }
            switch (this.state)
            {
                case DoctorActionButton.States.Ready:
                    // Picks the first process on the doctor's processor that reports it can be
                    // collected.
                    Processes.ICollectable collectable = this.ParentItem.Data.Processor.Where<Alvario.Modules.Processes.Process>((Alvario.Modules.Processes.Process p) => p is Processes.ICollectable && (p as Processes.ICollectable).CanBeCollected).OfType<Processes.ICollectable>().FirstOrDefault<Processes.ICollectable>();
                    if (collectable == null)
                    {
                        throw new ArgumentException(string.Concat("unable to find a collectable process! ", this.ParentItem.Data.Parent));
                    }
                    // A finished training is completed by firing the level-up on the data rather
                    // than by collecting the process.
                    if (collectable is Training)
                    {
                        this.ParentItem.Data.FireLevelUp();
                    }
                    else
                    {
                        collectable.Collect();
                    }
                    EffectFactory.Create(EffectFactory.Types.Star, base.transform as RectTransform, Vector3.one * 0.4f, Vector3.zero);
                    break;
                case DoctorActionButton.States.Skip:
                    Alvario.Modules.Processes.Process current = this.ParentItem.Data.Processor.Current;
                    // The skip price scales with the current process's remaining time, using the
                    // training modifier for training and the doctor modifier otherwise.
                    Price priceForRemainingTime = GameUtility.GetPriceForRemainingTime(current.Remaining, current is Training ? GameUtility.SkipTimeModifier.SkipTimeDocTrain : GameUtility.SkipTimeModifier.SkipTimeRecovery);
                    if (!priceForRemainingTime.CanBeBought)
                    {
                        DialogContainer.Instance.Get<InformationDialog>().SetNotEnough(priceForRemainingTime);
                    }
                    else
                    {
                        // Training receives its skip through its own method; any other process is
                        // skipped by exactly its remaining time, which finishes it.
                        if (current is Training)
                        {
                            (current as Training).RecieveSkiptime();
                        }
                        else
                        {
                            current.Skip(current.Remaining);
                        }
                        // Charged only after the skip was applied, and only on the affordable
                        // branch.
                        priceForRemainingTime.Buy("BoughtDoctorSkipTime");
                    }
                    break;
                case DoctorActionButton.States.StartTraining:
                    // Training targets the next level; e.g. a level 3 doctor reads the level 4
                    // prototype for its cost.
                    DoctorLevel doctorLevel = Prototypes.Instance.GetDoctorLevel(this.ParentItem.Data.Level + 1);
                    if (!doctorLevel.Required.CanBeBought)
                    {
                        InformationDialog informationDialog = DialogContainer.Instance.Get<InformationDialog>();
                        informationDialog.SetNotEnough(doctorLevel.Required);
                        informationDialog.Open();
                        break;
                    }
                    else
                    {
                        (this.ParentItem.Data.Parent as Doctor).AttachToRoom(HospitalController.Instance.Active.Roof);
                        (this.ParentItem.Data.Parent.Data as DoctorData).Train();
                        // By this point the doctor has been moved to the hospital roof and put
                        // into training; the cost is charged afterwards and the doctors dialog
                        // then closes.
                        doctorLevel.Required.Buy("Undefined");
                        DialogContainer.Instance.Get<DoctorsDialog>().Close();
                        break;
                    }
                case DoctorActionButton.States.AddFromWaiting:
                    // Needs a break room with a free spot for this doctor; otherwise the click
                    // ends with the button still disabled.
                    HospitalRoom breakRoom = HospitalController.Instance.Active.BreakRoom;
                    if (breakRoom == null)
                    {
                        return;
                    }
                    if (!breakRoom.Holder.HasFreeSpot(this.ParentItem.Data))
                    {
                        return;
                    }
                    (this.ParentItem.Data.Parent as Doctor).EnterBreakRoom();
                    DialogContainer.Instance.Get<DoctorsDialog>().Close();
                    break;
                case DoctorActionButton.States.Assign:
                    // Starts room-assignment mode for this doctor; the player then picks a room,
                    // and a later Choose click attaches the doctor there.
                    HospitalRoom.Assign.Enable(this.ParentItem.Data);
                    this.ParentItem.Data.Parent.FireAssignStart();
                    break;
                case DoctorActionButton.States.Choose:
                    // Choose acts only once a room has been selected in assignment mode.
                    if (HospitalRoom.Assign.SelectedRoom == null)
                    {
                        return;
                    }
                    (this.ParentItem.Data.Parent as Doctor).AttachToRoom(HospitalRoom.Assign.SelectedRoom);
                    // Leaves assignment mode after the doctor was attached, then closes the
                    // doctors dialog.
                    HospitalRoom.Assign.Disable(true);
                    DialogContainer.Instance.Get<DoctorsDialog>().Close();
                    break;
                // Both purchase states share one flow and differ only in their layout.
                case DoctorActionButton.States.BuyHC:
                case DoctorActionButton.States.BuySC:
                    DoctorsDialog doctorsDialog = DialogContainer.Instance.Get<DoctorsDialog>();
                    // When the offer cannot be afforded, the doctors dialog closes and the
                    // information dialog is given the missing price.
                    if (!this.ParentItem.Offer.Price.CanBeBought)
                    {
                        doctorsDialog.Close();
                        DialogContainer.Instance.Get<InformationDialog>().SetNotEnough(this.ParentItem.Offer.Price);
                        break;
                    }
                    else
                    {
                        NPCData data = this.ParentItem.Data;
                        // A doctor NPC is created from the offer's data before it is placed.
                        NonPlayerCharacter.NPC npc = NPCController.Instance.CreateDoctor(data);
                        // Without direct assignment or a selected room, the new doctor is parked
                        // in NPCController.Buffer and assignment mode starts, so the player picks
                        // the room next.
                        if (!doctorsDialog.DirectAssignAvailable || HospitalRoom.Assign.SelectedRoom == null)
                        {
                            NPCController.Instance.Buffer = npc;
                            HospitalRoom.Assign.Enable(data);
                            (NPCController.Instance.Buffer as Doctor).FireAssignStart();
                            break;
                        }
                        else
                        {
                            (npc as Doctor).AttachToRoom(HospitalRoom.Assign.SelectedRoom);
                            // With a room already selected, the doctor is attached there and hired
                            // at once.
                            NPCController.Instance.Hire(npc);
                            doctorsDialog.Close();
                            break;
                        }
                    }
                case DoctorActionButton.States.TreatmentRoom:
                    DialogContainer.Instance.Get<DoctorsDialog>().Close();
                    // Closes the dialog and focuses the room the doctor currently works in.
                    this.ParentItem.Data.Parent.CurrentRoom.SetFocus();
                    break;
                default:
                    {
                        // Reached by states that have no action here, such as Assigned.
                        Debug.LogError(string.Concat("State ", this.state, " not implemented!"));
                        break;
                    }
            }
        }

        /// <summary>
        /// Switches the button to a state. Calling it again with the same state while a layout
        /// exists only makes the button interactable again, so repeated refreshes do not rebuild the layout.
        /// </summary>
        public void Setup(DoctorActionButton.States state)
        {
            if (this.currentLayout != null)
            {
                if (this.state == state)
                {
                    base.interactable = true;
                    return;
                }
                // DestroyImmediate removes the old layout in the same frame, so its children never
                // sit next to the new layout's.
                UnityEngine.Object.DestroyImmediate(this.currentLayout);
                this.currentLayout = null;
            }
            this.state = state;
            if (this.state != DoctorActionButton.States.Empty)
            {
                this.currentLayout = this.CreateLayout(this.state);
                if (this.state == DoctorActionButton.States.Ready && this.effect == null)
                {
                    this.effect = EffectFactory.Create(EffectFactory.Types.Sparkle, base.GetComponentInParent<DoctorUIItem>().Transform);
                }
                // The button's own Image takes the layout's sprite, and its material when one is
                // set, and the layout's Image is hidden, so the picture is drawn once while the
                // layout's texts and icons stay visible.
                base.GetComponent<Image>().enabled = true;
                base.GetComponent<Image>().sprite = this.currentLayout.GetComponent<Image>().sprite;
                if (this.currentLayout.GetComponent<Image>().material != null)
                {
                    base.GetComponent<Image>().material = this.currentLayout.GetComponent<Image>().material;
                }
                this.currentLayout.GetComponent<Image>().enabled = false;
            }
            else
            {
                // Empty shows no background at all.
                base.GetComponent<Image>().enabled = false;
            }
            base.interactable = true;
        }

        /// <summary>
        /// Writes a formatted price into the current layout, so it must follow Setup; txt_Price
        /// serves the skip and purchase states, txt_TrainingCosts serves training, and every other
        /// state ignores the call.
        /// </summary>
        public void SetPrice(Price price)
        {
            switch (this.state)
            {
                case DoctorActionButton.States.Skip:
                case DoctorActionButton.States.BuyHC:
                case DoctorActionButton.States.BuySC:
                    {
                        this.GetComponentInAnchestorsByName<Text>("txt_Price").text = price.Value.ToCurrency();
                        return;
                    }
                case DoctorActionButton.States.StartTraining:
                    {
                        this.GetComponentInAnchestorsByName<Text>("txt_TrainingCosts").text = price.Value.ToCurrency();
                        return;
                    }
            }
        }

        /// <summary>
        /// Replaces the sprite of the image named identifier inside the current layout.
        /// </summary>
        public void SetSprite(string identifier, Sprite sprite)
        {
            this.GetComponentInAnchestorsByName<Image>(identifier).sprite = sprite;
        }

        /// <summary>
        /// Empty has no layout prefab and hides the button image; Assigned has a layout but no
        /// click action.
        /// </summary>
        public enum States
        {
            Ready,
            StartTraining,
            Skip,
            AddFromWaiting,
            TreatmentRoom,
            Assign,
            Choose,
            Assigned,
            BuyHC,
            BuySC,
            Empty
        }

        /// <summary>
        /// Pairs a state with a layout prefab path under the shared folder; the prefab is loaded on
        /// first request and cached on the entry.
        /// </summary>
        private class LayoutPrefabEntry
        {
            private static string layoutPath = "Prefabs/UI/Dialogs/Doctor/Buttonlayouts";

            public DoctorActionButton.States State
            {
                get;
                private set;
            }

            public string Path
            {
                get;
                private set;
            }

            private GameObject prefab;

            public LayoutPrefabEntry(DoctorActionButton.States state, string path)
            {
                this.State = state;
                // E.g. "layout_Action_Ready" becomes
                // "Prefabs/UI/Dialogs/Doctor/Buttonlayouts/layout_Action_Ready".
                this.Path = string.Concat(DoctorActionButton.LayoutPrefabEntry.layoutPath, "/", path);
            }

            public GameObject Prefab()
            {
                if (this.prefab == null)
                {
                    this.prefab = PrefabResources.Instance.Get(this.Path);
                    if (this.prefab == null)
                    {
                        // A missing prefab throws instead of returning null, so a bad path fails
                        // at first use.
                        throw new UIException(string.Concat("Unable to load button layout prefab for ", this.Path));
                    }
                }
                return this.prefab;
            }
        }
    }
}
