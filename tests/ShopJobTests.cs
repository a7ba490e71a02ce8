using System;
using System.Linq;
using System.Threading;
using PelnoLor;
using PelnoLor.Boosters;
using PelnoLor.Core;
using PelnoLor.Payment;
using PelnoLor.Prototype;
using PelnoLor.UI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
	// The shop jobs through the shop items' click handlers where the test can build the item's named
	// children, else through the logic the handler calls.
	[Collection("Engine")]
	public class ShopJobTests
	{

		// A shop item as its prefab holds it: the component on a root with the named children its code finds.
		private static T Item<T>(params string[] children) where T : Component
		{
			var root = new GameObject(typeof(T).Name, typeof(RectTransform), typeof(Button));
			foreach (string child in children)
			{
				string[] parts = child.Split(':');
				var go = new GameObject(parts[0], typeof(RectTransform));
				go.transform.SetParent(root.transform, false);
				foreach (string component in parts.Skip(1))
				{
					go.AddComponent(Type.GetType("UnityEngine.UI." + component + ", Game"));
				}
			}
			return root.AddComponent<T>();
		}

		private static ShopItem ShopItemFor(Offer offer, ShopDialog.TabTypes tab)
		{
			ShopItem item = Item<ShopItem>("btn_Buy:Button", "btn_OfferInfo:Button", "img_DiscountSale:Image", "txt_DiscountSale:Text",
				"txt_PackageSize:Text", "img_Package:Image:AspectRatioFitter", "img_Package_SoftCurrency:Image", "img_Package_Other:Image",
				"txt_Discount:Text", "img_CurrencyIcon:Image", "txt_PriceValue:Text");
			item.Setup(tab, offer, 0, 3);
			return item;
		}

		// Sets the player's hard currency to the given amount.
		private static void SetHardCurrency(Player player, int amount)
		{
			player.Add(Currencies.HardCurrency, amount - player.Get(Currencies.HardCurrency));
		}

		// ShopItem gives its offer for free while a tutorial runs (a fresh game starts in the main tutorial).
		private static int PriceOutsideTutorial(Offer offer)
		{
			return Tutorial.Controller.Instance.IsActive ? 0 : (int)offer.Price.Value;
		}

		[Fact]
		public void MedicineShopOffersTakeTheirPricesAndGrantTheMedicines()
		{
			Player player = GameBoot.Game.Player;
			// Named children with their UI components ("name:Component:..."), as the prefabs hold them.
			void Children(GameObject parent, params string[] children)
			{
				foreach (string child in children)
				{
					string[] parts = child.Split(':');
					var go = new GameObject(parts[0], typeof(RectTransform));
					go.transform.SetParent(parent.transform, false);
					foreach (string component in parts.Skip(1))
					{
						go.AddComponent(Type.GetType("UnityEngine.UI." + component + ", Game"));
					}
				}
			}
			// The tab and offer prefabs that MedShopDialog instantiates (blank assets here).
			GameObject tab = PrefabResources.Instance.Get("Prefabs/UI/Dialogs/MedShop/btn_MedTab");
			tab.AddComponent<Image>();
			tab.AddComponent<Button>();
			tab.AddComponent<Tab>();
			Children(tab, "img_IconMedicine:Image");
			GameObject offer = PrefabResources.Instance.Get("Prefabs/UI/Dialogs/MedShop/panel_Offer");
			offer.AddComponent<Button>();
			offer.AddComponent<RegularOffer>();
			Children(offer, "btn_Buy:Button", "img_Package:Image:AspectRatioFitter", "txt_PackageSize:Text", "img_DiscountSale:Image", "panel_Discount", "txt_PriceValue:Text");
			Children(offer.transform.Find("panel_Discount").gameObject, "txt_Discount:Text");
			// The dialog with its best price offer.
			var root = new GameObject("dialog_MedShop", typeof(RectTransform));
			root.SetActive(false);
			Children(root, "btn_TabNavBack:Button", "btn_TabNavForward:Button", "panel_Tabs:HorizontalLayoutGroup", "panel_RegularOffers",
				"panel_BestPriceOffer:Button", "txt_BestPriceDiscount:Text", "panel_BestPriceDiscount:Image");
			GameObject best = root.transform.Find("panel_BestPriceOffer").gameObject;
			Children(best, "btn_Buy:Button", "img_IconMedicine:Image", "txt_PackageSize:Text", "txt_PriceValue:Text");
			best.AddComponent<BestPriceOffer>();
			MedShopDialog dialog = root.AddComponent<MedShopDialog>();
			root.SetActive(true);
			Offer small = Prototypes.Instance.Get<Offer>("medorthopedics_1"), large = Prototypes.Instance.Get<Offer>("medorthopedics_2");
			int stored = PelnoLor.Medicine.Medicines.Instance.CountStored("orthopedics");
			try
			{
				// MedShopButton: the shop on the medicine's tab.
				dialog.SetTab(Prototypes.Instance.GetMedicinesByTreatmentRoom("orthopedics").First());
				dialog.Open();
				SetHardCurrency(player, (int)(small.Price.Value + large.Price.Value));

				// After granting, each offer flies the medicines to the HUD's counter (EffectLayer/HUD are scene UI that
				// is not built here), which ends the click there.
				Record.Exception(() => root.GetComponentInChildren<RegularOffer>().GetComponentInAnchestorsByName<Button>("btn_Buy").onClick.Invoke());
				Record.Exception(() => best.GetComponentInAnchestorsByName<Button>("btn_Buy").onClick.Invoke());

				Assert.Equal(0, player.Get(Currencies.HardCurrency));
				Assert.Equal(stored + small.Rewards[0].Amount + large.Rewards[0].Amount, PelnoLor.Medicine.Medicines.Instance.CountStored("orthopedics"));
			}
			finally
			{
				dialog.Close();
				UnityEngine.Object.DestroyImmediate(root);
				// The bought medicines leave the inventory's room to the other tests.
				int bought = PelnoLor.Medicine.Medicines.Instance.CountStored("orthopedics") - stored;
				if (bought > 0)
				{
					PelnoLor.Medicine.Medicines.Instance.RemoveWithoutUsage(PelnoLor.Medicine.Medicines.Instance.GetStored("orthopedics", 2), bought);
				}
			}
		}

		[Fact]
		public void ShopItemBuysCurrencyWithHardCurrencyAndARealMoneyPurchaseEndsUnpaid()
		{
			Player player = GameBoot.Game.Player;
			PaymentManager.Instance.Initialize(player.Id);
			GameBoot.Frames(f => Alvario.Modules.Core.ModuleManager.GetModule<Alvario.Modules.Payment.IPaymentModule>().IsInitialized, 120);
			Offer pack = Prototypes.Instance.Get<Offer>("sc_pack_1");
			ShopItem item = ShopItemFor(pack, ShopDialog.TabTypes.SoftCurrency);
			SetHardCurrency(player, (int)pack.Price.Value);
			int soft = player.Get(Currencies.SoftCurrency);

			// The coins then fly to the HUD (scene UI, not built here).
			Record.Exception(() => item.GetComponentInAnchestorsByName<Button>("btn_Buy").onClick.Invoke());

			Assert.Equal((int)pack.Price.Value - PriceOutsideTutorial(pack), player.Get(Currencies.HardCurrency));
			Assert.Equal(soft + 100, player.Get(Currencies.SoftCurrency));

			ShopItem euro = ShopItemFor(Prototypes.Instance.Get<Offer>("khmhardcurrencypack01"), ShopDialog.TabTypes.HardCurrency);
			int cancelled = 0;
			PaymentManager.PaymentCallback onCancelled = () => cancelled++;
			PaymentManager.Instance.PurchasedCancelled += onCancelled;
			try
			{
				euro.GetComponentInAnchestorsByName<Button>("btn_Buy").onClick.Invoke();
				GameBoot.Frames(f => cancelled > 0, 60);
			}
			finally
			{
				PaymentManager.Instance.PurchasedCancelled -= onCancelled;
			}

			Assert.Equal(1, cancelled);
			Assert.False(PaymentManager.Instance.IsPurchasing);
			Assert.Equal((int)pack.Price.Value - PriceOutsideTutorial(pack), player.Get(Currencies.HardCurrency));
		}

		[Fact]
		public void BoughtBoosterIsActiveUntilItsUsesRunOut()
		{
			Player player = GameBoot.Game.Player;
			BoosterController boosters = BoosterController.Instance;
			boosters.Reduce(Boosts.Money, 1000);
			boosters.Tick(0f);
			Offer offer = Prototypes.Instance.Get<Offer>("moneyboost01");
			SetHardCurrency(player, (int)offer.Price.Value + 1);

			// The handler ends with a star effect from the effect prefabs (art, blank here).
			Record.Exception(() => ShopItemFor(offer, ShopDialog.TabTypes.Boosters).GetComponentInAnchestorsByName<Button>("btn_Buy").onClick.Invoke());

			Assert.Equal((int)offer.Price.Value + 1 - PriceOutsideTutorial(offer), player.Get(Currencies.HardCurrency));
			Assert.True(boosters.HasActive(Boosts.Money));

			// Each boosted payout uses one; MoneyBoostDuration counts the uses.
			for (int i = 0; i < (int)Constants.Instance.Get("MoneyBoostDuration"); i++)
			{
				Assert.True(boosters.HasActive(Boosts.Money));
				boosters.Reduce(Boosts.Money);
			}
			boosters.Tick(0f);
			Assert.False(boosters.HasActive(Boosts.Money));
		}

		[Fact]
		public void SaleStartsOnItsTriggerAndEndsAfterItsDuration()
		{
			Player player = GameBoot.Game.Player;
			Sale sale = Prototypes.Instance.All.OfType<Sale>().First(s => s.Trigger == Sale.Triggers.LevelUp);
			if ((int)player.Level < (int)sale.Value)
			{
				player.ForceLevelUpTo((int)sale.Value);
			}
			SaleController sales = SaleController.Instance;

			sales.Trigger(Sale.Triggers.LevelUp);

			Assert.True(sales.IsActive);
			Assert.Same(sale, sales.Current);
			Assert.InRange(sales.Remaining, 1, (int)sale.Duration);
			// The sale's offers replace their base offers in the shop while it runs.
			Assert.Contains("khmhardcurrencypack01", sales.Current.OfferBase);

			// The game's clock is wall time (GameController.GlobalTime).
			Assert.True(SpinWait.SpinUntil(() => !sales.IsActive, TimeSpan.FromSeconds(sale.Duration + 2)));
		}
	}
}
