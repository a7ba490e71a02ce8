/*
 * Runs the pharmacy and inventory purchase steps on the shared booted player. Each test tops up
 * the currency a price needs, records the balance and makes the same calls the dialogs would. It
 * then checks the state change and that exactly the price was taken. Tests that touch the shared
 * stock or inventory level put them back in finally blocks. The medicine tests pick a medicine
 * with no stock, so their counts start from zero.
 */
using System.Linq;
using PelnoLor;
using PelnoLor.Core;
using PelnoLor.Hospital.Data;
using PelnoLor.Medicine;
using PelnoLor.Prototype;
using PelnoLor.UI;
using Quests;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// The pharmacy and inventory jobs on the booted game: renting slots and upgrading a pharmacy,
	/// expanding the inventory. Producing medicine needs the built hospital (MedicineData.ProductionTime
	/// reads the pharmacy from HospitalController.Active): ProcessTests.StackedProductionIsProducedAndCollectedIntoStock. PharmacyDialog, ProdSlot and InventoryDialog
	/// are laid out by their prefabs (not here), so the tests run the logic their handlers call on the data of
	/// a pharmacy room.
	/// </summary>
	[Collection("Engine")]
	public class PharmacyJobTests
	{
		/// <summary>
		/// Room id used for every pharmacy built here. Slot and upgrade prices are looked up by it.
		/// </summary>
		private const string Pharmacy = "pharmacy_04";

		private static HospitalDataRoom NewPharmacy(out Player player)
		{
			player = GameBoot.Game.Player;
			var room = new HospitalDataRoom();
			// Placed on the right side of level 2. The player comes back through the out
			// parameter, so the test can check its balance.
			room.SetId(Pharmacy, "right", 2);
			return room;
		}

		[Fact]
		public void RentingASlotChargesItOnceAndUpgradingRaisesTheBatchSize()
		{
			HospitalDataRoom room = NewPharmacy(out Player player);
			Price rent = room.FirstProductionSlot.Price;
			// Topping up by the rent first lets the charge be checked exactly against the balance
			// recorded next.
			player.Add(rent.Currency, (int)rent.Value);
			int money = player.Get(rent.Currency);
			int free = room.ProductionSlotsAvailable;

			// ProdSlot.OnSubmitRent.
			room.RentProductionSlot();
			Assert.Equal(free + 1, room.ProductionSlotsAvailable);
			Assert.Equal(money - (int)rent.Value, player.Get(rent.Currency));

			// PharmacyDialog.OnUpgradeSubmit.
			int amount = room.ProductionAmount;
			// Fetched for the next level before ProductionLevel is raised, so its price and
			// capacity are known for the checks.
			Upgrade upgrade = Prototypes.Instance.GetSlotCapacityUpgrade(Pharmacy, room.ProductionLevel + 1);
			player.Add(upgrade.Price.Currency, (int)upgrade.Price.Value);
			money = player.Get(upgrade.Price.Currency);
			// Raised before buying because the price is looked up again at the room's current
			// level, which must now be the new one.
			room.ProductionLevel++;
			Prototypes.Instance.GetSlotCapacityUpgrade(room.RoomId, room.ProductionLevel).Price.Buy("BoughtPharmacyUpgrade");

			Assert.True(room.ProductionAmount > amount);
			Assert.Equal(upgrade.Capacity, room.ProductionAmount);
			Assert.Equal(money - (int)upgrade.Price.Value, player.Get(upgrade.Price.Currency));
		}

		[Fact]
		public void ExpandingTheInventoryRaisesItsLevelAndCapacityForItsPrice()
		{
			Player player = GameBoot.Game.Player;
			int level = player.InventoryLevel;
			Upgrade next = Prototypes.Instance.GetInventoryUpgradeForLevel(level + 1);
			player.Add(next.Price.Currency, (int)next.Price.Value);
			int money = player.Get(next.Price.Currency);
			try
			{
				// InventoryDialog.OnSubmit, the action of the expand confirmation.
				player.InventoryLevel++;
				next.Price.Buy("BoughtInventoryUpgrade(" + player.InventoryLevel + ")");

				Assert.Equal(level + 1, (int)player.InventoryLevel);
				Assert.Equal(next.Capacity, Prototypes.Instance.GetInventoryUpgradeForLevel(player.InventoryLevel).Capacity);
				Assert.True(next.Capacity > Prototypes.Instance.GetInventoryUpgradeForLevel(level).Capacity);
				Assert.Equal(money - (int)next.Price.Value, player.Get(next.Price.Currency));
			}
			finally
			{
				// The player is shared by every test, so the level is put back. The currency spent
				// is not refunded.
				player.InventoryLevel = level;
			}
		}

		[Fact]
		public void TheInventoryPanelCountsEachAddedMedicineOnce()
		{
			_ = GameBoot.Game;
			var panelObject = new GameObject("panel_CollectibleUpdate", typeof(RectTransform));
			GameBoot.Child(panelObject, "img_TypeIcon", typeof(Image));
			GameBoot.Child(panelObject, "slider_Statusbar", typeof(Slider));
			GameBoot.Child(panelObject, "txt_Progress", typeof(Text));
			CollectibleUpdatePanel panel = panelObject.AddComponent<CollectibleUpdatePanel>();
			MedicineQuality quality = Prototypes.Instance.All.OfType<MedicineQuality>().First();
			// A medicine with nothing stored at this quality, so the counts below start from an
			// empty entry.
			PelnoLor.Prototype.Medicine medicine = Prototypes.Instance.All.OfType<PelnoLor.Prototype.Medicine>()
				.First(m => Medicines.Instance.CountStored(m.Room, quality.Value) == 0);
			var added = new[] { new MedicineData(0, medicine, quality, 1), new MedicineData(0, medicine, quality, 2) };
			try
			{
				// The first medicine moves the panel in; the second, while it shows, refreshes its count.
				Medicines.Instance.AddMedicineAsReward(added[0]);
				// One frame lets the panel act on the first addition before the second one
				// arrives.
				FrameLoop.Step();
				Medicines.Instance.AddMedicineAsReward(added[1]);

				int capacity = Prototypes.Instance.GetInventoryUpgradeForLevel(GameBoot.Game.Player.InventoryLevel).Capacity;
				// The expected text is the collected count over the capacity of the player's
				// current inventory level.
				Assert.Equal(Medicines.Instance.CollectedCount + "/" + capacity, panelObject.transform.Find("txt_Progress").GetComponent<Text>().text);
			}
			finally
			{
				// The panel stays subscribed to the medicine store and to static quest and shop
				// events, so each handler is removed before the object is destroyed.
				Medicines.Instance.Collect -= panel.OnCollectMedicine;
				Medicines.Instance.Added -= panel.OnCollectMedicine;
				foreach (var handler in new[] { (typeof(QuestData), "GoalCompleted", "OnGoalCompleted"), (typeof(QuestData), "QuestCompleted", "OnQuestCompleted"), (typeof(ShopItem), "Bought", "OnOfferBought") })
				{
					System.Reflection.EventInfo info = handler.Item1.GetEvent(handler.Item2);
					info.RemoveEventHandler(null, System.Delegate.CreateDelegate(info.EventHandlerType, panel, handler.Item3));
				}
				Object.DestroyImmediate(panelObject);
				// Removes everything stored for the medicine at this quality, returning the shared
				// stock to what it was.
				Medicines.Instance.RemoveWithoutUsage(Medicines.Instance.GetStored(medicine.Room, quality.Value), Medicines.Instance.CountStored(medicine.Room, quality.Value));
			}
		}

		[Fact]
		public void SellingAMedicineHeldInTwoEntriesTakesItFromBoth()
		{
			_ = GameBoot.Game;
			// Uses the last quality, which differs from the first quality the panel test uses when
			// there is more than one.
			MedicineQuality quality = Prototypes.Instance.All.OfType<MedicineQuality>().Last();
			PelnoLor.Prototype.Medicine medicine = Prototypes.Instance.All.OfType<PelnoLor.Prototype.Medicine>()
				.First(m => Medicines.Instance.CountStored(m.Room, quality.Value) == 0);
			Medicines.Instance.AddMedicineAsReward(new MedicineData(0, medicine, quality, 1));
			Medicines.Instance.AddMedicineAsReward(new MedicineData(0, medicine, quality, 2));

			// RemoveFromInventoryDialog.ClickedRemoveFromInventory, with all that the dialog offers.
			Medicines.Instance.RemoveWithoutUsage(Medicines.Instance.GetStored(medicine.Room, quality.Value), Medicines.Instance.CountStored(medicine.Room, quality.Value));

			// Removing the full stored count leaves no entry at all, even though the stock came in
			// two additions.
			Assert.Null(Medicines.Instance.GetStored(medicine.Room, quality.Value));
		}
	}
}
