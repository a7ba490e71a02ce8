using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using NonPlayerCharacter;
using NonPlayerCharacter.Doctors;
using PelnoLor;
using PelnoLor.Boosters;
using PelnoLor.Core;
using PelnoLor.Hospital.Data;
using PelnoLor.Hospital.UI;
using PelnoLor.Medicine;
using PelnoLor.Medicine.Data;
using PelnoLor.Processes;
using PelnoLor.Prototype;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// The care jobs on the booted game: treatment, medicine, observation, pins,
	/// training and recovery. The Patient and Doctor components come from prefabs that are
	/// not here, so the tests run the logic calls that those components make; the patient's pin handler
	/// is built and clicked. Treatment end and medicine shortening: ProcessTests.
	/// </summary>
	[Collection("Engine")]
	public class CareJobTests
	{

		/// <summary>A patient and a doctor in the data of a general practice, as a treatment room holds them.</summary>
		private static PatientData PatientWithDoctor(out DoctorData doctor)
		{
			var room = new HospitalDataRoom();
			room.SetId(GlobalConstants.FirstRoom, "left", 1);
			var patient = new PatientData(NPCGenders.Female, NPCAge.Adult, Prototypes.Instance.All.OfType<Disease>().First(d => d.Room == GlobalConstants.FirstRoom));
			doctor = NPCFactory.CreateDoctorData(NPCGenders.Male);
			room.Holder.Add(doctor);
			room.Holder.Add(patient);
			return patient;
		}

		private static bool TickUntil(Alvario.Modules.Processes.Process process, Func<bool> until, int maxMilliseconds)
		{
			for (int waited = 0; waited < maxMilliseconds && !until(); waited += 50)
			{
				Thread.Sleep(50);
				process.Tick();
			}
			return until();
		}

		/// <summary>
		/// Runs the check with the booster added and the patient's pin handler over a started treatment whose first
		/// activity is up (the handler does not listen to it, so the check spawns the pin).
		/// </summary>
		private static void WithActivityUp(Boosts boost, Action<PatientPinHandler, Treatment, BoosterData> check)
		{
			_ = GameBoot.Game;
			PatientData patient = PatientWithDoctor(out DoctorData doctor);
			var handler = new GameObject("canvas_PatientUI", typeof(RectTransform)).AddComponent<PatientPinHandler>();
			var booster = new BoosterData(boost);
			try
			{
				BoosterController.Instance.Add(booster);
				handler.Setup(patient);
				var treatment = new Treatment(600, false);
				bool up = false;
				treatment.ActivityEnded += p => up = true;
				patient.Processor.AddProcess(treatment);
				treatment.Start();
				Assert.True(TickUntil(treatment, () => up, 4000));
				check(handler, treatment, booster);
			}
			finally
			{
				BoosterController.Instance.Remove(booster);
				UnityEngine.Object.DestroyImmediate(handler.gameObject);
			}
		}

		[Fact]
		public void ACollectedTreatmentPaysItsRewardsWithQualityAndDoctorSkillAndTiresTheDoctor()
		{
			Player player = GameBoot.Game.Player;
			PatientData patient = PatientWithDoctor(out DoctorData doctor);
			var treatment = new Treatment(1, false);
			patient.Processor.AddProcess(treatment);
			treatment.Start();
			Assert.True(TickUntil(treatment, () => treatment.CanBeCollected, 3000));

			// What Patient.OnCollectableProcessCollected does when the enclosed pin is collected.
			int sc = player.Get(Currencies.SoftCurrency), xp = player.Get(Currencies.Experience);
			float skill = doctor.GetAttributeValue(Attributes.Skill);
			treatment.Collect();
			patient.SetCured();
			Price[] rewards = patient.TreatmentRewards;
			rewards[0].Collect(1f);
			rewards[1].Collect(skill);

			Assert.True(patient.IsCured && treatment.IsCollected);
			Assert.Equal(xp + patient.Disease.XPReward, player.Get(Currencies.Experience));
			Assert.Equal(sc + (int)Mathf.Round((int)(patient.Disease.BaseReward * patient.DiseaseQuality.RewardModifier) * skill), player.Get(Currencies.SoftCurrency));

			// The doctor pays a stamina point per treatment and is exhausted at none.
			int exhausted = 0;
			doctor.Exhausted += d => exhausted++;
			for (int i = doctor.CurrentStamina; i > 0; i--)
			{
				doctor.SetTreated();
			}
			Assert.Equal(1, exhausted);
			Assert.False(doctor.IsRecovered);
		}

		[Fact]
		public void GivingTheBestMedicineTakesOneFromStockRaisesUsedAndHealsAtOnce()
		{
			_ = GameBoot.Game;
			PatientData patient = PatientWithDoctor(out DoctorData doctor);
			MedicineQuality best = Prototypes.Instance.All.OfType<MedicineQuality>().Single(q => q.IsBest);
			var medicine = Prototypes.Instance.GetMedicinesByTreatmentRoom(patient.Disease.Room).First();
			Medicines.Instance.AddMedicineAsReward(new MedicineData(0, medicine, best, 2));
			int stock = Medicines.Instance.CountStored(patient.Disease.Room, best.Value);
			var treatment = new Treatment(patient.InitialTreatmentDuration, false);
			patient.Processor.AddProcess(treatment);
			treatment.Start();
			MedicineData used = null;
			MedicineDataCallback onUsed = m => used = m;
			Medicines.Instance.Used += onUsed;
			try
			{
				// As MedicineItem.ConsumeMedicine gives the stored medicine of the cabinet item.
				patient.ConsumeMedicine(Medicines.Instance.GetStored(patient.Disease.Room, best.Value));
			}
			finally
			{
				Medicines.Instance.Used -= onUsed;
			}

			Assert.Equal(stock - 1, Medicines.Instance.CountStored(patient.Disease.Room, best.Value));
			Assert.NotNull(used);
			Assert.True(treatment.HasEnded && treatment.CanBeCollected);
		}

		[Fact]
		public void ASkippedObservationRaisesTheDiseaseQualityWhenCollected()
		{
			_ = GameBoot.Game;
			PatientData patient = PatientWithDoctor(out DoctorData doctor);
			int quality = patient.DiseaseQualityValue;
			Assert.True(quality < Prototypes.Instance.MaximumDiseaseQuality);
			// As Patient.InvokeProcess<Observation> creates it, and ObservationPanel's skip ends it.
			var observation = new Observation((int)Prototypes.Instance.GetProcessDuration(ProcessTypes.Observation), quality, false);
			patient.Processor.AddProcess(observation);
			observation.Start();
			observation.Skip(observation.Remaining);
			Assert.True(observation.CanBeCollected);

			patient.SetObserved();

			Assert.Equal(quality + 1, patient.DiseaseQualityValue);
			Assert.True(patient.AlreadyObserved && observation.IsCollected);
		}

		[Fact]
		public void PinsClickedThroughThePatientPinHandlerTakeTimeOffAndPay()
		{
			Player player = GameBoot.Game.Player;
			PatientData patient = PatientWithDoctor(out DoctorData doctor);
			var handler = new GameObject("canvas_PatientUI").AddComponent<PatientPinHandler>();
			try
			{
				handler.Setup(patient);
				var treatment = new Treatment(600, false);
				patient.Processor.AddProcess(treatment);
				handler.AttachTo(treatment);
				treatment.Start();

				// The next activity comes up on the clock and the handler shows its pin (the latest child).
				Func<Pin> pin = () => handler.GetComponentsInChildren<Pin>(true).LastOrDefault();
				Assert.True(TickUntil(treatment, () => pin() is ActivityPin, 4000));
				float remaining = treatment.Remaining;
				// Outside a tutorial the activity comes up by chance (1 in 10) as a power pin instead, whose icon is
				// prefab art that is not here; only the plain activity pin's deduction is checked.
				bool power = pin() is PowerPin;
				handler.PerformClick();
				if (!power)
				{
					Assert.InRange(treatment.Remaining, remaining - Constants.Instance.Get("ActivityPinDeduction") - 1f, remaining - Constants.Instance.Get("ActivityPinDeduction") + 0.1f);
				}

				// A bonus pin pays the chief doctor's reward.
				int sc = player.Get(Currencies.SoftCurrency);
				handler.SpawnPin(PinTypes.Bonus);
				handler.PerformClick();
				Assert.Equal(sc + (int)Constants.Instance.Get("ChiefDoctorPinReward"), player.Get(Currencies.SoftCurrency));
			}
			finally
			{
				UnityEngine.Object.DestroyImmediate(handler.gameObject);
			}
		}

		[Fact]
		public void AnActivityPinWhileTheAutoPinBoosterIsActiveCollectsItselfAndUsesUpOneUse()
		{
			WithActivityUp(Boosts.AutoPin, (handler, treatment, booster) =>
			{
				float remaining = treatment.Remaining;
				int uses = booster.Duration;

				// The activity's pin comes up (its icon is prefab art that is not here); GameController's auto-collect
				// routine clicks it at the end of the frame.
				Record.Exception(() => handler.SpawnPin(PinTypes.Activity));
				Assert.Equal(uses - 1, booster.Duration);
				Assert.True(GameBoot.Frames(f => treatment.Remaining < remaining - 1f, 5));
			});
		}

		[Fact]
		public void TheTimeBoosterMultipliesTheActivityPinsDeductionByItsImpact()
		{
			WithActivityUp(Boosts.Time, (handler, treatment, booster) =>
			{
				float remaining = treatment.Remaining;
				Record.Exception(() => handler.SpawnPin(PinTypes.Activity));
				handler.PerformClick();

				// The booster's texts promise 100 * (TimeBoostImpact - 1) percent more.
				float boosted = Constants.Instance.Get("ActivityPinDeduction") * Constants.Instance.Get("TimeBoostImpact");
				Assert.InRange(remaining - treatment.Remaining, boosted - 0.1f, boosted + 0.5f);
			});
		}

		[Fact]
		public void ASkippedTrainingOffersTheLevelUpAndTheAppliedUpgradeRestoresStamina()
		{
			Player player = GameBoot.Game.Player;
			PatientWithDoctor(out DoctorData doctor);
			int level = doctor.Level;
			DoctorLevel next = Prototypes.Instance.GetDoctorLevel(level + 1);
			player.Add(Currencies.Books, (int)next.Required.Value);
			int books = player.Get(Currencies.Books);
			int invoked = 0, levelUps = 0;
			DoctorData.DoctorEvent onInvoked = d => invoked += d == doctor ? 1 : 0;
			DoctorData.DoctorEvent onLevelUp = d => levelUps += d == doctor ? 1 : 0;
			DoctorData.TrainingInvoked += onInvoked;
			DoctorData.ShallLevelUp += onLevelUp;
			try
			{
				// DoctorActionButton StartTraining: train and pay the books; the doctor starts the training.
				doctor.Train();
				next.Required.Buy();
				var training = new Training((int)next.Duration, DateTime.UtcNow);
				doctor.Processor.AddProcess(training);
				training.Start();
				// Skip, then Ready → FireLevelUp, then DoctorLevelUpDialog.OnApply.
				training.RecieveSkiptime();
				Assert.True(doctor.IsTrained);
				doctor.FireLevelUp();
				doctor.ApplyUpgrade(doctor.PickAttribute());
				training.Collect();
				doctor.SetTrained();
			}
			finally
			{
				DoctorData.TrainingInvoked -= onInvoked;
				DoctorData.ShallLevelUp -= onLevelUp;
			}

			Assert.Equal((1, 1), (invoked, levelUps));
			Assert.Equal(books - (int)next.Required.Value, player.Get(Currencies.Books));
			Assert.Equal(level + 1, doctor.Level);
			Assert.Equal((int)doctor.GetAttributeValue(Attributes.Stamina), doctor.CurrentStamina);
		}

		[Fact]
		public void OutsideATutorialATrainingOnTheRoofEndsOnTheClock()
		{
			_ = GameBoot.Game;
			Doctor npc = GameBoot.DoctorInRoom("roof", new Training(1, DateTime.UtcNow));
			try
			{
				// As NPC.Initialize announces a created doctor (its skin set-up needs the Spine art).
				typeof(NPC).GetMethod("FireCreated", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(npc, null);
				Training training = npc.Data.Processor.FirstOrDefault<Training>();

				GameBoot.OutsideTutorial(() => Assert.True(GameBoot.Frames(f => { Thread.Sleep(10); return training.CanBeCollected; }, 300)));
			}
			finally
			{
				GameBoot.RemoveDoctor(npc);
			}
		}

		[Fact]
		public void AnExhaustedDoctorGetsHisStaminaBackWhenTheRecoveryIsCollected()
		{
			_ = GameBoot.Game;
			PatientWithDoctor(out DoctorData doctor);
			doctor.SetExhausted();
			int recovered = 0;
			doctor.Recovered += d => recovered++;
			// As Doctor.InvokeProcess<Recovery> starts it in the break room; RoomDoctorBreak's skip ends it.
			var recovery = new Recovery((int)Prototypes.Instance.GetProcessDuration(ProcessTypes.Recovery), false);
			doctor.Processor.AddProcess(recovery);
			recovery.Start();
			Assert.True(doctor.IsInRecovery && !doctor.IsRecovered);
			recovery.Skip(recovery.Remaining);

			// Doctor.OnCollectableProcessCollected: the collected recovery sets the doctor recovered.
			recovery.Collect();
			doctor.SetRecovered();

			Assert.Equal(1, recovered);
			Assert.True(doctor.IsRecovered);
			Assert.Equal((int)doctor.GetAttributeValue(Attributes.Stamina), doctor.CurrentStamina);
			Assert.Null(doctor.Processor.FirstOrDefault<Recovery>());
		}

		[Fact]
		public void ADoctorMovedBetweenTwoRoomsOfHisSpecificationKeepsHisStaminaWithinItsMaximum()
		{
			_ = GameBoot.Game;
			// A saved doctor, as the hospital loads him (OnAfterDeserialize hooks the attach), who learned a specification.
			DoctorData doctor = JsonUtility.FromJson<DoctorData>(JsonUtility.ToJson(NPCFactory.CreateDoctorData(NPCGenders.Male)));
			Specification specification = doctor.PickSpecifications()[0];
			doctor.ApplyUpgrade(specification);
			Assert.Equal(1, specification.Level);
			var first = new HospitalDataRoom();
			first.SetId(specification.Type, "left", 1);
			var second = new HospitalDataRoom();
			second.SetId(specification.Type, "right", 1);

			// NPCHolderData.Add attaches him; each move to the other room of his specification gives its bonus once.
			for (int i = 0; i < 3; i++)
			{
				(i % 2 == 0 ? first : second).Holder.Add(doctor);
				Assert.InRange(doctor.CurrentStamina, 1, doctor.MaxStamina);
			}
		}

		[Fact]
		public void ReloadingADoctorEndsAndCollectsARecoveryThatRanOutWhileTheGameWasOff()
		{
			_ = GameBoot.Game;
			Doctor npc = GameBoot.DoctorInRoom("break", new Recovery(1, false));
			var doctor = (DoctorData)npc.Data;
			Recovery recovery = doctor.Processor.FirstOrDefault<Recovery>();
			Thread.Sleep(1100);
			NPCController.Instance.Add(npc);
			try
			{
				// The lobby the doctor then goes back to is scene content that is not built here.
				Record.Exception(() => NPCController.Instance.ReloadDoctor(npc));

				Assert.True(recovery.IsCollected && doctor.IsRecovered);
			}
			finally
			{
				GameBoot.RemoveDoctor(npc);
			}
		}
	}
}
