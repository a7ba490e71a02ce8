/*
 * Keeps a list of event records that were not yet sent and stores it as JSON through
 * SaveHandler.Module under the key "TuneManager". The constructor wires HasChanged to Save, so
 * Add, Remove and RemoveAll each write the whole list. Save does nothing until Load has run, which
 * keeps an unloaded empty list from overwriting the stored records.
 */
using PelnoLor.Container;
using UnityEngine;

namespace PelnoLor.Core
{
    /// <summary>
    /// A serializable pair of event name and level, stored inside the saved list.
    /// </summary>
    [System.Serializable]
    public class TuneEventData
    {
        [SerializeField]
        private string name;
        [SerializeField]
        private int level;

        public TuneEventData(string name, int level)
        {
            this.name = name;
            this.level = level;
        }

        public string Name
        {
            get { return name; }
        }

        public int Level
        {
            get { return level; }
        }
    }

    [System.Serializable]
    public class TuneManager : RawDataContainer, ISaveable, ILoadable
    {
        private static TuneManager unique;

        [SerializeField]
        private System.Collections.Generic.List<TuneEventData> data;

        /// <summary>
        /// This field is private without SerializeField, so it is not serialized and the key never
        /// appears in the saved JSON.
        /// </summary>
        private string name = "TuneManager";

        private TuneManager()
        {
            HasChanged += Save;
        }

        public static TuneManager Instance
        {
            get
            {
                if (unique == null)
                {
                    unique = new TuneManager();
                }

                return unique;
            }
        }

        #region Container Members

        public event TuneCallback HasChanged;

        System.Collections.Generic.List<TuneEventData> Data
        {
            get
            {
                if (data == null)
                {
                    data = new System.Collections.Generic.List<TuneEventData>();
                }

                return data;
            }
        }

        public System.Collections.Generic.List<TuneEventData> All
        {
            get { return data; }
        }

        public bool IsSaved { get; private set; }

        public bool IsLoaded { get; private set; }

        public override bool CanBeInitialized
        {
            get { return true; }
        }

        #endregion

        #region Manipulator methods

        public void Add(TuneEventData te)
        {
            data.Add(te);
            FireChanged();
        }

        public void Remove(TuneEventData te)
        {
            // Records have no Equals override, so only the same instance is found. The change
            // event, and therefore a save, fires even when nothing was removed.
            if (data.Contains(te))
            {
                data.Remove(te);
            }

            FireChanged();
        }

        public void RemoveAll()
        {
            data.Clear();
            FireChanged();
        }
        #endregion

        #region Load - Save - Implementation

        public void Load()
        {
            // Later calls return at once, so the singleton reads stored data only once.
            if (IsLoaded)
                return;

            // On first run the default JSON gives an empty list. FromJsonOverwrite fills the
            // serialized data field of this instance.
            string jsonString = SaveHandler.Module.Get(name, "{ \"data\" : [ ] }");
            Debug.Log("Load '" + name + ": " + jsonString);
            JsonUtility.FromJsonOverwrite(jsonString, this);

            IsLoaded = true;
        }

        public void Save()
        {
            if (IsLoaded)
            {
                string json = JsonUtility.ToJson(this, false);
                SaveHandler.Module.Set(name, json);
                Debug.Log("Save '" + name + ": " + json);
                SaveHandler.Module.Save("TuneController.Save");
            }
        }

        protected override void TryToInitialize()
        {
            Load();
        }

        public void FireChanged()
        {
            if (HasChanged != null)
                HasChanged();
        }

        #endregion
        public delegate void TuneCallback();
    }
}
