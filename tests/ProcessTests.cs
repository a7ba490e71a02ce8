/*
 * Covers the timed processes that patients, doctors and rooms run: treatment, training, recovery,
 * observation and medicine production. Each test adds a process to an owner's Processor and starts
 * it. It then drives the process with Tick, a pause, an abort, a skip or a JSON round trip, and
 * checks the events and state that follow. Tests that touch shared singletons such as
 * HospitalController, Medicines or NPCController register their objects for the test and take them
 * back out in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using NonPlayerCharacter;
using PelnoLor;
using PelnoLor.Core;
using PelnoLor.Hospital;
using PelnoLor.Hospital.Data;
using PelnoLor.Medicine;
using PelnoLor.Medicine.Data;
using PelnoLor.Processes;
using PelnoLor.Prototype;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    // The processes run on the game's clock (GameController.GlobalTime = UTC wall time), so the tests wait
    // real seconds where a process must run out, or schedule a start in the past as a reloaded game does.
    [Collection("Engine")]
    public class ProcessTests
    {
        // The balancing tables and names the game loads at start.
        private static void LoadData()
        {
            // Constants and Prototypes are parsed only if no earlier test did so. NamesContainer
            // is initialized again on every call.
            if (!Constants.Instance.IsInitialized)
            {
                Constants.Instance.Initialize();
            }
            if (!Prototypes.Instance.IsInitialized)
            {
                Prototypes.Instance.Initialize();
            }
            NamesContainer.Instance.Initialize();
        }

        private static PatientData NewPatient()
        {
            LoadData();
            // The first disease in the prototype list is used, so every test calling this gets the
            // same kind of patient.
            return new PatientData(NPCGenders.Female, NPCAge.Adult, Prototypes.Instance.All.OfType<Disease>().First());
        }

        [Fact]
        public void TreatmentEndsAfterItsDurationAndMedicineShortensIt()
        {
            PatientData patient = NewPatient();
            // A quality that is not the best and has a bonus factor of at least 1, so the
            // treatment below is long enough to shorten.
            MedicineQuality quality = Prototypes.Instance.All.OfType<MedicineQuality>().First(q => !q.IsBest && q.BonusTimeFactor >= 1f);
            var medicine = new MedicineData(0, Prototypes.Instance.All.OfType<PelnoLor.Prototype.Medicine>().First(), quality, 1);

            // As Patient.InvokeProcess<Treatment> does: add the treatment to the patient's processor and start it.
            var treatment = new Treatment((int)quality.BonusTimeFactor + 1, false);
            int ended = 0;
            treatment.Ended += p => ended++;
            patient.Processor.AddProcess(treatment);
            treatment.Start();
            treatment.Tick();
            Assert.True(treatment.IsRunning);
            Assert.True(treatment.IsMedicineAvailable);

            // Consuming medicine applies the quality's bonus as SkipTime and clears
            // IsMedicineAvailable without ending the treatment.
            patient.ConsumeMedicine(medicine);
            Assert.Equal(quality.BonusTimeFactor, treatment.SkipTime);
            // The duration is the bonus rounded down plus one, so the skip leaves at most a
            // second. A bonus of 1 gives 2 and leaves 1, and a bonus of 1.5 gives 2 and leaves
            // 0.5, which is the range checked here.
            Assert.InRange(treatment.Remaining, 0.5f, 1f);
            Assert.False(treatment.IsMedicineAvailable);
            Assert.Equal(0, ended);

            // Waiting 1.1 seconds outlasts the at most one second left, so the next tick ends the
            // treatment.
            Thread.Sleep(1100);
            treatment.Tick();
            Assert.Equal(1, ended);
            Assert.True(treatment.CanBeCollected);
            // An ended treatment stays the processor's current process until it is collected.
            Assert.Same(treatment, patient.Processor.Current);
        }

        [Fact]
        public void StackedProductionIsProducedAndCollectedIntoStock()
        {
            LoadData();
            Player player = GameBoot.Game.Player;
            // The hospital the blank prefab would give: inactive objects (no Awake), wired as Hospital.OnGenerateLevel,
            // HospitalLevel.OnAddRight/HospitalRoom.Setup and HospitalController.InitializeHospital would wire them.
            var hospitalObject = new GameObject("Hospital - 0");
            hospitalObject.SetActive(false);
            Hospital hospital = hospitalObject.AddComponent<Hospital>();
            HospitalLevel level = new GameObject("HospitalLevel-0").AddComponent<HospitalLevel>();
            level.transform.SetParent(hospitalObject.transform, false);
            HospitalRoom pharmacy = new GameObject("Pharmacy(right)").AddComponent<HospitalRoom>();
            pharmacy.transform.SetParent(level.transform, false);
            var room = new HospitalDataRoom();
            room.SetId("pharmacy_04", "right", 2);
            typeof(HospitalRoom).GetProperty("Data").SetValue(pharmacy, room);
            typeof(HospitalLevel).GetProperty("Hospital").SetValue(level, hospital);
            typeof(HospitalLevel).GetProperty("Right").SetValue(level, pharmacy);
            hospital.Levels.Add(level);
            // The booted controller's hospital list and active hospital are changed so that
            // medicine reads this pharmacy. The booted active hospital is kept so finally can
            // restore it.
            var hospitals = (System.Collections.Generic.List<Hospital>)typeof(HospitalController).GetField("hospitals", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(HospitalController.Instance);
            PropertyInfo active = typeof(HospitalController).GetProperty("Active");
            Hospital booted = HospitalController.Instance.Active;
            hospitals.Add(hospital);
            active.SetValue(HospitalController.Instance, hospital);
            MedicineData produced = null;
            MedicineDataCallback onProduced = m => produced = m;
            Medicines.Instance.Produced += onProduced;
            // A medicine whose ProductionRoom is this pharmacy's id, bound to the room through its
            // Identifier. next is a second batch of the same kind and quality.
            var data = new MedicineData(room.Identifier, Prototypes.Instance.All.OfType<PelnoLor.Prototype.Medicine>().First(m => m.ProductionRoom == room.RoomId), Prototypes.Instance.All.OfType<MedicineQuality>().First(), 0);
            var next = new MedicineData(room.Identifier, data.Prototype, data.Quality, 0);
            try
            {
                // MedicineItem.ProduceMedicine: the price can be bought and a slot is free.
                player.Add(data.Price.Currency, (int)data.Price.Value);
                int money = player.Get(data.Price.Currency);
                Assert.True(data.Price.CanBeBought);
                // Free slots are the room's available slots minus the batches already producing
                // there.
                Assert.True(room.ProductionSlotsAvailable - Medicines.Instance.GetInProductionByRoom(room.Identifier).Length > 0);
                // Stack charges the price and starts production, which the running state, the
                // balance and the single in-production entry confirm.
                Medicines.Instance.Stack(data);
                Assert.True(data.Current.IsRunning);
                Assert.Equal(money - (int)data.Price.Value, player.Get(data.Price.Currency));
                Assert.Single(Medicines.Instance.GetInProductionByRoom(room.Identifier));
                player.Add(next.Price.Currency, (int)next.Price.Value);
                // The second batch is paid for and stacked behind the first.
                Medicines.Instance.Stack(next);

                // ProdSlot.OnSubmitFinish, then ProdSlot.OnClick collects within the inventory's capacity.
                Medicines.Instance.SkipTime(data);
                // SkipTime has finished the first batch at once, raised Produced with it and left
                // it ready to collect.
                Assert.Same(data, produced);
                Assert.True(data.Current.CanBeCollected);
                // The open PharmacyDialog ticks the next batch while the first waits to be collected.
                int ticked = 0;
                next.Current.Refreshed += p => ticked++;
                PharmacyDialog dialog = GameBoot.Dialog<PharmacyDialog>("dialog_Pharmacy", ("btn_PharmaUpgrade", new[] { typeof(Button) }),
                    ("btn_InfoButton", new[] { typeof(Button) }), ("panel_Locked", new[] { typeof(Button) }), ("txt_TimeBonus_1", new[] { typeof(Text) }),
                    ("txt_TimeBonus_2", new[] { typeof(Text) }), ("txt_TimeBonus_3", new[] { typeof(Text) }));
                // These fields are the ones Setup would set. With isSetup true, Update does its
                // per-frame work for this pharmacy.
                typeof(PharmacyDialog).GetField("currentRoom", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(dialog, pharmacy);
                typeof(PharmacyDialog).GetField("isSetup", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(dialog, true);
                typeof(PharmacyDialog).GetMethod("Update", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(dialog, null);
                // Object.Destroy takes effect at the end of the frame, after the Update call that
                // ticked next once.
                UnityEngine.Object.Destroy(dialog.gameObject);
                Assert.Equal(1, ticked);
                int capacity = Prototypes.Instance.GetSlotCapacityUpgrade(room.RoomId, room.ProductionLevel).Capacity;
                // Collecting is checked only once the inventory has room for the whole slot
                // capacity on top of what it already holds.
                Assert.True(Prototypes.Instance.GetInventoryUpgradeForLevel(player.InventoryLevel).Capacity >= Medicines.Instance.CollectedCount + capacity);
                data.Current.Collect();
                Assert.Contains(data, Medicines.Instance.Collected);
                // The collected batch's amount equals the slot capacity at the room's production
                // level.
                Assert.Equal(capacity, data.Amount);
            }
            finally
            {
                // Cleanup unhooks both batches' processes, drops them from the store's private
                // list and saves, so the stored medicine state no longer holds them. Then the
                // booted hospital is made active again and this one is removed.
                Medicines.Instance.Produced -= onProduced;
                Medicines.Instance.DetachFrom(data.Current);
                Medicines.Instance.DetachFrom(next.Current);
                ((System.Collections.Generic.List<MedicineData>)typeof(Medicines).GetField("data", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Medicines.Instance)).RemoveAll(m => m == data || m == next);
                Medicines.Instance.Save();
                active.SetValue(HospitalController.Instance, booted);
                hospitals.Remove(hospital);
                UnityEngine.Object.Destroy(hospitalObject);
            }
        }

        [Fact]
        public void PausedProcessDoesNotAdvance()
        {
            LoadData();
            // A recovery of 60 is paused right after starting, so 150 ms of real time and a tick
            // must leave Remaining unchanged.
            var recovery = new Recovery(60, false);
            recovery.Start();
            recovery.Pause();
            float remaining = recovery.Remaining;

            Thread.Sleep(150);
            recovery.Tick();
            Assert.Equal(remaining, recovery.Remaining);

            // The paused time is not counted: the end moves by it.
            recovery.Resume();
            // The allowed drop of 0.1 is smaller than the 0.15 spent paused, so counting the pause
            // would fall outside the range.
            Assert.True(recovery.IsRunning);
            Assert.InRange(recovery.Remaining, remaining - 0.1f, remaining);
        }

        [Fact]
        public void AbortRaisesAbortedAndNotEnded()
        {
            LoadData();
            var observation = new Observation(1, 1, false);
            string events = string.Empty;
            observation.Aborted += p => events += "aborted ";
            observation.Ended += p => events += "ended ";
            observation.Start();

            // SetToEnd and Tick after Abort must not raise Ended, so the events string records
            // only the abort.
            observation.Abort();
            observation.SetToEnd();
            observation.Tick();

            Assert.Equal("aborted ", events);
            Assert.False(observation.IsRunning);
            Assert.False(observation.CanBeCollected);
        }

        [Fact]
        public void TrainingEndsAndItsDoctorCanLevelUp()
        {
            LoadData();
            // The doctor's data reads the player and the game mode from the scene's GameController.
            Assert.NotNull(GameBoot.Game);
            DoctorData doctor = NPCFactory.CreateDoctorData(NPCGenders.Male);
            int level = doctor.Level;
            // The duration is the time the next doctor level needs, taken from the prototypes.
            int duration = (int)Prototypes.Instance.GetDoctorLevel(level + 1).Duration;

            // A training started a while ago, as Doctor.InvokeProcess<Training> restores it after a reload.
            var training = new Training(duration, DateTime.UtcNow.AddSeconds(-duration - 1));
            // The start lies duration plus one seconds in the past, for example a 30 training
            // started 31 seconds ago, so it is already over when Start runs.
            doctor.Processor.AddProcess(training);
            training.Start();

            Assert.True(doctor.IsTrained);
            Assert.True(training.CanBeCollected);

            // After Collect and SetTrained, the level is one higher and no training remains in the
            // processor.
            training.Collect();
            doctor.SetTrained();
            Assert.Equal(level + 1, doctor.Level);
            Assert.Null(doctor.Processor.FirstOrDefault<Training>());
        }

        [Fact]
        public void ProcessesOfAnNpcSurviveSavingAsTheirOwnTypes()
        {
            PatientData patient = NewPatient();
            var treatment = new Treatment(600, false);
            patient.Processor.AddProcess(treatment);
            treatment.Start();

            // A JsonUtility round trip of the whole patient. The processor must restore the
            // process as a Treatment with the same id, running state, end time and current slot.
            var loaded = JsonUtility.FromJson<PatientData>(JsonUtility.ToJson(patient));

            Treatment restored = loaded.Processor.FirstOrDefault<Treatment>();
            Assert.NotNull(restored);
            Assert.Equal(treatment.Id, restored.Id);
            Assert.True(restored.IsRunning);
            Assert.Equal(treatment.EndTime, restored.EndTime);
            Assert.Same(restored, loaded.Processor.Current);
        }

        [Fact]
        public void AProcessOfARoomIsTickedOnceAGameTick()
        {
            _ = GameBoot.Game;
            PatientData patient = NewPatient();
            var data = new HospitalDataRoom();
            data.SetId(patient.Disease.Room, "left", 1);
            // The patient is held in the room's data, which links its treatment to this room.
            data.Holder.Add(patient);
            var roomObject = new GameObject("room");
            roomObject.SetActive(false);
            HospitalRoom room = roomObject.AddComponent<HospitalRoom>();
            typeof(HospitalRoom).GetProperty("Data").SetValue(room, data);
            // As HospitalRoom.Setup adds it, and as the built hospital starts the mediator.
            roomObject.AddComponent<RoomProcessController>().Setup(room);
            ProcessMediator.InitializeListeningToRooms();
            var treatment = new Treatment(600, false);
            patient.Processor.AddProcess(treatment);
            treatment.Start();
            int refreshed = 0;
            treatment.Refreshed += p => refreshed++;
            try
            {
                // One frame's game tick, as GameController fires it while the game runs outside a tutorial.
                var tick = (GameController.GameTickDelegate)typeof(GameController).GetField("Tick", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
                // The private static Tick delegate is invoked once with a delta of 0. The
                // treatment must be refreshed exactly once.
                tick(0f);

                Assert.Equal(1, refreshed);
            }
            finally
            {
                // The 600 treatment is aborted before the room object is destroyed.
                treatment.Abort();
                UnityEngine.Object.DestroyImmediate(roomObject);
            }
        }

        [Fact]
        public void TheTutorialRefreshTicksTheProcessesInAShuffledOrder()
        {
            _ = GameBoot.Game;
            PatientData patient = NewPatient();
            var patientObject = new GameObject("Patient");
            patientObject.SetActive(false);
            Patient npc = patientObject.AddComponent<Patient>();
            typeof(NPC).GetField("data", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(npc, patient);
            // The patient object is registered with NPCController, whose refresh is what reaches
            // its processes.
            NPCController.Instance.Add(npc);
            // The built hospital's mediator follows the processes of every NPC; the tutorial refreshes ten of them a tick.
            ProcessMediator.InitializeListeningToRooms();
            // Twenty treatments, twice the ten refreshed in one tick, so several refreshes are
            // needed to reach them all.
            List<Treatment> treatments = Enumerable.Range(0, 20).Select(i => new Treatment(600, false)).ToList();
            var ticked = new List<Treatment>();
            foreach (Treatment treatment in treatments)
            {
                patient.Processor.AddProcess(treatment);
                treatment.Start();
                treatment.Refreshed += p => ticked.Add((Treatment)p);
            }
            try
            {
                // Refreshes repeat until every treatment has been ticked at least once. The cap of
                // 50 makes a missing one fail the assert instead of looping forever.
                for (int i = 0; i < 50 && ticked.Distinct().Count() < treatments.Count; i++)
                {
                    NPCController.Instance.RefreshCurrentProcesses(0f);
                }

                Assert.Equal(treatments.Count, ticked.Distinct().Count());
                // The order of first ticks must differ from the order in which the treatments were
                // added.
                Assert.NotEqual(treatments, ticked.Distinct());
            }
            finally
            {
                // Each treatment is aborted and removed, and the NPC is unregistered, so the
                // shared controller stops ticking them.
                foreach (Treatment treatment in treatments)
                {
                    treatment.Abort();
                    patient.Processor.RemoveProcess(treatment);
                }
                NPCController.Instance.Remove(npc);
                UnityEngine.Object.DestroyImmediate(patientObject);
            }
        }
    }
}
