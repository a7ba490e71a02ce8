/*
 * Lets the player discard some stored medicine of one kind and quality in exchange for soft
 * currency. Setup records the item, takes the stored count as both the maximum and the starting
 * amount, and shows it. The More and Less buttons step the amount between 0 and that maximum, and
 * each change recomputes the exchange from the medicine's price and the
 * RemoveFromInventoryExchange constant. Confirming removes the amount, pays out the exchange,
 * plays a currency effect, refreshes the inventory dialog, closes and saves. Setup must run before
 * any button is used, because every handler reads the stored item.
 */
using UnityEngine;
using UnityEngine.UI;
using PelnoLor.Medicine;
using PelnoLor.Core;
using PelnoLor.Prototype;

namespace PelnoLor.UI
{
	public class RemoveFromInventoryDialog : Dialog
	{
		#region Constructor
		
		public RemoveFromInventoryDialog() : base() { }
		
		#endregion
		#region UI Methods

        protected override void InitializeCustom()
        {
            SetInteractiveButtons();
        }
		
		#endregion
		#region Methods

        private void SetInteractiveButtons()
        {
            transform.GetComponentInAnchestorsByName<Button>("btn_RemoveFromInventory").onClick.AddListener(ClickedRemoveFromInventory);
            transform.GetComponentInAnchestorsByName<Button>("btn_More").onClick.AddListener(ClickedMore);
            transform.GetComponentInAnchestorsByName<Button>("btn_Less").onClick.AddListener(ClickedLess);
        }

        /// <summary>
        /// -1 means "use the current amount". The exchange is always recomputed from
        /// currentAmountToRemove, not from the amount passed in.
        /// </summary>
        private void SetAmount(int amount = -1)
        {
            if (amount == -1)
                amount = currentAmountToRemove;            

            transform.GetComponentInAnchestorsByName<Text>("txt_Amount").text = amount.ToString();
            
            SetExchange();
        }

        private void SetExchange()
        {
            // The unit price is truncated to int before multiplying: 5 units at a price of 12.7
            // with a constant of 0.5 give 5 × 12 × 0.5 = 30.
            currentExchange = (currentAmountToRemove * (int)currentItem.MedicineData.Price.Value) * Constants.Instance.Get("RemoveFromInventoryExchange");

            // The label shows the exchange truncated, so 22.5 displays as 22.
            transform.GetComponentInAnchestorsByName<Text>("txt_ExchangeReward").text = ((int)currentExchange).ToString();
        }

        public void Setup(MedicineItem item)
        {
            currentItem = item;

            // The maximum counts stored medicine by the prototype's room and the item's quality.
            maxAmountToRemove = Medicines.Instance.CountStored(currentItem.MedicineData.Prototype.Room, currentItem.Quality);

            currentAmountToRemove = maxAmountToRemove;

            SetAmount(maxAmountToRemove);
        }

        private void ClickedMore()
        {
            // Stops at the maximum, and ClickedLess stops at 0, so the amount stays within 0 to
            // max.
            if (currentAmountToRemove == maxAmountToRemove)
                return;

            currentAmountToRemove++;

            SetAmount();
        }

        private void ClickedLess()
        {
            if (currentAmountToRemove == 0)
                return;

            currentAmountToRemove--;

            SetAmount();
        }

        private void ClickedRemoveFromInventory()
        {
            Medicines.Instance.RemoveWithoutUsage(currentItem.MedicineData, currentAmountToRemove);

            // The exchange is truncated again when it becomes the paid price.
            Price price = new Price(Currencies.SoftCurrency, (int)currentExchange, true);
            price.Collect();

            EffectLayer.Instance.Generate((int)price.Value, price.Currency.ToString(), transform.GetComponentInAnchestorsByName<RectTransform>("btn_RemoveFromInventory"));

            // Rebuilds the inventory view so the removed units are gone before this dialog closes.
            DialogContainer.Instance.Get<InventoryDialog>().Setup();

            Close();

            SaveHandler.Module.Save("RemovedFromInventory");
        }
		
		#endregion
		#region Member

        private MedicineItem currentItem;

        private int currentAmountToRemove;

        private int maxAmountToRemove;

        /// <summary>
        /// Kept as a float so the label and the payout can both truncate it.
        /// </summary>
        private float currentExchange;
		
		#endregion
	} // End of class.
	
} // End of namespace.
