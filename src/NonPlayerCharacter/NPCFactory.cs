/*
 * Creates character game objects. Create builds or receives the data object, InstantiateNPC checks
 * age and gender, clones the prefab registered for the type and names the clone, and the clone's
 * NPC component is initialised with the data. Prefabs are loaded from resources on first use and
 * cached per entry. CreateDoctorData also serves callers that need doctor data with a skin or
 * hard-currency flag.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PelnoLor;
using UnityEngine;
using Attribute = NonPlayerCharacter.Doctors.Attribute;
using Debug = UnityEngine.Debug;

namespace NonPlayerCharacter
{
    /// <summary>
    /// Factory for creating NonPlayerCharacter.NonPlayerCharacter.
    /// </summary>
    public static class NPCFactory
    {
        /// <summary>
        /// Path prefixes
        /// </summary>
        private static readonly List<NPCPrefabEntry> paths = new List<NPCPrefabEntry>() {
            new NPCPrefabEntry(NPCTypes.Patient, "Patients/Patient"),
            new NPCPrefabEntry(NPCTypes.Doctor, "Staff/Doctor"),
            new NPCPrefabEntry(NPCTypes.Nurse, "Staff/Nurse"),
            new NPCPrefabEntry(NPCTypes.Guide, "Staff/Guide")
        };

        /// <summary>
        /// Maps the lowercase type strings stored in NPCData to types. Any other string makes the
        /// indexer in Create(NPCData) throw KeyNotFoundException, so only patients, nurses and
        /// doctors can be rebuilt from data.
        /// </summary>
        private static readonly Dictionary<string, NPCTypes> types = new Dictionary<string, NPCTypes>() {
            {"patient", NPCTypes.Patient},
            {"nurse", NPCTypes.Nurse},
            {"doctor", NPCTypes.Doctor}
        };

        /// <summary>
        /// Creates a NonPlayerCharacter.NonPlayerCharacter.
        /// </summary>
        /// <returns>The npc.</returns>
        /// <param name="type">Type of the NonPlayerCharacter.NonPlayerCharacter.</param>
        /// <param name="age">NonPlayerCharacter.NonPlayerCharacter adult or child</param>
        public static NPC Create(NPCTypes type, NPCGenders gender, NPCAge age, params object[] values)
        {
            NPCData data = null;
            
            // A guide gets no data here, so Initialize receives null. A patient takes the first
            // Disease among the extra values, or null if none is passed.
            switch(type){
                case NPCTypes.Patient: data = new PatientData(gender, age, values.Where(o => o is PelnoLor.Prototype.Disease).Select(o => o as PelnoLor.Prototype.Disease).FirstOrDefault()); break;
                case NPCTypes.Nurse: data = new NurseData(gender); break;
                case NPCTypes.Doctor: data = CreateDoctorData(gender); break;
            }

            // Age and gender are validated inside InstantiateNPC, before any clone exists.
            var npc = InstantiateNPC(type, gender, age);

            npc.Initialize(data);

            return npc;
        }
        
        /// <summary>
        /// Create the specified NonPlayerCharacter.NonPlayerCharacter.
        /// </summary>
        /// <param name="data">Data.</param>
        public static NPC Create(NPCData data)
        {
            var npc = InstantiateNPC(types[data.Type], data.Gender, data.Age);

            npc.Initialize(data);

            return npc;
        }

        private class NPCPrefabEntry
        {
            GameObject prefab;

            public NPCPrefabEntry(NPCTypes type, string path)
            {
                Type = type;
                Path = path;
            }

            public NPCTypes Type { get; private set; }

            public string Path { get; private set; }

            public GameObject GetPrefab()
            {
                // The prefab is loaded once and cached on this entry; a missing resource throws
                // rather than returning null.
                if (prefab == null)
                {
                    prefab = PrefabResources.Instance.Get(Path);

                    if (prefab == null)
                        throw new NPCFactoryException("Unable to load patient prefab from resources! " + Path);
                }

                return prefab;
            }
        }

        /// <summary>
        /// Instantiates the NPC prefab by the given type
        /// </summary>
        /// <returns>NonPlayerCharacter.NonPlayerCharacter.</returns>
        /// <param name="type">Type.</param>
        private static NPC InstantiateNPC(NPCTypes type, NPCGenders gender, NPCAge age)
        {
            // Only patients may be children, and guides must be male.
            if (age == NPCAge.Child && type != NPCTypes.Patient)
                throw new NPCFactoryException("Invalid age \'" + age + "\' for type \'" + type + "\'!");

            if (type == NPCTypes.Guide && gender != NPCGenders.Male)
                throw new NPCFactoryException("Invalid gender \'" + gender + "\' for type \'" + type + "\'!");

            var path = paths.Where(e => e.Type == type).FirstOrDefault().GetPrefab();

            var clone = Object.Instantiate<GameObject>(path);
            // Names read like "Doctor(Male)" for staff and "Child(Female)" for patients, whose age
            // replaces the type.
            clone.name = (type != NPCTypes.Patient ? type.ToString() : age.ToString()) + "(" + gender + ")";

            return clone.GetComponent<NPC>();
        }

		/// <summary>
		/// Builds doctor data with one attribute for every DoctorAttribute prototype and an empty
		/// specialisation list. The skin defaults to an empty string and the offer flag to false.
		/// </summary>
		public static DoctorData CreateDoctorData(NPCGenders gender, string skin = "", bool wasHardCurrencyOffer = false)
        {
            var level = (int)GameController.Instance.Player.Level;

            var attrList = new List<Attribute>();
            foreach (var prototype in PelnoLor.Prototype.Prototypes.Instance.All.OfType<PelnoLor.Prototype.DoctorAttribute>())
                attrList.Add(new Attribute(prototype));

            var specList = new List<NonPlayerCharacter.Doctors.Specification>();

            return new DoctorData (gender, new NonPlayerCharacter.Doctors.AttributesData(attrList.ToArray()), new NonPlayerCharacter.Doctors.SpecificationsData(specList.ToArray()), skin, wasHardCurrencyOffer);
        }

        private class NPCFactoryException : System.Exception
        {
            public NPCFactoryException(string message) : base(message)
            {
            }
        }
    }
}
