/*
 * Keeps a single shared list of DoctorData and persists it as JSON through SaveHandler.Module
 * under a fixed key. Load runs once per instance and fills the list from the store, with an empty
 * list as the default. Add rejects duplicates, then raises Added and HasChanged; because the
 * constructor subscribes Save to HasChanged, every change is written back, though only once Load
 * has run. CreateFromData passes each stored entry to NPCController to build a doctor.
 */
using PelnoLor.Core;
using PelnoLor.Container;

using System.Collections.Generic;
using UnityEngine;

namespace NonPlayerCharacter
{
    [System.Serializable]
    public class DoctorController : RawDataContainer, ISaveable, ILoadable
    {
        /// <summary>
        /// Created lazily by Instance; the private constructor means every caller shares this
        /// object.
        /// </summary>
        private static DoctorController unique;

        [SerializeField] private List<DoctorData> data;

        /// <summary>
        /// Key under which the JSON is stored.
        /// </summary>
        private string name = "Doctors";

        public delegate void DoctorCallback();

        private DoctorController()
        {
            // Ties persistence to change notification, so any FireChanged call writes the list.
            HasChanged += Save;
        }

        // Properties
        public static DoctorController Instance
        {
            get
            {
                if (unique == null)
                    unique = new DoctorController();

                return unique;
            }
        }

        public event DoctorCallback HasChanged, Added;

        public List<DoctorData> Data
        {
            get
            {
                if (data == null)
                    data = new List<DoctorData>();

                return data;
            }
        }

        public bool IsUnused
        {
            get
            {
                return Data.IsEmpty();
            }
        }

        public bool IsSaved
        {
            get;
            private set;
        }

        public bool IsLoaded
        {
            get;
            private set;
        }

        public override bool CanBeInitialized
        {
            get
            {
                return true;
            }
        }

        // Methodes

        public void Add(DoctorData item)
        {
            // Duplicates are found through List.Contains, so DoctorData equality decides what
            // counts as already present.
            if (Data.Contains(item))
                throw new NPCException("[DoctorController already contains DoctorData : Add(" + item.ToString() + ")]");

            Data.Add(item);

            // Added runs before HasChanged, so its handlers see the new item before it is saved.
            if (Added != null)
                Added();

            FireChanged();
        }

        public void Load()
        {
            if (IsLoaded)
                return;

            // Loading
            string serializedData = SaveHandler.Module.Get(name, "{ \"data\" : [ ] }");
            // Overwrites this object's serialized fields in place, replacing any list held before
            // loading.
            JsonUtility.FromJsonOverwrite(serializedData, this);

            IsLoaded = true;
        }

        public void Save()
        {
            // Skips writing before Load, so an unloaded instance cannot overwrite stored data with
            // an empty list.
            if (IsLoaded)
            {
                string serializedData = JsonUtility.ToJson(this, false);

                SaveHandler.Module.Set(name, serializedData);
                SaveHandler.Module.Save("DoctorController.Save");

                IsSaved = true;
            }
        }

        protected override void TryToInitialize()
        {
            Load();
        }

        public void CreateFromData()
        {
            foreach (DoctorData doctorData in Data)
            {
                NPCController.Instance.CreateDoctor(doctorData);
            }
        }

        public void FireChanged()
        {
            if (HasChanged != null)
                HasChanged();
        }
    }
}
