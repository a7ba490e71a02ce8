namespace PelnoLor.UI
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using UnityEngine;
    using UnityEngine.UI;

    /// <summary>
    /// Represents the med shop dialog.
    /// </summary>
    public class MedShopDialog : Dialog
    {
        /// <summary>
        /// Holds the medicines for each tab
        /// </summary>
        private static Dictionary<int, Prototype.Medicine> medicines = new Dictionary<int, Prototype.Medicine>();

        /// <summary>
        /// Holds the content holder object.
        /// </summary>
        private static GameObject offerContainer;

        /// <summary>
        /// Holds the prefab for the regular offer.
        /// </summary>
        private static GameObject regularOfferPrefab;

        /// <summary>
        /// Holds the item for the best price for current offers.
        /// </summary>
        private static BestPriceOffer bestPriceOfferItem;

        /// <summary>
        /// Holds the tab objects.
        /// </summary>
        private List<Tab> tabs = new List<Tab>();

        /// <summary>
        /// Hooks the initialize.
        /// </summary>
        protected override void InitializeCustom()
        {
            var btnTabNavBack = this.GetComponentInAnchestorsByName<Button>("btn_TabNavBack");
            btnTabNavBack.onClick.AddListener(this.NavigateBack);
            var btnTabNavForward = this.GetComponentInAnchestorsByName<Button>("btn_TabNavForward");
            btnTabNavForward.onClick.AddListener(this.NavigateForward);

            if (offerContainer == null)
            {
                offerContainer = this.GetComponentInAnchestorsByName<RectTransform>("panel_RegularOffers").gameObject;
            }

            if (bestPriceOfferItem == null)
            {
                bestPriceOfferItem = this.GetComponentInAnchestorsByName<BestPriceOffer>("panel_BestPriceOffer");
            }

            if (regularOfferPrefab == null)
            {
                regularOfferPrefab = PrefabResources.Instance.Get("Prefabs/UI/Dialogs/MedShop/panel_Offer");
            }

            this.InstantiateTabs();
            this.gameObject.SetActive(false);
        }

        /// <summary>
        /// Sets the current tab.
        /// </summary>
        /// <param name="tabIndex">The tab index.</param>
        public void SetTab(int tabIndex)
        {
            SetTab(medicines[tabIndex]);
        }

        /// <summary>
        /// Sets the current tab.
        /// </summary>
        /// <param name="tabMed">The medicine of the tab.</param>
        public void SetTab(Prototype.Medicine tabMed)
        {
            int tabIndex = medicines.FirstOrDefault(e => e.Value == tabMed).Key;

            Prototype.Medicine medicine;
            if (medicines.TryGetValue(tabIndex, out medicine))
            {
                foreach (var tab in this.tabs)
                {
                    tab.IsActive = tab.Index == tabIndex;
                }

                this.tabs.Where(t => t.IsActive).FirstOrDefault().OnClick();
                this.SetItems(tabIndex);
                this.RefreshNavBar(this.tabs.Where(t => t.IsActive).FirstOrDefault());
            }
        }

        /// <summary>
        /// Attached to the left navigation arrow. Updates the logic for going to previous tab
        /// </summary>
        private void NavigateBack()
        {
            Tab activeTab = tabs.Where(t => t.IsActive).FirstOrDefault();
            if (activeTab.Index == 0)
            {
                return;
            }

            Tab newTab = tabs.Where(t => t.Index == activeTab.Index - 1).FirstOrDefault();
            newTab.Activate();
        }

        /// <summary>
        /// Attached to the right navigation arrow. Updates the logic for going to next tab
        /// </summary>
        private void NavigateForward()
        {
            Tab activeTab = tabs.Where(t => t.IsActive).FirstOrDefault();
            if (activeTab.Index == (tabs.Count - 1))
            {
                return;
            }

            Tab newTab = tabs.Where(t => t.Index == activeTab.Index + 1).FirstOrDefault();
            newTab.Activate();
        }

        /// <summary>
        /// Refreshes the tabs navigation bar.
        /// </summary>
        /// <param name="tab">The tab.</param>
        private void RefreshNavBar(Tab tab)
        {
            var tabPanel = this.GetComponentInAnchestorsByName<HorizontalLayoutGroup>("panel_Tabs");
            tabPanel.padding.left = (int)tabPanel.spacing;
            if (tab.Index >= 3)
            {
                tabPanel.padding.left -= ((tab.Index - 2) * (int)tab.Width) + ((tab.Index - 2) * (int)tabPanel.spacing);
            }
        }

        /// <summary>
        /// Initializes the Tabs
        /// </summary>
        private void InstantiateTabs()
        {
            foreach (Prototype.Medicine medicinePrototype in Prototype.Prototypes.Instance.All.OfType<Prototype.Medicine>())
            {
                this.SetupTab(Instantiate(PrefabResources.Instance.Get("Prefabs/UI/Dialogs/MedShop/btn_MedTab")), medicinePrototype);
            }
        }

        /// <summary>
        /// Sets up a new tab.
        /// </summary>
        /// <param name="tab">The tab game-object.</param>
        /// <param name="medicine">The medicine.</param>
        private void SetupTab(GameObject tab, Prototype.Medicine medicine)
        {
            tab.transform.SetParent(this.GetComponentInAnchestorsByName<RectTransform>("panel_Tabs").transform, false);
            Sprite spriteBg = SpriteResources.Instance.GetMedicine(medicine.Name);
            tab.GetComponentInAnchestorsByName<Image>("img_IconMedicine").sprite = spriteBg;
            tab.GetComponentInAnchestorsByName<RectTransform>("img_IconMedicine").sizeDelta = new Vector2(spriteBg.rect.width, spriteBg.rect.height);

            Tab tabComponent = tab.GetComponent<Tab>();
            tabComponent.Index = this.tabs.Count;
            tabComponent.OnStateChanged += this.OnTabChanged;
            medicines[tabComponent.Index] = medicine;

            tabComponent.IsActive = tabComponent.Index == 0;
            tab.GetComponent<Image>().sprite = tabComponent.IsActive ? SpriteResources.Instance.GetFromPath("Art/BackgroundTabActive") : SpriteResources.Instance.GetFromPath("Art/BackgroundTabInactive");
            this.tabs.Add(tabComponent);
        }

        /// <summary>
        /// Handles the case when a tab have changed.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <param name="active">Whether we want to activate or deactivate the tab.</param>
        private void OnTabChanged(int index, bool active)
        {
            if (active == false)
            {
                return;
            }

            this.SetTab(medicines[index]);
        }

        /// <summary>
        /// Sets the items for a given tab.
        /// </summary>
        /// <param name="tabIndex">Index of the tab.</param>
        private void SetItems(int tabIndex)
        {
            var items = offerContainer.GetComponentsInChildren<RegularOffer>();
            foreach (var item in items)
            {
                Destroy(item.gameObject);
            }

            if (tabIndex != -1)
            {
                Prototype.Medicine currentMedicine = medicines[tabIndex];

                var offers = Prototype.Prototypes.Instance.All.OfType<Prototype.Offer>().Where(o => o.Shop == Prototype.Offer.Types.MedicineShop && o.Id.Contains("med" + currentMedicine.Room.Replace("_", string.Empty).ToLower()) && !o.Id.ToLower().Contains("sale")).OrderBy(o => o.Price.Value);
                var maxSale = offers.Last();

                bestPriceOfferItem.Setup(maxSale, currentMedicine.Room);
                this.GetComponentInAnchestorsByName<Text>("txt_BestPriceDiscount").text = string.Format("+{0}%", (100.0f * maxSale.Sale).ToString());

                int itemNumber = 0;
                foreach (var offer in offers)
                {
                    if (offer.Equals(maxSale))
                    {
                        continue;
                    }

                    var item = Instantiate(regularOfferPrefab);
                    item.transform.SetParent(offerContainer.transform, false);
                    UnityEngine.Debug.LogFormat("item.GetComponent<RegularOffer>().Setup(offer, currentMedicine.Room,{0}, {1})", itemNumber, offers.Count());
                    item.GetComponent<RegularOffer>().Setup(offer, currentMedicine.Room, itemNumber, offers.Count());
                    itemNumber++;
                }
            }
        }
    }
}
