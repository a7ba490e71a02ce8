/*
 * Shows one medicine-shop offer and buys it when clicked. Setup may swap the given offer for its
 * sale counterpart while a sale is running, then fills the package image, reward amount, discount
 * badge, price and best-price eye-catcher. The offer, medicine id and sale flag it stores are read
 * again by OnClicked, so Setup must run before any click. A purchase adds each reward as medicine
 * of the treatment room's first medicine and plays a reward effect.
 */
using System.Linq;

using PelnoLor.Core;

using PelnoLor.Medicine;

using PelnoLor.Prototype;

using UnityEngine;

using UnityEngine.Purchasing;

using UnityEngine.UI;


namespace PelnoLor.UI
{
    public class RegularOffer : UIItem

    {

        /// <summary>
        /// Offer shown and bought, possibly the sale replacement chosen in Setup.
        /// </summary>
        private Offer data;

        private string medicineId;

        /// <summary>
        /// Set when Setup swapped in a sale offer; it picks the yellow eye-catcher and shows the
        /// sale badge.
        /// </summary>
        private bool isSaleOffer;

        protected override void Awake()

        {

            base.Awake();

            // Clicking the panel itself or its btn_Buy child both run the same purchase.
            GetComponent<Button>().onClick.AddListener(OnClicked);

            this.GetComponentInAnchestorsByName<Button>("btn_Buy").onClick.AddListener(OnClicked);
        }

        public void Setup(Offer offer, string medId, int id, int max)

        {

            if (offer == null) return;

            if (SaleController.Instance.IsActive && SaleController.Instance.Current.OfferBase.Contains(offer.Id))

            {

                // OfferBase and OfferSale are parallel lists: the sale offer sits at the same
                // position as its base offer.
                var index = SaleController.Instance.Current.OfferBase.ToList().IndexOf(offer.Id);

                var saleId = SaleController.Instance.Current.OfferSale.ElementAtOrDefault(index);

                // If the sale id matches no Offer prototype, saleOffer is null and the original
                // offer is kept.
                var saleOffer = Prototypes.Instance.All.OfType<Offer>().FirstOrDefault(o => object.Equals(o.Id, saleId));

                if (saleOffer != null)

                {

                    isSaleOffer = true;

                    offer = saleOffer;
                }
            }

            data = offer;

            medicineId = medId;

            // Remaps the slot index before picking visuals, e.g. with max 5: 0 becomes 5, 4
            // becomes 1, and 1, 2, 3 become 2, 3, 4. Only slot 0 reaches max and gets the
            // best-price treatment.
            if (id == 0)

            {
                id = max;
            }

            else if (id == max - 1)

            {
                id = 1;
            }

            else

            {
                ++id;
            }

            SetPackageSize(id.ToString());

            SetPercentage(id);

            SetPrice(id == max);
        }

        private void SetPrice(bool bestPrice)

        {

            this.GetComponentInAnchestorsByName<Text>("txt_PriceValue").text = data.Price.Value.ToString();

            if (bestPrice)

            {

                if (isSaleOffer)

                {

                    this.GetComponentInAnchestorsByName<Image>(DialogContainer.Instance.Get<MedShopDialog>(), "panel_BestPriceDiscount").sprite = SpriteResources.Instance.Get(Sprites.EyeCatcherYellow);
                }

                else

                {

                    this.GetComponentInAnchestorsByName<Image>(DialogContainer.Instance.Get<MedShopDialog>(), "panel_BestPriceDiscount").sprite = SpriteResources.Instance.Get(Sprites.EyeCatcherBlue);
                }
            }
        }

        private void SetPackageSize(string id)

        {

            // A package size of "5" uses the MedShopPackage1 sprite, so slots 5 and 1 share an
            // image.
            var packageImg = SpriteResources.Instance.Get("MedShopPackage" + (id == "5" ? "1" : id));

            this.GetComponentInAnchestorsByName<Image>("img_Package").sprite = packageImg;

            var rect = this.GetComponentInAnchestorsByName<RectTransform>("img_Package");

            // The rect takes the sprite's native size, and the fitter keeps its width-to-height
            // ratio.
            rect.sizeDelta = new Vector2(packageImg.rect.width, packageImg.rect.height);

            rect.GetComponent<AspectRatioFitter>().aspectRatio = packageImg.rect.width / packageImg.rect.height;

            // Shows only the first reward's amount, even though OnClicked grants every reward.
            this.GetComponentInAnchestorsByName<Text>("txt_PackageSize").text = data.Rewards[0].Amount.ToString();

            this.GetComponentInAnchestorsByName<Transform>("img_DiscountSale").gameObject.SetActive(isSaleOffer);
        }

        private void SetPercentage(int id)

        {

            if (data.Sale == 0)

            {

                // With no sale value, the discount label's parent is hidden.
                this.GetComponentInAnchestorsByName<Text>("txt_Discount").transform.parent.gameObject.SetActive(false);
            }

            else

            {

                // The label shows 100 times data.Sale, prefixed with a plus sign and followed by a
                // percent sign.
                this.GetComponentInAnchestorsByName<Text>("txt_Discount").text = string.Format("+{0}%", (100 * data.Sale).ToString());
            }
        }

        private void OnClicked()

        {

            // When the price can't be paid, an information dialog explains the shortfall and
            // nothing is bought.
            if (!data.Price.CanBeBought)

            {

                DialogContainer.Instance.Get<InformationDialog>().SetNotEnough(data.Price);

                return;
            }

            data.Price.Buy("Undefined");

            // Rewards use the first medicine found for the stored treatment-room id, at quality
            // prototype "2".
            var med = Prototypes.Instance.GetMedicinesByTreatmentRoom(medicineId).FirstOrDefault();

            var quality = Prototypes.Instance.Get<MedicineQuality>("2");

            foreach (OfferReward item in data.Rewards)

            {

                var rewardMed = new MedicineData(0, med, quality, item.Amount);

                Medicines.Instance.AddMedicineAsReward(rewardMed);

                // The effect shows at most 20 items, e.g. a reward of 50 still spawns 20.
                EffectLayer.Instance.Generate(Mathf.Min(item.Amount, 20), rewardMed.Prototype.Id, GetComponent<RectTransform>());
            }
        }
    }
}
