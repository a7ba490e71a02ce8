using System.Linq;
using System.Reflection;
using NonPlayerCharacter;
using Offers;
using PelnoLor;
using PelnoLor.Core;
using PelnoLor.Hospital;
using PelnoLor.Hospital.Data;
using PelnoLor.Prototype;
using PelnoLor.UI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// The hospital's jobs (and the build time skip) through the calls their handlers make. The hospital
	/// itself is engine content (the Hospital prefab), so room objects are not built; the room data, prices and
	/// holders that HospitalRoom/NPCController hand the work to are.
	/// </summary>
	[Collection("Engine")]
	public class HospitalJobTests
	{
		public HospitalJobTests()
		{
			_ = GameBoot.Game;
		}

		private static Player Player => GameBoot.Game.Player;

		private static void Have(Currencies currency, int amount)
		{
			Player.Add(currency, amount - Player.Get(currency));
		}

		private static HospitalDataLevel NewLevel()
		{
			return new HospitalData(new HospitalDataRoom()).GenerateLevel();
		}

		[Fact]
		public void ArrivingPatientGetsADiseaseItsLevelAllowsAndAQuality()
		{
			// A first-level player (other tests level the shared player up). NPCController.Create → Prototypes.PickDisease(level) picks among these.
			int level = 1;
			Disease[] allowed = Prototypes.Instance.GetUnlockedDiseases(level).ToArray();

			Assert.NotEmpty(allowed);
			Assert.All(allowed, d => Assert.True(d.UnlockLevel <= level));
			Assert.Contains(Prototypes.Instance.All.OfType<Disease>(), d => d.UnlockLevel > level);

			Disease disease = allowed[0];
			var patient = new PatientData(disease.PickGender(), disease.PickAge(), disease);
			Assert.Same(disease, patient.Disease);
			Assert.Contains(patient.DiseaseQuality, Prototypes.Instance.All.OfType<DiseaseQuality>());
		}

		[Fact]
		public void BuildingARoomTakesItsPriceAndRunsATimerThatAPaidSkipOrTheEndFinishes()
		{
			Room room = Prototypes.Instance.GetCurrentlyBuildableRoom("general_medical_practice", 1);
			Have(Currencies.SoftCurrency, (int)room.Price.Value + 5);
			Have(Currencies.HardCurrency, 0);

			// BuildRoomItem.Click → HospitalController.Add selects it; HospitalRoom.BuildRoom pays and sets the level.
			Prototypes.Instance.SelectRoom(room);
			Price price = Prototypes.Instance.GetSelectedRoom().Price;
			Assert.True(price.CanBeBought);
			price.Buy("BoughtRoom(" + room.Name + ")");
			Assert.Equal(5, Player.Get(Currencies.SoftCurrency));
			Assert.False(Prototypes.Instance.GetSelectedRoom().Price.CanBeBought);
			Prototypes.Instance.SelectRoom(null);

			HospitalDataLevel level = NewLevel();
			level.SetLeft(room.Id);
			level.SetRight(room.Id);
			HospitalDataRoom skipped = level.Left, waited = level.Right;
			Assert.Equal(room.Id, skipped.RoomId);

			// HospitalRoom.Setup starts the build with the prototype's duration; Hospital.PerformTick ticks it.
			skipped.InitializeBuild(room.BuildDuration);
			skipped.BuildTick();
			Assert.False(skipped.Builded);
			Assert.InRange(skipped.RemainingTime, 1, room.BuildDuration);

			// RoomBuildOverview.Click: the skip price for the remaining time, in HC; unpaid it can't be bought.
			Price skip = GameUtility.GetPriceForRemainingTime(skipped.RemainingTime, GameUtility.SkipTimeModifier.SkipTimeBuild);
			Assert.Equal(Currencies.HardCurrency, skip.Currency);
			// Free while a tutorial runs (the fresh game starts the Main tutorial).
			float expected = Tutorial.Controller.Instance.IsActive ? 0 : Mathf.Round(Mathf.Pow(Mathf.Ceil(skipped.RemainingTime / 60f), Constants.Instance.Get("SkipTimeBuild")));
			Assert.Equal(expected, skip.Value);
			Have(Currencies.HardCurrency, (int)skip.Value);
			skip.Buy("BoughtTimeSkip(Room)");
			Assert.Equal(0, Player.Get(Currencies.HardCurrency));

			int ready = 0, finished = 0;
			skipped.BuildReady += r => ready++;
			skipped.BuildFinished += r => finished++;
			skipped.BuildEnd();
			Assert.True(skipped.Builded);
			Assert.False(skipped.Unlocked);
			skipped.SetBuildFinished(); // collecting the finished room
			Assert.True(skipped.Unlocked);
			Assert.Equal(1, ready);
			Assert.Equal(1, finished);

			// The timer that runs out finishes the room by itself.
			waited.InitializeBuild(1);
			waited.BuildTick();
			Assert.False(waited.Builded);
			System.Threading.Thread.Sleep(1100);
			waited.BuildTick();
			Assert.True(waited.Builded);
		}

		[Fact]
		public void TheHelpButtonShowsOnTheBuildWhileAnObservationRoomCanStillBeBuilt()
		{
			Assert.Equal(0, HospitalController.Instance.Active.Data.Count("observation"));
			var button = new GameObject("btn_Help", typeof(RectTransform), typeof(Button)).AddComponent<HelpButton>();
			try
			{
				// What HospitalController.InitializeHospital's BuildedHospital event calls.
				typeof(HelpButton).GetMethod("OnIsInitialized", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(button, null);
				Assert.True(button.gameObject.activeSelf);
			}
			finally
			{
				Object.DestroyImmediate(button.gameObject);
			}
		}

		[Fact]
		public void SwapPriceRisesWithTheNumberOfSwaps()
		{
			var panel = new GameObject("panel_SwapMode");
			foreach (string name in new[] { "btn_SwapModeEnd", "btn_SC", "btn_HC" })
			{
				var button = new GameObject(name);
				button.transform.SetParent(panel.transform);
				button.AddComponent<Image>();
				button.AddComponent<Button>();
			}
			foreach (string name in new[] { "txt_CostsSC", "txt_CostsHC" })
			{
				new GameObject(name).transform.SetParent(panel.transform);
				panel.transform.Find(name).gameObject.AddComponent<Text>();
			}
			Text costs = panel.transform.Find("txt_CostsSC").GetComponent<Text>();
			int changes = PlayerPrefs.GetInt("RoomChangeTotalChanges", 1);
			bool disabledCamera = SaveHandler.Module.Get<bool>("DisabledCamera", false);
			SaveHandler.Module.Set("DisabledCamera", true);
			try
			{
				panel.AddComponent<SwapModePanel>();
				float basePrice = Constants.Instance.Get("RoomChangeVC");

				PlayerPrefs.SetInt("RoomChangeTotalChanges", 1);
				HospitalRoom.Swap.Enable();
				Assert.True(panel.activeSelf);
				Assert.Equal(basePrice.ToCurrency(), costs.text);
				HospitalRoom.Swap.Disable();

				PlayerPrefs.SetInt("RoomChangeTotalChanges", 4);
				HospitalRoom.Swap.Enable();
				Assert.Equal((basePrice * 8).ToCurrency(), costs.text);
				HospitalRoom.Swap.Disable();
				Assert.False(panel.activeSelf);
			}
			finally
			{
				PlayerPrefs.SetInt("RoomChangeTotalChanges", changes);
				SaveHandler.Module.Set("DisabledCamera", disabledCamera);
				Object.DestroyImmediate(panel);
			}
		}

		[Fact]
		public void APatientPanelDestroyedAfterItsRoomNoLongerHearsTheSwapMode()
		{
			var roomData = new HospitalDataRoom();
			roomData.SetId("general_medical_practice", "right", 1);
			var roomObject = new GameObject("room_general_medical_practice");
			roomObject.SetActive(false);
			HospitalRoom room = roomObject.AddComponent<HospitalRoom>();
			typeof(HospitalRoom).GetProperty("Data").SetValue(room, roomData);
			var panelObject = new GameObject("panel_RoomPatient", typeof(RectTransform));
			GameBoot.Child(panelObject, "btn_AddPatient", typeof(Image), typeof(Button));
			PelnoLor.Hospital.UI.RoomPatient panel = panelObject.AddComponent<PelnoLor.Hospital.UI.RoomPatient>();
			panel.Setup(room);

			// A scene unload that takes the room first.
			Object.DestroyImmediate(roomObject);
			Object.DestroyImmediate(panelObject);

			var enabled = (System.Delegate)typeof(HospitalRoom.Swap).GetField("Enabled", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
			Assert.DoesNotContain(panel, (enabled?.GetInvocationList() ?? new System.Delegate[0]).Select(d => d.Target));
		}

		[Fact]
		public void HiringAnOfferedDoctorPaysItsOfferOnlyWhenItCanBePaid()
		{
			int level = Player.Level; // the start first: OfferController hooks on to it
			IOffer offer = OfferController.Instance.GetCurrentDoctorOffers(level).First(o => o.Currency == Currencies.SoftCurrency);
			DoctorData data = offer.Contents.Select(r => r.Value).OfType<DoctorData>().Single();
			int price = (int)offer.Price.Value;
			Assert.True(price > 0);

			// DoctorActionButton.Perform refuses an offer that can't be paid; nothing is charged.
			Have(Currencies.SoftCurrency, price - 1);
			Assert.False(offer.Price.CanBeBought);
			offer.Buy();
			Assert.Equal(price - 1, Player.Get(Currencies.SoftCurrency));

			// NPCController.Hire with the doctor that CreateDoctor makes from the offer's data (its prefab is engine
			// content: a doctor object holding the data as NPC.Initialize leaves it).
			var doctorObject = new GameObject("Doctor");
			doctorObject.SetActive(false);
			var doctor = doctorObject.AddComponent<Doctor>();
			typeof(NPC).GetField("data", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(doctor, data);
			NPC hired = null;
			NPCController.NonPlayerCharacterCallback onHired = npc => hired = npc;
			NPCController.Hired += onHired;
			Have(Currencies.SoftCurrency, price);
			OfferController.Instance.Save();
			string stored = SaveHandler.Module.Get<string>("storedOffers");
			try
			{
				NPCController.Instance.Hire(doctor);
			}
			finally
			{
				NPCController.Hired -= onHired;
				Object.DestroyImmediate(doctorObject);
			}

			Assert.Same(doctor, hired);
			Assert.Equal(0, Player.Get(Currencies.SoftCurrency));
			Assert.Empty(OfferController.Instance.GetOfferForReward(data));

			// The next save (GameController.Save) stores the offers without the hired one.
			OfferController.Instance.Save();
			Assert.True(SaveHandler.Module.Get<string>("storedOffers").Length < stored.Length);
		}

		[Fact]
		public void AssigningTakesAFreeSpotOfTheRoomAndAFullRoomRefuses()
		{
			HospitalDataLevel level = NewLevel();
			level.SetLeft("general_medical_practice");
			HospitalDataRoom room = level.Left;
			Disease disease = Prototypes.Instance.GetDiseases(room.RoomId).First();
			var doctor = DoctorOfferFactory.CreateBase();
			var patient = new PatientData(NPCGenders.Male, NPCAge.Adult, disease);

			// HospitalRoom.OnClick selects only an assignable room: built and collected, with a free spot.
			Assert.False(room.IsPatientAssignable);
			room.InitializeBuild(0);
			room.BuildTick();
			room.SetBuildFinished();
			Assert.True(room.IsDoctorAssignable);
			Assert.True(room.IsPatientAssignable);

			// AssignNPC → NPC.FitsTo checks the free spot; AttachToRoom puts the data into the room's holder.
			Assert.True(room.Holder.HasFreeSpot(doctor));
			Assert.True(room.Holder.HasFreeSpot(patient));
			room.Holder.Add(doctor);
			room.Holder.Add(patient);
			Assert.Same(room.Holder, doctor.Holder);
			Assert.Same(room.Holder, patient.Holder);

			Assert.False(room.IsDoctorAssignable);
			Assert.False(room.IsPatientAssignable);
			Assert.False(room.Holder.HasFreeSpot(DoctorOfferFactory.CreateBase()));
			Assert.False(room.Holder.HasFreeSpot(new PatientData(NPCGenders.Female, NPCAge.Adult, disease)));
		}
	}
}
