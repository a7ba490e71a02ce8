/*
 * Drives one pharmacy production slot in the UI. Setup stores the slot and its medicine,
 * subscribes to their events, works out a display state and sets every child panel for that state.
 * Slot rent and expiry events, medicine-list changes and production process refreshes all lead
 * back to Refresh, which runs Setup again with the stored data. Update ticks the rent countdown
 * each frame while the slot is empty and rented. Clicks open price, finish-now or inventory
 * dialogs depending on the state, and SetUpgradeCount can animate the slot's capacity label.
 */
using PelnoLor.Hospital.Pharmacy;

using PelnoLor.Medicine;
using PelnoLor.Processes;
using PelnoLor.Prototype;
using Tutorial;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Alvario.Modules.Processes;

namespace PelnoLor.UI
{
    public class ProdSlot : ProcessListenerUserInterface
    {
        /// <summary>
        /// Display states that FindState picks from the slot and its medicine; each one selects a
        /// set of visible panels in Setup and a click behaviour in OnClick.
        /// </summary>
        public enum States
        {
            Locked,
            Empty,
            Current,
            Stacked,
            CanBeCollected
        }

        /// <summary>
        /// Medicine shown in this slot, or null when the slot holds none; changed only through
        /// SetMedicine(MedicineData), which also moves the process listener.
        /// </summary>
        private MedicineData medicineData;

        /// <summary>
        /// Slot data whose Rented and Expired events this component subscribes to; SetSlot swaps it
        /// and moves the subscriptions with it.
        /// </summary>
        private ProductionSlot slotData;
        /// <summary>
        /// Set by SetRent and the rent events; Update and Refresh only show the rent countdown
        /// while it is true.
        /// </summary>
        private bool isListeningToRent;

        /// <summary>
        /// Last count passed to SetUpgradeCount, read by the animation when it swaps the label at
        /// the midpoint; -1 until the first call.
        /// </summary>
        private int capacity = -1;
        public int Index { get; private set; }
        public States State { get; private set; }
        public bool IsAnimating { get; private set; }

        /// <summary>
        /// Adds a Button if the prefab has none, so OnClick is always wired, and listens to
        /// medicine-list changes so the slot redraws itself.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            var button = GetComponent<Button>();
            if (button == null)
                button = gameObject.AddComponent<Button>();
            button.onClick.AddListener(OnClick);
            IsAnimating = false;
            Medicines.Instance.HasChanged += Refresh;
        }

        /// <summary>
        /// Removes the handlers added in Awake and SetSlot so the Medicines singleton and the slot
        /// data stop calling into a destroyed component.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();

            Medicines.Instance.HasChanged -= Refresh;

            if (slotData != null)
            {
                slotData.Expired -= OnProductionSlotExpired;
                slotData.Rented -= OnProductionSlotRented;
            }
        }

        /// <summary>
        /// Accepts index 0 to 5 only and throws on a null slot. Rebinds the slot and medicine
        /// first, because FindState and the per-state calls below read the stored fields.
        /// </summary>
        public void Setup(int index, ProductionSlot slot, MedicineData medicine)
        {
            if (slot == null)
                throw new ArgumentNullException("slot");
            if (0 > index || index >= 6)
                throw new ArgumentOutOfRangeException("index", "Expected value between 0 and 6");

            // Names the object by index so each slot is distinct in the scene hierarchy.
            name = "panel_ProductionSlot_" + index;

            Index = index;
            SetSlot(slot);
            SetMedicine(medicine);

            State = FindState(slot, medicine);
            
            switch (State)
            {
                case States.Locked:
                    SetBackground(Sprites.MedicineProductionSlotBackgroundLocked);
                    SetMedicine(false, string.Empty, 0);
                    SetPrice(true, slot.Price);
                    SetStatus(false, 0, string.Empty);
                    SetClickable(true);
                    ShowUpgradeCount(false);
                    ShowEffect(false);
                    // SetRent runs before SetTime in every case, and SetTime sets the same
                    // countdown panel's active state last.
                    SetRent(false);
                    SetTime(false, default(float));
                    break;
                case States.Empty:
                    SetBackground(Sprites.MedicineProductionSlotBackgroundUnlocked);
                    SetMedicine(false, string.Empty, 0);
                    SetPrice(false, null);
                    SetStatus(false, 0, string.Empty);
                    SetClickable(false);
                    ShowUpgradeCount(true);
                    ShowEffect(false);
                    SetRent(true);
                    // Rent time left is floored to whole seconds and only shown while positive;
                    // for example an ultimatum 90.7 s away shows 90 s.
                    if (slotData.Rent != null)
                    {
                        var duration = Mathf.Floor((float)(slotData.Rent.Ultimatum - DateTime.UtcNow).TotalSeconds);
                        SetTime(duration > 0, duration);
                    }
                    else
                    {
                        SetTime(false, default(float));
                    }

                    break;
                case States.Current:
                    SetBackground(Sprites.MedicineProductionSlotBackgroundUnlocked);
                    SetMedicine(true, medicine.Prototype.Id, medicine.Quality.Value);
                    SetPrice(false, null);
                    // The status bar is filled here once; after that OnProcessRefresh keeps it
                    // moving while the production runs.
                    SetStatus(true, medicine.Current.Normalized, medicine.Current.Remaining.ToGameTimeShortened());
                    SetClickable(true);
                    ShowUpgradeCount(true);
                    ShowEffect(false);
                    SetRent(false);
                    SetTime(false, default(float));
                    break;
                case States.Stacked:
                    SetBackground(Sprites.MedicineProductionSlotBackgroundUnlocked);
                    SetMedicine(true, medicine.Prototype.Id, medicine.Quality.Value);
                    SetPrice(false, null);
                    SetStatus(false, 0, string.Empty);
                    SetClickable(false);
                    ShowUpgradeCount(true);
                    ShowEffect(false);
                    SetRent(false);
                    SetTime(false, default(float));
                    break;
                case States.CanBeCollected:
                    SetBackground(Sprites.MedicineProductionSlotBackgroundFinished);
                    SetMedicine(true, medicine.Prototype.Id, medicine.Quality.Value);
                    SetPrice(false, null);
                    SetStatus(false, 0, string.Empty);
                    SetClickable(true);
                    ShowUpgradeCount(true);
                    ShowEffect(true);
                    SetRent(false);
                    SetTime(false, default(float));

                    // Reaching the collectable state while the pharmacy tutorial runs moves the
                    // tutorial to its collection step.
                    if (Controller.Instance.IsActive && Controller.Instance.Current == Tutorials.Pharmacy)
                        Controller.Instance.SetToStep("CollectProduction");
                    break;
            }
        }

        /// <summary>
        /// Entry point for every external change; it shows or hides the rent timer panel from the
        /// current flag, then redraws from the stored index, slot and medicine.
        /// </summary>
        public void Refresh()
        {
            GetComponentInAnchestorsByName<Transform>("panel_SlotRentTime").gameObject.SetActive(isListeningToRent);

            Setup(Index, slotData, medicineData);
        }

        /// <summary>
        /// Hooked by the base class for each process this slot attaches to; only Refreshed is
        /// forwarded.
        /// </summary>
        protected override void ListenTo(Alvario.Modules.Processes.Process process, bool listen)
        {
            if (listen)
                process.Refreshed += OnProcessRefresh;
            else
                process.Refreshed -= OnProcessRefresh;
        }
        
        /// <summary>
        /// The click handler acts on State as last computed by Setup; Empty and Stacked clicks do
        /// nothing.
        /// </summary>
        private void OnClick()
        {
            var informationDialog = DialogContainer.Instance.Get<InformationDialog>();
            switch (State)
            {
                case States.Locked:
                    // Renting a locked slot is blocked while any tutorial is active.
                    if (Controller.Instance.IsActive)
                        return;

                    // The rent price is read from the current room's first production slot. If the
                    // player can't afford it, the not-enough dialog is shown instead of the offer.
                    var price = DialogContainer.Instance.Get<PharmacyDialog>().CurrentRoom.Data.FirstProductionSlot.Price;
                    if (price.CanBeBought)
                    {
                        informationDialog.SetMessage("message_pharmacyRentSlot", Rent.Duration.ToGameTime());
                        informationDialog.SetPrice(price);
                        informationDialog.SetAction(OnSubmitRent);
                        informationDialog.Open();
                    }
                    else
                    {
                        informationDialog.SetNotEnough(price);
                    }
                    break;
                case States.Current:
                    // Finishing early costs a price derived from the production's remaining time
                    // with the pharmacy skip modifier.
                    var priceForRemainingTime = GameUtility.GetPriceForRemainingTime(medicineData.Current.Remaining, GameUtility.SkipTimeModifier.SkipTimePharma);
                    if (!priceForRemainingTime.CanBeBought)
                    {
                        informationDialog.SetNotEnough(priceForRemainingTime);
                    }
                    else
                    {
                        informationDialog.SetMessage("message_pharmacyFinishProduction");
                        informationDialog.SetPrice(priceForRemainingTime);
                        informationDialog.SetAction(OnSubmitFinish);
                        informationDialog.Open();
                    }
                    break;
                case States.CanBeCollected:
                    var currentInventoryLevel = (int)GameController.Instance.Player.InventoryLevel;
                    var inventoryUpgrade = Prototypes.Instance.GetInventoryUpgradeForLevel(currentInventoryLevel);
                    // Without an upgrade entry for the player's inventory level there is no
                    // capacity to check against, so the click is ignored.
                    if (inventoryUpgrade == null)
                        return;

                    // Collects only if the medicine fits: with capacity 50 and 45 already
                    // collected, an amount of 5 collects (50 >= 50) but 6 opens the inventory-full
                    // dialog. An active tutorial skips this check.
                    if (inventoryUpgrade.Capacity >= Medicines.Instance.CollectedCount + medicineData.Amount || Controller.Instance.IsActive)
                    {
                        // Flies the medicine icons and the experience reward from this slot's rect
                        // before the production is marked collected.
                        EffectLayer.Instance.Generate(medicineData.Amount, medicineData.Prototype.Id, this.GetComponent<RectTransform>(), null);
                        EffectLayer.Instance.Generate((int)Constants.Instance.Get("CollectedMedicine"), EffectLayer.EffectTypes.Experience, this.GetComponent<RectTransform>(), null);

                        EffectFactory.Create(EffectFactory.Types.Star, Transform);
                        medicineData.Current.Collect();
                    }
                    else
                    {
                        informationDialog.SetMessage("message_inventoryFull");
                        informationDialog.SetAction(OnUpgradeInventory);
                        informationDialog.DisableCurrency();
                        informationDialog.SetCommand("btn_InventoryFullExpand");
                        informationDialog.Open();
                    }
                    break;
                default:
                    break;
            }
        }

        private void OnSubmitRent()
        {
            // the price has already been checked; RentProductionSlot buys it.
            DialogContainer.Instance.Get<PharmacyDialog>().CurrentRoom.Data.RentProductionSlot();

            EffectFactory.Create(EffectFactory.Types.Star, Transform);

            // Redraws at once so the newly rented slot leaves the Locked look without waiting for
            // an event.
            Refresh();
        }

        /// <summary>
        /// Per-frame rent countdown, run only for an empty slot that has a rent and is being
        /// listened to; unlike Setup it passes the unfloored seconds, which FormatTime rounds up.
        /// </summary>
        private void Update()
        {
            if (!isListeningToRent)
                return;
            if (slotData == null)
                return;
            if (slotData.Rent == null)
                return;
            if (State != States.Empty)
                return;

            var duration = (float)(slotData.Rent.Ultimatum - DateTime.UtcNow).TotalSeconds;
            SetTime(duration > 0, duration);
        }

        /// <summary>
        /// Rounds up to whole seconds and shows hours:minutes when there is at least one hour,
        /// otherwise minutes:seconds. For example 3725 s gives h=1, m=2, so "01:02"; 125 s gives
        /// h=0, m=2, s=5, so "02:05". Hours wrap at 24, so 90000 s shows "01:00".
        /// </summary>
        private static String FormatTime(float seconds)
        {
            seconds = Mathf.Ceil(seconds);
            var s = seconds % 60;
            var m = Mathf.Floor(seconds / 60) % 60;
            var h = Mathf.Floor(seconds / (60 * 60)) % 24;
            return string.Format("{0:00}:{1:00}", h != 0 ? h : m, h != 0 ? m : s);
        }

        /// <summary>
        /// Guards against the medicine or its production having gone away while the dialog was
        /// open.
        /// </summary>
        private void OnSubmitFinish()
        {
            if (medicineData == null)
                return;
            if (medicineData.Current == null)
                return;

            // The price is taken before SkipTime is called, so it uses the Remaining value from
            // before the skip; the purchase follows the skip.
            var priceForRemainingTime = GameUtility.GetPriceForRemainingTime(medicineData.Current.Remaining, GameUtility.SkipTimeModifier.SkipTimePharma);            
            Medicines.Instance.SkipTime(medicineData);
            priceForRemainingTime.Buy("BoughtProductionSkipTime");
        }

        private void OnUpgradeInventory()
        {
            // Closes the pharmacy dialog before opening the inventory dialog in forced-upgrade
            // mode.
            DialogContainer.Instance.Get<PharmacyDialog>().Close();
            var inventoryDialog = DialogContainer.Instance.Get<InventoryDialog>();
            inventoryDialog.ForceUpgrade = true;
            inventoryDialog.Open();
        }

        private void OnProcessRefresh(Alvario.Modules.Processes.Process process)
        {
            // Only production processes update the progress bar and the shortened remaining-time
            // text.
            if (process is Production)
                SetStatus(true, process.Normalized, process.Remaining.ToGameTimeShortened());
        }

        /// <summary>
        /// Renting turns the countdown on and redraws, which moves a locked slot to Empty if the
        /// slot data now reports it available.
        /// </summary>
        private void OnProductionSlotRented(ProductionSlot slot)
        {
            isListeningToRent = true;
            Refresh();
        }

        /// <summary>
        /// Expiry turns the countdown off and redraws so the slot picks up whatever state the slot
        /// data now reports.
        /// </summary>
        private void OnProductionSlotExpired(ProductionSlot slot)
        {
            isListeningToRent = false;
            Refresh();
        }

        /// <summary>
        /// Passing the slot already held changes nothing. A different slot first loses this
        /// component's handlers on the old one, then gets them on the new one, so at most one slot
        /// is subscribed at a time.
        /// </summary>
        private void SetSlot(ProductionSlot slot)
        {
            // If we hold a slot and it isn't the same as the one provided we need to clear it.
            if (slotData != null && slot != slotData)
            {
                slotData.Expired -= OnProductionSlotExpired;
                slotData.Rented -= OnProductionSlotRented;
                slotData = null;
            }

            // If there is no new, or it hasn't got updated yet.
            if (slotData == null && slot != slotData)
            {
                slotData = slot;
                slotData.Expired += OnProductionSlotExpired;
                slotData.Rented += OnProductionSlotRented;
            }
        }

        /// <summary>
        /// Detaches from the old medicine's process when the medicine changes. Passing the same
        /// medicine again skips the detach but still runs AttachTo on its current process.
        /// </summary>
        private void SetMedicine(MedicineData medicine)
        {
            // If we hold medicine and it isn't the same as the one provided we need to clear it.
            if (medicineData != null && medicineData != medicine)
            {
                if (medicineData.Current != null)
                    DetachFrom(medicineData.Current);

                medicineData = null;
            }

            // If no medicine was provided.
            if (medicine == null)
                return;

            // New.
            medicineData = medicine;

            // Setup again. This path will be used when medicine already finished and then was updated, our slot needs to know of it and then update.
            if (medicineData.Current != null)
                AttachTo(medicineData.Current);
        }

        private void SetBackground(Sprites sprite)
        {
            GetComponent<Image>().sprite = SpriteResources.Instance.Get(sprite);
        }

        /// <summary>
        /// Level 0 hides the quality badge; level n uses the sprite n-1 entries after
        /// MedicineQualityOne, so level 1 is MedicineQualityOne itself.
        /// </summary>
        private void SetMedicine(bool visible, string medicineName, int level)
        {
            GetComponentInAnchestorsByName<RectTransform>("panel_Medicine").gameObject.SetActive(visible);

            if (visible)
            {
                var icon = SpriteResources.Instance.GetMedicine(medicineName);
                GetComponentInAnchestorsByName<Image>("img_MedIcon").sprite = icon;
                // Sizes the icon rect to the sprite's own pixel size.
                GetComponentInAnchestorsByName<RectTransform>("img_MedIcon").sizeDelta = new Vector2(icon.rect.width, icon.rect.height);
                
                var levelIcon = GetComponentInAnchestorsByName<Image>("img_MedLevel");
                levelIcon.gameObject.SetActive(level != 0);
                if (level != 0)
                    levelIcon.sprite = SpriteResources.Instance.Get(Sprites.MedicineQualityOne + (level - 1));
            }
        }

        private void SetPrice(bool visible, Price price)
        {
            visible = false;
            GetComponentInAnchestorsByName<RectTransform>("panel_SlotRentPrice").gameObject.SetActive(visible);

            if (visible)
            {
                if (price == null)
                    return;

                GetComponentInAnchestorsByName<Image>("img_RentCurrency").sprite = SpriteResources.Instance.Get(price.Currency.ToString());
                GetComponentInAnchestorsByName<Text>("txt_RentPrice").text = price.Value.ToString();
            }
        }

        private void SetStatus(bool visible, float normalized, string text)
        {
            GetComponentInAnchestorsByName<RectTransform>("panel_ProdStatus").gameObject.SetActive(visible);

            if (visible)
            {
                // The slider and text are looked up under the status panel each time rather than
                // cached.
                GetComponentInAnchestorsByName<RectTransform>("panel_ProdStatus").GetComponentInAnchestor<Slider>().value = normalized;
                GetComponentInAnchestorsByName<RectTransform>("panel_ProdStatus").GetComponentInAnchestor<Text>().text = text;
            }
        }

        /// <summary>
        /// Expects a CanvasGroup on the same object; turning off blocksRaycasts also stops the slot
        /// taking pointer events.
        /// </summary>
        private void SetClickable(bool clickable)
        {
            GetComponent<Button>().enabled = clickable;
            GetComponent<CanvasGroup>().blocksRaycasts = clickable;
        }

        private void SetTime(bool active, float seconds)
        {
            GetComponentInAnchestorsByName<RectTransform>("panel_SlotRentTime").gameObject.SetActive(active);
            GetComponentInAnchestorsByName<Text>("txt_SlotRentTime").text = FormatTime(seconds);
        }

        /// <summary>
        /// The default -1 means set the label at once. Any other value stores the count and starts
        /// the animation after that many seconds, and the label changes halfway through it.
        /// </summary>
        public void SetUpgradeCount(int count, float animationStart = -1f)
        {
            capacity = count;
            if (animationStart != -1)
                StartCoroutine(PlayUpgradeCountAnimation(animationStart));
            else
                GetComponentInAnchestorsByName<Text>("txt_UpgradeState").text = "x" + count;
        }

        /// <summary>
        /// Sets IsAnimating for the whole run, including the start delay, so callers can wait for
        /// it to finish.
        /// </summary>
        private IEnumerator PlayUpgradeCountAnimation(float startOffset)
        {
            IsAnimating = true;
            yield return new WaitForSeconds(startOffset);
            var toAnimate = GetComponentInAnchestorsByName<RectTransform>("panel_UpgradeState");
            var timer = 0f;
            while (timer <= 0.5f)
            {
                timer += Time.deltaTime;
                // Scales the upgrade panel from 1 to 0 over 0.5 s with a Back ease-in;
                // LerpUnclamped lets the ease go past the end points.
                toAnimate.localScale = Vector3.LerpUnclamped(Vector3.one, Vector3.zero, Easings.EaseIn(timer / 0.5f, EasingTypes.Back, 2, 0.3f));
                yield return null;
            }
            // The text is swapped while the panel is scaled down, so the new count appears as it
            // grows back.
            GetComponentInAnchestorsByName<Text>("txt_UpgradeState").text = "x" + capacity;
            timer = 0f;
            while (timer <= 0.5f)
            {
                timer += Time.deltaTime;
                toAnimate.localScale = Vector3.LerpUnclamped(Vector3.zero, Vector3.one, Easings.EaseOut(timer / 0.5f, EasingTypes.Back, 3, 0.3f));
                yield return null;
            }
            IsAnimating = false;
            // The last loop step can pass timer 0.5 and overshoot, so the scale is reset to
            // exactly one.
            toAnimate.localScale = Vector3.one;
        }

        private void ShowUpgradeCount(bool visible)
        {
            GetComponentInAnchestorsByName<RectTransform>("panel_UpgradeState").gameObject.SetActive(visible);
        }

        private void ShowEffect(bool effect)
        {
            GetComponentInAnchestorsByName<RectTransform>("effect_Sparkle").gameObject.SetActive(effect);
        }

        private void SetRent(bool visible)
        {
            // Listening needs both an active rent and a slot that requires rent. The panel is only
            // touched when listening; otherwise it is left for SetTime to set.
            isListeningToRent = slotData.Rent != null && slotData.IsRentRequired;
            if (isListeningToRent)
                GetComponentInAnchestorsByName<RectTransform>("panel_SlotRentTime").gameObject.SetActive(isListeningToRent && visible);
        }

        /// <summary>
        /// Order of checks matters: no medicine means Empty or Locked by availability. With
        /// medicine, collected wins over collectable, collectable over running, and anything left
        /// is Stacked. A non-null medicine is expected to have a Current production.
        /// </summary>
        private static States FindState(ProductionSlot slot, MedicineData data)
        {
            if (slot == null)
                throw new ArgumentNullException("slot");

            if (data == null)
                return slot.IsAvailable ? States.Empty : States.Locked;

            if (data.Current.IsCollected)
                return States.Empty;

            if (data.Current.CanBeCollected)
                return States.CanBeCollected;

            if (data.Current.IsRunning)
                return States.Current;

            return States.Stacked;
        }
    }
}
