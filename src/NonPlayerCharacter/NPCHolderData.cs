/*
 * Keeps the NPCs placed in one hospital room together with the animation paths they may stand on,
 * grouped by NPC type name. SetPaths groups the given paths and rebuilds the SlotList to match
 * their total count, keeping any NPCs already seated. Add and Remove move NPCs in and out, while
 * CanRecieve and HasFreeSpot compare how many of each type are seated against that type's path
 * count. GetPath then picks which path a seated NPC uses. Changes from the slot list, from each
 * NPC and from Add or Remove all feed the single HasChanged event; Parent is not serialized and
 * must be set before the Contains properties or GetPath are read.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PelnoLor.Animation;
using PelnoLor.Hospital;
using PelnoLor.Hospital.Data;
using PelnoLor.Hospital.Slots;
using PelnoLor.Processes;
using UnityEngine;

namespace NonPlayerCharacter {
    [Serializable]
    public class NPCHolderData : INonPlayerCharacterHolder, ISerializationCallbackReceiver {

        #region Private Fields
        /// <summary>
        /// Shared by every holder instance; the Identifier setter records each value it assigns
        /// here so later holders avoid it.
        /// </summary>
        private static List<int> usedIdentifiers;

        [SerializeField]
        private int identifier = -1;
        [SerializeField]
        private SlotList slots;
        /// <summary>
        /// Number of paths passed to the last SetPaths call, which is also the size the slot list
        /// is created with.
        /// </summary>
        [SerializeField]
        private int minSize;

        [NonSerialized]
        [HideInInspector]
        public HospitalDataRoom Parent;

        /// <summary>
        /// Not serialized, so after loading it starts empty and HasFreeSpot returns false until
        /// SetPaths runs again.
        /// </summary>
        [NonSerialized]
        private Dictionary<string, List<AnimationPath>> _paths;
        #endregion /Private Fields


        #region Public Properties
        /// <summary>
        /// On a collision the setter takes a value from FindUniqueIdentifier instead of the
        /// requested one, then records whichever value was kept.
        /// </summary>
        public int Identifier { get { return identifier; } private set { if (usedIdentifiers == null) { usedIdentifiers = new List<int>(); } identifier = usedIdentifiers.Contains(value) ? FindUniqueIdentifier(value) : value; usedIdentifiers.Add(identifier); } }
        public Dictionary<string, List<AnimationPath>> Paths { get { if (_paths == null) { _paths = new Dictionary<string, List<AnimationPath>>(); } return _paths; } }
        public ISlotList Slots { get { return slots; } }
        public int MinSize { get { return minSize; } }
        /// <summary>
        /// Room kind decides before occupants do: lobby and waiting rooms always give false,
        /// observation and break rooms always give true; otherwise the first doctor's IsRecovered
        /// decides, and no doctor gives false.
        /// </summary>
        public bool ContainsRecoveredDoctor {
            get {
                if (Parent.IsLobby || Parent.IsWaiting) {
                    return false;
                } else if (Parent.IsObservation || Parent.IsBreak) {
                    return true;
                } else if (slots.OfType<DoctorData>().FirstOrDefault() == null) {
                    return false;
                } else {
                    return Slots.OfType<DoctorData>().FirstOrDefault().IsRecovered;
                }
            }
        }
        /// <summary>
        /// Same room rules as ContainsRecoveredDoctor, but decided by the first patient's IsCured.
        /// </summary>
        public bool ContainsCuredPatient {
            get {
                if (Parent.IsLobby || Parent.IsWaiting) {
                    return false;
                } else if (Parent.IsObservation || Parent.IsBreak) {
                    return true;
                } else if (slots.OfType<PatientData>().FirstOrDefault() == null) {
                    return false;
                } else {
                    return Slots.OfType<PatientData>().FirstOrDefault().IsCured;
                }
            }
        }
        /// <summary>
        /// Same room rules again; in other rooms any seated patient is enough.
        /// </summary>
        public bool ContainsPatient {
            get {
                if (Parent.IsLobby || Parent.IsWaiting) {
                    return false;
                } else if (Parent.IsObservation || Parent.IsBreak) {
                    return true;
                } else if (slots.OfType<PatientData>().FirstOrDefault() == null) {
                    return false;
                } else {
                    return true;
                }
            }
        }
        public IEnumerable<NPCData> AllNPCs { get { return slots.OfType<NPCData>(); } }
        #endregion /Public Properties

        #region Constructor
        /// <summary>
        /// The identifier is drawn from GameUtility.Random and passed through the Identifier
        /// setter, so it cannot repeat one already held by another holder.
        /// </summary>
        public NPCHolderData(int identifier, bool extendable, params AnimationPath[] paths) {
            Identifier = GameUtility.Random(0, 16777216);
            this.SetPaths(extendable, paths);
        }
        #endregion
        #region Events
        public event NPCHolderEvent HasChanged;
        #endregion /Events

        #region Event Handlers
        /// <summary>
        /// Both overloads below adapt NPC and slot events to this single parameterless
        /// notification.
        /// </summary>
        private void FireChanged() {
            if (HasChanged != null) {
                HasChanged();
            }
        }
        private void OnNpcChanged(NPCData data) {
            FireChanged();
        }
        private void FireChanged(NPCData data, int index) {
            FireChanged();
        }
        #endregion /Event Handlers

        #region Private Static Methods
        /// <summary>
        /// Keeps shifting the value by an offset from GameUtility.Random(-4096, 4096) until it is
        /// absent from usedIdentifiers; a value nobody holds is returned unchanged.
        /// </summary>
        private static int FindUniqueIdentifier(int identifier = -1) {
            if (usedIdentifiers == null) {
                usedIdentifiers = new List<int>();
            }
            while (usedIdentifiers.Contains(identifier)) {
                identifier = (identifier + GameUtility.Random(-4096, 4096)).GetHashCode();
            }
            return identifier;
        }
        #endregion /Private Static Methods

        #region Public Methods
        public void OnBeforeSerialize() { }
        /// <summary>
        /// Event subscriptions are not stored with the data, so each loaded NPC is subscribed again
        /// here to keep HasChanged firing for its changes.
        /// </summary>
        public void OnAfterDeserialize() {
            foreach (NPCData npc in Slots) {
                npc.HasChanged += this.OnNpcChanged;
            }
        }
        /// <summary>
        /// Null and already-present NPCs are ignored. The newcomer is attached and subscribed
        /// before HasChanged fires, then every other occupant is told it entered.
        /// </summary>
        public void Add(NPCData npc) {
            if (!this.Contains(npc) && npc != null) {
                Slots.Add(npc);
                npc.AttachTo(this);
                npc.HasChanged += this.OnNpcChanged;
                FireChanged();
                foreach (NPCData other in Slots) {
                    if (other != npc) {
                        other.FireOtherEnteredTheRoom(npc);
                    }
                }
            }
        }
        public bool Contains(NPCData npc) {
            return Slots.Contains(npc);
        }
        public bool Contains(AnimationPath path) {
            // Searches all type groups, so a path is found whichever NPC type it belongs to.
            return Paths.SelectMany((KeyValuePair<string, List<AnimationPath>> kvp) => { return kvp.Value; }).Contains(path);
        }
        /// <summary>
        /// A holder with no paths has no spot for anyone. An NPC already seated always counts as
        /// having a spot, a null NPC is checked as a patient, and NPCs that are neither patient nor
        /// doctor get false.
        /// </summary>
        public bool HasFreeSpot(NPCData npc = null) {
            if (Paths.Count == 0) {
                return false;
            } else if (Slots.Contains(npc)) {
                return true;
            } else if (npc == null) {
                return CanRecieve<PatientData>();
            } else if (npc.IsPatient) {
                return CanRecieve<PatientData>();
            } else if (npc.IsDoctor) {
                return CanRecieve<DoctorData>();
            }
            return false;
        }

        public bool CanRecieve<T>() where T : NPCData {
            Type type = typeof(T);
            // Turns the class name into the path key, for example PatientData becomes patientdata
            // and then patient; with two patient paths and one patient seated, the result is true.
            string id = type.Name.ToLower().Replace("data", string.Empty);
            List<AnimationPath> paths;
            if (!Paths.TryGetValue(id, out paths)) {
                return false;
            }
            return (Slots.CountOfType<T>() < paths.Count);
        }
        public void Remove(NPCData npc) {
            if (Contains(npc) && npc != null) {
                // The NPC is detached before it leaves the slot list, and HasChanged fires only
                // after it is unsubscribed.
                npc.RemoveFrom();
                Slots.Remove(npc);
                npc.HasChanged -= this.OnNpcChanged;
                FireChanged();
            }
        }
        public void SetPaths(bool extendable, params AnimationPath[] paths) {
            Paths.Clear();
            // Each distinct path Type becomes one key holding its paths in their original order,
            // while the slot count uses the total number of paths across all types.
            foreach (string type in paths.Select((AnimationPath p) => { return p.Type; }).Distinct()) {
                Paths.Add(type, paths.Where((AnimationPath p) => { return p.Type == type; }).ToList());
            }
            SetSlots(paths.Length, extendable);
        }
        public void SetPaths(HospitalDataRoom data, params AnimationPath[] paths) {
            // Lobby and roof rooms get an extendable slot list and are flagged as lobby on it.
            SetPaths((data.IsLobby || data.IsRoof), paths);
            slots.IsLobby = data.IsLobby || data.IsRoof;
        }

        #endregion

        #region Private Methods

        private void SetSlots(int size, bool extendable) {
            // A zero or negative size would leave no slots, so the list is made extendable
            // instead.
            if (size <= 0) {
                extendable = true;
            }
            minSize = size;

            // When replacing a list, its handlers are removed first and its NPCs copied into the
            // new list, so occupants survive a path change and only the new list raises
            // HasChanged.
            if (slots != null) {
                slots.Added -= this.FireChanged;
                slots.Removed -= this.FireChanged;
                List<NPCData> npcs = slots.ToList();
                slots = new SlotList(size, extendable);
                foreach (NPCData npc in npcs) {
                    slots.Add(npc);
                }
            } else {
                slots = new SlotList(size, extendable);
            }

            slots.Added += this.FireChanged;
            slots.Removed += this.FireChanged;
        }
        /// <summary>
        /// Throws if the NPC is not seated here or if its Type has no path group.
        /// </summary>
        public AnimationPath GetPath(NPCData data) {
            if (!Contains(data)) {
                throw new NPCException("Can't get a path for " + data.Type +
                    " at " + data.Parent.CurrentRoom.Data.RoomId + " in " + Parent.RoomId +
                    " because he is not attached to it!");
            }
            List<AnimationPath> paths;
            if (!Paths.TryGetValue(data.Type, out paths)) {
                throw new NPCException("Can't find a path for " + data.Type + " in " + Parent.RoomId + "!");
            }
            // Patients, and anyone in a break room, choose among several paths by index; doctors
            // elsewhere fall through to the single-path rule below.
            if (data is PatientData || Parent.IsBreak) {
                // The default index is the NPC's position among its own type, replaced by its
                // stored Slot when that is in range; with three paths, a Slot of 5 is ignored.
                int i = Slots.TypeIndexOf(data);
                if (data.Slot < paths.Count && data.Slot >= 0) {
                    i = data.Slot;
                }
                // Patients whose current room is a lobby use the slot list's recorded slot for
                // them, or the next empty slot if none is recorded.
                if (data is PatientData && data.Parent.CurrentRoom.Data.IsLobby) {
                    int tempI = (this.Slots as SlotList).GetSlotForNPC(data);
                    if (tempI == -1) {
                        i = (this.Slots as SlotList).GetNextEmptySlot();
                    } else {
                        i = tempI;
                    }
                }

                if (0 <= i && i < paths.Count) {
                    return paths[i];
                } else { //for spliced rooms which does not have enough slots, and off MinSize rooms
                    int nextFreeSlot = -1;
                    // The first doctor whose Slot lies below OriginalSize is re-added and the next
                    // empty slot's path is returned at once; with no such doctor, the next empty
                    // slot is used directly.
                    foreach (DoctorData dr in Slots.OfType<DoctorData>().Where((DoctorData d) => d.Slot < (this.Slots as SlotList).OriginalSize)) {
                        (this.Slots as SlotList).ReaddDoctor(dr);
                        nextFreeSlot = (this.Slots as SlotList).GetNextEmptySlot();
                        return paths[nextFreeSlot];
                    }
                    nextFreeSlot = (this.Slots as SlotList).GetNextEmptySlot();
                    return paths[nextFreeSlot];
                }
            } else if (data is DoctorData) {
                // Doctors outside break rooms must have exactly one path of their type.
                if (paths.Count != 1) {
                    throw new NPCException("Unable to find the right doctorpoint...");
                }
                return paths[0];
            }
            throw new NPCException("There are no defined Paths for type " + data.Type);
        }
        public AnimationPath[] GetPaths(NPCData data) {
            // Uses the same class-name key as CanRecieve and returns null when no group exists;
            // the array is a fresh copy of the list.
            string id = data.GetType().Name.ToLower().Replace("data", string.Empty);
            List<AnimationPath> paths;
            if (!Paths.TryGetValue(id, out paths)) {
                return null;
            }
            return paths.ToArray();
        }
        #endregion
        #region Delegates
        /// <summary>
        /// Signature of HasChanged; it carries no arguments, so listeners read the holder's state
        /// again.
        /// </summary>
        public delegate void NPCHolderEvent();
        #endregion /Delegates
    }
}
