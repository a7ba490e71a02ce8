/*
 * Extension methods on Prototypes that query the loaded prototype collection (All) by type:
 * achievements, statistics, login rewards, rooms, diseases, medicines, levels, quests, upgrades
 * and room prefabs. Several lookups fill static caches on first use: achievements by lowercased
 * condition, the highest player and doctor levels, room entries grouped by id in unlock order, and
 * upgrades by type. These caches then serve every later call, whichever Prototypes instance is
 * passed. The disease pickers combine prototype data with live hospital state from
 * HospitalController and NPCController to weight which treatment room the next patient should
 * need.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using PelnoLor.Hospital;
using PelnoLor.Exception;

namespace PelnoLor.Prototype
{
	
	/// <summary>
	/// All state here is static, so the caches and the selected room are shared by every caller for
	/// the life of the process.
	/// </summary>
	public static class PrototypesExtension
	{
		// vars

		private const int minLevel = 1;

		/// <summary>
		/// Keys are lowercased conditions and each list is sorted by Tier; InitializeAchievements
		/// fills it.
		/// </summary>
		private static Dictionary<string, List<Achievement>> achievements = new Dictionary<string, List<Achievement>> ();

		/// <summary>
		/// -1 marks a value that has not been computed yet; the first GetLevel or IsMaximumLevel
		/// call stores the highest Level found.
		/// </summary>
		private static int maxLevel = -1;
		/// <summary>
		/// Same lazy rule as maxLevel, filled from DoctorLevel entries by GetDoctorLevel or
		/// IsMaximumDoctorLevel.
		/// </summary>
		private static int maxDoctorLevel = -1;
		/// <summary>
		/// Stays null until InitializeUpgrades runs, which then adds one entry for every
		/// Upgrade.Types value, even if that entry's list is empty.
		/// </summary>
		private static Dictionary<Upgrade.Types, IEnumerable<Upgrade>> upgrades;


		// achievements

		public static IEnumerable<string> GetAchievementConditions(this Prototypes instance) {			
			InitializeAchievements (instance);
			// The returned keys are lowercased, not in the casing used in the data.
			return achievements.Keys;
		}

		public static IEnumerable<Achievement> GetAchievementsForCondition(this Prototypes instance, string condition) {			
			InitializeAchievements (instance);
			// The lookup ignores case because the keys were lowercased. An unknown condition
			// throws here, while GetAchievement returns null for it.
			if (!achievements.ContainsKey (condition.ToLower ())) {
				throw new ArgumentException ("Unable to find achievment condition! " + condition);
			}
			return achievements [condition.ToLower ()];
		}

		public static Achievement GetAchievement(this Prototypes instance, string condition, float amount) {
			InitializeAchievements (instance);
			if (!achievements.ContainsKey (condition.ToLower ())) {
				return null;
			}
			// This takes the first achievement in tier order whose Amount is at least amount. With
			// amounts 10, 50 and 100 in tier order, 30 gives the 50 entry; 200 finds none and the
			// last (100) entry is returned.
			Achievement achievement = achievements [condition.ToLower ()].Where (a => amount <= a.Amount).FirstOrDefault ();
			if (achievement == null) {
				return achievements [condition.ToLower ()].LastOrDefault ();				
			}
			return achievement;
		}

		private static void InitializeAchievements(this Prototypes instance) {
			// A non-empty dictionary means it was already built. If there are no Achievement
			// prototypes it stays empty and is rescanned on every call.
			if (achievements.Count != 0) {
				return;
			}
			Dictionary<string, List<Achievement>> workingList = new Dictionary<string, List<Achievement>> ();
			List<Achievement> list;
			// Entries are grouped by lowercased condition, so conditions that differ only in case
			// share one list.
			foreach (Achievement a in instance.All.OfType<Achievement>()) {
				if (!workingList.TryGetValue (a.Condition.ToLower (), out list)) {
					list = new List<Achievement> ();
					workingList.Add (a.Condition.ToLower (), list);
				}
				list.Add (a);
			}
			foreach (KeyValuePair<string, List<Achievement>> kvp in workingList) {
				// Sorting by Tier lets GetAchievement's first-match search walk the tiers in
				// order.
				achievements.Add (kvp.Key, kvp.Value.OrderBy (a => a.Tier).ToList ());
			}
		}

		// statistics

		public static IEnumerable<Statistic> GetPlayerStatistics(this Prototypes instance) {
			// The result is lazy, so All is filtered again each time it is enumerated.
			return instance.All.OfType<Statistic> ().Where (s => s.Visibility == Statistic.Visibilities.Internal);
		}


		// daily login rewards

		public static DailyLoginReward GetDailyLoginRewardForDay(this Prototypes prototypes, int day) {
			// Returns null when no reward exists for that day, and the first match if there are
			// several.
			return	prototypes.All.OfType<DailyLoginReward> ().Where (d => d.Day == day).FirstOrDefault ();
		}

		// rooms, diseases

		public static Disease PickDiseaseDEPRECATED(this Prototypes prototypes, int unlockLevel, bool unknownDisease) {
			// Several Room entries can share an Id, one per unlock level, so the array can repeat
			// ids.
			Room[] rooms = prototypes.GetUnlockedRooms (unlockLevel).Where (r => r.Type.Equals ("treatment")).Distinct ().ToArray ();
			if (unknownDisease) {
				// When unknownDisease is set, only rooms the hospital has built (matched by
				// RoomId) are kept.
				string[] builtRooms = HospitalController.Instance.AllRooms.Select (room => room.Data.RoomId).Distinct ().ToArray ();
				rooms = rooms.Where (r => builtRooms.Contains (r.Id)).ToArray ();
			}								
			// check how many times disease is available to pick
			Dictionary<string, int> roomCount = new Dictionary<string, int> ();
			List<string> toExclude = new List<string> ();
			Disease[] currentDiseases = HospitalController.Instance.Active.Data.Lobby.Holder.Slots.OfType<NonPlayerCharacter.PatientData> ().Select(p => p.Disease).ToArray ();
			foreach (Disease disease in currentDiseases) {
				if (!roomCount.ContainsKey (disease.Room)) {
					roomCount [disease.Room] = 0;
				}
				// A room is excluded once two or more lobby patients already need it.
				int times = ++roomCount [disease.Room];
				if (times >= 2 && !toExclude.Contains (disease.Room)) {
					toExclude.Add (disease.Room);
				}
			}
			if (toExclude.Count != 0) {			
				Room[] filtered = rooms.Where (r => !toExclude.Contains (r.Id)).ToArray ();
				// The exclusion is dropped if it would leave no room at all.
				if (filtered.Length > 0) {
					rooms = filtered;
				}
			}
			float total = (float)rooms.Length, possible = 0;
			Dictionary<string, float> distribution = new Dictionary<string, float> ();
			foreach (string key in rooms.Select(r => r.Id)) {				
				if (!distribution.ContainsKey (key)) {					
					// Weight is the number of entries for this id unlocked at the level, divided
					// by rooms.Length. If rooms holds two entries for A and one for B, total is 3
					// and A gets 2/3, B gets 1/3. PickRandom renormalises, so the divisor does not
					// change the odds.
					possible = (float)prototypes.GetPossibleRoomCount (key, unlockLevel);										
					distribution.Add (key, possible / total);
				}
			}
			// An empty distribution yields null, which matches no disease and leads to the
			// fallback below.
			string selectedRoom = PickRandom<string> (ref distribution);
			Disease[] diseases = prototypes.GetUnlockedDiseases (unlockLevel).Where(d => d.Room.ToString ().Equals(selectedRoom)).ToArray ();
			if (diseases.Length == 0) {
				Debug.LogError ("No possible diseases found! Picking a random one...");
				// The fallback picks among all Disease prototypes at any unlock level, and gives
				// null if there are none.
				return prototypes.All.OfType<Disease> ().ElementAtOrDefault(UnityEngine.Random.Range(0, prototypes.All.Where(p=>p is Disease).Count()));
			}			
			return diseases[UnityEngine.Random.Range(0, diseases.Length)];
		}

		/// <summary>
		/// Weights room ids by repeating them in notAllowed. Each unlocked treatment room entry
		/// adds 1 for its id, plus 1 more if another copy is still buildable. Each patient-free
		/// treatment room in the hospital adds 1. Every id then gets weight+1 copies, minus one
		/// copy per patient queued in the lobby or a waiting room. The pick is random among the
		/// copies left.
		/// </summary>
		public static Disease PickDiseaseOutOfOrder(this Prototypes prototypes, int unlockLevel, bool unknownDisease) {			
			// find all possible and existing rooms, available db entries
			List<string> allTreatmentRoomIdsInDb = new List<string> ();
			Dictionary<string, int> roomInformation = new Dictionary<string, int> ();			
			// This loop runs once per entry, not per id. Take id X with two unlocked entries,
			// built once: the first entry sets 1 and then 2 because 2 > 1; the second entry raises
			// it to 3.
			foreach (Room r in prototypes.GetUnlockedRooms (unlockLevel).Where (r => r.Type.Equals("treatment") && r.Id != "investive_care_unit" && r.Id != "investigation")) {
				if (!roomInformation.ContainsKey (r.Id)) {
					roomInformation.Add (r.Id, 1);
				}
				// GetIsCurrentlyBuildable throws for an id missing from the room groups. The
				// groups hold every Room prototype, so ids taken from All are present.
				if (prototypes.GetIsCurrentlyBuildable(r.Id, HospitalController.Instance.Active.Data.Count(r.Id))) {
					if (roomInformation.ContainsKey (r.Id)) {
						roomInformation [r.Id] += 1;
					} else {
						roomInformation.Add (r.Id, 1);
					}
				}
			}
			foreach (HospitalRoom hospitalRoom in HospitalController.Instance.Active.Rooms.Where(r=>r.Data.IsTreatment && !r.Data.IsIntensiveCareUnit && !r.Data.IsSpecialTreatment)) {
				if (!allTreatmentRoomIdsInDb.Contains (hospitalRoom.Entry.Id)) {
					allTreatmentRoomIdsInDb.Add (hospitalRoom.Entry.Id);
				}
				// An empty treatment room raises its id's weight. An id that was not unlocked is
				// added with weight 1.
				if (hospitalRoom.Holder.Slots.OfType<NonPlayerCharacter.PatientData> ().FirstOrDefault () == null) {					
					if (roomInformation.ContainsKey (hospitalRoom.Entry.Id)) {
						roomInformation [hospitalRoom.Entry.Id] += 1;
					} else {
						roomInformation.Add (hospitalRoom.Entry.Id, 1);
					}
				}
			}										
			// prevent same disease near
			List<string> notAllowed = new List<string> ();			
			foreach (KeyValuePair<string, int> kvp in roomInformation) {								
				// The room of the last transferred disease gets no copies, so the next patient
				// only gets it through the fallback.
				if (NonPlayerCharacter.NPCController.Instance.LastTransferedDisease != null && kvp.Key == NonPlayerCharacter.NPCController.Instance.LastTransferedDisease.Room) {
					continue;
				}
				// Value+1 copies are added, so a weight of 3 gives 4 chances.
				for (int i = 0; i < kvp.Value+1; i++) {					
					notAllowed.Add (kvp.Key);
				}
			}
			// count diseases in npc or waiting queue
			Dictionary<string, int> treatmentInfo = new Dictionary<string, int> ();
			List<Disease> activeDiseases = HospitalController.Instance.Active.Data.Lobby.Holder.Slots.OfType<NonPlayerCharacter.PatientData> ().Select(p => p.Disease).ToList<Disease> ();
			foreach (HospitalRoom hospitalRoom in HospitalController.Instance.Active.Rooms.Where(r=>r.Data.IsWaiting)) {				
				activeDiseases.AddRange (hospitalRoom.Holder.Slots.OfType<NonPlayerCharacter.PatientData> ().Select(p => p.Disease).ToList ());
			}
			foreach (Disease disease in activeDiseases) {
				if (treatmentInfo.ContainsKey (disease.Room)) {
					treatmentInfo [disease.Room] += 1;
				} else {
					treatmentInfo.Add (disease.Room, 1);
				}
				if (notAllowed.Contains (disease.Room)) {
					// Remove takes out a single copy, so each queued patient lowers that room's
					// chance by one.
					notAllowed.Remove (disease.Room);
				}
			}
			string selectedRoom;
			if (notAllowed.Count == 0) {							
				// When every copy has been removed, any treatment room id present in the hospital
				// can be chosen.
				selectedRoom = allTreatmentRoomIdsInDb.Random ();			
			} else {
				selectedRoom = (notAllowed).Random ();								
			}						
			// The selected id is compared with each unlocked disease's Room as a string.
			Disease[] diseases = prototypes.GetUnlockedDiseases (unlockLevel).Where(d => d.Room.ToString ().Equals(selectedRoom)).ToArray ();
			return diseases.Random ();
		}

		/// <summary>
		/// Picks the next patient's disease from built, unlocked treatment rooms in the active
		/// hospital, leaving out intensive care and special treatment. Rooms without a patient go
		/// to the open list and occupied ones to the closed list, once per room, so two built rooms
		/// with one id count twice. Rooms already needed twice or more by patients in the lobby,
		/// waiting or observation are removed, and so is the room of the last transferred disease.
		/// Open ids are repeated FreeRoom times and closed ids ClosedRoom times. With FreeRoom 3,
		/// ClosedRoom 1, open A and closed B, the list is A, A, A, B, so A is picked 75% of the
		/// time.
		/// </summary>
		public static Disease PickDisease(this Prototypes prototypes, int unlockLevel) {
			// find all possible and existing rooms, available db entries
			List<string> allTreatmentRoomIdsInDb = new List<string> ();
			List<string> currentlyOpenDbTreatmentRoomIds = new List<string> ();
			List<string> currentlyClosedDbTreatmentRoomIds = new List<string> ();
			foreach (HospitalRoom hospitalRoom in HospitalController.Instance.Active.Rooms.Where(r=>r.Data.IsTreatment && !r.Data.IsIntensiveCareUnit && !r.Data.IsSpecialTreatment)) {
				if (!allTreatmentRoomIdsInDb.Contains (hospitalRoom.Entry.Id)) {
					// This fallback list uses Entry.Id and ignores build and unlock state, while
					// the open and closed lists use Data.RoomId.
					allTreatmentRoomIdsInDb.Add (hospitalRoom.Entry.Id);
				}
				if (hospitalRoom.Data.Builded && hospitalRoom.Data.Unlocked) {
					if (hospitalRoom.Holder.Slots.OfType<NonPlayerCharacter.PatientData> ().FirstOrDefault () == null) {					
						currentlyOpenDbTreatmentRoomIds.Add (hospitalRoom.Data.RoomId);
					} else {					
						currentlyClosedDbTreatmentRoomIds.Add (hospitalRoom.Data.RoomId);
					}
				}
			}			
			// check if 2 or more diseases are in npc, waiting or observation queue
			List<Disease> activeDiseases = new List<Disease> (HospitalController.Instance.Active.Data.Lobby.Holder.Slots.OfType<NonPlayerCharacter.PatientData> ().Select (p => p.Disease));
			foreach (HospitalRoom hospitalRoom in HospitalController.Instance.Active.Rooms.Where(r=>r.Data.IsWaiting || r.Data.IsObservation)) {				
				activeDiseases.AddRange (hospitalRoom.Holder.Slots.OfType<NonPlayerCharacter.PatientData> ().Select(p => p.Disease).ToList ());
			}						
			List<string> notAllowed = new List<string> ();
			int diseaseOccurance = 0;
			foreach (Disease disease in activeDiseases) {
				// A room that is already excluded is skipped, so it is not counted or removed
				// again.
				if (notAllowed.Contains (disease.Room)) {
					continue;
				}
				// One queued patient whose disease shares the last transferred disease's room is
				// enough to exclude that room.
				if (NonPlayerCharacter.NPCController.Instance.LastTransferedDisease != null && disease.Room == NonPlayerCharacter.NPCController.Instance.LastTransferedDisease.Room) {
					notAllowed.Add (disease.Room);				
					if(currentlyOpenDbTreatmentRoomIds.Contains(disease.Room)) {
						currentlyOpenDbTreatmentRoomIds.RemoveAll (r => r == disease.Room);					
					}
					if (currentlyClosedDbTreatmentRoomIds.Contains (disease.Room)) {
						currentlyClosedDbTreatmentRoomIds.RemoveAll (r => r == disease.Room);
					}
					continue;
				}
				// Counts every queued patient needing this room, including the current one.
				diseaseOccurance = activeDiseases.Count (entry => entry.Room.Equals (disease.Room));				
				if (diseaseOccurance >= 2) {
					notAllowed.Add (disease.Room);								
					if(currentlyOpenDbTreatmentRoomIds.Contains(disease.Room)) {
						currentlyOpenDbTreatmentRoomIds.RemoveAll (r => r == disease.Room);					
					}
					if (currentlyClosedDbTreatmentRoomIds.Contains (disease.Room)) {
						currentlyClosedDbTreatmentRoomIds.RemoveAll (r => r == disease.Room);
					}
				}
			}					
			List<string> possibleRoomIdsForNextNpc = new List<string> ();
			foreach (string s in currentlyOpenDbTreatmentRoomIds) {				
				// The constant is cast to int, which truncates; zero or a negative value gives the
				// id no entries.
				for (int i = 0; i < (int)Constants.Instance.Get ("FreeRoom"); i++) {
					possibleRoomIdsForNextNpc.Add (s);
				}
			}
			foreach (string s in currentlyClosedDbTreatmentRoomIds) {
				for (int i = 0; i < (int)Constants.Instance.Get ("ClosedRoom"); i++) {
					possibleRoomIdsForNextNpc.Add (s);
				}
			}
			string selectedRoom;			
			if (possibleRoomIdsForNextNpc.Count == 0) {						
				// This is reached when every room was excluded or none is built and unlocked.
				// Excluded rooms can come back here.
				selectedRoom = allTreatmentRoomIdsInDb.Random ();
			} else {
				selectedRoom = possibleRoomIdsForNextNpc.Random ();
			}
			Disease[] diseases = prototypes.GetUnlockedDiseases (unlockLevel).Where(d => d.Room.ToString ().Equals(selectedRoom)).ToArray ();
			return diseases.Random ();		
		}

		public static bool HasUnlockedUnknownDisease(this Prototypes instance, int level) {
			// At least one Room with id "investigation" must exist, or Min throws on the empty
			// sequence. The earliest unlock level among its entries decides.
			return instance.All.OfType<Room> ().Where (r => r.Id.ToLower ().Equals ("investigation")).Select (r => r.UnlockLevel).Min () <= level;
		}

		public static Room[] GetUnlockedRooms(this Prototypes prototypes, int unlockLevel) {
			// All entries per id are returned, so an id with entries at levels 2 and 5 appears
			// twice at level 5.
			return prototypes.All.OfType<Room> ().Where (r => r.UnlockLevel <= unlockLevel).ToArray ();
		}

		public static int GetPossibleRoomCount(this Prototypes prototypes, string id, int unlockLevel) {  
			// Counts the entries of this id unlocked at the level, which is how many copies can
			// exist there.
			return prototypes.All.OfType<Room> ().Count (r => r.Id.ToString () == id && !(r.UnlockLevel > unlockLevel));
		}

		public static IEnumerable<Disease> GetUnlockedDiseases(this Prototypes prototypes, int unlockLevel) {
			return prototypes.All.OfType<Disease> ().Where (disease => disease.UnlockLevel <= unlockLevel);
		}

		/// <summary>
		/// Normalises the weights in the caller's dictionary, which keeps the normalised values
		/// afterwards, then subtracts each weight from a roll in [0, 1] until it reaches zero or
		/// below. Weights A 2 and B 1 become 0.667 and 0.333. A roll of 0.8 leaves 0.133 after A
		/// and -0.2 after B, so B is returned. The order follows the dictionary's enumeration. Null
		/// is returned for an empty input.
		/// </summary>
		private static T PickRandom<T>(ref Dictionary<T, float> distribution){
			if (distribution.Count == 0) {
				return default(T);
			}
			// A copy is taken before Clear so the values can be rewritten; changing a dictionary
			// while enumerating it throws.
			Dictionary<T, float> dList = new Dictionary<T, float> ();
			foreach (KeyValuePair<T, float> kvp in distribution) {
				dList.Add (kvp.Key, kvp.Value);
			}
			distribution.Clear ();
			float total = dList.Values.Sum ();
			foreach (T t in dList.Keys) {
				distribution [t] = dList [t] / total;
			}			
			float roll = UnityEngine.Random.Range (0f, 1f);
			foreach (var item in distribution.Keys) {			
				roll -= distribution [item];                 
				if (roll <= 0) {
					return item;
				}
			}	
			// Reached when float rounding leaves the roll above zero, or when all weights were
			// zero and 0/0 gave NaN, which fails every comparison. The key is then chosen
			// uniformly, since the int Range excludes its upper bound.
			return distribution.Keys.ElementAtOrDefault (UnityEngine.Random.Range(0, distribution.Count));
		}

		public static Disease[] GetDiseases(this Prototypes prototype, string roomId) {
			return prototype.All.OfType<Disease> ().Where (d => d.Room.Equals (roomId)).ToArray ();
		}

		public static DiseaseQuality PickDiseaseQuality(this Prototypes prototype, int value = -1) {			
			if (value != -1) {
				// With an explicit value, only an exact QualityValue match is returned, or null.
				return prototype.All.OfType<DiseaseQuality> ().Where (q => q.QualityValue == value).FirstOrDefault ();
			}
			float roll = UnityEngine.Random.Range (0f, 1f);
			DiseaseQuality selected = null;
			// Sorted by descending probability, so the cumulative walk tests the likeliest quality
			// first. With 0.7, 0.2 and 0.1, a roll of 0.85 leaves 0.15 and then -0.05, which
			// selects the second.
			List<DiseaseQuality> diseaseQualities = prototype.All.OfType<DiseaseQuality> ().OrderByDescending (d => d.BaseObservationProbability).ToList ();
			for (int i = 0; i < diseaseQualities.Count; i++) {
				roll -= diseaseQualities [i].BaseObservationProbability;
				// Entries with zero probability are never returned.
				if (roll <= 0 && diseaseQualities[i].BaseObservationProbability > 0) {
					selected = diseaseQualities [i];
					break;
				}
			}			
			if (selected == null) {
				// Thrown when the probabilities add up to less than the roll.
				throw new System.Exception ("Disease Quality not found!");
			}
			return selected;
		}

		public static Medicine[] GetMedicinesByProductionRoom(this Prototypes prototype, string roomId) {
			return prototype.All.OfType<Medicine>().Where(m=>m.ProductionRoom.Equals(roomId)).ToArray();
		}

		public static Medicine[] GetMedicinesByTreatmentRoom(this Prototypes prototype, string roomId) {
			return prototype.All.OfType<Medicine> ().Where (m => m.Room.Equals (roomId)).ToArray ();
		}

		public static MedicineQuality[] GetProducibleMedicineQualities(this Prototypes prototypes) {
			return prototypes.All.OfType<MedicineQuality> ().Where (mq => mq.Producible).ToArray ();
		}
			
		public static Medicine GetMedicineCuringDisease(this Prototypes prototypes, string diseaseId){
			// An unknown disease id throws. Otherwise the result is the first medicine whose
			// treatment Room equals the disease's room, or null.
			Disease disease = prototypes.Get<Disease> (diseaseId);
			if (disease == null) {
				throw new PrototypesException ("Unable to find disease with id = " + diseaseId);
			}
			return prototypes.All.OfType<Medicine> ().Where (m => m.Room.Equals (disease.Room)).FirstOrDefault ();
		}

		// durations

		public static void CheckDiseaseDurations(this Prototypes prototypes) {
			List<Disease> toCalculateInt = new List<Disease> (prototypes.All.OfType<Disease> ().Where (d => d.TreatmentTime <= 0));
		}
	
		// leavel	

		public static LevelDefinition GetCurrentLevel(this Prototypes prototypes) {
			// The player's level is cast to int, which truncates it.
			return prototypes.GetLevel ((int)GameController.Instance.Player.Level);
		}

		public static LevelDefinition GetLevel(this Prototypes prototypes, int level) {
			if (maxLevel == -1) {
				// Max throws if there is no LevelDefinition. With a maximum of 30, level 0 clamps
				// to 1 and 45 clamps to 30.
				maxLevel = prototypes.All.OfType<LevelDefinition> ().Select (l => l.Level).Max ();
			}
			level = Mathf.Clamp (level, minLevel, maxLevel);
			return prototypes.All.OfType<LevelDefinition> ().Where (l => l.Level == level).FirstOrDefault ();
		}

		public static bool IsMaximumLevel(this Prototypes prototypes, int level) {
			if (maxLevel == -1) {
				maxLevel = prototypes.All.OfType<LevelDefinition> ().Select (l => l.Level).Max ();
			}
			// Any level at or above the cached maximum counts as the maximum.
			return maxLevel <= level;
		}

		public static DoctorLevel GetDoctorLevel(this Prototypes prototypes, int level) {
			if (maxDoctorLevel == -1) {
				maxDoctorLevel = prototypes.All.OfType<DoctorLevel> ().Select (l => l.Level).Max ();
			}
			// Same clamp as GetLevel, bounded by the highest DoctorLevel.
			level = Mathf.Clamp (level, minLevel, maxDoctorLevel);
			return prototypes.All.OfType<DoctorLevel> ().Where (l => l.Level == level).FirstOrDefault ();
		}

		public static bool IsMaximumDoctorLevel(this Prototypes prototypes, int level) {
			if (maxDoctorLevel == -1) {
				maxDoctorLevel = prototypes.All.OfType<DoctorLevel> ().Select (l => l.Level).Max ();
			}
			return level >= maxDoctorLevel;
		}

		public static void CheckUnlockLevels(this Prototypes prototypes) {
			Dictionary<string, Room> map = new Dictionary<string, Room> ();
			IEnumerable<Room> rooms = prototypes.All.OfType<Room> ().Where (r => r.IsTreatment);
			foreach (Room room in rooms) {
				if (map.ContainsKey (room.Id)) {
					continue;
				}
				// For each id this keeps the entry with the lowest UnlockLevel, the level at which
				// the room first becomes available.
				map.Add (room.Id, rooms.Where (r => r.Id.Equals (room.Id)).OrderBy (r => r.UnlockLevel).FirstOrDefault ());				
			}
			System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder ();			
			Disease[] diseases;
			foreach (Room r in map.Values.OrderBy (r => r.UnlockLevel)) {
				diseases = prototypes.GetDiseases (r.Id);
				if (diseases.Length != 0) {
					// Each room id with diseases gets a block listing them by unlock level; rooms
					// without diseases get a single line.
					stringBuilder.AppendLine ("Room['" + r.Id + "'].FirstUnlockLevel = " + r.UnlockLevel + " and unlocks {\n" + "-" + string.Join ("\n-", diseases.OrderBy (d => d.UnlockLevel).Select (d => "Disease['" + d.Id + "'].UnlockLevel = " + d.UnlockLevel).ToArray ()) + "\n}");
				} else {					
					stringBuilder.AppendLine ("Room['" + r.Id + "'].FirstUnlockLevel = " + r.UnlockLevel);
				}
				stringBuilder.AppendLine (string.Empty);
			}
		}

		public static IEnumerable<BasePrototype> GetUnlockedPrototypes(this Prototypes prototypes, int level) {
			List<BasePrototype> toReturn = new List<BasePrototype> ();
			// Only prototypes whose UnlockLevel equals the level exactly are returned, not
			// everything unlocked up to it.
			toReturn.AddRange (prototypes.All.OfType<IUnlockLevel> ().Where (d => d.UnlockLevel == level).OfType<BasePrototype> ());
			Medicine medicine;
			List<Medicine> medicines = new List<Medicine> ();
			Room productionRoom;
			IEnumerable<Room> rooms = prototypes.All.OfType<Room> ();
			foreach (Disease disease in toReturn.OfType<Disease>()) {
				// Each disease unlocked here needs a curing medicine whose production room exists,
				// since both are dereferenced below.
				medicine = prototypes.GetMedicineCuringDisease (disease.Id);
				productionRoom = rooms.Where (r => r.Id.Equals (medicine.ProductionRoom)).OrderBy (r => r.UnlockLevel).FirstOrDefault ();
				// The medicine is added when its production room's earliest entry unlocks at this
				// level or later. At level 5, a production room first at 5 is included and one
				// first at 3 is not.
				if (productionRoom.UnlockLevel >= level) {
					medicines.Add (medicine);
				}
			}
			toReturn.AddRange (medicines.ToArray ());
			// Distinct keeps a medicine from appearing twice if it also has this unlock level.
			return toReturn.Distinct ();
		}

		public static bool IsTutorialTrigger(this Prototypes prototypes, Tutorial.Tutorials tutorial, int level) {
			Room[] unlockedRooms = prototypes.GetUnlockedRooms (level);
			switch (tutorial)
			{
				// BuildRooms fires once at least two general_medical_practice entries are
				// unlocked, meaning a second copy is available.
				case Tutorial.Tutorials.BuildRooms: return unlockedRooms.Count(r => r.Id.Equals("general_medical_practice")) >= 2;
				case Tutorial.Tutorials.BreakRoom: return unlockedRooms.Count(r=>r.Id.Equals("break")) >= 1;
				case Tutorial.Tutorials.Pharmacy: return unlockedRooms.Count(r=>r.Id.Equals("pharmacy_04")) >= 1;
			};
			return false;
		}

		public static float GetProcessDuration(this Prototypes instance, ProcessTypes type) {
			// The constant key is "Duration" followed by the enum name, for example
			// "DurationRecovery".
			string id = "Duration" + type;
			switch (type) {
				case ProcessTypes.Recovery:
				case ProcessTypes.Investigation:
				case ProcessTypes.Observation: return Constants.Instance.Get (id);
			};
			// Only Recovery, Investigation and Observation are supported; any other type throws.
			throw new ArgumentException ("Unsupported type! " + type);
		}

		// quests

		public static Quest FindQuestForSlot(this Prototypes instance, int unlockLevel, int slot) {
			// Picks the quest with the highest UnlockLevel not above unlockLevel for the slot.
			// OrderBy is stable, so on ties the one appearing last in All wins.
			Quest quest = instance.All.OfType<Quest> ().Where (q => q.Slot == slot && !(q.UnlockLevel > unlockLevel)).OrderBy (q => q.UnlockLevel).LastOrDefault ();
			if (quest == null) {
				throw new ArgumentException ("Unable to find quest for Slot = " + slot + " and UnlockLevel = " + unlockLevel);
			}
			return quest;
		}

		// rooms, buildable

		private static readonly Dictionary<string, List<Room>> grouped = new Dictionary<string, List<Room>>();

		/// <summary>
		/// Fills grouped, mapping each room id to its entries in ascending UnlockLevel order; index
		/// n is the entry for building copy n+1. reset forces a rebuild; otherwise the groups are
		/// built once.
		/// </summary>
		internal static void InitializeGroups(this Prototypes prototypes, bool reset = false) {
			if (reset) {
				grouped.Clear ();
			}
			if (grouped.Count != 0) {
				return;
			}
			List<Room> list;
			foreach (Room room in prototypes.All.OfType<Room> ().OrderBy (room => room.UnlockLevel)) {
				if (!grouped.TryGetValue (room.Id, out list)) {
					list = new List<Room> ();
					grouped.Add (room.Id, list);
				}
				// The Contains check stops the same Room reference from being added twice.
				if (!list.Contains (room)) {
					list.Add (room);
				}
			}
		}

		public static string[] GetRoomGroupIdentifiers(this Prototypes prototypes, string roomType="") {
			InitializeGroups (prototypes);
			if (string.IsNullOrEmpty(roomType)) {
				return grouped.Keys.ToArray ();
			}
			// A non-empty roomType returns the distinct ids of entries with that Type; the check
			// is case-sensitive.
			return grouped.SelectMany (kvp => kvp.Value).Where( r => r.Type.Equals(roomType)).Select(r => r.Id).Distinct().ToArray();			
		}

		public static string[] GetRoomGroupIdentifiersForUnlockLevel(this Prototypes prototypes, int unlockLevel, string roomType="") {
			InitializeGroups (prototypes);
			if (string.IsNullOrEmpty(roomType)) {
				// An empty roomType returns every id and ignores unlockLevel.
				return grouped.Keys.ToArray ();
			}
			return grouped.SelectMany (kvp => kvp.Value).Where( r => r.Type.Equals(roomType) && !(r.UnlockLevel > unlockLevel)).Select(r => r.Id).Distinct().ToArray();			

		}

		public static Room GetCurrentlyBuildableRoom(this Prototypes prototypes, string identifier, int builtTimes = 0) {
			InitializeGroups (prototypes);
			List<Room> list;			
			if (!grouped.TryGetValue (identifier, out list)) {
				throw new PrototypesException ("Unable to find group for room identifier! " + identifier);
			}
			// With 3 entries, builtTimes 0 gives the first and 2 gives the third, while 5 gives
			// the last entry. A negative builtTimes passes the check and ElementAtOrDefault
			// returns null.
			return list.Count > builtTimes ? list.ElementAtOrDefault (builtTimes) : list.LastOrDefault ();
		}

		public static bool GetIsCurrentlyBuildable(this Prototypes prototypes, string identifier, int builtTimes) {
			InitializeGroups (prototypes);
			List<Room> list;	
			if (!grouped.TryGetValue (identifier, out list)) {
				throw new PrototypesException ("Unable to find group for room identifier! " + identifier);
			}
			// A room is buildable while fewer copies are built than entries exist, whatever their
			// unlock levels.
			if (list.Count > builtTimes) {				
				return true;
			}
			return false;
		}

		public static bool GetIsCurrentlyBuildableForLevel(this Prototypes prototypes, string identifier, int builtTimes) {
			InitializeGroups (prototypes);
			List<Room> list;
			if (!grouped.TryGetValue (identifier, out list)) {
				throw new PrototypesException ("Unable to find group for room identifier! " + identifier);
			}
			// With entries at levels 1, 4 and 8 and the player at level 5, two are unlocked. Built
			// once returns true, built twice returns false because the third copy is still locked,
			// and built three times returns true.
			int numberOfRoomsForThisLevel = list.Count (e => e.UnlockLevel <= (int)GameController.Instance.Player.Level);
			if (builtTimes < numberOfRoomsForThisLevel) {
				return true;
			}
			if (list.Count > builtTimes) {				
				return false;
			}
			return true;
		}

		/// <summary>
		/// Returns true as soon as any room has a next copy the player can afford. This reads
		/// grouped without calling InitializeGroups, so before the groups exist every room is
		/// skipped and false is returned.
		/// </summary>
		public static bool GetCurrentlyBuildable(this Prototypes prototypes) {			
			bool currentlyBuildable = false;
			foreach (Room entry in prototypes.All.OfType<Room>()) {				
				List<Room> list;	
				if (!grouped.TryGetValue (entry.Id, out list)) {	
					continue;
				}
				int builtTimes = HospitalController.Instance.Active.Data.Count (entry.Id);
				// Fully built ids are skipped; a count above the group size still goes on and
				// prices the last entry.
				if (list.Count == builtTimes) {					
					continue;
				}							
				// The lookup uses Prototypes.Instance, not the instance passed in.
				Room room = GetCurrentlyBuildableRoom (Prototypes.Instance, entry.Id, builtTimes);
				if(GameController.Instance.Player.Get(room.Price.Currency) >= (int)room.Price.Value) {
					currentlyBuildable = true;
				}
				if (currentlyBuildable) {
					break;
				}
			}				
			return currentlyBuildable;			
		}

		public static bool ReachedMaximumRoomCount(this Prototypes prototypes, string identifier, int count) {
			InitializeGroups (prototypes);			
			List<Room> list;	
			if (!grouped.TryGetValue (identifier, out list)) {
				throw new PrototypesException ("Unable to find group for room identifier! " + identifier);
			}
			// The maximum is reached once count is at least the number of entries for the id.
			return list.Count <= count;
		}

		// selected room

		public static Room SelectedRoom { get; private set; }

		public static Room GetSelectedRoom(this Prototypes prototypes) {
			return SelectedRoom;
		}

		public static void SelectRoom(this Prototypes prototypes, Room r) {
			// The selection is a single static value shared by all callers; the prototypes
			// argument is not used.
			SelectedRoom = r;
		}

		public static Room[] GetAllByType(this Prototypes prototypes, string type) {
			List<Room> list = new List<Room> ();
			foreach (Room r in prototypes.All.OfType<Room>()) {
				// The comparison is exact and case-sensitive.
				if (r.Type == type) {
					list.Add (r);
				}
			}
			return list.ToArray ();
		}

		public static string GetRoomType(this Prototypes prototypes, int index) {
			// Only indexes past the end throw RoomEntryException; a negative index fails on the
			// array access instead.
			if (index < Room.Types.Length) {
				return Room.Types[index];
			}
			throw new RoomEntryException ("Unable to find Room type for index:'"+index+"'!");
		}

		// rooms, prefabs

		public static GameObject GetLeftRoom(this Prototypes prototypes, string id) {
			// The literal string "null" is treated like a missing id. For id "x" the path is
			// Prefabs/Rooms/Left/room_x_left.
			if (!string.IsNullOrEmpty (id) && id != "null") {
				string path = "Prefabs/Rooms/Left/room_" + id + "_left";
				GameObject prefab = PrefabResources.Instance.Get (path);
				if (prefab == null) {
					throw new RoomPrefabException ("unable to find prefab: " + path);
				}
				return prefab;
			}
			throw new RoomPrefabException ("Prefab for room with id = " + id + " is not defined!");
		}

		public static GameObject GetRightRoom(this Prototypes prototypes, string id) {
			if (!string.IsNullOrEmpty (id) && id != "null") {
				// Same rules as GetLeftRoom, using the Right folder and the "_right" suffix.
				string path = "Prefabs/Rooms/Right/room_" + id + "_right";
				GameObject prefab = PrefabResources.Instance.Get (path);
				if (prefab == null) {
					throw new RoomPrefabException ("unable to find prefab: " + path);
				}
				return prefab;
			}
			throw new RoomPrefabException ("Prefab for room with id = " + id + " is not defined!");
		}

		// exisit

		public static bool Contains(this Prototypes prototypes, string id) {
			// object.Equals lets a null Id on either side compare without throwing.
			return prototypes.All.Any (e => object.Equals (e.Id, id));
		}

		// Upgrade	

		private static void InitializeUpgrades(Prototypes prototypes) {
			// Runs once. Because every enum value gets a list, indexing by a defined type never
			// misses.
			if (upgrades == null) {
				upgrades = new Dictionary<Upgrade.Types, IEnumerable<Upgrade>> ();
				foreach (Upgrade.Types t in Enum.GetValues(typeof(Upgrade.Types))) {
					upgrades [t] = new List<Upgrade> (prototypes.All.OfType<Upgrade> ().Where (u => u.Type == t));
				}
			}
		}

		public static Upgrade GetInventoryUpgradeForLevel(this Prototypes prototypes, int level) {
			InitializeUpgrades (prototypes);
			// Returns the first inventory upgrade with exactly this UpgradeLevel, or null.
			return upgrades [Upgrade.Types.Inventory].Where (u => u.UpgradeLevel == level).FirstOrDefault ();
		}

		public static Upgrade GetSlotCapacityUpgrade(this Prototypes prototypes, string target, int level) {
			InitializeUpgrades (prototypes);
			// Both sides are lowercased, so the target match ignores case.
			target = target.ToLower ();
			return upgrades [Upgrade.Types.Slot].Where (u => u.Target.ToLower ().Equals (target) && u.UpgradeLevel == level).FirstOrDefault ();
		}			

	}

}
