/*
 * Each test drives one game behaviour through the UI handler or private method that carries it,
 * building only the named children that handler uses and reaching non-public members by
 * reflection. All tests share the booted game and player from GameBoot, and Have sets the player's
 * balances before a step. Objects a test creates are destroyed in a finally block, so later tests
 * in the "Engine" collection see the same game. Where a handler goes on to scene UI that is not
 * built, the call is wrapped in Record.Exception and only the state changed before that point is
 * asserted.
 */
using System.Linq;
using System.Reflection;
using NonPlayerCharacter;
using NonPlayerCharacter.Doctors;
using PelnoLor;
using PelnoLor.Boosters;
using PelnoLor.Core;
using PelnoLor.Hospital;
using PelnoLor.Hospital.Data;
using PelnoLor.Hospital.Pharmacy;
using PelnoLor.Medicine;
using PelnoLor.Processes;
using PelnoLor.Prototype;
using PelnoLor.Language;
using PelnoLor.UI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// The plain slips of the first commit, each through the UI handler that had it.
	/// </summary>
	[Collection("Engine")]
	public class SlipTests
	{
		/// <summary>
		/// Read from GameBoot.Game on every access, so it always follows the game the boot
		/// currently holds.
		/// </summary>
		private static Player Player => GameBoot.Game.Player;

		/// <summary>
		/// Sets an absolute balance by adding the difference: with 7 held and an amount of 4, it
		/// adds -3, so lowering a balance passes a negative amount.
		/// </summary>
		private static void Have(Currencies currency, int amount)
		{
			Player.Add(currency, amount - Player.Get(currency));
		}

		[Fact]
		public void TimeSkipThatCantBePaidIsNotGranted()
		{
			// The container's InformationDialog is reused when there is one, else one is built. It
			// has to exist before the click, because the test closes it after the unaffordable
			// skip and again in finally.
			var information = DialogContainer.Instance?.Get<InformationDialog>() ?? GameBoot.Dialog<InformationDialog>("dialog_Information",
				("btn_Action", new[] { typeof(Button) }), ("btn_Buy", new[] { typeof(Button) }),
				("txt_Message", new[] { typeof(Text), typeof(LanguageRefresher) }), ("txt_ButtonCommand", new[] { typeof(Text), typeof(LanguageRefresher) }),
				("panel_Currency", new[] { typeof(RectTransform) }), ("txt_Currency", new[] { typeof(Text) }), ("img_Currency", new[] { typeof(Image) }));
			// Find only looks at direct children, so a freshly built dialog has img_Currency at
			// its root and gets it moved under panel_Currency. A reused dialog that already nests
			// it there is left alone.
			if (information.transform.Find("img_Currency") != null)
			{
				information.transform.Find("img_Currency").SetParent(information.transform.Find("panel_Currency"));
			}
			var dialog = GameBoot.Dialog<TimeSkipDialog>("dialog_TimeSkip",
				("btn_Skip", new[] { typeof(Button) }), ("txt_Info", new[] { typeof(Text), typeof(LanguageRefresher) }),
				("txt_Price", new[] { typeof(Text) }), ("img_CurrencyIcon", new[] { typeof(Image) }));
			Button skip = dialog.transform.Find("btn_Skip").GetComponent<Button>();
			// granted counts BoughtTimeSkip events, the signal that the skip went through.
			int granted = 0;
			dialog.BoughtTimeSkip += () => granted++;
			try
			{
				// 4 held against a price of 5: the click must neither fire BoughtTimeSkip nor take
				// any currency.
				Have(Currencies.HardCurrency, 4);
				dialog.Setup(TimeSkipDialog.Types.Room, new Price(Currencies.HardCurrency, 5));
				skip.onClick.Invoke();
				Assert.Equal(0, granted);
				Assert.Equal(4, Player.Get(Currencies.HardCurrency));
				information.Close();

				// With exactly the price held, the same setup is clicked again. One grant and a
				// balance of 0 show that an amount equal to the price is enough.
				Have(Currencies.HardCurrency, 5);
				skip.onClick.Invoke();
				Assert.Equal(1, granted);
				Assert.Equal(0, Player.Get(Currencies.HardCurrency));
			}
			finally
			{
				// Closed again here so a failed assertion does not leave the information dialog
				// open for later tests.
				information.Close();
				Object.DestroyImmediate(dialog.gameObject);
			}
		}

		[Fact]
		public void RentingAProductionSlotChargesItOnce()
		{
			Player player = Player;
			var data = new HospitalDataRoom();
			data.SetId("pharmacy_04", "right", 2);
			// The test checks this slot's Price and IsAvailable after the rent.
			ProductionSlot slot = data.FirstProductionSlot;
			// The room and the dialog's current room, as HospitalRoom.Setup and PharmacyDialog.Setup set them.
			var roomObject = new GameObject("room_pharmacy_04");
			roomObject.AddComponent<BoxCollider>();
			HospitalRoom room = roomObject.AddComponent<HospitalRoom>();
			// Data is set by reflection instead of going through HospitalRoom.Setup.
			typeof(HospitalRoom).GetProperty("Data").SetValue(room, data);
			var pharmacy = GameBoot.Dialog<PharmacyDialog>("dialog_Pharmacy", ("btn_PharmaUpgrade", new[] { typeof(Button) }),
				("btn_InfoButton", new[] { typeof(Button) }), ("panel_Locked", new[] { typeof(Button) }), ("txt_TimeBonus_1", new[] { typeof(Text) }),
				("txt_TimeBonus_2", new[] { typeof(Text) }), ("txt_TimeBonus_3", new[] { typeof(Text) }));
			typeof(PharmacyDialog).GetField("currentRoom", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(pharmacy, room);
			var slotObject = new GameObject("panel_ProductionSlot", typeof(RectTransform), typeof(Image), typeof(CanvasGroup));
			// The slot's children are created by name, with txt_SlotRentTime as the only one
			// carrying a Text.
			foreach (string child in new[] { "panel_Medicine", "panel_SlotRentPrice", "panel_ProdStatus", "panel_UpgradeState", "effect_Sparkle", "panel_SlotRentTime" })
			{
				GameBoot.Child(slotObject, child, typeof(RectTransform));
			}
			GameBoot.Child(slotObject, "txt_SlotRentTime", typeof(Text));
			ProdSlot prodSlot = slotObject.AddComponent<ProdSlot>();
			prodSlot.Setup(slot.Index, slot, null);
			try
			{
				// The slot must start Locked, the state in which it is rented.
				Assert.Equal(ProdSlot.States.Locked, prodSlot.State);
				int price = (int)slot.Price.Value;
				// Twice the price is held so that a single charge is told apart from a double one.
				// With a price of 50, the balance starts at 100 and must end at 50; a double
				// charge would leave 0.
				Have(slot.Price.Currency, 2 * price);

				// OnClick hands OnSubmitRent to the information dialog as its action (while no tutorial runs; a fresh game is in one).
				typeof(ProdSlot).GetMethod("OnSubmitRent", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(prodSlot, null);

				Assert.Equal(price, player.Get(slot.Price.Currency));
				Assert.True(slot.IsAvailable);
			}
			finally
			{
				Object.DestroyImmediate(slotObject);
				Object.DestroyImmediate(pharmacy.gameObject);
				Object.DestroyImmediate(roomObject);
			}
		}

		[Fact]
		public void SellingMedicineFromTheInventoryPaysItsExchange()
		{
			Player player = Player;
			MedicineQuality quality = Prototypes.Instance.All.OfType<MedicineQuality>().First();
			// The medicine chosen has none stored at this quality, so after adding 3 the stock is
			// exactly 3 and selling them all must leave 0.
			PelnoLor.Prototype.Medicine medicine = Prototypes.Instance.All.OfType<PelnoLor.Prototype.Medicine>()
				.First(m => Medicines.Instance.CountStored(m.Room, quality.Value) == 0);
			Medicines.Instance.AddMedicineAsReward(new MedicineData(0, medicine, quality, 3));
			// An inventory item, as InventoryDialog sets it up for the stored medicine.
			var itemObject = new GameObject("MedicineItem", typeof(RectTransform), typeof(Image), typeof(Button));
			foreach (string child in new[] { "img_IconLevel", "img_IconMedicine", "img_Counter" })
			{
				GameBoot.Child(itemObject, child, typeof(Image));
			}
			GameBoot.Child(itemObject, "txt_MedicineAmount", typeof(Text));
			MedicineItem item = itemObject.AddComponent<MedicineItem>();
			item.SetupForInventory(medicine.Room, quality.Value);
			var dialog = GameBoot.Dialog<RemoveFromInventoryDialog>("dialog_RemoveFromInventory", ("btn_RemoveFromInventory", new[] { typeof(Button), typeof(RectTransform) }),
				("btn_More", new[] { typeof(Button) }), ("btn_Less", new[] { typeof(Button) }), ("txt_Amount", new[] { typeof(Text) }), ("txt_ExchangeReward", new[] { typeof(Text) }));
			try
			{
				dialog.Setup(item);
				// The balance starts at 0, so afterwards it must equal the exchange alone.
				Have(Currencies.SoftCurrency, 0);
				// Three units times the medicine price times RemoveFromInventoryExchange,
				// truncated by the cast: a price of 10 and a factor of 0.5 give 15. Asserting it
				// is positive keeps the balance check from passing when nothing is paid.
				int exchange = (int)(3 * (int)item.MedicineData.Price.Value * Constants.Instance.Get("RemoveFromInventoryExchange"));
				Assert.True(exchange > 0);

				// The coins then fly to the HUD (EffectLayer/HUD are scene UI not built here), which ends the click there.
				Record.Exception(() => dialog.transform.Find("btn_RemoveFromInventory").GetComponent<Button>().onClick.Invoke());

				Assert.Equal(0, Medicines.Instance.CountStored(medicine.Room, quality.Value));
				Assert.Equal(exchange, player.Get(Currencies.SoftCurrency));
			}
			finally
			{
				Object.DestroyImmediate(dialog.gameObject);
				Object.DestroyImmediate(itemObject);
			}
		}

		[Fact]
		public void ABoostedTreatmentPaysTheBoostImpactMoreThanTheSkillReward()
		{
			_ = GameBoot.Game;
			var room = new HospitalDataRoom();
			room.SetId(GlobalConstants.FirstRoom, "left", 1);
			var data = new PatientData(NPCGenders.Female, NPCAge.Adult, Prototypes.Instance.All.OfType<Disease>().First(d => d.Room == GlobalConstants.FirstRoom));
			DoctorData doctor = NPCFactory.CreateDoctorData(NPCGenders.Male);
			room.Holder.Add(doctor);
			room.Holder.Add(data);
			var patientObject = new GameObject("Patient");
			patientObject.SetActive(false);
			Patient patient = patientObject.AddComponent<Patient>();
			// The patient's private data field is set by reflection so the collected treatment
			// pays from this PatientData.
			typeof(NPC).GetField("data", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(patient, data);
			// The Money booster makes the payout a boosted one. It is removed in finally so later
			// payouts are not boosted.
			var booster = new BoosterData(Boosts.Money);
			BoosterController.Instance.Add(booster);
			try
			{
				Price reward = data.TreatmentRewards.Single(r => r.Currency == Currencies.SoftCurrency);
				int sc = Player.Get(Currencies.SoftCurrency);
				// The collected treatment pays, then the patient leaves its room, whose object (engine content) is not built here.
				Record.Exception(() => typeof(Patient).GetMethod("OnCollectableProcessCollected", BindingFlags.NonPublic | BindingFlags.Instance)
					.Invoke(patient, new object[] { new Treatment(1, false) }));

				// Worked case: a reward of 100 and a skill of 1.2 give 120. A MoneyBoostImpact of
				// 0.5 makes that 120 × 1.5 = 180, which is rounded with Mathf.Round before being
				// added.
				float skilled = reward.Value * doctor.GetAttributeValue(Attributes.Skill);
				Assert.Equal(sc + (int)Mathf.Round(skilled * (1f + Constants.Instance.Get("MoneyBoostImpact"))), Player.Get(Currencies.SoftCurrency));
			}
			finally
			{
				BoosterController.Instance.Remove(booster);
				Object.DestroyImmediate(patientObject);
			}
		}

		[Fact]
		public void ReloadingTheBreakRoomTicksTheRecoveriesThere()
		{
			_ = GameBoot.Game;
			Doctor npc = GameBoot.DoctorInRoom("break", new Recovery(600, false));
			Recovery recovery = npc.Data.Processor.FirstOrDefault<Recovery>();
			int refreshed = 0;
			// refreshed counts Refreshed events; exactly 1 means the reload refreshed this
			// recovery once.
			recovery.Refreshed += p => refreshed++;
			var dialogObject = new GameObject("dialog_Doctors");
			dialogObject.SetActive(false);
			DoctorsDialog dialog = dialogObject.AddComponent<DoctorsDialog>();
			// The doctor is registered with NPCController for the reload and taken out again in
			// finally by GameBoot.RemoveDoctor.
			NPCController.Instance.Add(npc);
			try
			{
				// The btn_ReloadBreak handler.
				typeof(DoctorsDialog).GetMethod("OnReloadBreak", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(dialog, null);

				Assert.Equal(1, refreshed);
			}
			finally
			{
				GameBoot.RemoveDoctor(npc);
				Object.DestroyImmediate(dialogObject);
			}
		}

		[Fact]
		public void TwoTimersDueInTheSameSecondBothRun()
		{
			GameController game = GameBoot.Game;
			// Both timers share a due time one second in the past, so both are already due at the
			// single check.
			System.DateTime due = System.DateTime.UtcNow.AddSeconds(-1);
			int ran = 0;
			// Two production slots rented in one second: ProductionSlot.PerformRent adds each rent's ultimatum.
			game.AddGameProcess(due, () => ran++);
			game.AddGameProcess(due, () => ran++);

			// One call to the private check with a delta of 0. A count of 2 shows that the second
			// timer with the same due time is not lost.
			typeof(GameController).GetMethod("OnCheckGameProcesses", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(game, new object[] { 0f });

			Assert.Equal(2, ran);
		}
	}
}
