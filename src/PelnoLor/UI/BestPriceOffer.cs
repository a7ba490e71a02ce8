/*
 * Shows one purchasable offer as a tile and handles buying it. Setup stores the offer and medicine
 * id, then fills the medicine icon, price text and package size from them. The tile's own Button
 * and a child button named btn_Buy both run the same purchase handler. That handler either shows a
 * not-enough dialog or pays the price and grants every reward as medicine, with a fly-in effect.
 * Setup must run before any click, because the handler reads the stored offer and id.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using PelnoLor.Core;
using PelnoLor.Prototype;
using PelnoLor.Medicine;

namespace PelnoLor.UI
{
    public class BestPriceOffer : UIItem
    {
        public BestPriceOffer() : base() { }

        protected override void Awake()
        {
            base.Awake();

            GetComponent<Button>().onClick.AddListener(OnClicked);
            // Either button triggers the same purchase handler.
            transform.GetComponentInAnchestorsByName<Button>("btn_Buy").onClick.AddListener(OnClicked);
        }

        public void Setup(Offer offer, string medId)
        {
            // A null offer returns early, so the previous offer, id and visuals stay as they were.
            if (offer == null)
                return;
            data = offer;
            medicineId = medId;
            SetMedicine();
            SetPrice();
            SetPackageSize();
        }

        private void SetPackageSize()
        {
            var txt_PackageSize = transform.GetComponentInAnchestorsByName<Text>("txt_PackageSize");

            // Only the first reward's amount is shown as the package size, while OnClicked grants
            // every reward in the list.
            txt_PackageSize.text = data.Rewards[0].Amount.ToString();
        }


        private void SetMedicine()
        {
            Sprite medSprite = SpriteResources.Instance.GetMedicine(medicineId);
            var img_IconMedicine = transform.GetComponentInAnchestorsByName<Image>("img_IconMedicine");
            img_IconMedicine.sprite = medSprite;

            var img_IconMedicineTransform = transform.GetComponentInAnchestorsByName<RectTransform>("img_IconMedicine");

            // The icon box follows the sprite's own pixel rect scaled by 1.2, so a 100x80 sprite
            // gives a 120x96 box.
            img_IconMedicineTransform.sizeDelta = new Vector2(medSprite.rect.width * 1.2f, medSprite.rect.height * 1.2f);
        }

        private void SetPrice()
        {
            var txt_PriceValue = transform.GetComponentInAnchestorsByName<Text>("txt_PriceValue");

            txt_PriceValue.text = data.Price.Value.ToString();
        }

        private void OnClicked()
        {
            // If the price can't be afforded, the information dialog is told which price fell
            // short and nothing is bought.
            if (!data.Price.CanBeBought)
            {
                DialogContainer.Instance.Get<InformationDialog>().SetNotEnough(data.Price);
                return;
            }

            data.Price.Buy();

            // The prototype is the first medicine returned for medicineId used as a treatment room
            // key; FirstOrDefault yields null when none match.
            var medicine = Prototypes.Instance.GetMedicinesByTreatmentRoom(medicineId).FirstOrDefault();

            var quality = Prototypes.Instance.Get<MedicineQuality>("2");

            foreach (OfferReward reward in data.Rewards)
            {
                MedicineData medData = new MedicineData(0, medicine, quality, reward.Amount);
                Medicines.Instance.AddMedicineAsReward(medData);
                // The effect count is capped at 20, so a reward of 50 grants 50 units but spawns
                // only 20 effect items.
                EffectLayer.Instance.Generate(Mathf.Min(reward.Amount, 20), medData.Prototype.Id, GetComponent<RectTransform>());
            }
        }

        /// <summary>
        /// The offer from the last non-null Setup call; it supplies the price and the rewards.
        /// </summary>
        private Offer data;

        private string medicineId;
    }
}
