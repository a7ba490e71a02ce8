using System;
using System.Linq;
using System.Threading;
using NonPlayerCharacter;
using PelnoLor;
using PelnoLor.Hospital;
using PelnoLor.Medicine;
using PelnoLor.Processes;
using PelnoLor.Prototype;
using UnityEngine;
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
            return new PatientData(NPCGenders.Female, NPCAge.Adult, Prototypes.Instance.All.OfType<Disease>().First());
        }

        [Fact]
        public void TreatmentEndsAfterItsDurationAndMedicineShortensIt()
        {
            PatientData patient = NewPatient();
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

            patient.ConsumeMedicine(medicine);
            Assert.Equal(quality.BonusTimeFactor, treatment.SkipTime);
            Assert.InRange(treatment.Remaining, 0.5f, 1f);
            Assert.False(treatment.IsMedicineAvailable);
            Assert.Equal(0, ended);

            Thread.Sleep(1100);
            treatment.Tick();
            Assert.Equal(1, ended);
            Assert.True(treatment.CanBeCollected);
            Assert.Same(treatment, patient.Processor.Current);
        }

        [Fact(Skip = "Medicines.Stack and collecting need a built hospital with the pharmacy room (HospitalController.Active), which the stand-in cannot build without the hospital prefabs")]
        public void StackedProductionIsProducedAndCollectedIntoStock()
        {
            LoadData();
            Assert.NotNull(GameBoot.Game);
            HospitalRoom pharmacy = HospitalController.Instance.AllRooms.First(r => r.Data.IsPharmacy);
            var medicine = Prototypes.Instance.All.OfType<PelnoLor.Prototype.Medicine>().First(m => m.ProductionRoom == pharmacy.Data.RoomId);
            var data = new MedicineData(pharmacy.Data.Identifier, medicine, Prototypes.Instance.All.OfType<MedicineQuality>().First(), 0);
            MedicineData produced = null;
            Medicines.Instance.Produced += m => produced = m;

            Medicines.Instance.Stack(data);
            Assert.True(data.Current.IsRunning);
            Medicines.Instance.SkipTime(data);
            Assert.Same(data, produced);

            data.Current.Collect();
            Assert.Contains(data, Medicines.Instance.Collected);
        }

        [Fact]
        public void PausedProcessDoesNotAdvance()
        {
            LoadData();
            var recovery = new Recovery(60, false);
            recovery.Start();
            recovery.Pause();
            float remaining = recovery.Remaining;

            Thread.Sleep(150);
            recovery.Tick();
            Assert.Equal(remaining, recovery.Remaining);

            // The paused time is not counted: the end moves by it.
            recovery.Resume();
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
            int duration = (int)Prototypes.Instance.GetDoctorLevel(level + 1).Duration;

            // A training started a while ago, as Doctor.InvokeProcess<Training> restores it after a reload.
            var training = new Training(duration, DateTime.UtcNow.AddSeconds(-duration - 1));
            doctor.Processor.AddProcess(training);
            training.Start();

            Assert.True(doctor.IsTrained);
            Assert.True(training.CanBeCollected);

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

            var loaded = JsonUtility.FromJson<PatientData>(JsonUtility.ToJson(patient));

            Treatment restored = loaded.Processor.FirstOrDefault<Treatment>();
            Assert.NotNull(restored);
            Assert.Equal(treatment.Id, restored.Id);
            Assert.True(restored.IsRunning);
            Assert.Equal(treatment.EndTime, restored.EndTime);
            Assert.Same(restored, loaded.Processor.Current);
        }
    }
}
