/*
 * Fills one med-shop offer tile and handles its purchase. Setup stores the offer and medicine id,
 * then sets the icon, package art and size, sale and best-offer badges, and price. Every later
 * step reads the stored offer, so Setup must run before them and before the buy button is used.
 * The button listener is attached once in Awake. A click spends the offer's price and adds one
 * medicine stack per reward.
 */
using System.Linq;
using PelnoLor.Medicine;
using PelnoLor.Prototype;
using UnityEngine;
using UnityEngine.UI;

namespace PelnoLor.UI
{
    public class MedShopItem : UIItem
    {
        private Offer data;
        private string medicineId;

        /// <summary>
        /// Compared with the remapped index in SetPercentage; only the tile whose remapped index
        /// equals 5 shows the best-price badge.
        /// </summary>
        private static int bestOfferId = 5;

        protected override void Awake()
        {
            base.Awake();
            this.GetComponentInAnchestorsByName<Button>("btn_MedPackageBuy").onClick.AddListener(OnClick);
        }

        /// <summary>
        /// A null offer leaves the tile unchanged, including any previously stored data.
        /// </summary>
        public void Setup(Offer offer, string medId, int id, int max)
        {
            if (offer == null)
                return;

            data = offer;
            medicineId = medId;

            SetMedicine();

            // Remaps the tile index to a package number. With max 5: 0 becomes 5, 4 (max - 1)
            // becomes 1, and 1, 2, 3 become 2, 3, 4. The result picks the package sprite and the
            // best-offer check.
            if (id == 0)
                id = max;
            else if (id == max - 1)
                id = 1;
            else
                id++;

            SetPackageSize(id.ToString());
            SetPercentage(id);
            SetPrice();
        }

        private void SetMedicine()
        {
            var sprite = SpriteResources.Instance.GetMedicine(medicineId);
            var image = this.GetComponentInAnchestorsByName<Image>("img_IconMedicine");
            image.sprite = sprite;
            this.GetComponentInAnchestorsByName<RectTransform>("img_IconMedicine").sizeDelta = new Vector2(sprite.rect.width, sprite.rect.height);
        }

        /// <summary>
        /// Loads the sprite named "MedShopPackage" plus the number and sizes the image to the
        /// sprite. The x position is 15 plus 0.75 of the sprite width, so a 100-wide sprite sits at
        /// 90. The label shows only the first reward's amount.
        /// </summary>
        private void SetPackageSize(string id)
        {
            var sprite = SpriteResources.Instance.Get("MedShopPackage" + id);
            var image = this.GetComponentInAnchestorsByName<Image>("img_MedPackage");
            image.sprite = SpriteResources.Instance.Get("MedShopPackage" + id);
            var rectImage = this.GetComponentInAnchestorsByName<RectTransform>("img_MedPackage");
            rectImage.sizeDelta = new Vector2(sprite.rect.width, sprite.rect.height);
            rectImage.anchoredPosition = new Vector3(15 + sprite.rect.width * 1.5f * 0.5f, rectImage.anchoredPosition.y);

            var textSize = this.GetComponentInAnchestorsByName<Text>("txt_MedPackageSize");
            textSize.text = data.Rewards[0].Amount.ToString();

        }

        private void SetPercentage(int id)
        {
            // The discount badge is the text's parent object. It is hidden when Sale is zero;
            // otherwise Sale is shown as a percentage, so 0.25 becomes "+25%".
            this.GetComponentInAnchestorsByName<Text>("txt_MedDiscount").transform.parent.gameObject.SetActive(data.Sale != 0);
            if (data.Sale == 0)
            {
                this.GetComponentInAnchestorsByName<Text>("txt_MedDiscount").transform.parent.gameObject.SetActive(false);
            }
            else
                this.GetComponentInAnchestorsByName<Text>("txt_MedDiscount").text = string.Format("+{0}%", (100 * data.Sale).ToString());

            var isBestOffer = this.GetComponentInAnchestorsByName<Image>("img_BestPrice");
            isBestOffer.gameObject.SetActive(id == bestOfferId);
        }

        private void SetPrice()
        {
            var textPrice = this.GetComponentInAnchestorsByName<Text>("txt_MedPrice");
            textPrice.text = data.Price.Value.ToString();
        }

        /// <summary>
        /// Spends the offer's price, or shows the not-enough dialog and stops if it cannot be
        /// bought. It then adds the first medicine for the stored treatment room, at the quality
        /// prototype with id "2", once per reward.
        /// </summary>
        private void OnClick()
        {
            if (!data.Price.CanBeBought)
            {
                DialogContainer.Instance.Get<InformationDialog>().SetNotEnough(data.Price);
                return;
            }

            data.Price.Buy("BoughtMedShopItem(" + data.Id + ")");

            //Add medicine
            var medicine = Prototypes.Instance.GetMedicinesByTreatmentRoom(medicineId).FirstOrDefault();
            var quality = Prototypes.Instance.Get<MedicineQuality>("2");
            foreach (var reward in data.Rewards)
            {
                var medicineData = new MedicineData(0, medicine, quality, reward.Amount);
                Medicines.Instance.AddMedicineAsReward(medicineData);
                // The effect shows at most 20 particles however large the reward amount is.
                EffectLayer.Instance.Generate(Mathf.Min(reward.Amount, 20), medicineData.Prototype.Id, GetComponent<RectTransform>());
            }
        }
    }
}
