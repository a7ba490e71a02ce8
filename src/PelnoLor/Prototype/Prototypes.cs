/*
 * Central store for all game configuration prototypes, reached through a lazily created singleton.
 * Each table is held in its own array and also flattened into the All list, which Get<T> searches
 * by type and id. Tables arrive through Initialize, which parses per-table JSON with JsonUtility,
 * through Unity deserialization, which rebuilds All in OnAfterDeserialize, or through the Set*
 * methods followed by RefreshAll. MaximumDiseaseQuality is computed from All on first use and then
 * kept.
 */
using System.Collections.Generic;
using PelnoLor.Core;
using UnityEngine;
using System.Linq;

namespace PelnoLor.Prototype
{
    /// <summary>
    /// Contains all configuration data for the game
    /// Please dont access this instance only from controller
    /// or ensure initialisation
    /// </summary>
    [System.Serializable]
    public class Prototypes : IInitializable, ISerializationCallbackReceiver
    {
        /// <summary>
        /// Static, so shared by every instance; it starts true, and EnableInitialisation also sets
        /// it to true.
        /// </summary>
        private static bool canBeInitialized = true;
        private static Prototypes unique;
        /// <summary>
        /// Created on first access with the default constructor and returned thereafter; the new
        /// instance holds no tables until Initialize or deserialization fills them.
        /// </summary>
        public static Prototypes Instance
        {
            get
            {
                if (unique == null)
                {
                    unique = new Prototypes();
                }
                return unique;
            }
        }

        private List<IPrototype> all;
        /// <summary>
        /// Created empty on first access, so callers get a list even before loading; it holds the
        /// prototypes of every table in load order.
        /// </summary>
        public List<IPrototype> All
        {
            get
            {
                if (all == null)
                {
                    all = new List<IPrototype>();
                }
                return all;
            }
        }

        /// <summary>
        /// Serialized with the tables; the setter lets callers store a version themselves.
        /// </summary>
        [SerializeField] private string configVersion;
        public string ConfigVersion
        {
            get { return configVersion; }
            set { configVersion = value; }
        }

        /// <summary>
        /// int.MinValue marks the value as not yet computed.
        /// </summary>
        private int maximumDiseaseQuality = int.MinValue;
        public int MaximumDiseaseQuality
        {
            get
            {
                if (maximumDiseaseQuality == int.MinValue)
                {
                    // Takes the highest QualityValue among DiseaseQuality prototypes; Max throws
                    // InvalidOperationException when there are none, and the stored result is not
                    // recomputed when All changes later.
                    maximumDiseaseQuality = All.OfType<DiseaseQuality>().Select(q => q.QualityValue).Max();
                }
                return maximumDiseaseQuality;
            }
        }

        #region Serialized helper fields
        /// <summary>
        /// Each array holds one table; null means that table has not been loaded.
        /// </summary>
        [SerializeField]
        private Disease[] Diseases;
        [SerializeField]
        private DiseaseQuality[] DiseaseQualities;
        /// <summary>
        /// Static, so set by any instance's Initialize and reported by every instance;
        /// deserialization does not set it.
        /// </summary>
        private static bool isInitialized;
        [SerializeField]
        private Medicine[] Medicines;
        [SerializeField]
        private MedicineQuality[] MedicineQualities;
        [SerializeField]
        private Quest[] Quests;
        [SerializeField]
        private QuestGoal[] QuestGoals;
        [SerializeField]
        private Room[] Rooms;
        [SerializeField]
        private DoctorAttribute[] DoctorAttributes;
        [SerializeField]
        private Process[] Processes;
        [SerializeField]
        private Upgrade[] Upgrades;
        [SerializeField]
        private LevelDefinition[] Levels;
        [SerializeField]
        private Offer[] PaymentOffers;
        [SerializeField]
        private OfferReward[] PaymentRewards;
        [SerializeField]
        private DoctorLevel[] DoctorLevels;
        [SerializeField]
        private Achievement[] Achievements;
        [SerializeField]
        private Statistic[] Conditions;
        [SerializeField]
        private Sale[] PaymentSales;
        [SerializeField]
        private DailyLoginReward[] DailyLoginRewards;

        #endregion

        #region ISerializationCallbackReceiver implementation
        /// <summary>
        /// Arrays are necessary, since  Unitys build-in JSON Util needs arrays to work...
        /// but arrays are not supported to be serialized properly.
        /// </summary>
        /// <see cref="Initialize"/>
        public void OnBeforeSerialize() { }

        /// <summary>
        /// Complete all serialized fiels in 'All'
        /// </summary>
        public void OnAfterDeserialize()
        {
            // All is rebuilt from the serialized arrays, so earlier entries do not survive a
            // reload.
            All.Clear();
            // Quests precede QuestGoals here, while Initialize and RefreshAll load QuestGoals
            // first, so the order of entries in All differs by load path.
            var l = new List<IPrototype[]>
            {
                Rooms, Diseases, DiseaseQualities, DoctorAttributes,
                Medicines, MedicineQualities, Processes, Quests, QuestGoals,
                Upgrades, Levels, PaymentOffers, PaymentRewards, DoctorLevels, Achievements, Conditions,
                PaymentSales, DailyLoginRewards
            };

            // Missing tables are counted and skipped rather than failing at once, so every present
            // table is added before the error below is thrown.
            var notInitialized = 0;
            foreach (var items in l)
            {
                if (items == null)
                {
                    notInitialized++;
                    continue;
                }
                All.AddRange(items);
            }

            // A level-1 definition with no XP and no rewards is appended after all tables,
            // whatever the Levels table holds.
            LevelDefinition level = new LevelDefinition(1);
            All.Add(level);

            // Throws only after All has been filled with whatever was present, so the partly
            // loaded list stays in place.
            if (notInitialized != 0)
            {
                throw new PrototypeException("Unable to load everything correctly! Check the config file...");
            }

            // The count includes the appended level-1 entry: 10 table prototypes log as 11.
            Debug.Log("Loaded " + All.Count + " Prototypes!");

            // Reached only when every table loaded, after All is complete.
            this.CheckUnlockLevels();
        }
        #endregion

        /// <summary>
        /// Loads all configuration data!
        /// </summary>
        public void Initialize()
        {
            // Each table is read as JSON text from ConfigAssetResources, parsed into its wrapper
            // collection, stored in its array and appended to All. All is not cleared first, and a
            // parse failure stops the sequence with isInitialized left as it was.
            Rooms = JsonUtility.FromJson<RoomsCollection>(ConfigAssetResources.Instance.Get(Tables.Rooms)).Data;
            All.AddRange(Rooms);

            Diseases = JsonUtility.FromJson<DiseasesCollection>(ConfigAssetResources.Instance.Get(Tables.Diseases)).Data;
            All.AddRange(Diseases);

            DiseaseQualities = JsonUtility.FromJson<DiseaseQualitiesCollection>(ConfigAssetResources.Instance.Get(Tables.DiseaseQualities)).Data;
            All.AddRange(DiseaseQualities);

            DoctorAttributes = JsonUtility.FromJson<DoctorAttributesCollection>(ConfigAssetResources.Instance.Get(Tables.DoctorAttributes)).Data;
            All.AddRange(DoctorAttributes);

            Medicines = JsonUtility.FromJson<MedicinesCollection>(ConfigAssetResources.Instance.Get(Tables.Medicines)).Data;
            All.AddRange(Medicines);

            MedicineQualities = JsonUtility.FromJson<MedicineQualitiesCollection>(ConfigAssetResources.Instance.Get(Tables.MedicineQualities)).Data;
            All.AddRange(MedicineQualities);

            Processes = JsonUtility.FromJson<ProcessesCollection>(ConfigAssetResources.Instance.Get(Tables.Processes)).Data;
            All.AddRange(Processes);

            // Quest.Goals resolves goal ids lazily from All, so the order of these two tables does
            // not affect that lookup.
            QuestGoals = JsonUtility.FromJson<QuestGoalsCollection>(ConfigAssetResources.Instance.Get(Tables.QuestGoals)).Data;
            All.AddRange(QuestGoals);

            Quests = JsonUtility.FromJson<QuestsCollection>(ConfigAssetResources.Instance.Get(Tables.Quests)).Data;
            All.AddRange(Quests);

            Upgrades = JsonUtility.FromJson<UpgradesCollection>(ConfigAssetResources.Instance.Get(Tables.Upgrades)).Data;
            All.AddRange(Upgrades);

            // Only the configured levels are added on this path; the level-1 entry that
            // OnAfterDeserialize appends is not.
            Levels = JsonUtility.FromJson<LevelsCollection>(ConfigAssetResources.Instance.Get(Tables.Levels)).Data;
            All.AddRange(Levels);

            // Offers and their rewards come from separate tables; Offer.Rewards later finds
            // rewards in All by id.
            PaymentOffers = JsonUtility.FromJson<PaymentOffersCollection>(ConfigAssetResources.Instance.Get(Tables.PaymentOffers)).Data;
            All.AddRange(PaymentOffers);

            PaymentRewards = JsonUtility.FromJson<PaymentRewardsCollection>(ConfigAssetResources.Instance.Get(Tables.PaymentRewards)).Data;
            All.AddRange(PaymentRewards);

            DoctorLevels = JsonUtility.FromJson<DoctorLevelsCollection>(ConfigAssetResources.Instance.Get(Tables.DoctorLevels)).Data;
            All.AddRange(DoctorLevels);

            Achievements = JsonUtility.FromJson<AchievementsCollection>(ConfigAssetResources.Instance.Get(Tables.Achievements)).Data;
            All.AddRange(Achievements);

            Conditions = JsonUtility.FromJson<ConditionsCollection>(ConfigAssetResources.Instance.Get(Tables.Conditions)).Data;
            All.AddRange(Conditions);

            PaymentSales = JsonUtility.FromJson<PaymentSalesCollection>(ConfigAssetResources.Instance.Get(Tables.PaymentSales)).Data;
            All.AddRange(PaymentSales);

            DailyLoginRewards = JsonUtility.FromJson<DailyLoginRewardsCollection>(ConfigAssetResources.Instance.Get(Tables.DailyLoginRewards)).Data;
            All.AddRange(DailyLoginRewards);

            // Reached only if every table above parsed without throwing.
            isInitialized = true;
        }

        /// <summary>
        /// Rebuilds All from the current arrays in Initialize's order, for use after the Set*
        /// methods. Every array must be set, since List.AddRange throws ArgumentNullException on
        /// null, and unlike OnAfterDeserialize no level-1 entry is appended.
        /// </summary>
        public void RefreshAll()
        {
            All.Clear();
            All.AddRange(Rooms);
            All.AddRange(Diseases);
            All.AddRange(DiseaseQualities);
            All.AddRange(DoctorAttributes);
            All.AddRange(Medicines);
            All.AddRange(MedicineQualities);
            All.AddRange(Processes);
            All.AddRange(QuestGoals);
            All.AddRange(Quests);
            All.AddRange(Upgrades);
            All.AddRange(Levels);
            All.AddRange(PaymentOffers);
            All.AddRange(PaymentRewards);
            All.AddRange(DoctorLevels);
            All.AddRange(Achievements);
            All.AddRange(Conditions);
            All.AddRange(PaymentSales);
            All.AddRange(DailyLoginRewards);
        }

        /// <summary>
        /// Sets the static flag that CanBeInitialized reports for every instance.
        /// </summary>
        public void EnableInitialisation()
        {
            canBeInitialized = true;
        }

        /// <summary>
        /// Like the other Set* methods, this only replaces the array; All keeps its old entries
        /// until RefreshAll runs.
        /// </summary>
        public void SetRooms(RoomsCollection collection)
        {
            Rooms = collection.Data;
        }

        public void SetDiseases(DiseasesCollection collection)
        {
            Diseases = collection.Data;
        }

        public void SetDiseaseQualities(DiseaseQualitiesCollection collection)
        {
            DiseaseQualities = collection.Data;
        }

        public void SetDoctorAttributes(DoctorAttributesCollection collection)
        {
            DoctorAttributes = collection.Data;
        }

        public void SetMedicines(MedicinesCollection collection)
        {
            Medicines = collection.Data;
        }

        public void SetMedicineQualities(MedicineQualitiesCollection collection)
        {
            MedicineQualities = collection.Data;
        }

        public void SetProcesses(ProcessesCollection collection)
        {
            Processes = collection.Data;
        }

        public void SetQuests(QuestsCollection collection)
        {
            Quests = collection.Data;
        }

        public void SetQuestGoals(QuestGoalsCollection collection)
        {
            QuestGoals = collection.Data;
        }

        public void SetUpgrades(UpgradesCollection collection)
        {
            Upgrades = collection.Data;
        }

        public void SetLevels(LevelsCollection collection)
        {
            Levels = collection.Data;
        }

        public void SetPaymentOffers(PaymentOffersCollection collection)
        {
            PaymentOffers = collection.Data;
        }

        public void SetPaymentRewards(PaymentRewardsCollection collection)
        {
            PaymentRewards = collection.Data;
        }

        public void SetDoctorLevels(DoctorLevelsCollection collection)
        {
            DoctorLevels = collection.Data;
        }

        public void SetAchievements(AchievementsCollection collection)
        {
            Achievements = collection.Data;
        }

        public void SetConditions(ConditionsCollection collection)
        {
            Conditions = collection.Data;
        }

        public void SetPaymentSales(PaymentSalesCollection collection)
        {
            PaymentSales = collection.Data;
        }

        public void SetDailyLoginRewards(DailyLoginRewardsCollection collection)
        {
            DailyLoginRewards = collection.Data;
        }

        /// <summary>
        /// Both report static state, so they describe the whole process rather than this instance.
        /// </summary>
        public bool IsInitialized { get { return isInitialized; } }
        public bool CanBeInitialized { get { return canBeInitialized; } }

        /// <summary>
        /// Gets an prototype by id
        /// </summary>
        public T Get<T>(string id) where T : IPrototype
        {
            // Filters All by type, then compares ids with Equals; returns the first match in All
            // order, or default(T), such as null for classes, when none matches. Offer.Rewards and
            // Quest.Goals lowercase ids before calling.
            return All.OfType<T>().Where(p => p.Id.Equals(id)).FirstOrDefault();
        }

        #region Populate

        /// <summary>
        /// Wrapper classes for JsonUtility, which cannot parse a bare JSON array; each table's JSON
        /// must be an object whose Data field holds the array.
        /// </summary>
        [System.Serializable]
        public class RoomsCollection
        {
            public Room[] Data;
        }

        [System.Serializable]
        public class DiseasesCollection
        {
            public Disease[] Data;
        }

        [System.Serializable]
        public class DiseaseQualitiesCollection
        {
            public DiseaseQuality[] Data;
        }

        [System.Serializable]
        public class DoctorAttributesCollection
        {
            public DoctorAttribute[] Data;
        }

        [System.Serializable]
        public class MedicinesCollection
        {
            public Medicine[] Data;
        }

        [System.Serializable]
        public class MedicineQualitiesCollection
        {
            public MedicineQuality[] Data;
        }

        [System.Serializable]
        public class ProcessesCollection
        {
            public Process[] Data;
        }

        [System.Serializable]
        public class QuestsCollection
        {
            public Quest[] Data;
        }

        [System.Serializable]
        public class QuestGoalsCollection
        {
            public QuestGoal[] Data;
        }

        [System.Serializable]
        public class UpgradesCollection
        {
            public Upgrade[] Data;
        }

        [System.Serializable]
        public class LevelsCollection
        {
            public LevelDefinition[] Data;
        }

        [System.Serializable]
        public class PaymentOffersCollection
        {
            public Offer[] Data;
        }

        [System.Serializable]
        public class PaymentRewardsCollection
        {
            public OfferReward[] Data;
        }


        [System.Serializable]
        public class DoctorLevelsCollection
        {
            public DoctorLevel[] Data;
        }

        [System.Serializable]
        public class AchievementsCollection
        {
            public Achievement[] Data;
        }

        [System.Serializable]
        public class ConditionsCollection
        {
            public Statistic[] Data;
        }

        [System.Serializable]
        public class PaymentSalesCollection
        {
            public Sale[] Data;
        }

        [System.Serializable]
        public class DailyLoginRewardsCollection
        {
            public DailyLoginReward[] Data;
        }

        #endregion

        #region Internal
        /// <summary>
        /// Thrown by OnAfterDeserialize when at least one table array is missing.
        /// </summary>
        public class PrototypeException : System.Exception
        {
            public PrototypeException(string message) : base(message) { }
        }
        #endregion
    }
}
