/*
 * Turns a quest condition string into a UI action, either focusing the first matching room of the
 * active hospital or opening a dialog. The mapping table stores both enum kinds as object, and
 * NavigateTo picks Focus or Open by checking the value's runtime type. Its nine keys are the same
 * condition names SpriteResources uses for quest icons.
 */
using System;
using System.Collections.Generic;
using PelnoLor.Hospital;
using PelnoLor.UI;
using System.Linq;
using PelnoLor;
using UnityEngine;

namespace Quests
{
    public static class QuestNavigation
    {
        /// <summary>
        /// Keys are matched case-sensitively with the default comparer. Several conditions share a
        /// target: diseaseTreated, medicineUsed and ActivityPins all focus a treatment room.
        /// </summary>
        static readonly Dictionary<string, object> mapping = new Dictionary<string, object>
    {
      { "diseaseObserved", Focusable.Observation },
      { "diseaseTreated", Focusable.Treatment },
      { "DoctorsCare", Focusable.Break },
      { "DoctorsHire", Openable.DoctorBuy },
      { "DoctorsTrain", Openable.DoctorTraining },
      { "medicineProduced", Focusable.Pharmacy },
      { "medicineUsed", Focusable.Treatment },
      { "roomBuild", Openable.RoomBuild },
      { "ActivityPins", Focusable.Treatment }
    };

        public static void NavigateTo(string condition)
        {
            object target = null;
            // An unknown condition throws ArgumentException, naming the condition parameter,
            // rather than doing nothing.
            if (!mapping.TryGetValue(condition, out target))
            {
                throw new ArgumentException("Unable to find object for " + condition, "condition");
            }

            if (target is Focusable)
            {
                Focus((Focusable)target);
            }
            else if (target is Openable)
            {
                Open((Openable)target);
            }
        }

        /// <summary>
        /// Dialog targets; Open turns each value into a dialog instance fetched from
        /// DialogContainer.
        /// </summary>
        enum Openable
        {
            RoomBuild,
            DoctorTraining,
            DoctorBuy
        }

        static void Open(Openable toOpen)
        {
            Dialog dialog = null;
            // Both doctor cases fetch the same DoctorsDialog and differ only in the tab that is
            // set before opening.
            switch (toOpen)
            {
                case Openable.RoomBuild:
                    dialog = DialogContainer.Instance.Get<BuildRoomsDialog>();
                    break;
                case Openable.DoctorTraining:
                    dialog = DialogContainer.Instance.Get<DoctorsDialog>();
                    ((DoctorsDialog)dialog).SetActiveTab(DoctorTabTypes.Training, string.Empty);
                    break;
                case Openable.DoctorBuy:
                    dialog = DialogContainer.Instance.Get<DoctorsDialog>();
                    ((DoctorsDialog)dialog).SetActiveTab(DoctorTabTypes.Buy, string.Empty);
                    break;
                default:
                    Debug.LogError("Unhandled open! " + toOpen);
                    break;
            }

            // A dialog that is already open is not reopened, so for the doctor targets the call
            // only switches its tab.
            if (dialog != null && !dialog.IsOpen)
            {
                dialog.Open();
            }
        }

        enum Focusable
        {
            Treatment,
            Break,
            Observation,
            Investigation,
            Pharmacy
        }

        static void Focus(Focusable toFocus)
        {
            HospitalRoom hospitalRoom = null;
            // Each case takes the first room in the active hospital whose data flag matches, so
            // the choice depends on room order.
            switch (toFocus)
            {
                case Focusable.Treatment:
                    hospitalRoom = HospitalController.Instance.Active.Rooms.Where((HospitalRoom r) => r.Data.IsTreatment).FirstOrDefault();
                    break;
                case Focusable.Break:
                    hospitalRoom = HospitalController.Instance.Active.Rooms.Where((HospitalRoom r) => r.Data.IsBreak).FirstOrDefault();
                    break;
                case Focusable.Observation:
                    hospitalRoom = HospitalController.Instance.Active.Rooms.Where((HospitalRoom r) => r.Data.IsObservation).FirstOrDefault();
                    break;
                case Focusable.Investigation:
                    hospitalRoom = HospitalController.Instance.Active.Rooms.Where((HospitalRoom r) => r.Data.IsSpecialTreatment).FirstOrDefault();
                    break;
                case Focusable.Pharmacy:
                    hospitalRoom = HospitalController.Instance.Active.Rooms.Where((HospitalRoom r) => r.Data.IsPharmacy).FirstOrDefault();
                    break;
                default:
                    Debug.LogError("Unhandled focus! " + toFocus);
                    break;
            }

            // If the hospital has no such room, nothing happens and nothing is logged.
            if (hospitalRoom != null)
            {
                hospitalRoom.SetFocus();
            }
        }
    }
}
