/*
 * Fills the shop dialog with the offers of the tab selected on its TabBar. The offer container,
 * the regular-offer prefab and the best-price item are cached in static fields, so the first
 * instance looks them up and later instances reuse them. SetItems runs when the tab changes, when
 * the dialog is enabled or opened under a tutorial condition, and when SetTab is called. It clears
 * the old offers, puts the most expensive offer into the best-price slot and instantiates the rest
 * in ascending price order.
 */
using System;

using PelnoLor.Exception;

using PelnoLor.Payment;

using PelnoLor.Prototype;


using System.Collections.Generic;

using System.Linq;

using Tutorial;

using UnityEngine;

using UnityEngine.Purchasing;

namespace PelnoLor.UI
{
    public class ShopDialog : Dialog
    {

        public enum TabTypes
        {
            HardCurrency,
            SoftCurrency,
            Books,
            Boosters
        }

        private static List<int> sortedPackagelist = new List<int>
        {
            5,1,2,3,4
        };

        /// <summary>
        /// Maps each tab to the Offer shop type whose offers it lists.
        /// </summary>
        public static Dictionary<TabTypes, Offer.Types> TabToShopTypes = new Dictionary<TabTypes, Offer.Types>
        {
            { TabTypes.HardCurrency,    Offer.Types.HardCurrencyShop },
            { TabTypes.SoftCurrency,    Offer.Types.SoftCurrencyShop },
            { TabTypes.Books,           Offer.Types.BookShop         },
            { TabTypes.Boosters,        Offer.Types.Booster          }
        };

        /// <summary>
        /// Only these three currencies can open a tab through SetTab(Currencies).
        /// </summary>
        private static Dictionary<Currencies, TabTypes> currencyToTab = new Dictionary<Currencies, TabTypes>
        {
            { Currencies.HardCurrency, TabTypes.HardCurrency },
            { Currencies.SoftCurrency, TabTypes.SoftCurrency },
            { Currencies.Books, TabTypes.Books               }
        };

        private TabBar tabs;

        private static GameObject offerContainer;

        private static GameObject regularOfferPrefab;

        private static ShopItem bestPriceOfferItem;

        /// <summary>
        /// Remembers the last index passed to SetItems, -1 meaning none yet.
        /// </summary>
        private int lastListIndex = -1;

        protected override void InitializeCustom()

        {

            tabs = GetComponentInAnchestor<TabBar>();

            if (tabs == null)

            {

                // Every later step relies on the tab bar, so a missing one fails initialization
                // immediately.
                throw new UIException("Unable to find TabBar! " + this);
            }

            if (offerContainer == null)

            {

                offerContainer = this.GetComponentInAnchestorsByName<RectTransform>("panel_RegularOffers").gameObject;
            }


            if (bestPriceOfferItem == null)

            {

                bestPriceOfferItem = this.GetComponentInAnchestorsByName<ShopItem>("panel_BestPriceOffer");
            }

            if (regularOfferPrefab == null)

            {

                regularOfferPrefab = PrefabResources.Instance.Get("Prefabs/UI/Dialogs/MedShop/panel_CurrencyOffer");
            }

            // The dialog starts hidden until it is opened.
            gameObject.SetActive(false);

            Opened += (trigger) => {
                // Opened is raised for other dialogs too; only this dialog's own opening refreshes
                // the list.
                if (trigger != this) return;

                if (!Tutorial.Controller.Instance.IsActive && Tutorial.Controller.Instance.Current == Tutorials.Booster)

                {

                    SetItems(tabs.ActiveIndex);
                }
            };
        }

        private void OnEnable()

        {

            // Subscribed on enable and removed on disable, so tab changes rebuild offers only
            // while the dialog is active and the handler is never added twice.
            tabs.OnIndexChanged += SetItems;

            if (!Controller.Instance.IsActive && Controller.Instance.Current == Tutorials.Booster)

            {

                SetItems(tabs.ActiveIndex);
            }
        }

        private void OnDisable()

        {

            tabs.OnIndexChanged -= SetItems;
        }

        private void SetItems(int listIndex)

        {

            lastListIndex = listIndex;

            // Old offer panels are destroyed before anything else, so even an early return leaves
            // the container empty.
            foreach (Transform child in offerContainer.transform)

            {

                Destroy(child.gameObject);
            }

            // An index of -1 only clears the list.
            if (listIndex != -1)

            {

                TabTypes type = (TabTypes)Enum.ToObject(typeof(TabTypes), listIndex);

                if (type == TabTypes.HardCurrency)

                {

                    // Without a connection or a store product with a localized price, both
                    // best-price panels are hidden and no hard-currency offers are built.
                    if (!GameUtility.CheckForInternetConnection())
                    {
                        this.GetComponentInAnchestorsByName<RectTransform>("panel_BestPriceOffer").gameObject.SetActive(false);
                        this.GetComponentInAnchestorsByName<RectTransform>("panel_BestPriceDiscount").gameObject.SetActive(false);
                        return;
                    }

                    try

                    {

                        Product product = PaymentManager.Instance.GetProduct("khmhardcurrencypack01");

                        string price = string.Empty;

                        if (product != null)

                        {

                            price = product.metadata.localizedPriceString;
                        }

                        if (price == string.Empty)

                        {
                            this.GetComponentInAnchestorsByName<RectTransform>("panel_BestPriceOffer").gameObject.SetActive(false);
                            this.GetComponentInAnchestorsByName<RectTransform>("panel_BestPriceDiscount").gameObject.SetActive(false);
                            return;
                        }
                    }

                    catch (System.Exception e)

                    {

                        Debug.Log(e.Message);
                        this.GetComponentInAnchestorsByName<RectTransform>("panel_BestPriceOffer").gameObject.SetActive(false);
                        this.GetComponentInAnchestorsByName<RectTransform>("panel_BestPriceDiscount").gameObject.SetActive(false);
                        return;
                    }
                }

                this.GetComponentInAnchestorsByName<RectTransform>("panel_BestPriceOffer").gameObject.SetActive(true);
                this.GetComponentInAnchestorsByName<RectTransform>("panel_BestPriceDiscount").gameObject.SetActive(true);
                Offer.Types shop;

                if (!TabToShopTypes.TryGetValue(type, out shop))

                {

                    throw new System.Exception("No Shop found for tab " + type.ToString());
                }

                // Offers of this shop are sorted by ascending price, skipping ids containing
                // "sale" in any letter case. The query is lazy, so Count and Last run it again
                // each time they are called.
                var offers = Prototypes.Instance.All.OfType<Offer>().Where(o => o.Shop == shop && !o.Id.ToLower().Contains("sale")).OrderBy(o => o.Price.Value);

                if (offers.Count() == 0)

                {

                    throw new DialogException("No offer in tab, for tab " + type.ToString() + " found.");
                }

                int count = 0;

                // The most expensive offer fills the best-price slot with index 0; e.g. with five
                // offers priced 1 to 5, the price-5 offer gets 0 and the others get 1 to 4 in
                // price order.
                var lastOffer = offers.Last();

                bestPriceOfferItem.Setup(type, lastOffer, count, offers.Count());
                ++count;

                foreach (Offer item in offers)

                {

                    // The best-price offer already has its slot, so it is skipped here.
                    if (item.Equals(lastOffer)) continue;

                    GameObject go = Instantiate(regularOfferPrefab);

                    // Passing false keeps the prefab's local layout values under the container.
                    go.transform.SetParent(offerContainer.transform, false);

                    go.GetComponent<ShopItem>().Setup(type, item, count, offers.Count());

                    ++count;
                }

            }
        }

        public void SetTab(Currencies currency)

        {

            // A currency missing from currencyToTab makes the dictionary indexer throw.
            TabTypes tab = currencyToTab[currency];

            // Moves the tab bar to the tab, then rebuilds the offers for that tab directly.
            tabs.SetIndex((int)tab);

            SetItems((int)tab);
        }

        public void SetTab(TabTypes tab)

        {

            tabs.SetIndex((int)tab);

            SetItems((int)tab);
        }
    }
}
