/*
 * Drives one medicine button in three contexts: the inventory, the pharmacy production list, and a
 * room's medicine cabinet. Each setup method builds a MedicineData, sets the icon, quality badge
 * and stock count, and attaches the click listener once. A click is routed by which dialog
 * contains the button: inventory selection, pharmacy production, or otherwise consumption by the
 * patients in the enclosing room. When the cabinet is empty, static fields hold the medicine, its
 * skip price and the clicked item across the information dialog. A purchase raises the static
 * Bought event, and each cabinet item checks whether it was the clicked one. The buffered medicine
 * stays set until OnConsumed clears it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PelnoLor.Hospital;
using PelnoLor.Language;
using PelnoLor.Medicine;
using PelnoLor.Prototype;
using NonPlayerCharacter;
using UnityEngine;
using UnityEngine.UI;

namespace PelnoLor.UI
{
    public class MedicineItem : UIItem
    {
        public delegate void MedicineItemEvent(MedicineItem trigger);

        /// <summary>
        /// Static events, shared by all instances. Renamed fires after ResetName changes the object
        /// name. Bought fires after a buffered purchase and carries the item that started it.
        /// </summary>
        public static event MedicineItemEvent Renamed;
        public static event MedicineItemEvent Bought;

        public int Quality { get; private set; }
        public MedicineData MedicineData { get; private set; }
        public Image Icon { get { return this.GetComponentInAnchestorsByName<Image>("img_IconMedicine"); } }

        private Text title;
        private Text description;
        private Text time;

        private Image medIcon;
        private Image qualityIcon;

        /// <summary>
        /// Guards the one-time AddListener, so calling a setup method again does not add a second
        /// click handler.
        /// </summary>
        private bool isListening;
        private bool isLocked;
        private int unlockLevel;

        /// <summary>
        /// Shared by every item between an empty-stock click and the dialog's buy action. buffer
        /// holds the medicine, trigger holds the clicked item, and bufferedPrice holds the price
        /// shown.
        /// </summary>
        private static MedicineData buffer;
        private static MedicineItem trigger;
        private static Price bufferedPrice;

        protected override void Awake()
        {
            base.Awake();
        }

        /// <summary>
        /// The object name is the type name, then the prototype id with "med_" removed and passed
        /// through FromUnderscoreToCamelCase, then the quality in brackets.
        /// </summary>
        private void ResetName()
        {
            name = GetType().Name + "-" + MedicineData.Prototype.Id.Replace("med_", string.Empty).FromUnderscoreToCamelCase() + "(" + Quality + ")";

            if (Renamed != null)
                Renamed.Invoke(this);
        }

        /// <summary>
        /// Builds a display-only MedicineData with amount -1. The shown count comes from stored
        /// stock for the room at this quality.
        /// </summary>
        public void SetupForInventory(string room, int qualityId)
        {
            var medicine = Prototypes.Instance.GetMedicinesByTreatmentRoom(room).FirstOrDefault();
            var medicineQuality = Prototypes.Instance.Get<MedicineQuality>(qualityId.ToString());

            MedicineData = new MedicineData(0, medicine, medicineQuality, -1);

            Quality = medicineQuality.Value;

            SetQuality(Quality);
            SetMedicineIcon(medicine.Room);
            SetAmount(Medicines.Instance.CountStored(room, Quality));

            if (!isListening)
            {
                GetComponent<Button>().onClick.AddListener(OnClick);
                isListening = true;
            }
            ResetName();
        }

        /// <summary>
        /// The "lobby" room is skipped, leaving the item as it was. MedicineData carries the
        /// producing pharmacy's identifier, which ProduceMedicine uses to find the room.
        /// </summary>
        public void SetupForPharmacy(int producingRoomIdentifier, string room, int qualityId, int amount)
        {
            if (room == "lobby")
                return;

            var medicine = Prototypes.Instance.GetMedicinesByTreatmentRoom(room).FirstOrDefault();
            var medicineQuality = Prototypes.Instance.Get<MedicineQuality>(qualityId.ToString());

            MedicineData = new MedicineData(producingRoomIdentifier, medicine, medicineQuality, amount);

            Quality = medicineQuality.Value;

            SetQuality(Quality);
            SetMedicineIcon(medicine.Room);
            SetAmount(Medicines.Instance.CountStored(room, qualityId));
            SetPrice((int)MedicineData.Price.Value);

            // Locked when the room's unlock level is above the player's level. An unlock level of
            // 10 with the player at level 8 locks it.
            unlockLevel = Prototypes.Instance.GetCurrentlyBuildableRoom(room, 0).UnlockLevel;
            isLocked = unlockLevel > (int)GameController.Instance.Player.Level;

            // SetLocked uses medIcon and qualityIcon, so SetQuality and SetMedicineIcon must run
            // first.
            SetLocked(isLocked);

            if (!isListening)
            {
                GetComponent<Button>().onClick.AddListener(OnClick);
                isListening = true;
            }
            ResetName();
        }

        /// <summary>
        /// MedicineData is the stored stack for this room and quality, or a zero-amount fallback.
        /// </summary>
        public void SetupForCabinetMedicines(int roomDataIdentifier, string room, int qualityId)
        {
            if (room == "lobby")
                return;

            var medicine = Prototypes.Instance.GetMedicinesByTreatmentRoom(room).FirstOrDefault();
            var medicineQuality = Prototypes.Instance.Get<MedicineQuality>(qualityId.ToString());
            MedicineData = Medicines.Instance.GetStored(room, qualityId);

            //Not very nice - that fallback is required for Medicin buttons so we can set them to disabled
            if (MedicineData == null)
            {
                MedicineData = new MedicineData(0, medicine, medicineQuality, 0);
            }

            Quality = medicineQuality.Value;

            SetQuality(Quality);
            SetMedicineIcon(medicine.Room);
            SetAmount(Medicines.Instance.CountStored(room, Quality));
            SetEffect(medicineQuality);

            if (!isListening)
            {
                GetComponent<Button>().onClick.AddListener(OnClick);
                isListening = true;
            }
            ResetName();
            // Unsubscribing before subscribing keeps exactly one OnBought handler when setup runs
            // repeatedly on the same item.
            Bought -= OnBought;
            Bought += OnBought;
        }

        private void OnDestroy()
        {
            // Removes this item from the static event so later purchases do not reach a destroyed
            // object.
            Bought -= OnBought;
        }

        private static readonly Dictionary<string, Sprite> images = new Dictionary<string, Sprite>();
        private static UnityEngine.Color textColor = "#07686DFF".ParseColor();

        /// <summary>
        /// Quality 3 always uses the premium background. Other qualities use the normal one, with
        /// an "_empty" variant when the amount is zero or less.
        /// </summary>
        private void SetItemBackground(int quality, int amount)
        {
            string path;
            if (quality == 3)
            {
                path = "Art/MedicineCabinet/bg_medicine_prem";
            }
            else
            {
                path = "Art/MedicineCabinet/bg_medicine_normal" + (amount <= 0 ? "_empty" : string.Empty);
            }

            GetComponent<Image>().sprite = GetImage(path);
        }

        /// <summary>
        /// Quality 3 uses the premium empty counter only when out of stock, and the normal counter
        /// otherwise. Other qualities use the normal counter, with "_empty" when the amount is zero
        /// or less.
        /// </summary>
        private void SetCounterBackground(int quality, int amount)
        {
            string path = string.Empty;

            if (quality == 3)
                path = amount <= 0 ? "Art/MedicineCabinet/bg_counter_prem_empty" : "Art/MedicineCabinet/bg_counter_normal";
            else
                path = "Art/MedicineCabinet/bg_counter_normal" + (amount <= 0 ? "_empty" : string.Empty);

            var counterBackground = this.GetComponentInAnchestorsByName<Image>("img_Counter");
            counterBackground.sprite = GetImage(path);
        }

        /// <summary>
        /// For quality 3 at zero this method only deactivates the counter and never activates it
        /// again. The text turns white when the amount is zero or less, and the backgrounds follow
        /// the same amount.
        /// </summary>
        public void SetAmount(int amount)
        {
            if (Quality == 3 && amount == 0)
                this.GetComponentInAnchestorsByName<Image>("img_Counter").gameObject.SetActive(false);

            var medicinesText = this.GetComponentInAnchestorsByName<Text>("txt_MedicineAmount");
            medicinesText.text = string.Empty + amount;
            medicinesText.color = amount <= 0 ? UnityEngine.Color.white : textColor;
            SetItemBackground(Quality, amount);
            SetCounterBackground(Quality, amount);
        }

        private void SetMedicineIcon(string identifier)
        {
            medIcon = this.GetComponentInAnchestorsByName<Image>("img_IconMedicine");
            medIcon.sprite = GetImage("Art/Medicines/icon_" + identifier);
            medIcon.GetComponent<RectTransform>().sizeDelta = new Vector2(medIcon.sprite.rect.width, medIcon.sprite.rect.height);
        }

        /// <summary>
        /// Quality 0 hides the badge; any other value loads "icon_Level_" plus the value.
        /// </summary>
        public void SetQuality(int quality)
        {
            Quality = quality;

            qualityIcon = this.GetComponentInAnchestorsByName<Image>("img_IconLevel");
            qualityIcon.sprite = GetImage("Art/MedicineCabinet/icon_Level_" + quality);
            qualityIcon.gameObject.SetActive(quality != 0);
        }

        private void SetPrice(int price)
        {
            var priceText = this.GetComponentInAnchestorsByName<Text>("txt_MedPrice");
            priceText.text = price.ToString();
        }

        /// <summary>
        /// The best quality shows the translated instant text. Others show the bonus time factor as
        /// a shortened game time with a leading minus.
        /// </summary>
        private void SetEffect(MedicineQuality quality)
        {
            var bonusText = this.GetComponentInAnchestorsByName<Text>("txt_MedicineEffect");

            if (quality.IsBest)
                bonusText.text = LanguageLoader.Instance.GetTranslation("txt_Instant");
            else
                bonusText.text = string.Format("-{0}", quality.BonusTimeFactor.ToGameTimeShortened());
        }

        /// <summary>
        /// A locked item gets the black-and-white material on its background, icon, badge and
        /// counter, passing null restores the default material. Locking also swaps the price panel
        /// for the locked panel showing the unlock level.
        /// </summary>
        private void SetLocked(bool isLocked)
        {
            var background = GetComponent<Image>();
            var material = isLocked ? SpriteResources.Instance.GetBlackAndWhiteShader() : null;
            background.material = material;
            medIcon.material = material;
            qualityIcon.material = material;
            this.GetComponentInAnchestorsByName<Image>("img_Counter").material = material;

            if (isLocked)
                this.GetComponentInAnchestorsByName<LanguageRefresher>("txt_Locked").SetLanguageId("txt_released_at", Prototypes.Instance.GetCurrentlyBuildableRoom(MedicineData.Prototype.Room, 0).UnlockLevel);

            this.GetComponentInAnchestorsByName<RectTransform>("panel_Locked").gameObject.SetActive(isLocked);
            this.GetComponentInAnchestorsByName<RectTransform>("panel_MedPrice").gameObject.SetActive(!isLocked);
        }

        /// <summary>
        /// Looks up the static images dictionary first and loads from SpriteResources by path when
        /// the key is absent.
        /// </summary>
        private static Sprite GetImage(string name)
        {
            Sprite result;
            if (!images.TryGetValue(name, out result))
                result = SpriteResources.Instance.GetFromPath(name);

            return result;
        }

        /// <summary>
        /// The inventory dialog is checked before the pharmacy dialog. A button under neither
        /// counts as a cabinet button and consumes medicine.
        /// </summary>
        public virtual void OnClick()
        {
            if (transform.IsChildOf(DialogContainer.Instance.Get<InventoryDialog>().transform))
                DialogContainer.Instance.Get<InventoryDialog>().OnClickedItem(this);

            else if (transform.IsChildOf(DialogContainer.Instance.Get<PharmacyDialog>().transform))
            {
                if (!isLocked)
                {
                    ProduceMedicine();
                }
                else
                {
                    DialogContainer.Instance.Get<InformationDialog>().ShowMessage("message_ItemIsLocked", unlockLevel);
                }
            }
            else
                ConsumeMedicine();
        }

        /// <summary>
        /// Stops with a message if the price cannot be paid. It then finds the pharmacy whose
        /// identifier matches the one stored at setup and stacks the medicine there.
        /// </summary>
        private void ProduceMedicine()
        {
            if (!MedicineData.Price.CanBeBought)
            {
                DialogContainer.Instance.Get<InformationDialog>().ShowMessage("message_NotEnoughMoney");
                return;
            }

            var room = HospitalController.Instance.Active.Rooms.Where(r => r.Data.IsPharmacy && r.Data.Identifier == MedicineData.ProducingRoomIdentifier).FirstOrDefault();
            var inProduction = Medicines.Instance.GetInProductionByRoom(room.Data.Identifier);
            // Free slots are the available slots minus the items in production, so 3 slots with 3
            // in production gives 0 and blocks the order.
            if (room.Data.ProductionSlotsAvailable - inProduction.Length == 0)
            {
                DialogContainer.Instance.Get<InformationDialog>().ShowMessage("message_pharmacyNotEnoughSlots");
                return;
            }

            Medicines.Instance.Stack(MedicineData);
        }

        /// <summary>
        /// Handles each patient in the room's holder in turn, and each one consumes one unit.
        /// </summary>
        private void ConsumeMedicine()
        {
            var room = this.GetComponentInPredecessors<HospitalRoom>();

            foreach (var patient in room.Data.Holder.Slots.OfType<PatientData>())
            {
                // Intensive care and special treatment rooms draw on the stock of the patient's
                // disease room. Other rooms use their own room id.
                var newRoom = room.Data.IsIntensiveCareUnit || room.Data.IsSpecialTreatment ? patient.Disease.Room : room.Data.RoomId;
                var amount = Medicines.Instance.CountStored(newRoom, MedicineData.Quality.Value);

                // On the first patient with no stock, the loop records this item as trigger and
                // prices a skip of the patient's remaining treatment time. It then opens the
                // quality-specific information dialog and ends the loop.
                if (amount <= 0)
                {
                    trigger = this;
                    var patientProcess = patient.Processor.Current;
                    var skipPrice = GameUtility.GetPriceForRemainingTime(patientProcess.Remaining, GameUtility.SkipTimeModifier.SkipTimeTreatment);
                    ShowInformation(MedicineData, skipPrice);

                    // Below quality 3 the cabinet closes here. For quality 3 it stays open, so a
                    // purchase through the dialog can finish in OnBought.
                    if (MedicineData.Quality.Value < 3)
                        room.GetComponentInChildren<CabinetMedicines>(true).Close();

                    break;
                }

                // The display drops by one before the patient consumes the medicine. The running
                // "ConsumeMedicine" total in the save module is incremented and saved each time.
                SetAmount(amount - 1);
                patient.ConsumeMedicine(MedicineData);

                SaveHandler.Module.Set<int>("ConsumeMedicine", SaveHandler.Module.Get<int>("ConsumeMedicine", 0) + 1);
                SaveHandler.Module.Save("ConsumeMedicine");

                room.GetComponentInChildren<CabinetMedicines>(true).Close();
                CameraControl.Instance.LeaveFocusMode(true);
                SoundManager.Instance.InvokeSound(SoundManager.Sounds.MedicineUsed);
            }
        }

        /// <summary>
        /// Qualities 0 and 1 point to a pharmacy: they focus an existing pharmacy that produces
        /// this medicine, or open the build dialog on the pharmacy tab. Quality 2 opens the med
        /// shop on this medicine's tab. Quality 3 offers to buy at the skip price.
        /// </summary>
        private static void ShowInformation(MedicineData data, Price price = null)
        {
            var dialog = DialogContainer.Instance.Get<InformationDialog>();
            switch (data.Quality.Value)
            {
                case 0:
                case 1:
                {
                    var rooms = HospitalController.Instance.Active.Rooms.Where(r => r.Data.IsPharmacy).ToArray();
                    var room = rooms.Where(p => p.Data.RoomId.Equals(data.Prototype.ProductionRoom)).FirstOrDefault();

                    if (room != null)
                    {
                        dialog.SetCommand("btn_medicinesEmpty_0_1");
                        dialog.SetMessage("message_medicinesEmpty_0_1");
                        dialog.SetAction(room.SetFocus);
                    }
                    else
                    {
                        dialog.SetCommand("btn_medicinesEmpty_0_1");
                        dialog.SetMessage("message_medicinesEmpty_0_1");
                        dialog.SetAction(() =>
                            {
                                var pharmacyDialog = DialogContainer.Instance.Get<BuildRoomsDialog>();
                                pharmacyDialog.Open();
                                pharmacyDialog.SetTab(BuildRoomsDialog.Tabs.Pharmacy, data.Prototype.ProductionRoom);
                            });
                    }
                    break;
                }
                case 2:
                    dialog.SetCommand("btn_medicinesEmpty_2");
                    dialog.SetMessage("message_medicinesEmpty_2");
                    DialogContainer.Instance.Get<MedShopDialog>().SetTab(data.Prototype);
                    dialog.SetAction(DialogContainer.Instance.Get<MedShopDialog>().Open);
                    break;

                // The buffer and price are stored before the affordability check. When the price
                // cannot be paid, the not-enough dialog appears, the method returns before
                // dialog.Open, and the buffer stays set.
                case 3:
                    buffer = data;
                    bufferedPrice = price;

                    if (!price.CanBeBought)
                    {
                        DialogContainer.Instance.Get<InformationDialog>().SetNotEnough(price);
                        return;
                    }
                    dialog.SetMessage("message_medicinesEmpty_3");
                    dialog.SetPrice(price);
                    dialog.SetAction(BuyBufferedPrice);

                    break;
            }
            dialog.Open();
        }

        /// <summary>
        /// Spends the buffered medicine's own price, sets its amount to 1 and raises Bought for the
        /// stored trigger item.
        /// </summary>
        private static void Buy()
        {
            if (buffer == null)
                return;

            if (buffer == null)
                return;

            buffer.Price.Buy("Undefined");
            buffer.Amount = 1;

            if (Bought != null)
                Bought.Invoke(trigger);
        }

        /// <summary>
        /// Spends the skip price shown in the dialog, tagged with the clicked item's name. It then
        /// sets the buffered medicine's amount to 1 and raises Bought so the trigger item can give
        /// it out.
        /// </summary>
        private static void BuyBufferedPrice()
        {
            if (buffer == null)
                return;

            if (buffer == null)
                return;

            if (bufferedPrice == null)
                return;

            if (bufferedPrice == null)
                return;

            bufferedPrice.Buy("BoughtMedicineItem(" + trigger.name + ")");

            buffer.Amount = 1;

            if (Bought != null)
                Bought.Invoke(trigger);
        }

        /// <summary>
        /// Every subscribed cabinet item receives the event, and only the one that started the
        /// purchase acts. It hands the buffered medicine to each patient in its room, clears the
        /// static trigger, then closes the cabinet and leaves focus mode.
        /// </summary>
        private void OnBought(MedicineItem trigger)
        {
            if (this != trigger)
                return;

            var room = trigger.GetComponentInPredecessors<HospitalRoom>();

            foreach (var patient in room.Data.Holder.Slots.OfType<PatientData>())
            {
                patient.ConsumeMedicine(buffer, this);
            }
            MedicineItem.trigger = null;

            room.GetComponentInChildren<CabinetMedicines>(true).Close();
            CameraControl.Instance.LeaveFocusMode(true);
        }

        /// <summary>
        /// Clears the shared buffer once the purchased medicine has been used.
        /// </summary>
        public void OnConsumed()
        {
            buffer = null;
        }
    }
}
