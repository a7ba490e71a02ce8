/*
 * Decides which tutorial, if any, starts next and when. InitializeEventListening subscribes once
 * to NPC creation and dialog closing; each new doctor then has its recovered, exhausted and
 * treated events routed to OnDoctorEvent. Those doctor events (while no level-up dialog is open)
 * and the closing of a level-up dialog both call InvokeTutorial. InvokeTutorial tests the
 * Tutorials values in enum order with CanPlayTutorial, loads the first one that passes, then
 * starts it. The PlayerPrefs key "TutorialsEnabled" gates both starting and room unlocking, and a
 * missing key counts as disabled.
 */
using PelnoLor;
using Room = PelnoLor.Prototype.Room;
using PelnoLor.Prototype;
using PelnoLor.UI;
using NonPlayerCharacter;
using System.Linq;
using UnityEngine;

namespace Tutorial
{
    public static class TutorialChecker
    {
        /// <summary>
        /// The isListening guard stops a second call from subscribing the handlers again, which
        /// would make each event run InvokeTutorial twice.
        /// </summary>
        public static void InitializeEventListening()
        {
            if (isListening) return;
            NPC.Created += OnNPCCreated;
            Dialog.Closed += OnDialogClosed;
            isListening = true;
        }

        /// <summary>
        /// Nothing plays if the tutorial was already played or any dialog is open. The remaining
        /// checks use the player level cast to int and the rooms unlocked at that level. Enum
        /// values without a case fall to default and never qualify.
        /// </summary>
        private static bool CanPlayTutorial(Tutorials tutorial)
        {
            if (Controller.Instance.HasPlayed(tutorial)) return false;
            if (DialogContainer.Instance.IsDialogOpen) return false;
            int currentLevel = (int)GameController.Instance.Player.Level;
            Room[] unlocked = Prototypes.Instance.GetUnlockedRooms(currentLevel);
            switch (tutorial)
            {
                default: return false;
                case Tutorials.Main: return currentLevel == 1;
                // Counts matching entries in the unlocked array, so at least two general practice
                // rooms must be unlocked.
                case Tutorials.BuildRooms: return unlocked.Count(r => r.Id.Equals("general_medical_practice")) >= 2;
                case Tutorials.BreakRoom:
                    // Exhausted here means the doctor's data reports NeedsRecovery. The break room
                    // tutorial needs one such doctor plus an unlocked break room.
                    int exhaustedDoctors = NPCController.Instance.All.OfType<Doctor>().Select(d => d.Data as DoctorData).Count(d => d.NeedsRecovery);
                    return unlocked.Count(r => r.Id.Equals("break")) >= 1 && exhaustedDoctors >= 1;
                case Tutorials.Pharmacy: return unlocked.Count(r => r.Id.Equals("pharmacy_04")) >= 1;
                case Tutorials.TransferPatients: return currentLevel >= 5;
                case Tutorials.Training:
                    // A doctor counts as idle when it sits in a treatment room, is not treating,
                    // and its holder's slots contain no patient data.
                    int idleDoctors = NPCController.Instance.All.OfType<Doctor>().Count(d => d.Data.Holder.Parent.IsTreatment && !(d.Data as DoctorData).IsInTreatment && !d.Data.Holder.Slots.Contains<PatientData>());
                    return currentLevel >= 7 && GameController.Instance.Player.Get(Currencies.Books) > 0 && idleDoctors > 0;
                case Tutorials.PowerPin: return NPCController.Instance.IsPowerPinPatientAvailable();
                case Tutorials.Booster: return currentLevel >= 10;
                case Tutorials.SwapRooms: return currentLevel >= 12;
            }
        }

        /// <summary>
        /// With tutorials disabled, everything is unlocked. Otherwise the break room stays locked
        /// until its tutorial has been played or is the current one, and every other prototype
        /// passes.
        /// </summary>
        public static bool UnlockedByTutorial(BasePrototype prototype)
        {
            if (PlayerPrefs.GetInt("TutorialsEnabled", 0) == 0) return true;

            if (prototype is Room)
            {
                Room room = prototype as Room;
                if (room.Id == "break") return Controller.Instance.HasPlayed(Tutorials.BreakRoom) || Controller.Instance.Current == Tutorials.BreakRoom;
            }
            return true;
        }

        private static void OnNPCCreated(NPC npc)
        {
            if (npc is Doctor)
            {
                DoctorData d = npc.Data as DoctorData;
                d.Recovered += OnDoctorEvent;
                d.Exhausted += OnDoctorEvent;
                d.Treated += OnDoctorEvent;
            }
        }

        private static void OnDoctorEvent(DoctorData doctor)
        {
            // Skipped while the level-up dialog is open; OnDialogClosed runs the same check once
            // that dialog closes.
            if (DialogContainer.Instance.Get<LevelUpDialog>() != null && DialogContainer.Instance.Get<LevelUpDialog>().IsOpen) return;
            InvokeTutorial();
        }

        private static void OnDialogClosed(Dialog d)
        {
            if (!(d is LevelUpDialog)) return;
            InvokeTutorial();
        }

        public static void InvokeTutorial()
        {
            if (PlayerPrefs.GetInt("TutorialsEnabled", 0) == 0) return;
            bool invoked = false;
            // Declaration order sets priority: the first value that qualifies wins, and the break
            // ends the loop.
            foreach (Tutorials t in System.Enum.GetValues(typeof(Tutorials)))
            {
                if (!CanPlayTutorial(t)) continue;
                Controller.Instance.LoadTutorial(TutorialRequests.Instance.GetTutorialConfig(t));
                invoked = true;
                break;
            }
            if (!invoked) return;
            // SetToStart runs only after a tutorial config was loaded in the loop above.
            Controller.Instance.SetToStart();
        }

        #region Private Members

        private static bool isListening;

        #endregion
    }
}
