/*
 * Builds and runs one hospital scene from a single HospitalData object. Awake wires the data
 * events to this component, and Load then fills that data from a save or a starter layout and
 * spawns level objects, rooms and NPCs in that order. A shared tick drives room construction
 * through PerformTick and fades the facade through TickFaccade. Facade materials are cached in a
 * static helper that every hospital instance shares. Data changes, finished builds and NPC changes
 * all route into a throttled Save.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using NonPlayerCharacter;
using PelnoLor.Animation;
using PelnoLor.Core;
using PelnoLor.Hospital.UI;
using Tutorial;
using PelnoLor.UI;
using PelnoLor.Exception;
using PelnoLor.Hospital.Data;
using PelnoLor.Processes;

namespace PelnoLor.Hospital
{
    public class Hospital : MonoBehaviour, ISaveable, ILoadable
    {
        /// <summary>
        /// Gates the diagnostic Debug.Log calls in the generation code; all instances share it.
        /// </summary>
        static bool log = false;

        public event HospitalEvent FaccadeChanged;
        public event HospitalEvent CreatedRoom;
        public event HospitalRoomEvent BuiltRoom;
        /// <summary>
        /// Static throttle shared by every hospital. Save asks IsValid before writing, and Reset is
        /// called after each write.
        /// </summary>
        static class SaveOverflowController
        {
            static DateTime lastTimeSaved;
            /// <summary>
            /// DateTime ticks are 100 ns, so 10000 ticks is one millisecond between saves.
            /// </summary>
            const long maximumTicks = 10000;
            const int maximumTries = 5;
            /// <summary>
            /// Reading this property has a side effect: it increments tries on every call. It is
            /// true once more than 1 ms has passed since the last Reset, or on the fifth call since
            /// then, so a burst of saves within 1 ms still writes every fifth request. Example:
            /// after Reset, calls 1 to 4 within the same millisecond return false, and call 5
            /// returns true.
            /// </summary>
            public static bool IsValid { get { return (++tries >= maximumTries) || ((DateTime.UtcNow - lastTimeSaved).Ticks > maximumTicks); } }
            public static void Reset()
            {
                lastTimeSaved = DateTime.UtcNow;
                tries = 0;
            }
            static int tries = 0;
        }
        
        /// <summary>
        /// Static cache of the facade materials, shared by all Hospital instances. An empty list
        /// means it is not yet initialized, so Clear forces the next fade to collect the materials
        /// again.
        /// </summary>
        static class FaccadeController
        {
            public static bool IsInitialized { get { return materials.Count != 0; } }
            public static void SetMaterials(params Material[] mats)
            {
                materials.Clear();
                AddMaterials(mats);
            }
            public static void AddMaterials(params Material[] mats)
            {
                materials.AddRange(mats);
            }
            public static void SetFloat(string name, float value)
            {
                // Only materials that expose the property are written, so mixed shaders on one
                // facade are tolerated.
                foreach(Material mat in materials.Where(m => m.HasProperty(name)))
                {
                    mat.SetFloat(name, value);
                }
            }
            public static float GetFloat(string name)
            {
                // Reads the value from the first material that has the property. It returns 0 when
                // none does, so a fade then starts from fully transparent.
                Material mat = materials.Where(m => m.HasProperty(name)).FirstOrDefault();
                return (mat != null) ? mat.GetFloat(name) : 0f;
            }
            public static void Clear()
            {
                materials.Clear();
            }

            static readonly List<Material> materials = new List<Material>();
        }

        private HospitalData data;
        /// <summary>
        /// Scene objects for each data level, in creation order. OnGenerateLevel appends to this
        /// list.
        /// </summary>
        private readonly List<HospitalLevel> levels = new List<HospitalLevel>();
        /// <summary>
        /// Room data whose BuildTick runs on every tick until OnBuildEnd queues it for removal. It
        /// starts with the lobby data.
        /// </summary>
        private readonly List<HospitalDataRoom> roomsBuilding = new List<HospitalDataRoom>();
        private readonly List<HospitalRoom> rooms = new List<HospitalRoom>();
        private readonly List<HospitalRoom> placeHolders = new List<HospitalRoom>();
        /// <summary>
        /// Finished rooms are parked here so PerformTick can remove them after it has enumerated
        /// roomsBuilding.
        /// </summary>
        private readonly List<HospitalDataRoom> toRemoveAfterTick = new List<HospitalDataRoom>();
        private HospitalRoof roof;
        private bool isListeningToTick = false;
        private HospitalLevel editLevel;

        private HospitalRoom breakRoom;
        
        public HospitalData Data
        {
            get { return data; }
            private set { data = value; }
        }         
        public HospitalLobby Lobby { get; private set; }
        public HospitalLevel EditLevel { get { return editLevel; } }
        /// <summary>
        /// Lazily filled list: the lobby, the roof, then all non-empty left rooms followed by all
        /// non-empty right rooms. The list is only rebuilt while it is empty. RemoveRoom takes
        /// entries out, and null entries, such as a missing roof, are dropped.
        /// </summary>
        public List<HospitalRoom> Rooms
        {
            get
            {
                if(rooms.Count == 0)
                {
                    rooms.Add(Lobby);
                    rooms.Add(Roof);
                    rooms.AddRange(levels.Where(l => !l.Left.Data.IsEmpty).Select(l => l.Left));
                    rooms.AddRange(levels.Where(l => !l.Right.Data.IsEmpty).Select(l => l.Right));
                    rooms.RemoveAll(r => r == null);
                }
                return rooms;
            }
        }
        public List<HospitalRoom> Placeholders
        {
            get { return placeHolders; }
        }
        public HospitalRoof Roof
        {
            get
            {
                if(roof == null)
                {
                    // Found once through the named ancestor lookup and then cached.
                    roof = this.GetComponentInAnchestorsByName<HospitalRoof>("HospitalRoof");
                }
                return roof;
            }
        }
        public HospitalRoom BreakRoom
        {
            get
            {
                if(breakRoom == null)
                {
                    // Caches the first room whose data is marked as a break room. AllBreakRooms
                    // below is queried fresh on every call.
                    breakRoom = Rooms.Where(r => r.Data.IsBreak).FirstOrDefault();
                }
                return breakRoom;
            }
        }
        public IEnumerable<HospitalRoom> AllBreakRooms
        {
            get
            {
                return Rooms.Where(r => r.Data.IsBreak);
            }
        }
        public List<HospitalLevel> Levels { get { return levels; } }
        public bool IsFaccedeVisible { get; private set; }
        /// <summary>
        /// Example: 3 levels with a level height of 4 gives (3 + 1) * 4 = 16. This is the same
        /// offset RefreshEditLevel uses to place the edit level.
        /// </summary>
        public float Height { get { return (Levels.Count + 1) * HospitalLevel.Height; } }
        public float Width { get { return HospitalLevel.Width; } }
        
        public bool IsSaved { get; private set; }
        public bool IsLoaded { get; private set; }

        void Awake()
        {
            // Starts the save throttle window when the hospital wakes.
            SaveOverflowController.Reset();
            IsFaccedeVisible = true;
            // HospitalLevel.Width and Height are static, so the lobby mesh is measured only while
            // they are still zero. Later instances reuse those values.
            bool scanForResources = HospitalLevel.Width == 0 || HospitalLevel.Height == 0;
            Lobby = this.GetComponentInChildren<HospitalLobby>(true);
            if(Lobby == null)
            {
                throw new HospitalException("Unable to find the Lobby!");
            }
            Lobby.Hospital = this;
            Roof.Hospital = this;
            rooms.Add(Lobby);
            
            // Lobby data is created with the fixed id lobby/center/-1 and added to roomsBuilding,
            // so its build ticks run like any other room's.
            HospitalDataRoom lobbyData = new HospitalDataRoom();
            lobbyData.SetId("lobby", "center", -1);
            roomsBuilding.Add(lobbyData);
            Lobby.Setup(lobbyData);
            lobbyData.BuildFinished += OnBuildEnd;
            lobbyData.Changed += OnChanged;

            // Data starts as a lobby-only hospital. AsyncLoad later fills this same instance with
            // FromJsonOverwrite, so the handlers subscribed here stay attached.
            Data = new HospitalData(lobbyData);
            Data.CreatedLevel += OnGenerateLevel;
            Data.Changed += Save;
            // The lambda throws away the NPC trigger and uses the throttled Save. Because the
            // event is static, Save guards against a destroyed hospital.
            NPC.HasChanged += (trigger) => Save();
            if(scanForResources)
            {
                // Takes the widest mesh under the lobby, including inactive children, and uses its
                // bounds as the size of every level. Without a mesh the hospital cannot lay out
                // floors, so it throws.
                var widest = GameUtility.FindWidest(Lobby.GetComponentsInChildren<MeshFilter>(true).Select(v => v.mesh).ToArray());
                if(widest != null)
                {
                    HospitalLevel.Width = widest.bounds.size.x;
                    HospitalLevel.Height = widest.bounds.size.y;
                }
                else
                {
                    throw new HospitalException("Unable to find a mesh in for the Lobby!");
                }
            }            
            HospitalController.Instance.OnModeChanged += SetEditMode;
            // The edit level is created hidden. RefreshEditLevel positions and shows it once
            // loading has finished.
            AddEditLevel();
            Activate(true);
        }

        public void Setup(int number)
        {
            // The GameObject name doubles as the save key used by AsyncLoad and Save, so each
            // number maps to its own saved hospital.
            name = "Hospital - " + number;
        }
        
        public void HideFaccade()
        {
            // Only moves the camera: it centers horizontally and zooms to 0.19. Facade visibility
            // is not touched here.
            CameraControl.Instance.CenterHorizontal();
            CameraControl.Instance.ZoomTo(0.19f);
        }

        /// <summary>
        /// Runs on each game or tutorial tick while a fade is active. It moves _Alpha 10 percent of
        /// the remaining distance toward the target, so the fade length depends on the tick rate,
        /// not on deltaTime. Example fading in from 0: 0.1, 0.19, 0.271, and so on. The remainder
        /// is 0.9^n, which first drops below 0.025 on tick 36, when the value snaps to 1.
        /// </summary>
        void TickFaccade(float deltaTime)
        {
            // Collects materials lazily, because OnCreateRoom clears the cache whenever a room is
            // created.
            if(!FaccadeController.IsInitialized)
            {
                var materialsList = new List<Material>();
                materialsList.AddRange(Lobby.Faccade.GetComponent<MeshRenderer>().materials);
                materialsList.AddRange(editLevel.Faccade.GetComponent<MeshRenderer>().materials);
                foreach(var level in Levels)
                {
                    materialsList.AddRange(level.Faccade.GetComponent<MeshRenderer>().materials);
                }
                FaccadeController.SetMaterials(materialsList.ToArray());
            }
            if(FaccadeController.IsInitialized)
            {
                var progress = Mathf.Lerp(FaccadeController.GetFloat("_Alpha"), IsFaccedeVisible ? 1 : 0, .1f);
                // Within 0.025 of the target, the value snaps to it and the method unsubscribes
                // itself, ending the fade.
                if(Mathf.Abs(progress - (IsFaccedeVisible? 1 : 0)) <= 0.025f)
                {
                    progress = IsFaccedeVisible? 1 : 0;
                    // Facades are switched off only after a fade-out completes, so they stay
                    // visible while fading.
                    if(!IsFaccedeVisible)
                    {
                        Lobby.Faccade.SetActive(false);
                        editLevel.Faccade.SetActive(false);
                        foreach(var level in Levels)
                        {
                            level.Faccade.SetActive(false);
                        }
                    }
                    GameController.Tick -= TickFaccade;
                    GameController.TutorialTick -= TickFaccade;
                }
                FaccadeController.SetFloat("_Alpha", progress);
            }
        }

        /// <summary>
        /// Shows every facade at full alpha in one step without a fade. Unlike ShowFaccade, it
        /// raises no FaccadeChanged event and does not toggle the statue.
        /// </summary>
        public void ActivateFaccadeInstant()
        {
            SoundManager.Instance.TurnVolumeOff();
            if(!FaccadeController.IsInitialized)
            {
                var materialsList = new List<Material>();
                materialsList.AddRange(Lobby.Faccade.GetComponent<MeshRenderer>().materials);
                materialsList.AddRange(editLevel.Faccade.GetComponent<MeshRenderer>().materials);
                foreach(var level in Levels)
                {
                    materialsList.AddRange(level.Faccade.GetComponent<MeshRenderer>().materials);
                }
                FaccadeController.SetMaterials(materialsList.ToArray());
            }
            if(FaccadeController.IsInitialized)
            {
                Lobby.Faccade.SetActive(true);
                EditLevel.Faccade.SetActive(true);
                foreach(var level in Levels)
                {
                    level.Faccade.SetActive(true);
                }
                FaccadeController.SetFloat("_Alpha", 1);
                IsFaccedeVisible = true;
            }
        }
        
        public void ActivateFaccade()
        {
            // Sound is muted while the facade is shown and restored when it is hidden.
            ShowFaccade(true);
        }

        public void DeactivateFaccade()
        {
            ShowFaccade(false);
            SoundManager.Instance.TurnVolumeOn();
        }

        private void ShowFaccade(bool show)
        {
            if(show)
            {
                SoundManager.Instance.TurnVolumeOff();
            }
            else
            {
                SoundManager.Instance.TurnVolumeOn();
            }
            // The environment statue follows facade visibility even when the state does not
            // change.
            HospitalController.Instance.Environment.SetStatueActive(show);
            // Only a real change starts a fade. When showing, the facades are enabled before the
            // fade-in so it is visible. When hiding, they stay enabled until TickFaccade disables
            // them at alpha 0.
            if(IsFaccedeVisible != show)
            {
                if(show)
                {
                    Lobby.Faccade.SetActive(show);
                    editLevel.Faccade.SetActive(show);
                    foreach(var level in Levels)
                    {
                        level.Faccade.SetActive(show);
                    }
                }
                GameController.Tick += TickFaccade;
                GameController.TutorialTick += TickFaccade;
                IsFaccedeVisible = show;
                // The tutorial check runs only when the TutorialsEnabled preference is 1. It
                // defaults to 0, meaning off.
                if(PlayerPrefs.GetInt("TutorialsEnabled", 0) == 1)
                {
                    TutorialChecker.InvokeTutorial();
                }
                if(FaccadeChanged != null)
                {
                    FaccadeChanged.Invoke();
                }
            }
        }

        private void AddEditLevel()
        {
            // The edit level comes from the same prefab as real levels but is set up with the
            // current level count and kept inactive. It is not part of the levels list.
            editLevel = GameObject.Instantiate(PrefabResources.Instance.Get("Prefabs/HospitalLevel")).GetComponent<HospitalLevel>();
            editLevel.transform.SetParent(transform, false);
            editLevel.SetupAsEditLevel(levels.Count);
            editLevel.gameObject.SetActive(false);
        }
        private void AddEditLevel(string side)
        {

        }
        
        void SetEditMode(bool editMode)
        {
            // The incoming mode flag is overwritten. The edit level is shown only when no existing
            // level reports a free spot, whatever mode was passed in.
            editMode = Levels.Where(l => l.HasFreeSpot).FirstOrDefault() == null;
            if(editLevel != null)
            {
                editLevel.gameObject.SetActive(editMode);
            }
        }

        /// <summary>
        /// Called for each data level, both from GenerateFromLevels during load and through
        /// Data.CreatedLevel. The scene level is appended to levels, and its room-creation events
        /// are routed to OnCreateRoom.
        /// </summary>
        void OnGenerateLevel(HospitalDataLevel data)
        {
            HospitalLevel level = GameObject.Instantiate(PrefabResources.Instance.Get("Prefabs/HospitalLevel")).GetComponent<HospitalLevel>();
            levels.Add(level);
            level.transform.SetParent(transform, false);
            level.Setup(data);
            // Facades of levels made before loading finishes start visible. Levels added afterward
            // start hidden.
            level.Faccade.SetActive(!IsLoaded);
            // Adds the new facade materials to the shared cache so a fade in progress also covers
            // this level.
            FaccadeController.AddMaterials(level.Faccade.GetComponent<MeshRenderer>().materials);
            data.OnCreateLeft += OnCreateRoom;
            data.OnCreateRight += OnCreateRoom;
            // After load, each new level pushes the edit level above it.
            if(IsLoaded)
            {
                RefreshEditLevel();
            }
        }

        private void RefreshEditLevel()
        {
            if(editLevel == null) return;
            // Places the edit level above the top real level. Example: with 3 levels and a level
            // height of 4, it sits at y = 16.
            editLevel.transform.localPosition = new Vector3(0, HospitalLevel.Height * (levels.Count + 1), 0);
            editLevel.transform.SetAsLastSibling();
            editLevel.gameObject.SetActive(true);
        }

        /// <summary>
        /// Non-empty rooms join roomsBuilding so PerformTick advances their construction. The
        /// facade cache is cleared so the next fade picks up the new materials.
        /// </summary>
        void OnCreateRoom(HospitalDataRoom data)
        {
            if(data != null && !data.IsEmpty)
            {
                roomsBuilding.Add(data);
            }
            FaccadeController.Clear();
            data.Changed += OnChanged;
            data.BuildReady += OnBuildEnd;
            // CreatedRoom is raised only outside a room swap and only after the
            // HospitalInitialized flag is set at the end of AsyncLoad, so restoring a save does
            // not raise it.
            if(CreatedRoom != null && !HospitalRoom.Swap.IsEnabled && RuntimePrefs.Get<bool>("HospitalInitialized", false))
            {
                CreatedRoom.Invoke();
            }
        }

        /// <summary>
        /// A duplicate finish, or one for a room not in roomsBuilding, is ignored for removal and
        /// for BuiltRoom. The room is still linked to the waiting queue and the hospital is saved
        /// either way.
        /// </summary>
        void OnBuildEnd(HospitalDataRoom data)
        {
            if(roomsBuilding.Contains(data) && !toRemoveAfterTick.Contains(data))
            {
                toRemoveAfterTick.Add(data);
                if(BuiltRoom != null)
                {
                    BuiltRoom.Invoke(data);
                }
            }
            data.SetBreakRoom(Data.Waitingqueue);
            Save();
        }

        void OnChanged(HospitalDataRoom data)
        {
            Save();
        }

        public void Activate(bool active)
        {
            ListenToTick(active);
        }

        /// <summary>
        /// The isListeningToTick flag makes repeated calls idempotent, so PerformTick is never
        /// subscribed twice.
        /// </summary>
        void ListenToTick(bool listen)
        {
            if(listen && !isListeningToTick)
            {
                GameController.Tick += PerformTick;
                GameController.TutorialTick += PerformTick;
                isListeningToTick = true;
            }
            else if(!listen && isListeningToTick)
            {
                GameController.Tick -= PerformTick;
                GameController.TutorialTick -= PerformTick;
                isListeningToTick = false;
            }
        }

        /// <summary>
        /// Performs the rooms building and removes them from the list if finished.
        /// </summary>
        void PerformTick(float deltaTime)
        {
            // A finishing room calls OnBuildEnd, which only queues it. Removal happens after this
            // loop, so roomsBuilding is never modified while it is enumerated.
            foreach(var data in roomsBuilding)
            {
                data.BuildTick();
            }
            if(toRemoveAfterTick.Count != 0)
            {
                roomsBuilding.RemoveAll((r) => toRemoveAfterTick.Contains(r));
                toRemoveAfterTick.Clear();
            }
        }

        bool isLoading = false;
        /// <summary>
        /// Safe to call repeatedly: it returns once loaded, and the isLoading flag makes sure only
        /// one AsyncLoad coroutine ever starts.
        /// </summary>
        public void Load()
        {
            if(IsLoaded) return;
            if(!isLoading)
            {
                StartCoroutine(AsyncLoad());
                isLoading = true;
            }
        }

        IEnumerator AsyncLoad()
        {
            // Reads the JSON saved under this GameObject's name. With no save, the starter layout
            // is serialized so both paths go through the same JSON overwrite.
            string load = SaveHandler.Module.Get<string>(name);
            if(string.IsNullOrEmpty(load))
            {                
                load = JsonUtility.ToJson(CreateInitialHospital());
            }
            // The yields between steps spread the parse, the room build and the NPC spawn over
            // separate frames.
            yield return null;
            JsonUtility.FromJsonOverwrite(load, Data);
            yield return null;
            GenerateHospitalFromData();
            yield return null;
            GenerateNPCsFromData(0f);
            yield return null;
            // IsLoaded turns true only after rooms and NPCs exist. Save ignores requests until
            // then, so the half-built state is never written.
            IsLoaded = true;
            RuntimePrefs.Set("HospitalInitialized", true, true);
            RefreshEditLevel();
            // The doctor training button is set up with the number of doctors currently on the
            // roof.
            this.GetComponentInAnchestorsByName<TrainingMenuButton>("btn_DoctorTrainingMenu").Setup(this, NonPlayerCharacter.NPCController.Instance.CountDoctorsOnRoof());
        }

        /// <summary>
        /// Starter layout: a lobby with its animation paths, a roof, and one level whose right side
        /// is an instantly finished general_medical_practice staffed by one male doctor. Build(1),
        /// BuildEnd and SetBuildFinished are called in that order to complete a room without
        /// waiting.
        /// </summary>
        HospitalData CreateInitialHospital()
        {   
            HospitalDataRoom lobby = new HospitalDataRoom();
            lobby.SetId("lobby", "center", -1);
            lobby.SetHolderPaths(AnimationContainer.Instance.GetAllPathsForRoom("lobby", "center"));
            HospitalData startData = new HospitalData(lobby);
            startData.Roof.SetId("roof", "center", -1);
                        
            HospitalDataLevel level = startData.GenerateLevel();
            level.SetRight("general_medical_practice");
            level.Right.Build(1);
            level.Right.BuildEnd();
            level.Right.SetBuildFinished();
            
            DoctorData doctorData = NPCFactory.CreateDoctorData(NPCGenders.Male, "MaleDoc_1", false);
            level.Right.Holder.Add(doctorData);
            return startData;
        }

        /// <summary>
        /// Builds the starter layout plus a break room on the first level's left holding four
        /// exhausted doctors. The starter doctor is also exhausted. Six more levels follow, each
        /// with two general practices, except the last, whose left room is pharmacy_01 at level 4
        /// and has no doctor. That gives 7 levels and 1 + 4 + 5 + 6 = 16 exhausted doctors.
        /// </summary>
        HospitalData CreateBreakRoomHospital()
        {
            List<DoctorData> docList = new List<DoctorData>();
            for(int i=0;i<4;i++)
            {
                var doc = NPCFactory.CreateDoctorData(NPCGenders.Male, "", false);
                doc.SetExhausted();
                docList.Add(doc);
            }

            HospitalData startData = CreateInitialHospital();
            startData.Current.Right.Holder.Slots.First<DoctorData>().SetExhausted();
            startData.Current.SetLeft("break");
            startData.Current.Left.Build(1);
            startData.Current.Left.BuildEnd();
            startData.Current.Left.SetBuildFinished();
            docList.ForEach((d)=>  { startData.Current.Left.Holder.Add(d); });

            for(int i = 0; i <= 5; i++)
            {
                var level = startData.GenerateLevel();
                if(i == 5)
                {
                    level.SetLeft("pharmacy_01");
                    level.Left.Level = 4;                    
                }
                else
                {
                    level.SetLeft("general_medical_practice");                    
                }
                level.Left.Build(1);
                level.Left.BuildEnd();
                level.Left.SetBuildFinished();                
                level.SetRight("general_medical_practice");
                level.Right.Build(1);
                level.Right.BuildEnd();
                level.Right.SetBuildFinished();
                if(i != 5)
                {
                    var leftDoctor = NPCFactory.CreateDoctorData(NPCGenders.Male, "", false);
                    leftDoctor.SetExhausted();
                    level.Left.Holder.Add(leftDoctor);
                }
                var rightDoctor = NPCFactory.CreateDoctorData(NPCGenders.Male, "", false);
                rightDoctor.SetExhausted();
                level.Right.Holder.Add(rightDoctor);
            }

            return startData;
        }

        public void Save()
        {
            // Unity's overloaded == makes this true for a destroyed hospital, so static-event
            // callbacks after destruction do nothing.
            if((this == null) || (SaveHandler.Module == null)) return;
            // The throttled path writes only after loading and only when the throttle allows it.
            // Each write restarts the throttle window.
            if(IsLoaded && SaveOverflowController.IsValid)
            {
                var currJson = JsonUtility.ToJson(Data, false);
                SaveHandler.Module.Set(this.name, currJson);
                SaveOverflowController.Reset();
            }
        }
        /// <summary>
        /// Explicit save: it skips both the IsLoaded check and the throttle, but still resets the
        /// throttle window.
        /// </summary>
        public void Save(string trigger)
        {
            if((this == null) || (SaveHandler.Module == null)) return;

            var currJson = JsonUtility.ToJson(Data, false);
            SaveHandler.Module.Set(this.name, currJson);
            SaveOverflowController.Reset();
            Debug.Log("Save Hospital from " + trigger);
        }

        /// <summary>
        /// Binds the lobby and roof components to their loaded data. The lobby, roof and waiting
        /// queue are registered with Data.ListenTo before the levels are rebuilt.
        /// </summary>
        void GenerateHospitalFromData()
        {
            Lobby.SetData(Data.Lobby);
            Roof.SetData(Data.Roof);
            Data.ListenTo(Data.Lobby);
            Data.ListenTo(Data.Roof);
            Data.ListenTo(Data.Waitingqueue);
            GenerateFromLevels();
        }

        /// <summary>
        /// Rebuilds level objects and rooms from the loaded data. Rooms listed in Data.Rooms but
        /// not matched by Identifier on any level are treated as orphans. They are placed into free
        /// sides of existing levels, or into newly generated levels. Any room still unplaced after
        /// that triggers an error dialog and an exception.
        /// </summary>
        void GenerateFromLevels()
        {
            var emptyLevels = new List<HospitalDataLevel>();
            // Copy of all known room data. Each room found on a level is struck off, so what
            // remains are orphans.
            var remainingRoomData = new List<HospitalDataRoom>(Data.Rooms);

            int count = 0;
            foreach(var level in Data.Levels)
            {
                Data.ListenTo(level);
                OnGenerateLevel(level);
                
                if(log) Debug.Log("[Hospital.GenerateFromLevels : Level(" + level.Index + ")]");
                // A level with both sides empty is added to emptyLevels twice, once per side.
                if(!level.Left.IsEmpty)
                {
                    if(log) Debug.Log("[Hospital.GenerateFromLevels : Left(" + level.Left.RoomId + ")]");
                    //avoid duplication when restoring data from file
                    var dataClone = remainingRoomData.Where(r => r.Identifier == level.Left.Identifier).FirstOrDefault();
                    if(dataClone != null)
                    {
                        remainingRoomData.Remove(dataClone);
                    }
                    //restore room
                    level.SetLeft(level.Left.RoomId);
                    level.Left.SetBreakRoom(Data.Waitingqueue);
                    count++;
                    // An unfinished build resumes with its saved remaining time. A built room that
                    // is still locked is put back into its ready-to-unlock state.
                    if(!level.Left.Builded)
                    {
                        level.Left.Build(level.Left.RemainingTime);
                        level.Left.BuildFinished += OnBuildEnd;
                    }
                    else if(level.Left.Builded && !level.Left.Unlocked)
                    {
                        level.Left.SetBuildReadyAfterLoad();
                    }
                }
                else
                {
                    emptyLevels.Add(level);
                    if(log) Debug.Log("[Hospital.GenerateFromLevels : Left(empty)]");
                }
                 //Right
                if(!level.Right.IsEmpty) //if not empty, restore the room
                {
                    if(log) Debug.Log("[Hospital.GenerateFromLevels : Right(" + level.Right.RoomId + ")]");
                    //avoid duplication when restoring data from file
                    var dataClone = remainingRoomData.Where(r => r.Identifier == level.Right.Identifier).FirstOrDefault();
                    if(dataClone != null)
                    {
                        remainingRoomData.Remove(dataClone);
                    }
                    //restore room
                    level.SetRight(level.Right.RoomId);
                    level.Right.SetBreakRoom(Data.Waitingqueue);
                    count++;
                    if(!level.Right.Builded)
                    {
                        level.Right.Build(level.Right.RemainingTime);
                        level.Right.BuildFinished += OnBuildEnd;
                    }
                    else if(level.Right.Builded && !level.Right.Unlocked)
                    {
                        level.Right.SetBuildReadyAfterLoad();
                    }
                }
                else
                {
                    emptyLevels.Add(level);
                    if(log) Debug.Log("[Hospital.GenerateFromLevels : Right(empty)]");
                }
            }
            
            if(log) Debug.Log("[Hospital.GenerateFromLevels : Recognized empty Levels(" + emptyLevels.Count + ") and remaining Rooms(" + remainingRoomData.Count + ")");
            if(remainingRoomData.Count != 0)
            {
                int x = 0;
                HospitalDataLevel level = null;
                var remainingList = new List<HospitalDataRoom>(remainingRoomData);
                foreach(var roomData in remainingList)
                {
                    if(roomData == null) continue;
                    // Without free sides, orphans fill generated levels right side first, then
                    // left. Example with orphans A, B and C: A goes to the right of a new level
                    // L1, B to the left of L1, and x resets to 0 so C opens a new level L2 on the
                    // right.
                    if(emptyLevels.Count == 0)
                    {
                        if(x == 0)
                        {
                            level = Data.GenerateLevel();
                            x++;
                        }
                        if(level != null)
                        {
                            if(x == 1)
                            {
                                roomData.SetSide("right");
                                level.OverrideRoom("right", roomData);
                                level.SetRight(roomData.RoomId);
                                level.Right.SetBreakRoom(Data.Waitingqueue);
                                if(!level.Right.Builded)
                                {
                                    level.Right.Build(level.Right.RemainingTime);
                                    level.Right.BuildFinished += OnBuildEnd;
                                }
                                else if(level.Right.Builded && !level.Right.Unlocked)
                                {
                                    level.Right.SetBuildReadyAfterLoad();
                                }
                                remainingRoomData.Remove(roomData);
                                x++;
                            }
                            else if (x==2)
                            {
                                roomData.SetSide("left");
                                level.OverrideRoom("left", roomData);
                                level.SetLeft(roomData.RoomId);
                                level.Left.SetBreakRoom(Data.Waitingqueue);
                                if(!level.Left.Builded)
                                {
                                    level.Left.Build(level.Left.RemainingTime);
                                    level.Left.BuildFinished += OnBuildEnd;
                                }
                                else if(level.Left.Builded && !level.Left.Unlocked)
                                {
                                    level.Left.SetBuildReadyAfterLoad();
                                }
                                remainingRoomData.Remove(roomData);
                                x = 0;
                            }                            
                        }
                    }
                    else
                    {
                        // Free sides come from the front of emptyLevels. The left side is checked
                        // before the right, and each placement removes one entry.
                        var emptyLevel = emptyLevels.First();
                        //left room
                        if(emptyLevel.Left.IsEmpty)
                        {
                            remainingRoomData.Remove(roomData);
                            emptyLevels.Remove(emptyLevel);
                            roomData.SetSide("left");
                            emptyLevel.OverrideRoom("left", roomData);
                            emptyLevel.SetLeft(roomData.RoomId);
                            emptyLevel.Left.SetBreakRoom(Data.Waitingqueue);
                            if(!emptyLevel.Left.Builded)
                            {
                                emptyLevel.Left.Build(emptyLevel.Left.RemainingTime);
                                emptyLevel.Left.BuildFinished += OnBuildEnd;
                            }
                            else if(emptyLevel.Left.Builded && !emptyLevel.Left.Unlocked)
                            {
                                emptyLevel.Left.SetBuildReadyAfterLoad();
                            }
                            count++;
                        }//right room
                        else if(emptyLevel.Right.IsEmpty)
                        {
                            remainingRoomData.Remove(roomData);
                            emptyLevels.Remove(emptyLevel);
                            roomData.SetSide("right");
                            emptyLevel.OverrideRoom("right", roomData);
                            emptyLevel.SetRight(emptyLevel.Right.RoomId);
                            emptyLevel.Right.SetBreakRoom(Data.Waitingqueue);
                            if(!emptyLevel.Right.Builded)
                            {
                                emptyLevel.Right.Build(emptyLevel.Right.RemainingTime);
                                emptyLevel.Right.BuildFinished += OnBuildEnd;
                                
                            }
                            else if(emptyLevel.Right.Builded && !emptyLevel.Right.Unlocked)
                            {
                                emptyLevel.Right.SetBuildReadyAfterLoad();
                            }
                            count++;
                        }
                    }
                }
            }
            // Orphans that could not be placed open an error dialog with code 108. The exception
            // then lists the unplaced room ids and the remaining empty levels.
            if(remainingRoomData.Count > 0)
            {
                GameObject errorGO = GameObject.Instantiate(PrefabResources.Instance.Get("Prefabs/UI/Tooltips/ErrorNotification"));
                errorGO.transform.SetParent(ErrorLayer.Instance.transform, false);
                errorGO.GetComponent<ErrorDialog>().Open(108);
                string remainingIDs = string.Empty;
                foreach(var remain in remainingRoomData)
                {
                    remainingIDs += remain.RoomId + ";";
                }
                string remainingLevels = string.Empty;
                foreach(var level in emptyLevels)
                {
                    string leftText = "left(";
                    if(level.Left.IsEmpty)
                    {
                        leftText += "empty), ";
                    }
                    else
                    {
                        leftText += level.Left.RoomId + "), ";
                    }
                    string rightText = "right(";
                    if(level.Right.IsEmpty)
                    {
                        rightText += "empty)";
                    }
                    else
                    {
                        rightText += level.Right.RoomId + ")";
                    }
                    remainingLevels += level.Index + " : " + leftText + rightText + ";";
                }
                throw new System.Exception("[Hospital is unable to build rooms(" + remainingIDs + ") in levels(" + remainingLevels + ").]");
            }
        }

        /// <summary>
        /// Spawns NPC objects for every stored NPC and then fixes each one's room, state and
        /// position. Any exception is logged rather than rethrown, so AsyncLoad still marks the
        /// hospital as loaded.
        /// </summary>
        void GenerateNPCsFromData(float deltaTime)
        {
            if(log) Debug.Log("GenerateNPCsFromData");
            try
            {
                HospitalRoom breakRoom = HospitalController.Instance.Active.BreakRoom;
                var npcs = new List<NPC>();
                    
                // Spawn order: waiting-queue doctors, then lobby occupants, roof doctors, and each
                // level's left and right holders. Every occupant except the waiting-queue doctors
                // is attached to its holder.
                foreach(var doctorData in Data.Waitingqueue)
                {
                    var doc = NPCController.Instance.CreateDoctor(doctorData);
                    npcs.Add(doc);
                }

                foreach(var npcData in Data.Lobby.Holder.Slots)
                {
                    if(npcData is DoctorData)
                    {
                        npcs.Add(NPCController.Instance.CreateDoctor(npcData));
                    }
                    else
                    {
                        npcs.Add(NPCController.Instance.Create(npcData));
                    }
                    npcData.AttachTo(Data.Lobby.Holder);
                }
                
                foreach(var npcData in Data.Roof.Holder.Slots)
                {
                    NPC npc = NPCController.Instance.CreateDoctor(npcData);
                    npcs.Add(npc);
                    npcData.AttachTo(Data.Roof.Holder);
                }

                foreach(var level in Data.Levels)
                {
                    if(!level.Left.IsEmpty)
                    {
                        foreach(var npcData in level.Left.Holder.Slots)
                        {
                            if(npcData is DoctorData)
                            {
                                npcs.Add(NPCController.Instance.CreateDoctor(npcData));
                            }
                            else
                            {
                                npcs.Add(NPCController.Instance.Create(npcData));
                            }
                            npcData.AttachTo(level.Left.Holder);
                        }
                    }
                    if(!level.Right.IsEmpty)
                    {
                        foreach(var npcData in level.Right.Holder.Slots)
                        {
                            if(npcData is DoctorData)
                            {
                                npcs.Add(NPCController.Instance.CreateDoctor(npcData));
                            }
                            else
                            {
                                npcs.Add(NPCController.Instance.Create(npcData));
                            }
                            npcData.AttachTo(level.Right.Holder);
                        }
                    }
                }

                // Iterates over a copy because patients without a holder are removed from npcs
                // inside the loop.
                List<NPC> npcsTmp = new List<NPC>(npcs);
                foreach(var npc in npcsTmp)
                {
                    if(npc == null)
                    {
                        if(log) Debug.LogWarning("[Hospital.GenerateNPCsFromData : NULL REF on NPC]");
                        continue;
                    }
                    // Doctors waiting in the queue only attach to the queue and skip the room and
                    // position fixes.
                    if(npc is Doctor && Data.Waitingqueue.Contains(npc.Data))
                    {
                        (npc as Doctor).AttachToWaitingQueue(null, null);
                        continue;
                    }
                    // Realigns the scene room with the holder recorded in the data, searching the
                    // active hospital's rooms.
                    if(npc.CurrentRoom.Data != npc.Data.Holder.Parent)
                    {
                        var roomFound = HospitalController.Instance.Active.Rooms.Where(r => r.Data == npc.Data.Holder.Parent).FirstOrDefault();
                        if(log) Debug.LogWarning("[Hospital.GenerateNPCsFromData(found npc(" + npc.Data.Name + ") not matching his currentRoom(" + npc.CurrentRoom.name + ") with holder(" + roomFound.name + "))]");
                        if(roomFound != null)
                        {
                            npc.SetCurrentRoom(roomFound);
                        }
                        else
                        {
                            if(log) Debug.LogWarning("[Hospital.GenerateNPCsFromData(unable to find room...)]");
                        }
                    }
                    if(npc is Doctor)
                    {
                        // Training outside the roof is completed at once with SetTrained, and
                        // recovery outside a break room with SetRecovered.
                        var training = npc.Data.Processor.FirstOrDefault<Training>();
                        if(training != null)
                        {
                            if(log) Debug.Log("[Hospital.GenerateNPCsFromData :  Doc(" + npc.Data.Name + ") during training(" + training + ").]");
                            if(!npc.CurrentRoom.Data.IsRoof)
                            {
                                if(log) Debug.LogWarning("[Hospital.GenerateNPCsFromData : Found trained Doc (" + npc.Data.Name + ") without being on roof...]");
                                (npc.Data as DoctorData).SetTrained();
                            }
                        }
                        var recovery = npc.Data.Processor.FirstOrDefault<Recovery>();
                        if(recovery != null)
                        {
                            if(log) Debug.Log("[Hospital.GenerateNPCsFromData :  Doc(" + npc.Data.Name + ") during recovery(" + recovery + ").]");
                            if(!npc.CurrentRoom.Data.IsBreak)
                            {
                                if(log) Debug.LogWarning("[Hospital.GenerateNPCsFromData : Found recovered Doc (" + npc.Data.Name + ") without being in breakroom...]");
                                (npc.Data as DoctorData).SetRecovered();
                            }
                        }
                    }
                    
                    // An NPC whose holder has no parent room is discarded if it is a patient. A
                    // doctor instead gets the lobby as its holder's parent.
                    if(npc.Data.Holder.Parent == null)
                    {           
                        if(npc is Patient)
                        {
                            npcs.Remove(npc);
                            NPCController.Instance.Remove(npc);
                            Destroy(npc.gameObject);
                            continue;    
                        }
                        else
                        {
                            npc.Data.Holder.Parent = data.Lobby;
                        }
                    }
                    // Lobby doctors snap to the lobby entrance animation and roof NPCs to a random
                    // roof point. Everyone else snaps to their holder's path.
                    if(npc.Data.Holder.Parent.IsLobby && npc is Doctor)
                    {
                        npc.SnapTo(NPC.GeneralAnimations.Lobby.Enter);
                    }
                    else if(npc.Data.Holder.Parent.IsRoof)
                    {
                        npc.SnapTo(Roof.GetRandomPoint());
                    }
                    else
                    {
                        npc.SnapTo(npc.Data.Holder.GetPath(npc.Data));
                    }
                }
                RuntimePrefs.Set("InstantiatedNPCs", true, true);
                StartCoroutine(NPCController.Instance.InvokeProcesses());

                // Doctors are registered with DoctorController only when that controller reports
                // it is unused, so a reload does not add them twice.
                if(DoctorController.Instance.IsUnused)
                {
                    foreach(var doc in npcs.OfType<Doctor>())
                    {
                        DoctorController.Instance.Add(doc.Data as DoctorData);
                    }
                }
            }
            catch(System.Exception ex)
            {
                Debug.LogException(ex);
            }
        }
        
        public HospitalRoom FindRoom(int holderIdentifier)
        {
            // Matches on the holder's identifier. FindProducingRoom below matches on the room
            // data's own Identifier.
            return Rooms.Where(r => r.Data.Holder.Identifier == holderIdentifier).FirstOrDefault();
        }
        public HospitalRoom FindProducingRoom(int producingRoomIdentifier)
        {
            return Rooms.Where(r => r.Data.Identifier == producingRoomIdentifier).FirstOrDefault();
        }

        public HospitalRoom FindBestTreatmentRoom(bool hasPatient = false, bool hasDoctor = false)
        {
            // Both flags must match exactly. With the defaults, this returns the first
            // doctor-attachable room with neither a doctor nor a patient.
            return Rooms.Where(r => r.Data.IsDoctorAttachable && (r.Data.Holder.Slots.Contains<DoctorData>() == hasDoctor && r.Data.Holder.Slots.Contains<PatientData>() == hasPatient)).FirstOrDefault();
        }

        public bool CheckRoomNPCFitsTo(string roomId, NPCData data)
        {
            // True if any room with this id lacks an occupant of the same kind. NPC types other
            // than doctor and patient always return false.
            if(data is DoctorData)
            {
                return Rooms.Where(r => r.Data.RoomId == roomId && !r.Data.Holder.Slots.Contains<DoctorData>()).FirstOrDefault() != null;
            }
            else if(data is PatientData)
            {
                return Rooms.Where(r => r.Data.RoomId == roomId && !r.Data.Holder.Slots.Contains<PatientData>()).FirstOrDefault() != null;
            }
            return false;
        }

        /// <summary>
        /// Picks a level for an NPC to walk to, never the break room's level. With more than two
        /// candidates there is a 12.5 percent chance of moving to a different random level.
        /// Otherwise the old level is kept, or a random one is chosen when there was none. It
        /// returns null when no level qualifies.
        /// </summary>
        public HospitalLevel FindCorridor(HospitalLevel old)
        {
            IEnumerable<HospitalLevel> levels;
            if(BreakRoom == null)
            {
                levels = Levels;
            }
            else
            {
                levels = Levels.Where(l => !l.Equals(BreakRoom.Level));
            }
            if(levels.Count() == 0) return null; //return directly in case of no viable level available
            if(UnityEngine.Random.Range(0f, 1f) <= 0.125f && levels.Count() > 2) //occasionally switch to another level if enough levels are available
            { 
                return levels.Where(l => !l.Equals(old)).Random(); //random level without use of break-level
            }
            else if(old == null) //in case of no level before, just return a random one
            {
                return levels.Random();
            }
            return old; //in other case (like multiple levels available + should change, but random turns on false) return old
        }
        
        public void RemoveRoom(HospitalRoom room)
        {
            // Removes the room only from the cached Rooms list. Levels and data are left
            // untouched.
            if(rooms.Contains(room))
            {
                rooms.Remove(room);
            }
        }
    }
    
}
