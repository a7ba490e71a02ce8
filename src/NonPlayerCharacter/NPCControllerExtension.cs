/*
 * Query helpers over the NPC controller's character list. They filter doctors or patients with
 * LINQ and return lists, counts, flags or one best candidate. Each call re-reads All, so results
 * reflect the characters present at that moment, and nothing is kept between calls. DoctorData is
 * reached by casting Data wherever specialisations, training processes or the offer currency are
 * needed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PelnoLor;
using PelnoLor.Base;
using PelnoLor.Core;
using PelnoLor.Events;
using PelnoLor.Hospital;
using PelnoLor.Processes;
using UnityEngine;

namespace NonPlayerCharacter
{
    /// <summary>
    /// Non-player character.
    /// </summary>
    public static class NPCControllerExtension
    {
        /// <summary>
        /// Builds the doctor list for one UI tab. An unknown tab is logged and yields an empty
        /// list, while Buy is rejected with an exception.
        /// </summary>
        public static IEnumerable<Doctor> GetDoctorsForTab(this NPCController instance, DoctorTabTypes tab)
        {
            // Keeps only doctors whose holder has a parent room. Ordering on a bool puts doctors
            // without a processor (false) before those with one.
            var doctors = instance.All.OfType<Doctor>().Where(d => d.Data.Holder != null).Where(d => d.Data.Holder.Parent != null).OrderBy(d => d.Data.Processor != null);

            var result = new List<Doctor>();

            switch (tab)
            {
                case DoctorTabTypes.Treatment: result.AddRange(doctors.Where(d => d.Data.Holder.Parent.IsTreatment)); break;
                // Training lists roof doctors first, then lobby doctors, then treatment-room
                // doctors that are idle, meaning not treating and with no patient in their
                // holder's slots.
                case DoctorTabTypes.Training:
                    result.AddRange(doctors.Where(d => d.Data.Holder.Parent.IsRoof)); result.AddRange(doctors.Where(d => d.Data.Holder.Parent.IsLobby));
                    result.AddRange(doctors.Where(d => d.Data.Holder.Parent.IsTreatment && !(d.Data as DoctorData).IsInTreatment && !d.Data.Holder.Slots.Contains<PatientData>()));
                    break;
                case DoctorTabTypes.Break: result.AddRange(doctors.Where(d => d.CurrentRoom.Data.IsBreak)); break;
                case DoctorTabTypes.Assign: result.AddRange(doctors.Where(d => d.CurrentRoom.Data.IsLobby)); break;
                case DoctorTabTypes.Buy: throw new ArgumentException("Invalid tab type! " + tab);
                default: LogExtension.Log(instance, "Unknown tab type! " + tab); break;
            }

            return result;
        }

        public static int CountDoctorsOnRoof(this NPCController instance)
        {
            return instance.All.OfType<Doctor>().Count(d => d.Data.Holder != null && d.Data.Holder.Parent.IsRoof);
        }

        public static bool IsAnyDoctorInTraining(this NPCController instance)
        {
            return instance.All.OfType<Doctor>().Select(d => d.Data).OfType<DoctorData>().Count(d => d.Processor.Current != null && d.Processor.Current is Training) != 0;
        }

        public static bool ContainsDoctorWithFinishedTraining(this NPCController instance)
        {
			return instance.All.OfType<Doctor>().Select(d => d.Data).OfType<DoctorData>().SelectMany(d => d.Processor.OfType<Training>()).Count(t => t.CanBeCollected) != 0;
        }

        public static int CountDoctorsByCurrency(this NPCController instance, bool wasHardCurrencyOffer)
        {
			return instance.All.OfType<Doctor>().Count(d => (d.Data as DoctorData).WasHardCurrencyOffer == wasHardCurrencyOffer);
        }

        /// <summary>
        /// Picks the doctor with the highest specialisation level for the room, with ties broken by
        /// the larger sum of attribute levels. If nobody has that specialisation, it returns the
        /// doctor with the largest attribute sum overall, or null when there are no doctors.
        /// </summary>
        public static Doctor GetFavorizedDoctor(this NPCController controller, string room)
        {
            var doctors = controller.All.OfType<Doctor>();

            doctors = doctors.Where(d => ((DoctorData)d.Data).Specifications.Contains(room));

            doctors = doctors.OrderBy(d => ((DoctorData)d.Data).Specifications.Get(room).Level);

            var champ = doctors.LastOrDefault();

            if (champ != null)
            {
                var champLevel = ((DoctorData)champ.Data).Specifications.Get(room).Level;

                // Example: levels 1, 3 and 3 give champLevel 3. The two level-3 doctors are then
                // compared by attribute sum, and the higher one wins.
                doctors = doctors.Where(d => ((DoctorData)d.Data).Specifications.Get(room).Level == champLevel);

                if (doctors.Count() > 1)
                    champ = doctors.OrderBy(d => ((DoctorData)d.Data).Attributes.Sum(a => a.Level)).LastOrDefault();

                return champ;
            }
            else
                return controller.All.OfType<Doctor>().OrderBy(d => ((DoctorData)d.Data).Attributes.Sum(a => a.Level)).LastOrDefault();
        }

        public static bool IsPowerPinPatientAvailable(this NPCController instance)
        {
            var patients = new List<Patient>(instance.All.OfType<Patient>().Distinct().ToList());
            
            // Null entries are removed from the controller before the lookup; iterating a copied
            // list keeps All unchanged during the loop.
            foreach(var patient in patients) if (patient == null) instance.Remove(patient);
            
            // A power-pin patient is recognised only by its game object's name.
            return instance.All.OfType<Patient>().Where(p => p.gameObject != null && p.gameObject.name.Equals("PowerPinPatient")).FirstOrDefault() != null;
		}
	}
}
