/*
 * Drives the pharmacy room dialog: a row of medicines the room can produce, two shelves of three
 * production slots, level stars and the upgrade flow. Setup checks the room and starts the
 * TryToSetup coroutine. TryToSetup binds the room's slot events and fills the medicine items and
 * slots, creating their UI objects only on the first run and reusing them afterwards. It then
 * places each shelf's machine over the slot that is producing. Slot rent and expiry events and
 * medicine changes call Refresh, which reruns Setup. Once setup ends, Update ticks running
 * productions every frame, and Close is refused while any slot animates.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Linq;
using System.Collections.Generic;
using PelnoLor.UI;
using PelnoLor.Language;
using PelnoLor.Prototype;
using PelnoLor.Medicine;
using PelnoLor.Hospital;
using PelnoLor.Hospital.Data;
using PelnoLor.Hospital.Pharmacy;

public class PharmacyDialog : Dialog
{
    #region Variables

    HorizontalLayoutGroup produciblePanel;

    /// <summary>
    /// Created once, two per medicine; the item at medicine index × 2 + amount holds that
    /// medicine's amount option.
    /// </summary>
    List<MedicineItem> producibleItems = new List<MedicineItem>();
    /// <summary>
    /// Kept in the order the hierarchy search returns, and TryToSetup uses list position as the
    /// shelf line.
    /// </summary>
    List<HorizontalLayoutGroup> shelfPanels = new List<HorizontalLayoutGroup>();
    /// <summary>
    /// Ordered by slot index, line × 3 + column, matching ProductionSlot.Index in the room data.
    /// </summary>
    List<ProdSlot> slots = new List<ProdSlot>();

    /// <summary>
    /// Ensures Medicines.HasChanged is subscribed only once, however often Setup runs.
    /// </summary>
    bool isListening = false;
    /// <summary>
    /// Cleared on open and set at the end of TryToSetup. Update does nothing while it is false.
    /// </summary>
    bool isSetup = false;
    HospitalRoom currentRoom = null;

    #endregion Variables

    #region Properites

    public HospitalRoom CurrentRoom
    {
        get { return currentRoom; }
    }

    #endregion Properites

    #region Methods

    protected override void InitializeCustom()
    {
        // Panels are found by name. Shelf order in shelfPanels follows the order returned by this
        // search.
        HorizontalLayoutGroup[] horizontals = this.GetComponentsInAnchestors<HorizontalLayoutGroup>();
        foreach (HorizontalLayoutGroup horizontal in horizontals)
        {
            switch (horizontal.name)
            {
                case "panel_MedList":
                    produciblePanel = horizontal;
                    break;
                case "panel_MedSlotShelf1":
                case "panel_MedSlotShelf2":
                    shelfPanels.Add(horizontal);
                    break;
            }
        }

        // add listener
        this.GetComponentInAnchestorsByName<Button>("btn_PharmaUpgrade").onClick.AddListener(OnUpgradeClick);
        this.GetComponentInAnchestorsByName<Button>("btn_InfoButton").onClick.AddListener(OnInfoClicked);
        this.GetComponentInAnchestorsByName<Button>("panel_Locked").onClick.AddListener(OnBlockerClicked);

        // Labels 1 to 3 show the bonus time of medicine qualities 0 to 2; for example,
        // txt_TimeBonus_1 shows quality value 0.
        for (int i = 0; i < 3; i++)
        {
            this.GetComponentInAnchestorsByName<Text>("txt_TimeBonus_" + (i + 1)).text = Prototypes.Instance.All.OfType<MedicineQuality>().Where(mq => mq.Value == i).FirstOrDefault().BonusTimeFactor.ToGameTimeShortened();
        }

        gameObject.SetActive(false);
        Dialog.Opened += trigger =>
        {
            if (trigger != this)
            {
                return;
            }
            // Stops Update from ticking productions until the setup that follows this open has
            // finished.
            isSetup = false;
        };

        Dialog.Closed += trigger =>
        {
            if (trigger != this)
            {
                return;
            }

            // The production sound is stopped on close so it doesn't keep playing with the dialog
            // hidden.
            if (SoundManager.Instance.IsPlaying(SoundManager.Sounds.PharmacyProducing))
            {
                SoundManager.Instance.StopSound(SoundManager.Sounds.PharmacyProducing);
            }
        };
    }

    void OnBlockerClicked()
    {
    }

    /// <summary>
    /// The previous room's slot handlers are removed before the new room's are added. Setting the
    /// same room again therefore leaves exactly one subscription per slot event.
    /// </summary>
    void SetRoom(HospitalRoom room)
    {
        if (room == null)
        {
            throw new ArgumentNullException("room");
        }

        if (currentRoom != null)
        {
            foreach (ProductionSlot slot in currentRoom.Data.ProductionSlots)
            {
                slot.Rented -= OnSlotHasChanged;
                slot.Expired -= OnSlotHasChanged;
            }
        }

        currentRoom = room;

        foreach (ProductionSlot slot in currentRoom.Data.ProductionSlots)
        {
            slot.Rented += OnSlotHasChanged;
            slot.Expired += OnSlotHasChanged;
        }
    }

    /// <summary>
    /// For each slot in Current state, shows the shelf's machine if it has none or it is inactive.
    /// Otherwise it moves the machine onto that slot unless it is already moving.
    /// </summary>
    private void UpdateMachine()
    {
        foreach (var slot in slots)
        {
            if (slot.State == ProdSlot.States.Empty || slot.State == ProdSlot.States.CanBeCollected)
                continue;

            // Slots are created as shelf children, so the parent's MedShelf owns the machine for
            // this slot.
            var shelf = slot.gameObject.transform.parent.GetComponent<MedShelf>();
            if (slot.State == ProdSlot.States.Current)
            {
                if (shelf.Machine == null)
                {
                    shelf.ShowMachine(slot.gameObject, slot.Index);
                }
                else
                {
                    var machine = shelf.Machine.GetComponent<Pharmachine>();
                    if (machine.isActiveAndEnabled)
                    {
                        if (slot.State == ProdSlot.States.Current && !machine.isMoving)
                            shelf.SetPosition(slot.gameObject);
                    }
                    else
                        shelf.ShowMachine(slot.gameObject, slot.Index);
                }
            }
            else if (slot.State == ProdSlot.States.CanBeCollected)
            {
                if (shelf.Machine != null)
                {
                    var machine = shelf.Machine.GetComponent<Pharmachine>();
                    if (!machine.isActiveAndEnabled || shelf.slotIndex != slot.Index)
                        continue;

                    if (slot.Index + 1 >= slots.Count())
                    {
                        shelf.HideMachine();
                        continue;
                    }

                    var nextSlot = slots[slot.Index + 1];
                    if (nextSlot == null)
                        continue;
                    if (slot.State == ProdSlot.States.Empty || slot.State == ProdSlot.States.CanBeCollected)
                        shelf.HideMachine();
                    else
                    {
                        if (nextSlot.gameObject.transform.IsChildOf(shelf.gameObject.transform))
                            shelf.MoveMachine(nextSlot.gameObject.transform.position, nextSlot.Index);
                        else
                        {
                            shelf.HideMachine();
                            var next = nextSlot.gameObject.transform.parent.GetComponent<MedShelf>();
                            next.ShowMachine(nextSlot.gameObject, nextSlot.Index);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Returns quietly while the dialog is inactive, because Unity can't start a coroutine on an
    /// inactive object. Throws for a null room, a room without data, or a non-pharmacy room.
    /// </summary>
    public void Setup(HospitalRoom room)
    {
        if (!this.gameObject.activeSelf)
        {
            return;
        }

        if (room == null)
        {
            throw new ArgumentNullException("room");
        }

        if (room.Data == null)
        {
            throw new ArgumentException("Invalid room! Room has no data", "room");
        }

        #region if statement
        if (!room.Data.IsPharmacy)
        {
            throw new ArgumentException("Invalid room! Room must be a pharmacy (given: " + room.Data.RoomId + ")", "room");
        }
        #endregion

        StartCoroutine(TryToSetup(room));
    }

    private System.Collections.IEnumerator TryToSetup(HospitalRoom room)
    {
        #region Validation

        if (!isListening)
        {
            Medicines.Instance.HasChanged += OnMedicinesHaveChanged;
            isListening = true;
        }

        #endregion
        // SetRoom must run first because SetName, SetLevel and the later steps read CurrentRoom.
        SetRoom(room);

        SetName();
        SetLevel();

        // Productions are handed to available slots in order. With slots 0, 1 and 3 available and
        // two productions, slot 0 gets the first, slot 1 the second, and slot 3 gets none.
        var inProduction = Medicines.Instance.GetInProductionByRoom(room.Data.Identifier).ToArray();
        bool isProducing = false;

        var producibles = Prototypes.Instance.GetMedicinesByProductionRoom(room.Entry.Id);
        SetupProducibleItems(room.Data, producibles);

        // The first producible whose room unlocks above the player's level. If there is one, shelf
        // 2 is locked and shows that level.
        var lockedMedicine = producibles.Where(m => Prototypes.Instance.GetCurrentlyBuildableRoom(m.Room).UnlockLevel > (int)PelnoLor.GameController.Instance.Player.Level).FirstOrDefault();

        // Slots are created only on the first run and are reused on every refresh.
        bool createProductionSlots = (slots.Count == 0);

        int lines = 2, columns = 3;
        int currentSlotIndex = 0;
        int availableSlotIndex = 0;

        for (int line = 0; line < lines; line++)
        {
            var shelf = shelfPanels[line].GetComponent<MedShelf>();
            // shelf does not exist
            if (shelf == null)
                yield return null;

            // shelf did not create a machine
            if (shelf.Machine == null)
                yield return null;

            var pharmachine = shelf.Machine.GetComponent<Pharmachine>();
            // the pharmachine does not exist at all
            if (pharmachine == null)
                yield return null;

            for (int index = 0; index < columns; index++)
            {
                if (createProductionSlots)
                {
                    slots.Add(shelf.CreateProductionSlot(PrefabResources.Instance.Get("Prefabs/UI/Dialogs/Pharmacy/panel_MedProdSlot")));
                }

                currentSlotIndex = line * columns + index;
                var productionSlot = slots[currentSlotIndex];

                ProductionSlot slot = room.Data.ProductionSlots.Where(s => s.Index == currentSlotIndex).FirstOrDefault();
                if (slot.IsAvailable && availableSlotIndex < inProduction.Length)
                {
                    productionSlot.Setup(currentSlotIndex, slot, inProduction[availableSlotIndex]);
                    availableSlotIndex += 1;
                }
                else
                {
                    productionSlot.Setup(currentSlotIndex, slot, null);
                }

                productionSlot.SetUpgradeCount(room.Data.ProductionAmount);

                // isProducing is not reset between shelves. Once a shelf has a Current slot, the
                // hide check below no longer hides the machine on later shelves.
                isProducing |= productionSlot.State == ProdSlot.States.Current;
            }
            if (!isProducing && pharmachine.isActiveAndEnabled)
            {
                shelf.HideMachine();
            }
        }

        // Items 0 and 2 are amount option 0 of the first and second medicines in unlock order.
        this.GetComponentInAnchestor<PharmaShopButton>().Setup(producibleItems[0], producibleItems[2]);


        CurrentRoom.Data.CheckProductionSlots();

        if (lockedMedicine != null)
            this.GetComponentInAnchestorsByName<MedShelf>("panel_MedSlotShelf2").SetLocked(true, Prototypes.Instance.GetCurrentlyBuildableRoom(lockedMedicine.Room).UnlockLevel);
        else
            this.GetComponentInAnchestorsByName<MedShelf>("panel_MedSlotShelf2").SetLocked(false);

        // Forces layout so that new slots have their final positions before UpdateMachine reads
        // them to place machines.
        Canvas.ForceUpdateCanvases();
        UpdateMachine();

        // From here Update starts ticking productions.
        isSetup = true;
    }

    private void SetName()
    {
        Text header = this.GetComponentInAnchestorsByName<Text>("txt_Header");

        header.text = LanguageLoader.Instance.GetTranslation("room_" + CurrentRoom.Data.RoomId);
    }

    /// <summary>
    /// Every star is greyed out, and then stars 1 to ProductionLevel − 1 are coloured. Level 3
    /// colours two stars, and level 1 colours none.
    /// </summary>
    private void SetLevel()
    {
        var images = GetComponentsInChildren<Image>();
        foreach (var image in images)
        {
            if (image.name.Contains("img_Star"))
                image.material = SpriteResources.Instance.GetBlackAndWhiteShader();
        }

        for (int i = 1; i <= CurrentRoom.Data.ProductionLevel; i++)
        {
            if (i < CurrentRoom.Data.ProductionLevel)
            {
                var image = this.GetComponentInAnchestorsByName<Transform>("panel_Stars").GetChild(i - 1).GetComponent<Image>();
                image.material = null;
            }
        }
    }

    private void Refresh()
    {
        Setup(CurrentRoom);
    }

    /// <summary>
    /// Medicines are sorted by their room's unlock level, and each gets two items, for amounts 0
    /// and 1. On the first run item n is created in panel_MedSlot{n}; for example, medicine 1 at
    /// amount 1 is item 3 in panel_MedSlot3.
    /// </summary>
    private void SetupProducibleItems(HospitalDataRoom data, Medicine[] producible)
    {
        Medicine medicine;
        MedicineItem item;
        #region Methods
        var producibles = producible.OrderBy(p => Prototypes.Instance.Get<Room>(p.Room).UnlockLevel).ToArray();

        bool createItems = (producibleItems.Count == 0);

        for (int index = 0; index < producibles.Length; index++)
        {
            medicine = producibles[index];

            for (int amount = 0; amount < 2; amount++)
            {
                if (createItems)
                    producibleItems.Add(CreateProducibleItem(producibleItems.Count));

                item = producibleItems[index * 2 + amount];
                item.SetupForPharmacy(data.Identifier, medicine.Room, amount, data.ProductionAmount);
            }
        }
        #endregion
    }

    MedicineItem CreateProducibleItem(int slotnumber)
    {
        #region Validation
        // Throws UIException when the numbered slot panel is missing.
        Transform panel = this.GetComponentInAnchestorsByName<Transform>(string.Format("panel_MedSlot{0}", slotnumber));
        if (panel == null)
        {
            throw new PelnoLor.Exception.UIException("No medicine slot found!");
        }
        GameObject element = Instantiate(PrefabResources.Instance.Get("Prefabs/UI/Dialogs/Pharmacy/panel_MedItem"));
        #endregion
        element.transform.SetParent(panel.GetComponentInAnchestorsByName<Transform>("panel_MedItemContainer"), false);
        return element.GetComponent<MedicineItem>();
    }

    /// <summary>
    /// Each frame, advances every production of this room that has a current item not yet ready to
    /// collect.
    /// </summary>
    private void Update()
    {
        #region Validation
        if (!isSetup)
        {
            return;
        }

        var medicines = Medicines.Instance.GetInProductionByRoom(CurrentRoom.Data.Identifier).ToArray();
        foreach (var medicine in medicines.Where(md => md.Current != null))
        {
            if (medicine.Current.CanBeCollected)
            {
                continue;
            }
            #region if statement
            if (log)
            {
                Debug.Log("[PharmacyDialog.Update(" + medicine.Current.ToString() + "]");
            }
            #endregion
            medicine.Current.Tick();
        }
        #endregion
    }

    /// <summary>
    /// Deactivates the machines of shelves whose slots are still busy. If any slot is animating it
    /// returns without closing, although the machines stay deactivated.
    /// </summary>
    public override void Close()
    {
        bool isAnimating = false;
        foreach (ProdSlot slot in slots)
        {
            if (slot.IsAnimating)
                isAnimating = true;

            if (slot.State == ProdSlot.States.Empty || slot.State == ProdSlot.States.CanBeCollected)
                continue;

            MedShelf shelf = slot.GetComponentInPredecessors<MedShelf>();
            if (shelf.Machine != null)
                shelf.Machine.SetActive(false);
        }

        if (isAnimating)
            return;

        base.Close();
    }

    private void OnDisable()
    {

    }

    private void Clear()
    {
        producibleItems.ForEach(mi => Destroy(mi.gameObject));
        slots.ForEach(ps => Destroy(ps.gameObject));

        producibleItems.Clear();
        slots.Clear();
    }

    #endregion Method

    #region Callbacks

    /// <summary>
    /// Rent or expiry of a slot rebuilds the whole dialog through Setup.
    /// </summary>
    void OnSlotHasChanged(ProductionSlot slot)
    {
        Refresh();
    }

    void OnMedicinesHaveChanged()
    {
        Refresh();
    }

    void OnInfoClicked()
    {
        #region validation
        var panel = this.GetComponentInAnchestorsByName<CanvasGroup>("panel_TreatmentTimeInfo");
        if (panel == null)
        {
            return;
        }

        var animator = this.GetComponentInAnchestorsByName<Animator>("panel_TreatmentTimeInfo");
        if (animator == null)
        {
            return;
        }
        #endregion
        // A fully transparent panel plays the open animation; otherwise the close animation plays.
        if (panel.alpha == 0)
        {
            animator.Play("PharmacyInfoOpen");
        }
        else
        {
            animator.Play("PharmacyInfoClose");
        }
    }

    /// <summary>
    /// Looks up the upgrade for the next production level. If it can be bought, the dialog shows
    /// its price, the slot time modifier as a percent and the new capacity, and submits through
    /// OnUpgradeSubmit. If not, it shows the missing amount. At maximum level, only an OK button is
    /// shown.
    /// </summary>
    void OnUpgradeClick()
    {
        #region variables and validation
        var dialog = DialogContainer.Instance.Get<InformationDialog>();

        if (CurrentRoom.Data.IsProductionUpgradeAvailable)
        {
            Upgrade upgrade = Prototypes.Instance.GetSlotCapacityUpgrade(CurrentRoom.Data.RoomId, CurrentRoom.Data.ProductionLevel + 1);
            if (upgrade.Price.CanBeBought)
            {
                dialog.SetPrice(upgrade.Price);
                dialog.SetMessage("message_upgradePharmacy", Constants.Instance.Get("SlotTimeModifier") * 100f, upgrade.Capacity);
                dialog.SetAction(OnUpgradeSubmit);
            }
            else
            {
                dialog.SetNotEnough(upgrade.Price);
            }
        }
        else
        {
            dialog.SetCommand("btn_OK");
            dialog.SetMessage("message_pharmacyUpgradeMaximum");
            dialog.SetAction(null);
        }
        dialog.Open();
        #endregion
    }

    void OnUpgradeSubmit()
    {
        #region validation
        // The level is raised first, so the upgrade fetched for the new level is the one the
        // dialog offered as level + 1.
        CurrentRoom.Data.ProductionLevel++;
        Upgrade upgrade = Prototypes.Instance.GetSlotCapacityUpgrade(CurrentRoom.Data.RoomId, CurrentRoom.Data.ProductionLevel);
        upgrade.Price.Buy("BoughtPharmacyUpgrade");

        // now update already built machines
        int i = 0;
        // Staggers the slot updates: the first slot gets 0.25 and the sixth 1.5, since i grows by
        // one per slot.
        slots.ForEach(s => s.SetUpgradeCount(CurrentRoom.Data.ProductionAmount, 0.25f * (i += 1)));

        Setup(CurrentRoom);

        SaveHandler.Module.Save("OnUpgradeSubmit");

        HospitalController.Instance.Active.Save("OnUpgradeSubmit");
        #endregion
    }
    #endregion


    /// <summary>
    /// Turns on per-tick logging in Update.
    /// </summary>
    static bool log = false;
}
