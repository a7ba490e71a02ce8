/*
 * Keeps the one registry of live NPC objects for the active hospital. It spawns patients and staff
 * under scene parent objects, and it repairs doctor and patient state after a load. Patients spawn
 * on a fixed interval while the lobby has a free spot. Every NPC made through Create or
 * CreateDoctor is parented and then registered through Add, which subscribes to its data change
 * event so Changed can be raised again here. After a load, ReloadDoctors and ReloadPatients fix
 * state that disagrees with the NPC's room, and InvokeProcesses then brings NPCs and their
 * processes back to life before raising Invoked. Room assignment events decide whether the
 * buffered NPC is hired or destroyed, and room swap events hide or show every NPC renderer.
 * TryToInitialize must run before Create, CreateDoctor or the staff helpers, because they parent
 * under the objects it finds.
 */
using PelnoLor;
using PelnoLor.Animation;
using PelnoLor.Core;
using PelnoLor.Hospital;
using PelnoLor.Prototype;
using PelnoLor.Processes;
using Offers;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Alvario.Modules.Processes;
using Process = Alvario.Modules.Processes.Process;

namespace NonPlayerCharacter
{
    /// <summary>
    /// Lazily created singleton: the constructor is private, so the only instance comes from
    /// Instance.
    /// </summary>
    public class NPCController : SingleInitializable
    {
        #region Private Variables

        private static NPCController unique;

        /// <summary>
        /// Scene parents and prefabs. The two controller objects and the patient, doctor and nurse
        /// prefabs are set in TryToInitialize; the head of department and pharmacist prefabs are
        /// loaded on first use.
        /// </summary>
        private GameObject patientControllerObject,
            patientPrefab,
            staffControllerObject,
            staffPrefab,
            nursePrefab,
            headOfDepartmentPrefab,
            pharmacistPrefab;

        /// <summary>
        /// Registry behind All. Add and Remove test membership first, so each NPC is listed at most
        /// once.
        /// </summary>
        private readonly List<NPC> npcs = new List<NPC>();

        #endregion

        #region Public Delegates

        public delegate void AfterLoadCallback();
        public delegate void NonPlayerCharacterCallback(NPC sender);

        #endregion

        #region Public Events

        /// <summary>
        /// Static, and raised only at the very end of InvokeProcesses.
        /// </summary>
        public static event AfterLoadCallback Invoked;
        /// <summary>
        /// Changed is relayed from each registered NPC's data HasChanged event through
        /// OnHasChanged.
        /// </summary>
        public event NonPlayerCharacterCallback Added,
            Changed,
            Removed;
        /// <summary>
        /// Static, and raised by Hire after the NPC's offers have been bought and removed.
        /// </summary>
        public static event NonPlayerCharacterCallback Hired;

        #endregion

        #region Public Properties

        /// <summary>
        /// The instance is built on first access, and its constructor subscribes to the room
        /// assignment events from then on.
        /// </summary>
        public static NPCController Instance => unique ?? (unique = new NPCController());
        public override bool CanBeInitialized => true;
        public IEnumerable<NPC> All => npcs;
        /// <summary>
        /// NPC waiting on a room assignment. OnAssignDisabled hires it, OnAssignAborted removes and
        /// destroys it, and both then set it back to null.
        /// </summary>
        public NPC Buffer { get; set; }
        public Disease LastTransferedDisease { get; set; }

        #endregion

        #region Interface

        /// <summary>
        /// A duplicate is ignored, so the change handler is never subscribed twice and Added fires
        /// once per NPC. For example, the second Add in CreateFirstPatient, after Create has
        /// already added the NPC, does nothing.
        /// </summary>
        public void Add(NPC npc)
        {
            if (npcs.Contains(npc))
            {
                return;
            }
            npcs.Add(npc);
            npc.Data.HasChanged += OnHasChanged;
            Added?.Invoke(npc);
        }

        /// <summary>
        /// A patient spawns only if hospital initialization is flagged in RuntimePrefs, the active
        /// hospital has data, the lobby has a free spot and the timer is due. The timer only counts
        /// down while a spot is free, so a full lobby pauses the countdown.
        /// </summary>
        public void CheckPossibleSpawn(float deltaTime)
        {
            if (!RuntimePrefs.Get("HospitalInitialized", false))
            {
                return;
            }
            if (HospitalController.Instance.Active.Data == null)
            {
                return;
            }
            if (HospitalController.Instance.Active.Data.Lobby.Holder.HasFreeSpot())
            {
                // The timer starts at 0, so with deltaTime 0.02 the first call drops it to -0.02
                // and spawns. The timer then becomes 4.98, and the next spawn comes after another
                // 4.98 seconds of free-spot frames.
                if (Timer.Instance.CanBeCreated(deltaTime))
                {
                    Create();
                }
            }
        }

        /// <summary>
        /// Mirrors Add: unknown NPCs are ignored, and the change handler is detached before Removed
        /// fires.
        /// </summary>
        public void Remove(NPC npc)
        {
            if (!npcs.Contains(npc))
            {
                return;
            }
            npcs.Remove(npc);
            npc.Data.HasChanged -= OnHasChanged;
            Removed?.Invoke(npc);
        }

        /// <summary>
        /// Linear scan returning the first NPC of type T whose data identifier matches, or null
        /// when none does.
        /// </summary>
        public T Get<T>(int npcDataId) where T : NPC
        {
            return All.OfType<T>().Where(n => n.Data.Identifier.Equals(npcDataId)).FirstOrDefault();
        }

        /// <summary>
        /// Returns null without an active hospital. With no data, it builds a new patient with a
        /// disease suited to the player level and places it in the lobby. With data, the factory
        /// rebuilds the NPC from that data and no placement is done here. Either way the NPC is
        /// parented and registered.
        /// </summary>
        public NPC Create(NPCData data = null)
        {
            if (HospitalController.Instance.Active.Data == null)
            {
                return null;
            }

            NPC npc = null;
            if (data == null)
            {
                // This check sits outside the try, so a missing disease throws to the caller
                // instead of being logged.
                var disease = Prototypes.Instance.PickDisease((int)GameController.Instance.Player.Level);
                if (disease == null)
                {
                    throw new NPCException("Unable to select a valid disease!");
                }
                // Any exception from here on is only logged. Execution then goes on to parenting
                // and registration with whatever npc holds.
                try
                {
                    var gender = disease.PickGender();
                    var age = disease.PickAge();
                    npc = NPCFactory.Create(NPCTypes.Patient, gender, age, disease);
                    if (npc == null)
                    {
                        throw new NPCException("Unable to create npc with parameters(" + NPCTypes.Patient.ToString() + ", " + gender.ToString() + ", " + age.ToString() + ", " + disease.Name + ")");
                    }
                    npc.AttachToRoom(HospitalController.Instance.Active.Lobby);
                    var path = HospitalController.Instance.Active.Lobby.Holder.GetPath(npc.Data);
                    if (path == null)
                    {
                        // If the holder has no path for this NPC's data, the first path listed
                        // under "patient" is used instead.
                        path = HospitalController.Instance.Active.Lobby.Holder.Paths["patient"].FirstOrDefault();
                        Debug.LogError("[NPCController.Create(Unable to find Path for npc in Lobby)]");
                    }
                    if (path.Points.FirstOrDefault() == null)
                    {
                        Debug.LogError("[NPCController.Create : path.Points.FirstOrDefault is null]");
                    }
                    else
                    {
                        // The spawn point takes the path point's x, the lobby's height and the
                        // negated z. For example, point (3, 0, 7) with the lobby at y 2 snaps to
                        // (3, 2, -7).
                        Vector3 position = path.Points.FirstOrDefault().Position;
                        position.y = HospitalController.Instance.Active.Lobby.transform.position.y;
                        position.z *= -1f;
                        npc.SnapTo(position);
                    }
                }
                catch (Exception e)
                {
                    Debug.LogError("[NPCController.Create : Unable to snap to position. Message(" + e.Message + ")]");
                }
            }
            else
            {
                npc = NPCFactory.Create(data);
            }
            // Patient data goes under the patient parent and everything else under the staff
            // parent. Passing false keeps local coordinates rather than world ones.
            npc.transform.SetParent((npc.Data is PatientData) ? patientControllerObject.transform : staffControllerObject.transform, false);
            Add(npc);
            return npc;
        }

        /// <summary>
        /// Builds a male adult patient with a fixed disease prototype. Create with data does no
        /// placement, so this method attaches the patient to the lobby and snaps it to the lobby
        /// path itself. The Add below is a no-op, because Create already registered the NPC.
        /// </summary>
        public NPC CreateFirstPatient()
        {
            var disease = Prototypes.Instance.Get<Disease>("barfritis");
            var npc = Create(new PatientData(NPCGenders.Male, NPCAge.Adult, disease));
            npc.AttachToRoom(HospitalController.Instance.Active.Lobby);
            npc.SnapTo(HospitalController.Instance.Active.Lobby.Holder.GetPath(npc.Data));
            Add(npc);
            return npc;
        }

        /// <summary>
        /// Returns null without an active hospital. A new doctor is always a male adult and is
        /// registered in the lobby holder and with DoctorController. A doctor rebuilt from data is
        /// not added to either here.
        /// </summary>
        public NPC CreateDoctor(NPCData data = null)
        {
            if (HospitalController.Instance.Active.Data == null)
            {
                return null;
            }
            var holder = HospitalController.Instance.Active.Data.Lobby.Holder;
            NPC npc = null;
            if (data == null)
            {
                npc = NPCFactory.Create(NPCTypes.Doctor, NPCGenders.Male, NPCAge.Adult);
                holder.Add(npc.Data);
                DoctorController.Instance.Add(npc.Data as DoctorData);
            }
            else
            {
                npc = NPCFactory.Create(data);
            }
            npc.transform.SetParent(staffControllerObject.transform, false);
            Add(npc);
            return npc;
        }

        /// <summary>
        /// Loads the prefab on first use, instantiates it under the staff parent and hands the room
        /// to the Nurse component. The nurse is not added to the NPC registry.
        /// </summary>
        public void CreateNurse(Transform semanticalParent, string room)
        {
            if (nursePrefab == null)
            {
                nursePrefab = PrefabResources.Instance.Get("Staff/Nurse");
            }
            // SetParent without a second argument keeps the world position from Instantiate.
            var nurse = Instantiate(nursePrefab);
            nurse.transform.SetParent(staffControllerObject.transform);
            var script = nurse.GetComponent<Nurse>();
            script.Setup(semanticalParent, room);
        }

        /// <summary>
        /// Same flow as CreateNurse with the head of department prefab and component, and it is not
        /// registered either.
        /// </summary>
        public void CreateHeadOfDepartment(Transform semanticalParent, string room)
        {
            if (headOfDepartmentPrefab == null)
            {
                headOfDepartmentPrefab = PrefabResources.Instance.Get("Staff/HeadOfDepartment");
            }
            var headOfDepartment = Instantiate(headOfDepartmentPrefab);
            headOfDepartment.transform.SetParent(staffControllerObject.transform);
            var script = headOfDepartment.GetComponent<HeadOfDepartment>();
            script.Setup(semanticalParent, room);
        }

        /// <summary>
        /// Loads the prefab on first use, parents it under staff, binds the room and returns the
        /// component. It is not added to the NPC registry.
        /// </summary>
        public Pharmacist CreatePharmacist(HospitalRoom room)
        {
            if (pharmacistPrefab == null)
            {
                pharmacistPrefab = PrefabResources.Instance.Get("Staff/Pharmacist");
            }

            var pharmacistObject = Instantiate(pharmacistPrefab);
            pharmacistObject.transform.SetParent(staffControllerObject.transform);
            var pharmacist = pharmacistObject.GetComponent<Pharmacist>();
            pharmacist.SetRoom(room);
            return pharmacist;
        }

        /// <summary>
        /// Shared five-second countdown used to pace patient spawns. One static instance persists
        /// across every CheckPossibleSpawn call.
        /// </summary>
        private class Timer
        {
            private static Timer unique;
            private float timer;
            private const float timerMax = 5f;
            private Timer() { }
            public static Timer Instance => unique ?? (unique = new Timer());

            public bool CanBeCreated(float deltaTime)
            {
                timer -= deltaTime;
                if (timer <= 0f)
                {
                    // Adding the interval instead of resetting carries any overshoot forward. For
                    // example, -0.3 becomes 4.7. A large step such as deltaTime 12 from 0 gives
                    // -12, then -7, so the next call spawns again as well.
                    timer += timerMax;
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// At most this many processes are ticked per call. refreshed records which ones were
        /// already ticked in the current round.
        /// </summary>
        private static int refreshedProcessesPerUpdate = 10;
        private List<Process> refreshed = new List<Process>();
        /// <summary>
        /// Ticks up to ten processes per call, in random order, from those not yet ticked this
        /// round. Once every process has been ticked, the round restarts. For example, with 25
        /// processes, calls tick 10, 10 and 5; the fourth call finds none left, clears the record
        /// and picks 10 from all 25. When ProcessMediator has no processes, nothing is ticked.
        /// </summary>
        public void RefreshCurrentProcesses(float deltaTime)
        {
            var processesToRefresh = new List<Process>();
            foreach (var process in ProcessMediator.All)
            {
                if (!refreshed.Contains(process))
                {
                    processesToRefresh.Add(process);
                }
            }
            if (processesToRefresh.Count == 0)
            {
                processesToRefresh.AddRange(ProcessMediator.All);
                refreshed.Clear();
            }
            processesToRefresh.Shuffle();
            for (int i = 0; i < Mathf.Min(refreshedProcessesPerUpdate, processesToRefresh.Count); i++)
            {
                processesToRefresh[i].Tick();
                refreshed.Add(processesToRefresh[i]);
            }
        }

        public void ReloadDoctors()
        {
            // Iterates over a copy of the doctor list rather than the live registry.
            var doctors = new List<Doctor>(All.OfType<Doctor>());
            Debug.Log("[NPCController: Found " + doctors.Count + " Doctors]");
            foreach (var npc in doctors)
            {
                ReloadDoctor(npc);
            }
        }

        /// <summary>
        /// Only registered doctors are handled. An exhausted doctor is sent to a break and skipped.
        /// Otherwise any treatment, training or recovery flag that disagrees with the doctor's
        /// current room is cleared.
        /// </summary>
        public void ReloadDoctor(Doctor npc)
        {
            if (npcs.Contains(npc))
            {
                var doctorData = npc.Data as DoctorData;
                if (doctorData.NeedsRecovery)
                {
                    Debug.LogWarning("[NPCController: Found exhausted doctor! (" + npc.ToString() + ")]");
                    npc.ForcePin(PinTypes.Break);
                    return;
                }
                else
                {
                    if (doctorData.IsInTreatment)
                    {
                        // Treatment only counts as valid inside a treatment room or an intensive
                        // care unit.
                        if (!npc.CurrentRoom.Data.IsTreatment && !npc.CurrentRoom.Data.IsIntensiveCareUnit)
                        {
                            doctorData.ResetTreatment();
                            Debug.LogWarning("[NPCController: Found doctor in treatment without treatment. (" + npc.ToString() + ")]");
                        }
                    }
                    if (doctorData.IsInTraining)
                    {
                        // Training only counts as valid on the roof.
                        if (!npc.CurrentRoom.Data.IsRoof)
                        {
                            doctorData.ResetTraining();
                            Debug.LogWarning("[NPCController: Found doctor in training without trainig. (" + npc.ToString() + ")]");
                        }
                    }
                    if (doctorData.IsInRecovery)
                    {
                        // Recovery outside a break room is marked finished, and the doctor is
                        // moved back to the lobby.
                        if (!npc.CurrentRoom.Data.IsBreak)
                        {
                            doctorData.SetRecovered();
                            npc.AttachToRoom(HospitalController.Instance.Active.Lobby);
                            Debug.LogWarning("[NPCController: Found doctor in breakroom without recovery. (" + npc.ToString() + ")]");
                            if (npc.Data.Processor.Current == null)
                            {
                                Debug.LogWarning("process is null");
                            }
                            else
                            {
                                Debug.LogWarning(npc.Data.Processor.Current.ToString());
                            }
                        }
                    }

                    // A doctor still in recovery has each of its processes checked. A null entry,
                    // or a Recovery process whose Remaining is -1, is finished and the doctor
                    // returns to the lobby; any other process is ticked once.
                    if (doctorData.IsInRecovery)
                    {
                        foreach (var process in doctorData.Processor)
                        {
                            Debug.Log("[NPCController: Process(" + process + ")]");
                            if (process == null)
                            {
                                doctorData.SetRecovered();
                                npc.ForcePin(PinTypes.Enclosed);
                                doctorData.SetRecovered();
                                doctorData.Parent.AttachToRoom(HospitalController.Instance.Active.Lobby);
                                continue;
                            }

                            if (process.Remaining == -1f && process is Recovery)
                            {
                                Debug.LogWarning("[NPCController: found outdated doctor!]");
                                process.SetToEnd();
                                doctorData.SetRecovered();
                                npc.ForcePin(PinTypes.Enclosed);
                                (process as ICollectable).Collect();
                                doctorData.Parent.AttachToRoom(HospitalController.Instance.Active.Lobby);
                                continue;
                            }
                            else
                            {
                                Debug.Log("[NPCController: Doctor.Tick(" + process + ")]");
                                process.Tick();
                            }
                        }
                        // Position is rechecked only for doctors outside the lobby, roof and break
                        // room.
                        if (!npc.CurrentRoom.Data.IsLobby)
                        {
                            if (!npc.CurrentRoom.Data.IsRoof)
                            {
                                if (!npc.CurrentRoom.Data.IsBreak)
                                {
                                    npc.DoubleCheckPosition();
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                Debug.LogWarning("[NPCController: found nonactive doctor member!]");
            }
        }

        public void ReloadPatients()
        {
            // Iterates over a copy of the patient list, as ReloadDoctors does.
            var patients = new List<Patient>(All.OfType<Patient>());
            Debug.Log("[NPCController: found " + patients.Count + " patients]");
            foreach (var npc in patients)
            {
                ReloadPatient(npc);
            }
        }

        /// <summary>
        /// For each started process whose Remaining is -1, a treatment marks the patient cured and
        /// an observation marks them observed once, then the process is collected. For any other
        /// process, the patient's position is rechecked.
        /// </summary>
        public void ReloadPatient(NPC npc)
        {
            if (npcs.Contains(npc))
            {
                var patientData = npc.Data as PatientData;
                foreach (var process in patientData.Processor)
                {
                    if (process.Remaining == -1f && process.HasStarted)
                    {
                        if (process is Treatment)
                        {
                            patientData.SetCured();
                        }
                        else if (process is Observation)
                        {
                            if (!patientData.AlreadyObserved)
                            {
                                patientData.SetObserved();
                            }
                        }
                        (process as ICollectable).Collect();
                        Debug.LogWarning("[NPCController: found outdated patient (" + process + ")!]");
                        continue;
                    }
                    else
                    {
                        (npc as Patient).DoubleCheckPosition();
                        Debug.Log("[NPCController: Patient.Tick(" + process + ")]");
                    }
                }
            }
            else
            {
                Debug.LogWarning("[NPCController: found nonactive patient member!]");
            }
        }

        public System.Collections.IEnumerator InvokeProcesses()
        {
            // Only NPCs not yet invoked after load are included, and AfterLoad runs for one NPC
            // per frame.
            var toInvoke = new List<NPC>(npcs.Where(n => !n.InvokedAfterLoad));
            foreach (var npc in toInvoke)
            {
                npc.AfterLoad();
                yield return null;
            }
            // Distinct ensures that a process shared by several NPCs gets its base events only
            // once. All of them run in the same frame, after every AfterLoad.
            npcs.SelectMany(npc => npc.Data.Processor).Distinct().ToList().ForEach(process =>
            {
                process.InvokeBaseEvents();
            });
            Debug.Log("Invoked all processes!");
            Invoked?.Invoke();
        }

        /// <summary>
        /// A null NPC is ignored. Otherwise every offer rewarding this NPC's data is bought, the
        /// NPC's offers are removed and Hired is raised.
        /// </summary>
        public void Hire(NPC npc)
        {
            if (npc == null)
            {
                return;
            }
            var offers = OfferController.Instance.GetOfferForReward(npc.Data);
            foreach (var offer in offers)
            {
                offer.Buy();
            }
            OfferController.Instance.Remove(npc.Data);
            Hired?.Invoke(npc);
        }

        /// <summary>
        /// Walks doctors from lowest stamina up and picks the first one whose room has no patient
        /// or whose first patient is cured; that doctor is set to rest. For example, with stamina
        /// 10 and an uncured patient versus stamina 20 and no patient, the stamina 20 doctor rests.
        /// If no doctor qualifies, nothing happens.
        /// </summary>
        public void SetADoctorToRest()
        {
            Doctor doctor = null;
            foreach (var current in All.OfType<Doctor>().OrderBy(d => (d.Data as DoctorData).CurrentStamina))
            {
                if (doctor != null)
                {
                    continue;
                }

                // Looks at the first PatientData occupying a slot in the doctor's current room
                // holder.
                var patientData = current.CurrentRoom.Holder.Slots.OfType<PatientData>().FirstOrDefault();
                if (patientData != null)
                {
                    if (!patientData.IsCured)
                    {
                        continue;
                    }

                    doctor = current;
                }
                doctor = current;
            }
            if (doctor != null)
            {
                (doctor.Data as DoctorData).SetToRest();
            }
        }

        #endregion

        #region Implementation

        /// <summary>
        /// Runs once because of the singleton, so the assignment handlers are subscribed exactly
        /// once.
        /// </summary>
        private NPCController()
        {
            HospitalRoom.Assign.Disabled += OnAssignDisabled;
            HospitalRoom.Assign.Aborted += OnAssignAborted;
        }

        /// <summary>
        /// Finds the scene parents and loads the required prefabs, throwing on the first one that
        /// is missing. The swap handlers are subscribed only after every lookup has succeeded.
        /// </summary>
        protected override void TryToInitialize()
        {
            patientControllerObject = GameObject.Find("PatientController");
            if (patientControllerObject == null)
            {
                throw new System.Exception("Unable to find PatientController object!");
            }

            patientPrefab = PrefabResources.Instance.Get("Patients/Patient");
            if (patientPrefab == null)
            {
                throw new System.Exception("Unable to find PatientPrefab!");
            }
            

            staffControllerObject = GameObject.Find("StaffController");
            if (staffControllerObject == null)
            {
                throw new System.Exception("Unable to find StaffController object!");
            }

            staffPrefab = PrefabResources.Instance.Get("Staff/Doctor");
            if (staffPrefab == null)
            {
                throw new System.Exception("Unable to find DoctorPrefab!");
            }

            // Because the nurse prefab is preloaded here, CreateNurse's lazy load normally does
            // not trigger.
            nursePrefab = PrefabResources.Instance.Get("Staff/Nurse");
            if (nursePrefab == null)
            {
                throw new Exception("Unable to find NursePrefab!");
            }

            // While a room swap is active every NPC is hidden, and NPCs are shown again when it
            // ends.
            HospitalRoom.Swap.Enabled += DisableNPCs;
            HospitalRoom.Swap.Disabled += EnableNPCs;
        }

        /// <summary>
        /// Turns on every MeshRenderer and Canvas under both parents, including any that were
        /// switched off for some other reason.
        /// </summary>
        private void EnableNPCs()
        {
            foreach (var meshComponent in patientControllerObject.GetComponentsInChildren<MeshRenderer>())
            {
                meshComponent.enabled = true;
            }
            foreach (var canvasComponent in patientControllerObject.GetComponentsInChildren<Canvas>())
            {
                canvasComponent.enabled = true;
            }
            foreach (var meshComponent in staffControllerObject.GetComponentsInChildren<MeshRenderer>())
            {
                meshComponent.enabled = true;
            }
            foreach (var canvasComponent in staffControllerObject.GetComponentsInChildren<Canvas>())
            {
                canvasComponent.enabled = true;
            }
        }

        private void DisableNPCs()
        {
            foreach (var meshComponent in patientControllerObject.GetComponentsInChildren<MeshRenderer>())
            {
                meshComponent.enabled = false;
            }
            foreach (var canvasComponent in patientControllerObject.GetComponentsInChildren<Canvas>())
            {
                canvasComponent.enabled = false;
            }
            foreach (var meshComponent in staffControllerObject.GetComponentsInChildren<MeshRenderer>())
            {
                meshComponent.enabled = false;
            }
            foreach (var canvasComponent in staffControllerObject.GetComponentsInChildren<Canvas>())
            {
                canvasComponent.enabled = false;
            }
        }

        /// <summary>
        /// Throws because CanBeInitialized is always true.
        /// </summary>
        public override void EnableInitialisation() => throw new NotSupportedException(GetType().Name + " can always be initialized!");

        /// <summary>
        /// Looks the NPC up again by identifier. If no registered NPC matches, Changed receives
        /// null.
        /// </summary>
        private void OnHasChanged(NPCData data) => Changed?.Invoke(Get<NPC>(data.Identifier));

        private void OnAssignDisabled()
        {
            if (Buffer != null)
            {
                Hire(Buffer);
            }
            Buffer = null;
        }

        private void OnAssignAborted()
        {
            // This uses Unity's object-to-bool conversion, which is false both for null and for an
            // object already destroyed.
            if (Buffer)
            {
                Remove(Buffer);
                UnityEngine.Object.Destroy(Buffer.gameObject);
            }
            Buffer = null;
        }

        /// <summary>
        /// Returns interactable, uncured patients currently in the lobby, ordered by disease base
        /// reward from highest to lowest. Patients with missing data or room references are
        /// skipped. For example, rewards 50 and 120 come out as 120, then 50.
        /// </summary>
        public IEnumerable<Patient> GetPatientsInLobby()
        {
            var patients = new List<Patient>();
            foreach (var patient in All.OfType<Patient>().Where(p => p.Interactable))
            {
                if (patient.Data == null)
                {
                    continue;
                }
                if (patient.CurrentRoom == null)
                {
                    continue;
                }
                if (patient.CurrentRoom.Data == null)
                {
                    continue;
                }
                if (patient.CurrentRoom.Data.IsLobby && !(patient.Data as PatientData).IsCured)
                {
                    patients.Add(patient);
                }
            }
            return patients.OrderByDescending(p => (p.Data as PatientData).Disease.BaseReward);
        }

        /// <summary>
        /// Picks candidate patients by the kind of room being filled, highest base reward first.
        /// Any exception while reading patient data gives an empty list and a warning.
        /// </summary>
        public IEnumerable<Patient> GetPatientsForRoom(HospitalRoom room)
        {
            try
            {
                // Observation rooms take uncured, not yet observed patients from the lobby or
                // waiting rooms who are not already in this room.
                if (room.Data.IsObservation)
                {
                    return All.OfType<Patient>().Where(p =>
                        p.Interactable &&
                    p.CurrentRoom != room &&
                    !(p.Data as PatientData).IsCured &&
                    (p.CurrentRoom.Data.IsLobby || p.CurrentRoom.Data.IsWaiting) &&
                    !(p.Data as PatientData).AlreadyObserved
                    ).OrderByDescending(p => (p.Data as PatientData).Disease.BaseReward).ToList();
                }
                else if (room.Data.IsIntensiveCareUnit || room.Data.IsSpecialTreatment)
                {
                    // Intensive care and special treatment rooms also accept patients who have
                    // already been observed and are still in an observation room.
                    return All.OfType<Patient>().Where(p =>
                        p.Interactable &&
                   !(p.Data as PatientData).IsCured &&
                   (
                        p.CurrentRoom.Data.IsLobby ||
                        p.CurrentRoom.Data.IsWaiting ||
                        p.CurrentRoom.Data.IsObservation && (p.Data as PatientData).AlreadyObserved
                   )).OrderByDescending(p => (p.Data as PatientData).Disease.BaseReward).ToList();
                }
                else if (room.Data.IsWaiting)
                {
                    // Waiting rooms use the same rules but exclude patients already inside this
                    // room.
                    return All.OfType<Patient>().Where(p =>
                        p.Interactable &&
                        p.CurrentRoom != room &&
                        !(p.Data as PatientData).IsCured &&
                        (
                            p.CurrentRoom.Data.IsLobby ||
                            p.CurrentRoom.Data.IsWaiting ||
                            p.CurrentRoom.Data.IsObservation && (p.Data as PatientData).AlreadyObserved
                        )).OrderByDescending(p => (p.Data as PatientData).Disease.BaseReward).ToList();
                }
                else
                {
                    // Other treatment rooms take uncured patients whose disease room matches this
                    // room's entry id, if they are in the lobby or waiting, or in observation and
                    // eligible to leave.
                    var patients = new List<Patient>();
                    foreach (var patient in All.OfType<Patient>().Where(p =>
                            p.Interactable &&
                            (p.Data as PatientData).Disease.Room.Equals(room.Entry.Id) &&
                            !(p.Data as PatientData).IsCured
                    ).OrderByDescending(p => (p.Data as PatientData).Disease.BaseReward))
                    {
                        if (patient.CurrentRoom.Data.IsLobby || patient.CurrentRoom.Data.IsWaiting)
                        {
                            patients.Add(patient);
                        }
                        else if (patient.CurrentRoom.Data.IsObservation)
                        {
                            var npc = patient.Data as PatientData;
                            // Leaving early is allowed once the initial observation time has
                            // passed since assignment and no process is running or the current
                            // observation has been collected. For example, a patient assigned at
                            // time T with 30 seconds becomes eligible when UtcNow reaches T plus
                            // 30 seconds.
                            if (DateTime.Compare(npc.AssignedAt.AddSeconds(npc.InitialObservationDuration), DateTime.UtcNow) <= 0)
                            {
                                if (npc.Processor.Current == null)
                                {
                                    patients.Add(patient);
                                    continue;
                                }
                                else if ((npc.Processor.Current as Observation)?.IsCollected == true)
                                {
                                    patients.Add(patient);
                                    continue;
                                }
                            }

                            // A patient already marked observed qualifies whatever the timing.
                            if ((patient.Data as PatientData).AlreadyObserved)
                            {
                                patients.Add(patient);
                                continue;
                            }
                        }
                    }
                    return patients.OrderByDescending(p => (p.Data as PatientData).Disease.BaseReward);
                }
            }
            catch (Exception)
            {
                Debug.LogWarning("[NPCController.GetPatientsForRoom Unable to read patient data... ]");
                return new List<Patient>();
            }
        }
        #endregion
    }
}
