/*
 * Shows one shop Offer in the shop dialog. During an active sale, Setup swaps the offer for its
 * sale counterpart. It then turns the list position into a display id, renames the object, and
 * fills the discount, package size, icon and price; during the booster tutorial, one booster entry
 * becomes free. A click on the item or its buy button does one of three things. Euro offers start
 * a store purchase. Offers the player cannot pay for switch the dialog to the hard currency tab.
 * Otherwise the player pays and receives boosters or currency, and Bought is raised per reward.
 * The info button opens an InformationDialog filled with booster values from Constants.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using PelnoLor.Core;
using PelnoLor.Prototype;
using System.Linq;
using PelnoLor.Boosters;
using PelnoLor.Language;
using PelnoLor.Payment;
using UnityEngine.Purchasing;
using Tutorial;

namespace PelnoLor.UI
{
    public class ShopItem : UIItem
    {
        #region Fields
        public delegate void ShopItemCallback(OfferReward reward);
        /// <summary>
        /// Static, so a subscriber hears purchases from every ShopItem. It is raised once per
        /// reward, but not for the allboost01 bundle.
        /// </summary>
        public static event ShopItemCallback Bought;
        /// <summary>
        /// The display id whose discount goes to the dialog's shared best-price panel instead of
        /// the item's own label.
        /// </summary>
        private static int bestPriceId = 5;
        private static string imagePackageSoftCurrency = "img_Package_SoftCurrency";
        private static string imagePackageOther = "img_Package_Other";
        private Offer data;
        private bool isSaleOffer;
        #endregion

        #region Methods

        #region MonoBehavior
        protected override void Awake()
        {
            base.Awake();
            // Both the item's root Button and btn_Buy lead to the same purchase handler, so the
            // root needs a Button component.
            GetComponent<Button>().onClick.AddListener(OnClicked);
            this.GetComponentInAnchestorsByName<Button>("btn_Buy").onClick.AddListener(OnClicked);
            this.GetComponentInAnchestorsByName<Button>("btn_OfferInfo").onClick.AddListener(OnInfoClicked);
        }
        #endregion

        #region Setup

        public void Setup(ShopDialog.TabTypes tab, Offer offer,int id, int max)
        {
            isSaleOffer = false;
            // The offer's position in OfferBase selects the sale id at the same index in
            // OfferSale. That id is then matched case-insensitively among prototype offers whose
            // name contains "sale". If nothing matches, the original offer stays, but isSaleOffer
            // is still true.
            if(SaleController.Instance.IsActive && SaleController.Instance.Current.OfferBase.Contains(offer.Id))
            {
                isSaleOffer = true;
                int index = SaleController.Instance.Current.OfferBase.ToList().IndexOf(offer.Id);
                List<Offer> saleOffers = new List<Offer>(Prototypes.Instance.All.OfType<Offer>().Where(o => o.Name.ToLower().Contains("sale")).ToList());
                foreach (Offer saleOffer in saleOffers)
                {
                    if(saleOffer.Id.ToLower() == SaleController.Instance.Current.OfferSale[index].ToLower())
                    {
                        offer = saleOffer;
                        break;
                    }
                }
            } 
            data = offer;     
            // A null offer returns early, leaving every child element as the prefab had it.
            if(data == null)return;
            // Maps the position to a display id. With max 5, positions 0 to 4 become 5, 2, 3, 4
            // and 1, so the first entry gets bestPriceId.
            if (id == 0){
                id = max;
            }            
            else if(id == max-1){
                id = 1;
            }
            else{
                id++;
            }
            // Swaps Instantiate's "(Clone)" suffix for the display id, which yields the names that
            // the tutorial check below compares against.
            name = name.Replace("(Clone)",id.ToString());  
            this.GetComponentInAnchestorsByName<Image>("img_DiscountSale").gameObject.SetActive(isSaleOffer);
            // Sale is a fraction: 0.25 shows "+25%".
            if(id != bestPriceId)this.GetComponentInAnchestorsByName<Text>("txt_DiscountSale").text = "+" + (100 * offer.Sale) + "%";
            else DialogContainer.Instance.Get<ShopDialog>().GetComponentInAnchestorsByName<Text>("txt_BestPriceDiscount").text = string.Format("+{0}%", 100*offer.Sale);
            SetInfoButton(tab);   
            SetPackageSize(tab.ToString().ToLower(), id);    
            SetPackageIcon(tab.ToString().ToLower(), id);
            SetPrice(id);
            // While the Booster tutorial runs, the booster entry named with id 2 is renamed and
            // priced Free. Its buy button becomes btn_ToBuy, which SetPrice checks on later Setup
            // calls.
            if(name == "panel_CurrencyOffer2" && tab == ShopDialog.TabTypes.Boosters && Controller.Instance.IsActive && Controller.Instance.Current == Tutorials.Booster){
                name = "BoosterToBuy";
                this.GetComponentInAnchestorsByName<Button>("btn_Buy").name = "btn_ToBuy";
                this.GetComponentInAnchestorsByName<Text>("txt_PriceValue").text = LanguageLoader.Instance.GetTranslation("btn_Free");
            }
        }

        #endregion

        #region Clicked
        private void OnClicked()
        {
           SoundManager.Instance.InvokeSound(SoundManager.Sounds.ButtonCash);
            Currencies currency = this.data.Currency;
            switch (currency)
            {
                default:
                break;
                // Euro offers go to the store purchase flow and return here. Nothing is granted or
                // charged in this method for them.
                case Currencies.Euro:
                {
                    PaymentManager.Instance.Purchase(data.Id);
                    return;
                }
            }

            // Outside the tutorial, an unaffordable price redirects to the hard currency tab
            // instead of buying.
            if (!this.data.Price.CanBeBought && !Controller.Instance.IsActive){
                DialogContainer.Instance.Get<ShopDialog>().SetTab(Currencies.HardCurrency);
                return;
            }

            // While a tutorial is active the player is not charged, but the rewards below are
            // still granted.
            if(!Controller.Instance.IsActive)data.Price.Buy("BoughtShopItem("+data.Id+")");
            // This bundle id grants all four boosters directly, ignores data.Rewards, and raises
            // no Bought event.
            if(data.Id == "allboost01"){
                BoosterController.Instance.Add(new BoosterData(Boosts.Time));
                BoosterController.Instance.Add(new BoosterData(Boosts.Money));
                BoosterController.Instance.Add(new BoosterData(Boosts.PowerPin));
                BoosterController.Instance.Add(new BoosterData(Boosts.AutoPin));
            }
            else{
                foreach (OfferReward reward in data.Rewards)
                {
                    // Booster rewards are matched by id. Unknown booster ids grant nothing, but
                    // Bought is still raised for them.
                    if(reward.Type == "booster")
                    {
                        switch(reward.Id)
                        {
                            default:
                            break;
                            case "timeboost01":
                            BoosterController.Instance.Add(new BoosterData(Boosts.Time));
                            break;
                            case "moneyboost01":
                            BoosterController.Instance.Add(new BoosterData(Boosts.Money));
                            break;
                            case "powerpinboost01":
                            BoosterController.Instance.Add(new BoosterData(Boosts.PowerPin));
                            break;
                            case "autopinboost01":
                            BoosterController.Instance.Add(new BoosterData(Boosts.AutoPin));
                            break;
                        }
                    }
                    else{
                        Currencies rewardCurrency  = reward.Type.ToCurrency();
                        GameController.Instance.Player.Add(rewardCurrency, reward.Amount);
                        // Caps the fly-in effect at 20 particles: a reward of 500 shows 20, a
                        // reward of 7 shows 7.
                        EffectLayer.Instance.Generate(Mathf.Min(reward.Amount, 20), rewardCurrency.ToString(), this.GetComponentInAnchestorsByName<RectTransform>("btn_Buy"));
                    }
                    if(Bought != null)Bought(reward);
                }
            }

            // GetComponentsInChildren includes the root's own Button, so the star usually appears
            // on the item itself.
            EffectFactory.Create(EffectFactory.Types.Star, GetComponentsInChildren<Button>().FirstOrDefault().GetComponent<RectTransform>());
        }
        #endregion

        #region Methods
        private void OnInfoClicked()
        {
            // Ignores the click unless the info button is active and enabled.
            if(!this.GetComponentInAnchestorsByName<Button>("btn_OfferInfo").isActiveAndEnabled)return;
            InformationDialog d = DialogContainer.Instance.Get<InformationDialog>();

            switch (this.data.Id)
            {
                default:
                {
                    d.SetMessage(this.data.Id);
                    break;
                }
                case "timeboost01":
                {
                    // The time impact is a multiplier with 1 subtracted: 1.5 shows 50. The money
                    // and power-pin impacts are only multiplied by 100, and the money duration is
                    // passed without ToGameTimeShortened.
                    d.SetMessage(this.data.Id, 100 * (Constants.Instance.Get("TimeBoostImpact") - 1), Constants.Instance.Get("TimeBoostDuration").ToGameTimeShortened());
                    break;
                }
                case "moneyboost01":
                {
                    d.SetMessage(this.data.Id, 100 * Constants.Instance.Get("MoneyBoostImpact"), Constants.Instance.Get("MoneyBoostDuration"));
                    break;
                }
                case "powerpinboost01": 
                {
                    d.SetMessage(this.data.Id, 100 * Constants.Instance.Get("PowerPinBoostImpact"), Constants.Instance.Get("PowerPinBoostDuration").ToGameTimeShortened());
                    break;
                }
                case "autopinboost01":
                {
                    d.SetMessage(this.data.Id, Constants.Instance.Get("AutoPinBoostNumber"));
                    break;
                }
            }
            // The dialog's only action closes it.
            d.SetAction(d.Close);  
            d.Open();       
        }
        private void SetInfoButton(ShopDialog.TabTypes tab)
        {
            // Only the Boosters tab shows the info button.
            if(tab == ShopDialog.TabTypes.Boosters)this.GetComponentInAnchestorsByName<Button>("btn_OfferInfo").gameObject.SetActive(true);
            else this.GetComponentInAnchestorsByName<Button>("btn_OfferInfo").gameObject.SetActive(false);
        }
        private void SetPackageSize(string type, int id)
        {
            // With no rewards, the package size text keeps its prefab value.
            if(ArrayExtension.IsEmpty(this.data.Rewards))return;
            // Display id 5 on the Boosters tab shows a fixed 4 instead of the first reward's
            // amount.
            if(type == "boosters" && id == 5){
                this.GetComponentInAnchestorsByName<Text>("txt_PackageSize").text =  "4";
            }
            else{
                this.GetComponentInAnchestorsByName<Text>("txt_PackageSize").text = this.data.Rewards[0].Amount.ToString();
            }
        }
        private void SetPackageIcon(string type, int id)
        {
            string imagePackageName = "img_Package";
            // Display id 5 uses one of two dedicated images, soft currency or other, and hides the
            // other one. All other ids use img_Package.
            if(id == 5)
            {
                if(type == "softcurrency")
                {
                    imagePackageName = ShopItem.imagePackageSoftCurrency;
                }
                else{
                    imagePackageName = ShopItem.imagePackageOther;
                }
                this.GetComponentInAnchestorsByName<Image>(imagePackageName).gameObject.SetActive(true);
                this.GetComponentInAnchestorsByName<Image>(imagePackageName == ShopItem.imagePackageOther ? ShopItem.imagePackageSoftCurrency : ShopItem.imagePackageOther).gameObject.SetActive(false);
                
            }
            Sprite image = SpriteResources.Instance.GetShopPackageIcon(type, id);
            this.GetComponentInAnchestorsByName<Image>(imagePackageName).sprite = image;
            RectTransform packageItem = this.GetComponentInAnchestorsByName<RectTransform>(imagePackageName);
            // The soft currency image keeps its prefab layout. Other images take the sprite's
            // native size and aspect ratio, so a 200 by 100 sprite sets 2.
            if(imagePackageName != ShopItem.imagePackageSoftCurrency){
                packageItem.sizeDelta = new Vector2(image.rect.width, image.rect.height);
                packageItem.GetComponent<AspectRatioFitter>().aspectRatio = image.rect.width/image.rect.height;
            }
        }
        private void SetPrice(int id)
        {
            // A zero Sale hides the whole discount badge. Otherwise a normal item labels its own
            // badge, and the best-price item recolours the dialog's shared panel: yellow for sale
            // offers, blue otherwise.
            if(this.data.Sale == 0)this.GetComponentInAnchestorsByName<Text>("txt_Discount").transform.parent.gameObject.SetActive(false);
            else if (id != bestPriceId)this.GetComponentInAnchestorsByName<Text>("txt_Discount").text =string.Format("+{0}%", 100*data.Sale);
            else if(id == bestPriceId){
                if(isSaleOffer)DialogContainer.Instance.Get<ShopDialog>().GetComponentInAnchestorsByName<Image>("panel_BestPriceDiscount").sprite = SpriteResources.Instance.Get(Sprites.EyeCatcherYellow);
                else{
                    DialogContainer.Instance.Get<ShopDialog>().GetComponentInAnchestorsByName<Image>("panel_BestPriceDiscount").sprite = SpriteResources.Instance.Get(Sprites.EyeCatcherBlue);
                }
            }
            // Euro prices hide the currency icon and centre the text. Other currencies show the
            // icon whose Sprites value matches the currency name and shift the text 30 units left.
            if(this.data.Price.Currency.Equals(Currencies.Euro)){
                this.GetComponentInAnchestorsByName<Image>("img_CurrencyIcon").gameObject.SetActive(false);
                this.GetComponentInAnchestorsByName<Text>("txt_PriceValue").transform.localPosition = Vector3.zero;
            }
            else {
                this.GetComponentInAnchestorsByName<Image>("img_CurrencyIcon").gameObject.SetActive(true);
                this.GetComponentInAnchestorsByName<Image>("img_CurrencyIcon").sprite = SpriteResources.Instance.Get(typeof(Sprites).FindEnumValue<Sprites>(data.Price.Currency.ToStringExtra()));
                this.GetComponentInAnchestorsByName<Text>("txt_PriceValue").transform.localPosition = new Vector3(-30,0,0);
            }
            if(this.data.Price.Currency.Equals(Currencies.Euro)){
                // Euro prices show the store's localized string, or "n/A" when the store has no
                // product for this id.
                Product product = PaymentManager.Instance.GetProduct(data.Id);
                if(product != null){
                    this.GetComponentInAnchestorsByName<Text>("txt_PriceValue").text = product.metadata.localizedPriceString;
                }
                else this.GetComponentInAnchestorsByName<Text>("txt_PriceValue").text = "n/A";
            }
            else if(Controller.Instance.IsActive && name == "BoosterToBuy"){
                this.GetComponentInAnchestorsByName<Text>("txt_PriceValue").text = LanguageLoader.Instance.GetTranslation("btn_Free");
            }
            else{
                // The button renamed during the tutorial shows Free until the Booster tutorial has
                // been played. Otherwise the numeric price is shown.
                if(this.GetComponentInAnchestorsByName<Button>("btn_Buy").name == "btn_ToBuy" && !Controller.Instance.IsActive && !Controller.Instance.HasPlayed(Tutorials.Booster))this.GetComponentInAnchestorsByName<Text>("txt_PriceValue").text = LanguageLoader.Instance.GetTranslation("btn_Free");
                else this.GetComponentInAnchestorsByName<Text>("txt_PriceValue").text = data.Price.Value.ToString();
            }            
        }

        #endregion

        #endregion

    }
}
