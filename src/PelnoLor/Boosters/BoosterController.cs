/*
 * Holds the player's boosters in a lazily created singleton, persists them as JSON through
 * SaveHandler, and mirrors them as item views under the HUD booster panel. The constructor
 * subscribes RefreshUI and then Save to HasChanged, so every Add or Remove re-syncs the panel and
 * writes the save through FireChanged. Load fills the list from the stored JSON once, defaulting
 * to an empty array, and only then does Save write anything. Tick drops boosters that are no
 * longer active, and Reduce shortens the active one of a given type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PelnoLor.Container;
using PelnoLor.UI;
using UnityEngine;

namespace PelnoLor.Boosters
{
    #region Booster Controller
    [Serializable]
    public class BoosterController : RawDataContainer, Core.ISaveable, Core.ILoadable
    {
        private static BoosterController unique;
        /// <summary>
        /// Save key under which the booster JSON is stored and read.
        /// </summary>
        private string name = "Boosters";

        /// <summary>
        /// This constructor is private, so instances come only from Instance, and the subscription
        /// order makes the panel refresh before the save runs.
        /// </summary>
        private BoosterController()
        {
            HasChanged += RefreshUI;
            HasChanged += Save;
        }

        /// <summary>
        /// Serialized so JsonUtility reads and writes it as the "data" array.
        /// </summary>
        [SerializeField]
        private List<BoosterData> data;

        /// <summary>
        /// Creates the list on first access, so callers of Data never see null, even before Load.
        /// </summary>
        private List<BoosterData> Data
        {
            get
            {
                if (data == null)
                {
                    data = new List<BoosterData>();
                }

                return data;
            }
        }

        public static BoosterController Instance
        {
            get
            {
                if (unique == null)
                {
                    unique = new BoosterController();
                }

                return unique;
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

        public event BoosterCallback HasChanged;
        public event BoosterCallback Added;
        public event BoosterCallback Exhausted;

        /// <summary>
        /// A booster whose Name matches an existing entry expands that entry, with the name parsed
        /// to a Boosts value, instead of being added. In both cases Added fires before HasChanged.
        /// </summary>
        public void Add(BoosterData booster)
        {
            if (data.Where(b => b.Name.Equals(booster.Name)).FirstOrDefault() != null)
            {
                data.Where(b => b.Name.Equals(booster.Name)).FirstOrDefault().Expand(booster.Name.ToEnum<Boosts>());
            }
            else
            {
                data.Add(booster);
            }

            if (Added != null)
            {
                Added();
            }

            FireChanged();
        }

        /// <summary>
        /// HasChanged fires even when the booster was not in the list.
        /// </summary>
        public void Remove(BoosterData booster)
        {
            if (data.Contains(booster))
            {
                data.Remove(booster);
            }

            FireChanged();
        }

        /// <summary>
        /// Reconciles panel children with active boosters. A view whose data name matches an active
        /// booster is set up again and that booster is taken off the working copy, while unmatched
        /// views are destroyed. Boosters left in the copy get new views from
        /// "Prefabs/UI/HUD/Boosters/item_" plus their name. For example, with A and B active and
        /// the panel showing A and C, A is refreshed, C is destroyed and B is created.
        /// </summary>
        public void RefreshUI()
        {
            if (HUD.Instance == null)
            {
                return;
            }

            var copy = new List<BoosterData>(Data.Where(b => b.IsActive));

            foreach (Transform view in HUD.Instance.BoosterPanel)
            {
                var item = view.GetComponent<BoosterItem>();
                var match = copy.Where(c => c.Name == item.Data.Name).FirstOrDefault();
                if (match != null)
                {
                    // Time-based boosters are set up with their end time, and all others with
                    // their remaining duration.
                    if (match.Type == BoosterData.BoostType.byTime)
                    {
                        item.Setup(match, match.EndTime);
                    }
                    else
                    {
                        item.Setup(match, match.Duration);
                    }

                    copy.Remove(match);
                }
                else
                {
                    GameObject.Destroy(view.gameObject);
                }
            }

            foreach (var booster in copy)
            {
                var path = "Prefabs/UI/HUD/Boosters/item_" + booster.Name;
                var prefab = PrefabResources.Instance.Get(path);
                var instance = GameObject.Instantiate(prefab);
                // Strips "(Clone)" so the view keeps the prefab's name.
                instance.name = instance.name.Replace("(Clone)", string.Empty);
                // Passing false keeps the prefab's local layout values instead of its world
                // position.
                instance.transform.SetParent(HUD.Instance.BoosterPanel, false);
                if (booster.Type == BoosterData.BoostType.byTime)
                {
                    instance.GetComponent<BoosterItem>().Setup(booster, booster.EndTime);
                }
                else
                {
                    instance.GetComponent<BoosterItem>().Setup(booster, booster.Duration);
                }
            }
        }

        public bool HasActive(Boosts type)
        {
            var data = Data.Where(d => d.IsActive && d.Name.Equals(type.ToString())).FirstOrDefault();
            return data != null;
        }

        /// <summary>
        /// Only an active booster of that type is shortened; otherwise nothing happens.
        /// </summary>
        public void Reduce(Boosts type, int amount = 1)
        {
            var data = Data.Where(d => d.IsActive && d.Name.Equals(type.ToString())).FirstOrDefault();
            if (data == null)
            {
                return;
            }

            data.ReduceDuration(amount);
        }

        public void Tick(float deltaTime)
        {
            if (Data.Count == 0)
            {
                return;
            }

            // The inactive entries are copied first, because Remove changes Data during the loop.
            // Each removal fires HasChanged, so the panel refreshes and a save happens once per
            // removed booster.
            var removables = new List<BoosterData>(Data.Where(d => !d.IsActive).ToList());
            foreach (var removable in removables)
            {
                Remove(removable);
            }
        }

        public void Load()
        {
            if (IsLoaded)
            {
                return;
            }

            // With no stored value the default JSON is an empty data array, and FromJsonOverwrite
            // writes the serialized fields into this existing singleton.
            var json = SaveHandler.Module.Get<string>(name, "{ \"data\" : [ ] }");
            JsonUtility.FromJsonOverwrite(json, this);
            RefreshUI();
            // Set after the first successful load, so later calls return early.
            IsLoaded = true;
        }

        public void Save()
        {
            // Nothing is written until Load has run, so changes made before loading do not replace
            // the stored boosters.
            if (IsLoaded)
            {
                var json = JsonUtility.ToJson(this);
                SaveHandler.Module.Set<string>(name, json);
                SaveHandler.Module.Save("BoosterController.Save");
            }
        }

        /// <summary>
        /// Initializing this container means loading its saved state.
        /// </summary>
        protected override void TryToInitialize() { Load(); }
        public delegate void BoosterCallback();

        public void FireChanged()
        {
            if (HasChanged != null)
            {
                HasChanged();
            }
        }
    }
    #endregion
}
