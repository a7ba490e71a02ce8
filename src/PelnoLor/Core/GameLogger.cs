/*
 * Counts gameplay events into a saved table of named float counters, with names matched regardless
 * of case, and derives achievement progress from it. Initialize hooks game events to the private
 * Log overloads, which add to counters in the LogBook. Every change to the book is saved at once
 * as JSON under the "Log" save key. Every Log overload then raises Logged, which runs
 * CheckAchievements once Initialize has attached it. The book is built on first access and filled
 * from the saved JSON; achievement tiers per condition come from Prototypes, and collected flags
 * are separate booleans in the save module.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Text;
using System.Linq;
using PelnoLor.Prototype;

namespace PelnoLor.Core {

    public static class GameLogger {

        public delegate void GameLoggerCallback();

	    /// <summary>
	    /// Created by Book and null until the first counter read or write.
	    /// </summary>
	    private static LogBook _log = null;
	    /// <summary>
	    /// Limits the login count to one per process, even if Initialize runs again.
	    /// </summary>
	    private static bool loggedIn = false;
	    /// <summary>
	    /// Set once the saved JSON has been read, so save data is applied only when the book is
	    /// first created.
	    /// </summary>
	    private static bool loaded = false;

	    /// <summary>
	    /// Raised by CheckAchievements when at least one active tier has reached its amount and is
	    /// not yet collected.
	    /// </summary>
	    public static event GameLogger.GameLoggerCallback AchievementCanBeCollected;

	    /// <summary>
	    /// Raised by every Log overload after it has updated the book; Initialize attaches
	    /// CheckAchievements here.
	    /// </summary>
	    public static event GameLogger.GameLoggerCallback Logged;

	    /// <summary>
	    /// One named counter; both fields are serialized so JsonUtility can round-trip the book,
	    /// and Amount starts at 0 and grows through Add.
	    /// </summary>
	    [Serializable]
	    public class LogEntry {
		    [SerializeField]
		    private string key;
		    [SerializeField]
		    private float amount;

		    public LogEntry(string key) {
			    this.key = key;
		    }

		    public string Key {
			    get {
				    return this.key;
			    }
		    }

		    public float Amount {
			    get {
				    return this.amount;
			    }
			    set {
				    this.amount = value;
			    }
		    }

		    public void Add(float amount) {
			    this.amount += amount;
		    }

		    /// <summary>
		    /// Yields one "key := amount" line, e.g. "levelup := 3", which LogBook.ToString joins
		    /// line by line.
		    /// </summary>
		    public override string ToString() {
			    return string.Format("{0} := {1}", this.Key, this.Amount);
		    }

	    }

        /// <summary>
        /// Holds all counters; its serialized entry list is exactly what is written to and read
        /// from the "Log" save key.
        /// </summary>
        [Serializable]
        public class LogBook {
            public delegate void LogBookCallback(GameLogger.LogBook book);

            [SerializeField]
            private List<GameLogger.LogEntry> _entries;

            /// <summary>
            /// Raised after a new entry or any increment; GameLogger uses it to save the whole
            /// book.
            /// </summary>
            public event GameLogger.LogBook.LogBookCallback Changed;

            public List<GameLogger.LogEntry> Entries {
                get {
                    // Created on demand so callers never get a null list.
                    if (this._entries == null) {
                        this._entries =
                            new List<GameLogger.LogEntry>();
                    }

                    return this._entries;
                }
            }

            public void AddEntry(string key) {
                // Keys are stored lower-case, and the check below also lowers existing keys, so
                // "Login" and "login" are the same entry.
                key = key.ToLower();

                // An existing key leaves the book untouched and raises no Changed event.
                if (
                    this.Entries.Select<GameLogger.LogEntry, string>(
                        (e => e.Key.ToLower())).Contains<string>(key)) {
                }
                else {
                    this.Entries.Add(new GameLogger.LogEntry(key));
                    if (this.Changed == null) {
                        return;
                    }

                    this.Changed(this);
                }
            }

            public void Increment(string key, float amount) {
                // Lookup ignores case and takes the first match; a missing key gets a new
                // lower-case entry starting at 0, so Increment("LevelUp", 1) on an empty book
                // followed by Get("levelup") returns 1.
                GameLogger.LogEntry logEntry =
                    this.Entries.Where<GameLogger.LogEntry>(
                        (e => e.Key.ToLower().Equals(key.ToLower()))).FirstOrDefault<GameLogger.LogEntry>();

                if (logEntry == null) {
                    logEntry = new GameLogger.LogEntry(key.ToLower());
                    this.Entries.Add(logEntry);
                }

                logEntry.Add(amount);
                if (this.Changed == null) {
                    return;
                }

                // Fires on every increment, including an amount of 0, so each call triggers a
                // save.
                this.Changed(this);
            }

            public float Get(string key) {
                GameLogger.LogEntry logEntry =
                    this.Entries.Where<GameLogger.LogEntry>(
                        (e => e.Key.ToLower().Equals(key.ToLower()))).FirstOrDefault<GameLogger.LogEntry>();

                // A counter that was never written reads as 0, so achievement checks treat unseen
                // conditions as no progress.
                return logEntry == null ? 0.0f : logEntry.Amount;
            }

            public override string ToString() {
                StringBuilder stringBuilder = new StringBuilder();
                using (List<GameLogger.LogEntry>.Enumerator enumerator = this.Entries.GetEnumerator()) {
                    while (enumerator.MoveNext()) {
                        GameLogger.LogEntry current = enumerator.Current;
                        stringBuilder.AppendLine(current.ToString());
                    }
                }

                return stringBuilder.ToString();
            }

        }

        /// <summary>
        /// First access builds the book, overwrites its fields from the saved JSON if any is
        /// stored, and only then subscribes the save handler, so every later change writes the
        /// whole book back.
        /// </summary>
        private static LogBook Book {
	    get {
        if (_log == null) {
		        _log = new LogBook();
		        if (!loaded)
		        {
					    string text = SaveHandler.Module.Get("Log", string.Empty);
					    if (!string.IsNullOrEmpty(text)) {
						    JsonUtility.FromJsonOverwrite(text, _log);
					    }
					    loaded = true;
		        }
        _log.Changed += OnLogBookChanged;
        }

        return _log;
	    }
        }

        /// <summary>
        /// Reads the Instance members of the medicine, hospital, quest and game controllers at
        /// once, so they must already exist; each subscription turns one game event into a counter
        /// increment.
        /// </summary>
        public static void Initialize() {
            Medicine.Medicines.Instance.Collect += delegate(Medicine.MedicineData medicine) {
                    GameLogger.Log("medicineProduced", medicine);
                };
            Medicine.Medicines.Instance.Used += delegate(Medicine.MedicineData medicine) {
                    GameLogger.Log("medicineUsed", medicine);
                };
            Hospital.HospitalController.Instance.Active.CreatedRoom += delegate {
                    GameLogger.Log("roomBuild");
                };
            // Two handlers sit on the same event, so each hire adds 1 to both "doctorsown" and
            // "doctorshire".
            NonPlayerCharacter.NPCController.Hired += delegate(NonPlayerCharacter.NPC doctor) {
                    GameLogger.Log("DoctorsOwn");
                };
            NonPlayerCharacter.NPCController.Hired += delegate(NonPlayerCharacter.NPC doctor) {
                    GameLogger.Log("DoctorsHire");
                };
            NonPlayerCharacter.Doctor.Trained += delegate(Type processType) {
                    GameLogger.Log("DoctorsTrain");
                };
            NonPlayerCharacter.Doctor.Recovered += delegate(Type processType) {
                    GameLogger.Log("DoctorsCare");
                };
            // Only removals of NPCs flagged as doctors count as a firing.
            NonPlayerCharacter.NPC.Removed += delegate(NonPlayerCharacter.NPC doctor) {
                    if (!doctor.Data.IsDoctor) {
                        return;
                    }

                    GameLogger.Log("DoctorsFire");
                };
            Quests.QuestData.GoalCompleted += delegate(Quests.QuestData quest, Quests.QuestGoalData goal) {
                    GameLogger.Log("questGoalComplete", quest, goal);
                };
            Quests.QuestData.QuestCompleted += delegate(Quests.QuestData quest, Quests.QuestGoalData goal) {
                    GameLogger.Log("questComplete", quest, goal);
                };
            GameController.Instance.Player.LeveledUp += delegate(Player player) {
                    GameLogger.Log("levelUp");
                };
            GameController.Instance.Player.RecievedCurrency += delegate(Currencies currency, float amount) {
                    GameLogger.Log("currencyGet", currency, amount);
                };
            GameController.Instance.Player.SpentCurrency += delegate(Currencies currency, float amount) {
                    GameLogger.Log("currencyUse", currency, amount);
                };
            NonPlayerCharacter.Patient.Cured += delegate(NonPlayerCharacter.NPC npc) {
                    GameLogger.Log("diseaseTreated");
                };
            NonPlayerCharacter.Patient.Observed += delegate(NonPlayerCharacter.NPC npc) {
                    GameLogger.Log("diseaseObserved");
                };
            // Counts at most one login per process; the achievement check is attached afterwards,
            // so this first log does not reach it through this subscription.
            if (!loggedIn) {
                GameLogger.Log("login");
                loggedIn = true;
            }

            Logged += CheckAchievements;
        }

        /// <summary>
        /// Adds 1 to the counter, then notifies listeners.
        /// </summary>
        private static void Log(string key) {
            GameLogger.Book.Increment(key, 1f);
            if (GameLogger.Logged == null) {
                return;
            }

            GameLogger.Logged();
        }

        private static void Log(string key, Medicine.MedicineData medicine) {
            // Used medicine counts one per event, while any other medicine key counts the batch
            // size, e.g. a collected stack with Amount 3 adds 3.
            int amount = 1;
            if (medicine != null && !key.Equals("medicineUsed")) {
                amount = medicine.Amount;
            }

            GameLogger.Book.Increment(key, amount);
            
            // Also counts per medicine type under "key_<prototype id>", lower-cased when the entry
            // is created; a null medicine only adds 1 to the plain key.
            if (medicine != null) {
                GameLogger.Book.Increment(key + "_" + medicine.Prototype.Id, amount);
            }

            if (GameLogger.Logged == null) {
                return;
            }

            GameLogger.Logged();
        }

        private static void Log(string key, Quests.QuestData quest, Quests.QuestGoalData goal) {
            GameLogger.Book.Increment(key, 1f);
            // Every goal event counts its goal id; the quest id counter grows only when the quest
            // already reports itself completed at that moment.
            GameLogger.Book.Increment("questGoal_" + goal.Prototype.Id, 1f);
            if (quest.IsCompleted) { 
                GameLogger.Book.Increment("quest_" + quest.Prototype.Id, 1f);
            }

            if (GameLogger.Logged == null) {
                return;
            }

            GameLogger.Logged();
        }

        private static void Log(string key, Currencies currency, float amount) {
            // Counters are kept per currency, named from the key and the lower-cased enum name,
            // and grow by the amount rather than by 1.
            GameLogger.Book.Increment(key + "_" + currency.ToString().ToLower(), amount);
            if (GameLogger.Logged == null) {
                return;
            }

            GameLogger.Logged();
        }

        /// <summary>
        /// Serializes the entire book on every change and stores it under "Log", the same key Book
        /// reads on first access.
        /// </summary>
        private static void OnLogBookChanged(GameLogger.LogBook book) {
            SaveHandler.Module.Set<string>("Log", JsonUtility.ToJson(book));
        }

        /// <summary>
        /// Returns one achievement per condition: its first uncollected tier in the order
        /// Prototypes gives, e.g. tiers A, B, C with A collected yields B, and with all three
        /// collected yields C.
        /// </summary>
        public static IEnumerable<Prototype.Achievement> GetCurrentlyActiveAchievements() {
            List<Prototype.Achievement> list = new List<Prototype.Achievement>();
            using (IEnumerator<string> enumerator = 
                Prototype.Prototypes.Instance.GetAchievementConditions().GetEnumerator()) {

                while (enumerator.MoveNext()) {

                    string condition = enumerator.Current;
                    
                    IEnumerable<Prototype.Achievement> achievementsForCondition = 
                        Prototype.Prototypes.Instance.GetAchievementsForCondition(condition);

                    float num = GameLogger.Get(condition);
                    bool foundUncollected = false;

                    using (IEnumerator<Prototype.Achievement> achievementEnumerator = 
                        achievementsForCondition.GetEnumerator()) {

                        while (achievementEnumerator.MoveNext()) {
                            
                            Prototype.Achievement achievement = achievementEnumerator.Current;
                            if (GameLogger.CollectedAchievement(achievement)) {
                                continue;
                            }

                            foundUncollected = true;
                            list.Add(achievement);
                            break;
                        }
                    }

                    // Reached when every tier of the condition is collected; the last tier is then
                    // listed instead.
                    if (!foundUncollected) {
                        list.Add(achievementsForCondition.LastOrDefault<Prototype.Achievement>());
                    }
                }
            }

            return list;
        }

        public static float Get(string condition) {
            return GameLogger.Book.Get(condition);
        }

        public static bool CollectedAchievement(Prototype.Achievement achievement) {
            // Collected state is a separate save flag per achievement id, defaulting to false.
            return SaveHandler.Module.Get<bool>("collected_" + achievement.Id, false);
        }

        /// <summary>
        /// Does not check progress, so callers decide collectability through
        /// IsAchievementCollectable or CheckAchievements; the tier is marked collected before the
        /// reward is paid, and the reward value is truncated to int, e.g. 12.7 grants 12.
        /// </summary>
        public static void CollectAchievement(Prototype.Achievement achievement) {
            SaveHandler.Module.Set<bool>("collected_" + achievement.Id, true);
            GameController.Instance.Player.Add(achievement.Reward.Currency, (int) achievement.Reward.Value);
        }

        public static void CheckAchievements() {
            bool collectable = false;
            using (IEnumerator<Prototype.Achievement> enumerator =
                GameLogger.GetCurrentlyActiveAchievements().GetEnumerator()) {

                while (enumerator.MoveNext()) {
                    Prototype.Achievement achievement = enumerator.Current;
                    // A tier is ready when it is uncollected and its counter has reached the
                    // amount, e.g. Amount 10 with a counter of 10 qualifies; the loop continues,
                    // but the flag can only turn true.
                    if (!GameLogger.CollectedAchievement(achievement) && 
                        (double) achievement.Amount <= (double) GameLogger.Get(achievement.Condition)) {
                        collectable = true;
                    }
                }
            }

            // Raises the event at most once per check, however many tiers are ready.
            if (!collectable || AchievementCanBeCollected == null) {
                return;
            }

            AchievementCanBeCollected();
        }

        /// <summary>
        /// Applies the same test as CheckAchievements but only reports the result, raising no
        /// event.
        /// </summary>
        public static bool IsAchievementCollectable {
            get {
                bool collectable = false;
                using (IEnumerator<Prototype.Achievement> enumerator = 
                    GetCurrentlyActiveAchievements().GetEnumerator()) {
                    
                    while (enumerator.MoveNext()) {
                        Prototype.Achievement achievement = enumerator.Current;
                        if (!GameLogger.CollectedAchievement(achievement) && 
                            (double) achievement.Amount <= (double) GameLogger.Get(achievement.Condition)) {
                            collectable = true;
                        }
                    }
                }
                return collectable;
            }
        }

    }

}
