/*
 * Shows a panel that lets the player pay soft or hard currency to swap two rooms while swap mode
 * is active. Initialize subscribes to the Swap events once: Enabled shows the panel, Disabled
 * hides it, Selected greys out the buy buttons, and FinishedSelection restores them. The
 * soft-currency price is recomputed from constants and a stored swap count each time it is shown
 * or paid, while the hard-currency price is a fixed constant. A successful purchase charges the
 * player, plays a cash sound, calls Swap.SwapRooms and then tracks the swap.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using PelnoLor.Core;
using static PelnoLor.Hospital.HospitalRoom;

namespace PelnoLor.UI
{
    /// <summary>
    /// Button(s) of the swap panel
    /// </summary>
    public class SwapModePanel : HUDItem
    {
        /// <summary>
        /// The soft currency button object
        /// </summary>
        private Button buttonSoftCurrency;

        /// <summary>
        /// The hard currency button object
        /// </summary>
        private Button buttonHardCurrency;

        /// <summary>
        /// Initialize the object by grabbing the object component
        /// </summary>
        public override void Initialize()
        {
            // The guard keeps repeated calls from subscribing to the events or adding the click
            // listeners a second time.
            if (!IsInitialized)
            {
                Swap.Enabled += this.Enable;
                Swap.Disabled += this.Disable;
                Swap.FinishedSelection += this.EnableButtons;
                Swap.Selected += this.DisableButtons;

                this.GetComponentInAnchestorsByName<Button>("btn_SwapModeEnd").onClick.AddListener(Swap.Disable);

                buttonSoftCurrency = this.GetComponentInAnchestorsByName<Button>("btn_SC");

                buttonSoftCurrency.onClick.AddListener(SoftCurrencyBuy);
                this.GetComponentInAnchestorsByName<Text>("txt_CostsSC").text = CalculatedSoftCurrencyPrice.ToCurrency();

                buttonHardCurrency = this.GetComponentInAnchestorsByName<Button>("btn_HC");

                buttonHardCurrency.onClick.AddListener(HardCurrencyBuy);
                this.GetComponentInAnchestorsByName<Text>("txt_CostsHC").text = Prototype.Constants.Instance.Get("RoomChangeHC").ToCurrency();
                IsInitialized = true;
            }

            // This runs on every call, so the panel always starts hidden until Swap.Enabled fires.
            Disable();
        }

        /// <summary>
        /// Calculated new soft currency price
        /// </summary>
        private int CalculatedSoftCurrencyPrice
        {
            get
            {
                float baseValue = Prototype.Constants.Instance.Get("RoomChangeVC");
                float modValue = Prototype.Constants.Instance.Get("RoomChangeVCMod");

                // With no stored count yet, the default of 1 makes the power term 1, so the first
                // price is just the base value.
                float currentValue = PlayerPrefs.GetInt("RoomChangeTotalChanges", 1);
                // For example, a base of 100, a mod of 1.5 and a count of 4 give 100 * 4^1.5 =
                // 800.
                float calculated = baseValue * Mathf.Pow(currentValue, modValue);

                // The cast drops the fraction before rounding, so 124.9 becomes 124 and then
                // rounds to 120.
                return RoundNum((int)calculated);
            }
        }

        /// <summary>
        /// Round the given number to the nearest multiple of ten
        /// </summary>
        /// <param name="num"></param>
        /// <returns></returns>
        private int RoundNum(int num)
        {
            // For example, 125 leaves 5 and rounds up to 130, while 123 leaves 3 and rounds down
            // to 120.
            int remainder = num % 10;

            return remainder >= 5 ? num - remainder + 10 : num - remainder;
        }

        /// <summary>
        /// Enable buttons
        /// </summary>
        private void EnableButtons()
        {
            buttonSoftCurrency.interactable = true;
            buttonHardCurrency.interactable = true;

            // Full white removes the grey tint that DisableButtons applies.
            buttonSoftCurrency.GetComponent<Image>().color = new Color(1, 1, 1, 1);
            buttonHardCurrency.GetComponent<Image>().color = new Color(1, 1, 1, 1);
        }

        /// <summary>
        /// Disable buttons
        /// </summary>
        private void DisableButtons()
        {
            buttonSoftCurrency.interactable = false;
            buttonHardCurrency.interactable = false;

            buttonSoftCurrency.GetComponent<Image>().color = new Color(.5f, .5f, .5f, .5f);
            buttonHardCurrency.GetComponent<Image>().color = new Color(.5f, .5f, .5f, .5f);
        }

        /// <summary>
        /// Activate the panel
        /// </summary>
        private void Enable()
        {
            // The buttons start greyed out because no selection is finished when the panel opens.
            DisableButtons();

            // The label is refreshed here so it shows the price for the current stored count, not
            // the value set once in Initialize.
            this.GetComponentInAnchestorsByName<Text>("txt_CostsSC").text = CalculatedSoftCurrencyPrice.ToCurrency();

            gameObject.SetActive(true);
        }

        /// <summary>
        /// Deactivate the panel
        /// </summary>
        private void Disable()
        {
            gameObject.SetActive(false);
        }

        /// <summary>
        /// Buy by soft currency
        /// </summary>
        private void SoftCurrencyBuy()
        {
            // The price is recomputed at click time, so it matches what the label showed for the
            // same stored count.
            Price p = new Price(Currencies.SoftCurrency, CalculatedSoftCurrencyPrice);
            if (p.CanBeBought)
            {
                p.Buy("Undefined");
                SoundManager.Instance.InvokeSound(SoundManager.Sounds.ButtonCash, 0f, false);
                Swap.SwapRooms();
                // The count is read after SwapRooms has run.
                TrackingHandler.Instance.TrackSwappedRoom((int)p.Value, p.Currency, PlayerPrefs.GetInt("RoomChangeTotalChanges", 1));
            }
            else
            {
                // When the player cannot pay, only the not-enough dialog appears, and nothing is
                // charged or swapped.
                DialogContainer.Instance.Get<InformationDialog>().SetNotEnough(p);
                return;
            }
        }

        /// <summary>
        /// Buy by hard curreny
        /// </summary>
        private void HardCurrencyBuy()
        {
            // Unlike the soft-currency price, this one does not grow with the number of swaps.
            Price p = new Price(Currencies.HardCurrency, Prototype.Constants.Instance.Get("RoomChangeHC"));
            if (p.CanBeBought)
            {
                p.Buy("Undefined");
                SoundManager.Instance.InvokeSound(SoundManager.Sounds.ButtonCash, 0f, false);
                Swap.SwapRooms();
                TrackingHandler.Instance.TrackSwappedRoom((int)p.Value, p.Currency, PlayerPrefs.GetInt("RoomChangeTotalChanges", 1));
            }
            else
            {
                DialogContainer.Instance.Get<InformationDialog>().SetNotEnough(p);
                return;
            }
        }
    }
}
