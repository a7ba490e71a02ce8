/*
 * Keeps one shared list of medicine entries that holds both stock granted as rewards and batches
 * that pharmacy rooms produce on timed Production processes. Stack queues a new batch in its
 * room's chain, where each batch starts when the previous one ends, and
 * StartFirstProcessesInEmptyStack starts the next batch whenever a room is idle. The process
 * events (started, ended, collected) return here through the listeners set up in AttachTo.
 * Collecting a batch sets its amount from the room's capacity upgrade and awards experience. Every
 * Changed call also refreshes the stored list and saves, but saving is ignored until Load has run.
 */
using PelnoLor.Container;
using PelnoLor.Core;
using PelnoLor.Hospital;
using PelnoLor.Medicine.Data;
using PelnoLor.Processes;
using PelnoLor.Prototype;
using System;
using System.Collections.Generic;
using System.Linq;
using Alvario.Modules.Processes;
using Process = Alvario.Modules.Processes.Process;
using UnityEngine;

namespace PelnoLor.Medicine
{
    /// <summary>A container-like class to manage medicine data.</summary>
    [Serializable]
    public class Medicines : RawDataContainer, ISaveable, ILoadable, IProcessListener
    {
        /// <summary>
        /// Quality steps of a disease, as the disease backgrounds are numbered (disease_bg_quality_n).
        /// </summary>
        public enum Qualities
        {
            Mediocrity = 1
        }

        /// <summary>
        /// Lazily created shared instance, reached only through Instance.
        /// </summary>
        private static Medicines unique;

        /// <summary>
        /// Used as the key under which the JSON state is saved and loaded.
        /// </summary>
        private string name = "Medicines";
        /// <summary>
        /// Only grows: RefreshStored appends collected entries that are not already present and
        /// never removes any.
        /// </summary>
        private readonly List<MedicineData> stored = new List<MedicineData>();
        /// <summary>
        /// Processes whose events are currently subscribed, so that AttachTo never subscribes the
        /// same process twice.
        /// </summary>
        private List<Process> processes = new List<Process>();
        /// <summary>
        /// The only serialized state: reward entries and production entries alike, each with its
        /// own current process.
        /// </summary>
        [SerializeField] private List<MedicineData> data;

        private Medicines()
        {
            // Handler order matters: every change first updates the stored list and then writes
            // the save, so all mutations that end in Changed are persisted.
            HasChanged += RefreshStored;
            HasChanged += Save;
        }

        /// <summary>The medicines of a player.</summary>
        /// <remarks>Automatically generated during runtime (if not already created).</remarks>
        public static Medicines Instance
        {
            get
            {
                if (unique == null)
                {
                    // The constructor is private, so this is the only place an instance is
                    // created.
                    unique = new Medicines();
                }

                return unique;
            }
        }

        public event MedicineCallback HasChanged;

        public event MedicineDataCallback Produced;

        public event MedicineDataCallback Used;

        public event MedicineDataCallback Collect;

        public event MedicineDataCallback Added;

        /// <summary>
        /// Creates the list on first use, because JSON loading or construction may leave the field
        /// null.
        /// </summary>
        private List<MedicineData> Data
        {
            get
            {
                if (data == null)
                {
                    data = new List<MedicineData>();
                }

                return data;
            }
        }

        public MedicineData[] Collected
        {
            get
            {
                // Rewards always count as usable stock, while produced entries count only once
                // their process has been collected.
                return data.Where(m => m.IsReward || m.Current.IsCollected).ToArray();
            }
        }

        public int CollectedCount
        {
            get
            {
                // Total units across all entries that Collected returns, not the number of
                // entries.
                return data.Where(m => m.IsReward || m.Current.IsCollected).Select(m => m.Amount).Sum();
            }
        }

        public MedicineData[] InProduction
        {
            get
            {
                // Rewards are never counted here; a produced entry counts while it is still
                // running (open end) or not yet collected.
                return data.Where(m => !m.IsReward && (m.Current.IsOpenEnd || !m.Current.IsCollected)).ToArray();
            }
        }

        private List<MedicineData> Stored
        {
            get
            {
                return stored;
            }
        }

        public bool IsSaved { get; private set; }
        public bool IsLoaded { get; private set; }

        public override bool CanBeInitialized
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// For each medicine quality, grants the general practice medicine as a reward, with the
        /// amount read from a constant named "InitialMedicines" followed by the quality value, e.g.
        /// quality 2 reads "InitialMedicines2".
        /// </summary>
        public void SetInitialAmount()
        {
            PelnoLor.Prototype.Medicine medicine = Prototypes.Instance.All.OfType<PelnoLor.Prototype.Medicine>().Where(m => m.Id.Equals("med_general_medical_practice")).FirstOrDefault();

            foreach (MedicineQuality quality in Prototypes.Instance.All.OfType<MedicineQuality>())
            {
                AddMedicineAsReward(new MedicineData(0, medicine, quality, (int)Constants.Instance.Get("InitialMedicines" + quality.Value)));
            }
        }

        /// <summary>
        /// Advances the timers of every entry whose process is still open-ended; entries without a
        /// process are skipped.
        /// </summary>
        public void Tick(float deltaTime)
        {
            if (Data.Count == 0)
            {
                return;
            }

            int[] pharmacyIds = HospitalController.Instance.AllRooms.Where(r => r.Data.IsPharmacy).Select(room => room.Data.Identifier).ToArray();

            foreach (int id in pharmacyIds)
            {
                foreach (MedicineData medicineData in data.Where(md => md.Current != null && md.Current.IsOpenEnd))
                {
                    medicineData.Current.Tick();
                }
            }
        }

        /// <summary>
        /// Clears the given entry's process, removes entries with zero amount, and then takes the
        /// amount from the entries with the same room and quality value, one after another. The Used
        /// event is raised at the end.
        /// </summary>
        public void Remove(MedicineData medicineData, int amount = 1)
        {
            if (medicineData == null)
            {
                throw new System.Exception("No collected Medicine found!");
            }

            if (medicineData.Current != null)
            {
                DetachFrom(medicineData.Current);
                medicineData.RemoveProcess(medicineData.Current);
            }

            /* [BETA] Fix */
            List<MedicineData> enumerable = new List<MedicineData>(Data);
            // Rebuilds Data without entries whose amount is zero or below, so the lookup that
            // follows cannot match an emptied entry.
            Data.Clear();
            Data.AddRange(enumerable.Where(m => m.Amount > 0));
            enumerable.Clear();

            MedicineData stored = Data.Where(m => m.Prototype.Room.Equals(medicineData.Prototype.Room) && m.Quality.Value == medicineData.Quality.Value).FirstOrDefault();
            if (stored != null)
            {
                // When the requested amount covers the stock, the whole entry is dropped and the rest
                // is taken from the next entry; otherwise it is decreased, e.g. stock 5 and amount 2 leaves 3.
                if (stored.Amount <= amount)
                {
                    Data.Remove(stored);
                    if (stored.Amount < amount)
                    {
                        RemoveWithoutUsage(stored, amount - stored.Amount);
                    }
                }
                else
                {
                    stored.Amount -= amount;
                }
                Changed();
            }

            if (Used != null)
            {
                Used(stored);
            }
        }

        /// <summary>
        /// Same as Remove, but does not raise the Used event.
        /// </summary>
        public void RemoveWithoutUsage(MedicineData medicineData, int amount = 1)
        {
            if (medicineData == null)
            {
                throw new System.Exception("No collected Medicine found!");
            }

            if (medicineData.Current != null)
            {
                DetachFrom(medicineData.Current);
                medicineData.RemoveProcess(medicineData.Current);
            }

            /* [BETA] Fix */
            List<MedicineData> enumerable = new List<MedicineData>(Data);
            Data.Clear();
            Data.AddRange(enumerable.Where(m => m.Amount > 0));
            enumerable.Clear();

            MedicineData stored = Data.Where(m => m.Prototype.Room.Equals(medicineData.Prototype.Room) && m.Quality.Value == medicineData.Quality.Value).FirstOrDefault();
            if (stored != null)
            {
                if (stored.Amount <= amount)
                {
                    Data.Remove(stored);
                    if (stored.Amount < amount)
                    {
                        RemoveWithoutUsage(stored, amount - stored.Amount);
                    }
                }
                else
                {
                    stored.Amount -= amount;
                }
                Changed();
            }
        }

        /// <summary>
        /// Flags the entry as a reward, so it counts as collected stock right away without any
        /// process. It saves directly instead of through Changed.
        /// </summary>
        public void AddMedicineAsReward(MedicineData data)
        {
            if (data == null)
            {
                return;
            }

            data.IsReward = true;
            this.data.Add(data);

            RefreshStored();
            Save();

            if (Added != null)
            {
                Added(data);
            }
        }

        /// <summary>
        /// Queues a batch after the room's latest unfinished batch. For example, if that batch ends
        /// at T+300, a new 120 second batch starts at T+300 and ends at T+420. With no queued
        /// batch, it starts after the batch currently running, or now if nothing runs.
        /// </summary>
        public void Stack(MedicineData medicine)
        {
            /* Time before starting */
            int time = Mathf.RoundToInt(medicine.ProductionTime);

            /* Calculating the start time */
            DateTime now = DateTime.UtcNow; /* Default value */
            MedicineData currentlyProducedMedicine = GetCurrentlyProducedByRoom(medicine.ProducingRoomIdentifier);
            // Takes the most recently created batch in this room that is neither collected nor
            // past its end time.
            MedicineData last = (from m in data where m.Current != null && m.ProducingRoomIdentifier == medicine.ProducingRoomIdentifier && !m.Current.IsCollected && !m.Current.IsEndtimeOver orderby m.Current.CreationTime select m).LastOrDefault();
            if (last != null)
            {
                now = last.Current.EndTime;
            }
            /* The medicine is produced and not collected, to spare time, queued */
            else if (currentlyProducedMedicine != null)
            {
                now = currentlyProducedMedicine.Current.EndTime;
            }

            /* Queuing the medicine at the right time */
            Production production = new Production(time, now);
            medicine.AddProcess(production);
            // Charges the medicine's price when it is queued.
            medicine.Price.Buy("Undefined");
            // Subscribes to the new process so that its end can start the next queued batch.
            AttachTo(production);

            /* Actual adding */
            data.Add(medicine);
            // Starts the new batch at once if its room is idle.
            StartFirstProcessesInEmptyStack();
            Changed();
        }

        /// <summary>
        /// Finishes the given batch now, then rebuilds the start times of the room's other
        /// uncollected batches in creation order. For example, with B taking 60 s and C taking 90
        /// s, B restarts at the global time and C starts 60 s later.
        /// </summary>
        public void SkipTime(MedicineData data)
        {
            data.Current.Skip(data.Current.Remaining); /* Skip time */

            /* Refresh time */
            DateTime now = GameController.Instance.GlobalTime;
            List<MedicineData> related = new List<MedicineData>();
            related.AddRange(from m in this.data where m.Current != null && !m.Current.IsCollected && !m.Current.HasEnded && !m.Current.IsEndtimeOver && m.ProducingRoomIdentifier == data.ProducingRoomIdentifier orderby m.Current.CreationTime select m);

            foreach (MedicineData m in related)
            {
                if (m == data)
                {
                    continue;
                }

                m.Current.RefreshTimer(now);
                // Each batch's start time is the previous batch's end time, which keeps the queue
                // gapless.
                now = m.Current.EndTime;
            }

            Changed();
        }

        /// <summary>
        /// For each idle pharmacy, walks its unstarted batches in creation order. Batches whose end
        /// time has already passed are set to ended, and the first remaining batch is started.
        /// Changed is raised once, and only if something started.
        /// </summary>
        private void StartFirstProcessesInEmptyStack()
        {
            /* Find matches */
            HospitalRoom[] hospitalRooms = HospitalController.Instance.AllRooms.ToArray();
            int[] producingRooms = hospitalRooms.Where(room => room.Data.IsPharmacy).Select(Room => Room.Data.Identifier).ToArray().Where(i => !IsInProduction(i)).ToArray();

            /* Start all whose are not in production */
            bool hasStarted = false;
            MedicineData next = null;
            foreach (int id in producingRooms)
            {
                next = null;
                MedicineData[] medicines = GetStackedInRoom(id);

                foreach (MedicineData m in medicines)
                {
                    if (m.Current == null)
                    {
                        continue;
                    }

                    if (m.Current.IsEndtimeOver)
                    {
                        m.Current.SetToEnd();
                        continue;
                    }

                    next = m;
                    break;
                }

                if (next != null)
                {
                    next.Current.Start();
                    hasStarted = true;
                }
            }
            if (hasStarted)
            {
                Changed();
            }
        }

        /// <summary>
        /// Sums the collected units for a room across all qualities.
        /// </summary>
        public int CountStored(string roomIdentifier)
        {
            return Collected.Where(m => m.Prototype.Room.Equals(roomIdentifier)).Sum(m => m.Amount);
        }

        public int CountStored(string roomIdentifier, int quality)
        {
            return Collected.Where(m => m.Prototype.Room.Equals(roomIdentifier) && m.Quality.Value == quality).Sum(m => m.Amount);
        }

        public MedicineData GetStored(string roomIdentifier, int quality)
        {
            return Collected.Where(m => m.Prototype.Room.Equals(roomIdentifier) && m.Quality.Value == quality).FirstOrDefault();
        }

        /// <summary>
        /// Ordered by creation time, which is the queue order.
        /// </summary>
        public MedicineData[] GetInProductionByRoom(int producingRoomIdentifer)
        {
            return InProduction.Where(m => m.ProducingRoomIdentifier == producingRoomIdentifer).OrderBy(m => m.Current.CreationTime).ToArray();
        }

        public MedicineData GetCollectedMedicine(BasePrototype prototype, MedicineQuality quality)
        {
            return Collected.Where(m => m.Prototype.Id.Equals(prototype.Id) && m.Quality.Value == quality.Value).FirstOrDefault();
        }

        /// <summary>
        /// Returns the room's waiting queue in creation order: batches that have not started, ended
        /// or been collected.
        /// </summary>
        public MedicineData[] GetStackedInRoom(int producingRoomIdentifier)
        {
            List<MedicineData> mdata = (from m in data where m.Current != null && m.ProducingRoomIdentifier == producingRoomIdentifier orderby m.Current.CreationTime select m).ToList();
            List<MedicineData> stack = new List<MedicineData>();

            foreach (MedicineData m in mdata)
            {
                if (m.Current.IsCollected)
                {
                    continue;
                }

                if (m.Current.HasEnded)
                {
                    continue;
                }

                if (m.Current.HasStarted)
                {
                    continue;
                }

                stack.Add(m);
            }
            return stack.ToArray();
        }

        /// <summary>
        /// The room's running batch, found by its process being open-ended.
        /// </summary>
        private MedicineData GetCurrentlyProducedByRoom(int producingRoomIdentifier)
        {
            return data.Where(m => m.Current != null && m.ProducingRoomIdentifier == producingRoomIdentifier).Where(m => m.Current.IsOpenEnd).FirstOrDefault();
        }

        private bool HasNext(int producingRoomIdentifier, out MedicineData next)
        {
            next = GetStackedInRoom(producingRoomIdentifier).FirstOrDefault();
            return next != null;
        }

        /// <summary>
        /// A room counts as busy only if one of its batches has started, is not collected and still
        /// has remaining time.
        /// </summary>
        public bool IsInProduction(int producingRoomIdentifer)
        {
            return GetInProductionByRoom(producingRoomIdentifer).Count(m => !m.Current.IsCollected && m.Current.HasStarted && m.Current.Remaining > 0f) > 0;
        }

        private void Changed()
        {
            if (HasChanged != null)
            {
                HasChanged();
            }
        }

        /// <summary>
        /// Runs only once. If nothing is saved, it starts from an empty data array. Because
        /// processes rebuilt from JSON have no event handlers, each one is attached again.
        /// </summary>
        public void Load()
        {
            if (IsLoaded)
            {
                return;
            }

            string json = SaveHandler.Module.Get(name, "{ \"data\" : [ ] }");
            Debug.Log("Load '" + name + ": " + json);

            JsonUtility.FromJsonOverwrite(json, this);

            /* Reset processes when loading */
            foreach (Production p in data.Where(d => d.Current != null).Select(d => d.Current))
            {
                AttachTo(p);
            }

            RefreshStored();

            IsLoaded = true;
        }

        /// <summary>
        /// Skipped before loading, so an unloaded empty state cannot replace the saved data.
        /// </summary>
        public void Save()
        {
            if (!IsLoaded)
            {
                /* Do not overwrite file */
                return;
            }

            string json = JsonUtility.ToJson(this);
            SaveHandler.Module.Set(name, json);
        }

        protected override void TryToInitialize()
        {
            Load();
        }

        /// <summary>
        /// A null argument only refreshes the stored list. For a real process, the owning entry's
        /// amount is set to the capacity of its room's slot upgrade at the current production
        /// level. The Collect event is then raised and experience is awarded from the
        /// "CollectedMedicine" constant.
        /// </summary>
        private void OnProcessCollected(ICollectable p)
        {
            if (p == null) /* The process results on collecting the medicine */
            {
                /* Add to stored and refresh list */
                RefreshStored();
                Changed();
                return;
            }

            /* Add to stored and refresh list */
            RefreshStored();

            /* In this case the process started from the beginning */
            OnProcessStarted(p as Production);

            MedicineData medicineData = Data.Where(m => p.Equals(m.Current)).FirstOrDefault();
            if (medicineData == null)
            {
                return;
            }

            HospitalRoom room = HospitalController.Instance.Active.FindProducingRoom(medicineData.ProducingRoomIdentifier);
            Upgrade upgrade = Prototypes.Instance.GetSlotCapacityUpgrade(room.Data.RoomId, room.Data.ProductionLevel);
            medicineData.Amount = upgrade.Capacity;

            if (Collect != null)
            {
                Collect(medicineData);
            }

            GameController.Instance.Player.Add(Currencies.Experience, (int)Constants.Instance.Get("CollectedMedicine"));

            Changed();
        }

        /// <summary>
        /// Announces the finished batch if it is still in Data, then lets the now idle room start
        /// its next queued batch.
        /// </summary>
        private void OnProcessEnded(Process p)
        {
            MedicineData medicineData = Data.Where(m => p.Equals(m.Current)).FirstOrDefault();
            if (medicineData != null && Produced != null)
            {
                Produced(medicineData);
            }

            StartFirstProcessesInEmptyStack();
            Changed();
        }

        private void OnProcessStarted(Process process)
        {
            Changed();
        }

        /// <summary>
        /// The collected event is wired only for processes that implement ICollectable.
        /// </summary>
        public void ListenTo(Process process, bool listen)
        {
            if (listen)
            {
                process.Started += OnProcessStarted;
                process.Ended += OnProcessEnded;

                if (process is ICollectable)
                {
                    (process as ICollectable).Collected += OnProcessCollected;
                }
            }
            else
            {
                process.Started -= OnProcessStarted;
                process.Ended -= OnProcessEnded;

                if (process is ICollectable)
                {
                    (process as ICollectable).Collected -= OnProcessCollected;
                }
            }
        }

        public bool IsAttachedTo(Process process)
        {
            return processes.Contains(process);
        }

        /// <summary>
        /// Ignores repeated calls, so handlers are never added twice.
        /// </summary>
        public void AttachTo(Process process)
        {
            if (IsAttachedTo(process))
            {
                return;
            }
            ListenTo(process, true);
            processes.Add(process);
        }

        /// <summary>
        /// Does nothing for a process that was never attached.
        /// </summary>
        public void DetachFrom(Process process)
        {
            if (!IsAttachedTo(process))
            {
                return;
            }
            ListenTo(process, false);
            processes.Remove(process);
        }

        /// <summary>
        /// Adds produced entries that are collected and not yet listed; reward entries have no
        /// process and are never added here.
        /// </summary>
        private void RefreshStored()
        {
            /* Is produced and was collected */
            stored.AddRange(data.Where(m => m.Current != null).Where(m => m.Current.IsCollected && !stored.Contains(m)));
        }
    }
}
