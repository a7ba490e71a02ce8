using System;
using System.Collections.Generic;
using System.Linq;
using PelnoLor.Core;
using NonPlayerCharacter;
using UnityEngine;
using Random = UnityEngine.Random;

namespace PelnoLor.Prototype
{
	/// <summary>
	/// Disease extension.
	/// </summary>
	public static class DiseaseExtension
	{
		/// <summary>
		/// Picks the gender.
		/// </summary>
		/// <returns>The gender.</returns>
		/// <param name="disease">Disease.</param>
		public static NonPlayerCharacter.NPCGenders PickGender(this Disease disease)
		{
			int gender = Random.Range (0f, 1f) <= disease.IsFemale ? 1 : 0;

			return (NonPlayerCharacter.NPCGenders)gender;
		}


        static readonly NPCAge[] ages = System.Enum.GetValues(typeof(NPCAge)) as NPCAge[];

        /// <summary>
        /// Picks the age.
        /// </summary>
        /// <returns>The age.</returns>
        /// <param name="disease">Disease.</param>
        public static NPCAge PickAge(this Disease disease)
		{
			Room disease_room = Prototypes.Instance.All
				.OfType<Room>()
				.Where(r=>r.Id == disease.Room)
				.FirstOrDefault();
			
			List<NPCAge> possible_ages = new List<NPCAge> ();
			foreach (var age in disease_room.PatientAge) {
                try {
				    possible_ages.Add(FindAge(age, false));
                } catch(System.Exception) {
                }
			}
			return possible_ages [Random.Range (0, possible_ages.Count)];
		}

        /// <summary>
        /// Finds an age from the given word
        /// </summary>
        /// <returns>The age.</returns>
        /// <param name="name">Name.</param>
        /// <param name="caseSensetive">If set to <c>true</c> character case is important</param>
        private static NPCAge FindAge(string name, bool caseSensetive = true)
        {
            if (name.Equals("a") || name.Equals("A"))
            {
                return NPCAge.Adult;
            }
            if (name.Equals("c") || name.Equals("C"))
            {
                return NPCAge.Child;
            }

            if (!caseSensetive) {
                name = name.ToLower ();
            }
				
			foreach(NPCAge age in ages)
            {
                if (age.ToString().Equals(name) || (!caseSensetive && age.ToString().ToLower().Equals(name))) {
                    return age;
                }
            }

            throw new System.Exception("Unable to find an age for '" + name + "'!");
        }
	}
}
