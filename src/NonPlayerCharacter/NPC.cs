/*
 * Defines the shared base for hospital characters, which binds an NPCData record to a scene
 * object, moves it along animation paths, broadcasts static lifecycle events and keeps the
 * processes it is attached to. Awake hooks the nested path driver to the game tick events and
 * builds the character's user interface. Initialize must then be called once with the data: it
 * runs the subclass hooks and subscribes to the driver's events. On each tick the driver
 * interpolates along the current path and reports the movement to OnDriverMoved, which updates
 * facing, the stand or walk state, and both the transform and the stored data position. The nested
 * GeneralAnimations class lazily caches shared paths.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PelnoLor;
using PelnoLor.Animation;
using PelnoLor.Events;
using PelnoLor.Hospital;
using PelnoLor.Hospital.UI;
using PelnoLor.Processes;
using UnityEngine;
using Alvario.Modules.Processes;

namespace NonPlayerCharacter
{

    /// <summary>
    /// Class for Non-Player-Characters
    /// </summary>  
    public abstract class NPC : MonoBehaviour, IClick, IProcessListener, IInputEvent
    {

        /// <summary>
        /// Static cache shared by every NPC instance, keyed by PrefabPath, so each interface prefab
        /// is fetched from PrefabResources only once and then instantiated from the cached object.
        /// </summary>
        private static readonly Dictionary<string, GameObject> userInterfacePrefabs = new Dictionary<string, GameObject>();
        public delegate void DoorCallback(NPC trigger, Door door);

        public delegate void NPCEvent(NPC trigger);

        public delegate void ProcessCallback(Type type);

        /// <summary>
        /// Listener and pin handler types in this list are resolved from the current room's
        /// hierarchy instead of the character's own interface.
        /// </summary>
        private static readonly Type[] searchInRoom = { typeof(RoomPinHandler), typeof(TreatmentPanel), typeof(ObservationPanel) };

        private static readonly List<string> excludedRooms = new List<string>()
        {
            "general_medical_practice"
        };

        /// <summary>
        /// Set once by Initialize; the Data property throws while it is still null, so most members
        /// require Initialize to have run first.
        /// </summary>
        private NPCData data;

        protected StateMachine<NPCStates, string> StateMachine;

        private GameObject userInterface;
        /// <summary>
        /// Starts as "Enter" and is switched to "Leave" once the character has snapped into place.
        /// </summary>
        protected string nextTrigger = "Enter";

        private List<Process> processes = new List<Process>();
        private string tmpSide;
        private HospitalRoom currentRoom;
        private bool isInvokingAfterLoad;
        public AudioSource CurrentSound;
        public bool SoundReplay;

        public bool InvokedAfterLoad { get; protected set; }

        /// <summary>
        /// Gets the position
        /// </summary>
        protected Vector3 Position
        {
            get { return transform.position; }
            // Writes both the transform and the stored data, which keeps Data.Position in step
            // with the scene; the write goes through Data and so throws before Initialize.
            set
            {
                transform.position = value;
                Data.Position = value;
            }
        }

        /// <summary>
        /// Gets the data
        /// </summary>
        public NPCData Data
        {
            get
            {
                if (data == null)
                {
                    throw new NPCException(name + " has uninitialized Data propterty!");
                }

                return data;
            }
        }

        /// <summary>
        /// Gets the current room or null if not existing
        /// </summary>
        public HospitalRoom CurrentRoom
        {
            get
            {
                // Resolved lazily from the holder and cached until SetCurrentRoom or the protected
                // setter replaces it; a holder on the roof maps to the active hospital's roof
                // object, and any other holder is looked up by its identifier.
                if (currentRoom == null && Data.Holder != null)
                {
                    if (data.Holder.Parent.IsRoof)
                    {
                        currentRoom = HospitalController.Instance.Active.Roof;
                    }
                    else
                    {
                        currentRoom = HospitalController.Instance.Active.FindRoom(Data.Holder.Identifier);
                    }
                }

                return currentRoom;
            }

            protected set { currentRoom = value; }
        }

        /// <summary>
        /// Gets whether the NPC has arrived the room
        /// </summary>
        public bool HasArrivedRoom { get; protected set; }

        /// <summary>
        /// Gets the current time in normalized sterms of the current animation
        /// </summary>
        public float NormalizedAnimationTime
        {
            // The driver divides elapsed time by total queued duration, which gives NaN for 0 / 0
            // before anything has played; that case reports 1, as if the animation were finished.
            get { return double.IsNaN(Driver.NormalizedTime) ? 1 : Driver.NormalizedTime; }
        }

        /// <summary>
        /// Gets whether the NPC left the hospital
        /// </summary>
        public bool IsLeaving { get; protected set; }

        /// <summary>
        /// Gets or sets whether the NPC is interactable through the user
        /// </summary>
        public bool Interactable { get; set; }

        /// <summary>
        /// Gets the remaining activity cooldown
        /// </summary>
        public float RemainingActivityCooldown
        {
            get
            {
                // Only the first attached process is checked, and it counts only if it is an
                // ActivityProcess; an empty list or any other process type yields zero.
                Process result = processes.FirstOrDefault();

                if (result == null)
                {
                    return 0.0f;
                }

                if (result is ActivityProcess)
                {
                    return (result as ActivityProcess).RemainingActivityCooldown;
                }

                return 0.0f;
            }
        }

        /// <summary>
        /// Every event is static, so one subscriber receives notifications from all characters, and
        /// the sender is passed as the trigger argument.
        /// </summary>
        public static event DoorCallback OpenDoor;
        public static event NPCEvent HasChanged;
        public static event NPCEvent PathStarted;
        public static event NPCEvent PathEnded;
        public static event NPCEvent Created;
        public static event NPCEvent LeftHospital;
        public static event NPCEvent ActivityCollected;
        public static event NPCEvent Attached;
        public static event NPCEvent Removed;
        public static event NPCEvent AssignStart;
        public static event NPCEvent AssignEnd;
        public static event NPCEvent LeaveRoom;
        public static event NPCEvent ArrivedRoom;

        /// <summary>
        /// Invokes a Handler statically
        /// </summary>
        /// <param name="handler"></param>
        protected void Fire(NPCEvent handler)
        {
            // A static event with no subscribers is null, so the check avoids invoking an empty
            // delegate.
            if (handler != null)
            {
                handler(this);
            }
        }

        /// <summary>
        /// Invokes HasChanged statically
        /// </summary>
        protected void FireChanged()
        {
            Fire(HasChanged);
        }

        /// <summary>
        /// Invokes Attached statically
        /// </summary>
        protected void FireAttached()
        {
            Fire(Attached);
        }

        /// <summary>
        /// Invokes Removed statically
        /// </summary>
        protected void FireRemoved()
        {
            Fire(Removed);
        }

        /// <summary>
        /// Invokes Created statically
        /// </summary>
        private void FireCreated()
        {
            Fire(Created);
        }

        /// <summary>
        /// Fires AssignStart statically
        /// </summary>
        public void FireAssignStart()
        {
            Fire(AssignStart);
        }

        /// <summary>
        /// Fires AssignEnd statically
        /// </summary>
        public void FireAssignEnd()
        {
            Fire(AssignEnd);
        }

        /// <summary>
        /// Invokes PathStarted statically
        /// </summary>
        protected void FirePathStarted()
        {
            Fire(PathStarted);
        }

        /// <summary>
        /// Invokes LeaveRoom statically
        /// </summary>
        protected void FireLeaveRoom()
        {
            Fire(LeaveRoom);
        }

        /// <summary>
        /// Invokes ArrivedRoom statically
        /// </summary>
        protected void FireArrivedRoom()
        {
            Fire(ArrivedRoom);
        }

        /// <summary>
        /// Invokes ActivityCollected statically
        /// </summary>
        protected void FireActivityCollected()
        {
            Fire(ActivityCollected);
        }

        /// <summary>
        /// Gets whether the NPC is attached to the process
        /// </summary>
        /// <param name="process"></param>
        /// <returns></returns>
        public bool IsAttachedTo(Process process)
        {
            return processes.Contains(process);
        }

        /// <summary>
        /// Attaches to a process and delegates callbacks
        /// </summary>
        /// <param name="process"></param>
        public void AttachTo(Process process)
        {
            // The ListenTo hookup and the process list are changed together, so each process is
            // subscribed at most once; attaching a process that is already attached does nothing.
            if (process == null)
            {
                throw new ArgumentNullException();
            }

            if (IsAttachedTo(process))
            {
                return;
            }

            ListenTo(process, true);
            processes.Add(process);
        }

        /// <summary>
        /// Detaches from a process and undelegates all callbacks
        /// </summary>
        /// <param name="process"></param>
        public void DetachFrom(Process process)
        {
            if (process == null)
            {
                throw new ArgumentNullException();
            }

            // Detaching a process that was never attached is a no-op, which keeps ListenTo(false)
            // from being called for a subscription that does not exist.
            if (!IsAttachedTo(process))
            {
                return;
            }

            ListenTo(process, false);
            processes.Remove(process);
        }

        public abstract bool IsFlipped { get; protected set; }

        protected abstract string PrefabPath { get; }

        protected virtual void Awake()
        {
            // The driver is created lazily by its property, so Awake can hook its Tick into both
            // the normal and the tutorial game tick before Initialize has run.
            GameController.Tick += Driver.Tick;
            GameController.TutorialTick += Driver.Tick;

            AddUserInterface();
        }
        
        public void AddUserInterface()
        {
            GameObject inst;
            // The first instance of each subclass with a given PrefabPath loads the prefab; later
            // instances reuse the cached object.
            if (!userInterfacePrefabs.TryGetValue(PrefabPath, out inst))
            {
                inst = PrefabResources.Instance.Get(PrefabPath);
                userInterfacePrefabs.Add(PrefabPath, inst);
            }
            userInterface = Instantiate(inst);
            // Passing false keeps the prefab's local transform, so the interface sits relative to
            // the character instead of keeping its world placement.
            userInterface.transform.SetParent(transform, false);
            userInterface.transform.SetAsLastSibling();
            userInterface.name = userInterface.name.Replace("(Clone)", string.Empty);
            // From here on, userInterface refers to the first child of the instantiated root, not
            // the root itself, so the prefab must contain at least one child; the
            // ProcessListenersHolder is added there if the prefab lacks one.
            userInterface = userInterface.transform.GetChild(0).gameObject;
            if (userInterface.GetComponent<ProcessListenersHolder>() == null)
            {
                userInterface.AddComponent<ProcessListenersHolder>();
            }
        }

        protected virtual void OnDestroy()
        {
            // Unsubscribes the same Driver.Tick delegates added in Awake, so the game tick stops
            // driving a destroyed object.
            GameController.Tick -= Driver.Tick;
            GameController.TutorialTick -= Driver.Tick;

            // A character that was never initialized, or has no holder, has nothing to unregister
            // and only drops its tick subscriptions.
            if (data == null)
            {
                return;
            }

            if (Data.Holder == null)
            {
                return;
            }

            Data.Holder.Remove(Data);
            NPCController.Instance.Remove(this);
        }

        public void Initialize(NPCData npcData)
        {
            if (npcData == null)
            {
                throw new ArgumentNullException("npcData");
            }

            // Calling again with equal data is a no-op, while different data on an initialized
            // character throws, so data is bound exactly once.
            if (npcData.Equals(data))
            {
                return;
            }

            if (data != null)
            {
                throw new NPCException(name + " has already a data!");
            }

            // Order matters: data and its parent link must exist before the listeners and
            // Customize read them, and the state machine must exist before driver movement can
            // call Perform; Created fires only after all setup is done.
            data = npcData;
            Data.Parent = this;
            Data.InitializeListeners();

            Customize(data);
            InitializeStateMachine();
            InitializeAnimationPathDriver();

            FireCreated();
        }

        protected abstract void OnClick();

        public void Leave()
        {
            // Repeated calls return early, and a character without a holder cannot leave.
            // IsLeaving is set before detaching from the room, so the path-ended handler no longer
            // marks arrival during the exit walk.
            if (IsLeaving)
            {
                return;
            }
            
            if (Data.Holder == null)
            {
                return;
            }
            
            IsLeaving = true;
            AttachToRoom(null);
            if (LeftHospital != null)
            {
                LeftHospital(this);
            }
            FireChanged();
        }

        protected abstract void Customize(NPCData data);

        protected abstract void InitializeStateMachine();

        public void CheckFlip()
        {
            if (CurrentRoom == null)
            {
                return;
            }

            // Break, lobby, roof, waiting, observation and special treatment rooms keep whatever
            // facing the character already has; only other rooms compare path end points.
            if (CurrentRoom.Data.IsBreak || CurrentRoom.Data.IsLobby || CurrentRoom.Data.IsRoof)
            {
                return;
            }

            if (CurrentRoom.Data.IsWaiting || CurrentRoom.Data.IsObservation || CurrentRoom.Data.IsSpecialTreatment)
            {
                return;
            }

            // Resets any rotation, so facing is expressed only through IsFlipped.
            transform.localRotation = Quaternion.Euler(0, 0, 0);
            // The holder's Paths are keyed by role, "doctor" or "patient". The character's own key
            // is chosen by whether it is a Doctor, and the other key is used for the foreign
            // paths.
            var ownPaths = Data.Holder.Paths[(this is Doctor) ? "doctor" : "patient"];
            if (ownPaths == null)
            {
                return;
            }

            var foreignPaths = Data.Holder.Paths[(this is Doctor) ? "patient" : "doctor"];
            if (foreignPaths == null)
            {
                return;
            }

            // Only the end point of the first path for each role is compared: for example, an own
            // end X of 2 against a foreign end X of 5 sets IsFlipped to true, while 5 against 2
            // leaves it false.
            var lastOwnPoint = ownPaths[0].Points.LastOrDefault();
            var lastForeignPoint = foreignPaths[0].Points.LastOrDefault();
            IsFlipped = false;
            if (lastOwnPoint.X < lastForeignPoint.X)
            {
                IsFlipped = true;
            }
        }

        public abstract void AttachToRoom(HospitalRoom room);

        internal abstract bool TryToListenTo<T>() where T : Process;

        public void SetCurrentRoom(HospitalRoom room)
        {
            // Overrides the lazily resolved room directly and notifies HasChanged subscribers.
            currentRoom = room;
            FireChanged();
        }

        public void OnClick(Vector3 pos)
        {
            OnClick();
        }

        public void SnapTo(AnimationPath path)
        {
            if (path == null)
            {
                return;
            }

            // Removes the path from the driver whether it is playing or queued; if it was playing
            // and other calls were queued, the next one starts here.
            Driver.Interrupt(path);
            var end = path.Points.LastOrDefault();
            if (end == null)
            {
                // A path without points cannot be snapped to, so this throws instead of leaving
                // the character in place.
                throw new ArgumentException("Unable to find end point for animationPath! " + path);
            }
            SnapTo(end);
            if (PathEnded != null)
            {
                // PathEnded is raised here even though the driver raised Interrupted, so listeners
                // see a snapped path as finished.
                PathEnded(this);
            }
        }

        public void SnapTo(AnimationPoint point)
        {
            if (point == null)
            {
                throw new ArgumentNullException("point");
            }

            var pos = point.Position;
            // Keeps the point's horizontal coordinates but takes the height from the current room,
            // so this overload needs CurrentRoom to be resolvable.
            pos.y = CurrentRoom.transform.position.y;
            Position = pos;
            
            OnSnappedTo();
        }

        public void SnapTo(Vector3 pos)
        {
            // Unlike the AnimationPoint overload, this sets the position as given and marks
            // arrival without checking facing or changing nextTrigger.
            Position = pos;
            HasArrivedRoom = true;
        }

        protected virtual void OnSnappedTo()
        {
            CheckFlip();
            HasArrivedRoom = true;
            nextTrigger = "Leave";
        }

        protected void RefreshProcesses()
        {
            // Ticks every attached process once, outside the regular tick order.
            foreach (Process process in processes)
            {
                process.Tick();
            }
        }

        public void AfterLoad()
        {
            // Guards against starting the post-load coroutine twice; isInvokingAfterLoad covers
            // the time between starting it and InvokedAfterLoad being set.
            if (InvokedAfterLoad || isInvokingAfterLoad)
            {
                return;
            }

            StartCoroutine(InvokeAfterLoad());
            isInvokingAfterLoad = true;
        }

        public void OnSoundInvoked(AudioSource src, SoundManager.Sounds name)
        {
            CurrentSound = src;
            if (SoundReplay)
            {
                // With replay enabled, the same sound is requested again after one clip length.
                StartCoroutine(InvokeAfterSound(name, src.clip.length));
            }
        }

        private IEnumerator InvokeAfterSound(SoundManager.Sounds snd, float seconds)
        {
            yield return new WaitForSeconds(seconds);
            // Checked again after the wait, so StopCurrentSound during the delay cancels the
            // pending replay.
            if (SoundReplay)
            {
                SoundManager.Instance.PlayNPCSound(this, snd.ToString());
            }
            StopCoroutine("InvokeAfterSound");
        }

        public void StopCurrentSound()
        {
            // Clearing the flag first stops both the current source and any replay already waiting
            // in InvokeAfterSound.
            SoundReplay = false;
            if (CurrentSound != null)
                CurrentSound.Stop();
        }

        protected abstract IEnumerator InvokeAfterLoad();

        /// <summary>
        /// Gets whehter the NPC fits to the IHolderData
        /// </summary>
        /// <param name="holder"></param>
        /// <returns></returns>
        public bool FitsTo(IHolderData holder)
        {
            // A null holder never fits, and a roof accepts only doctors. Any other holder is
            // treated as a room: it must be built and unlocked, must not be the lobby, and must
            // have a free spot before the subclass's specific check runs.
            if (holder == null)
            {
                return false;
            }

            if (holder is HospitalRoof)
            {
                return Data.IsDoctor;
            }

            var room = holder as HospitalRoom;
            if (!room.Data.Builded || !room.Data.Unlocked)
            {
                return false;
            }

            if (room.Data.IsLobby)
            {
                return false;
            }

            if (!room.Data.Holder.HasFreeSpot(Data))
            {
                return false;
            }

            return FitsToSpecificRoom(room);
        }

        protected abstract bool FitsToSpecificRoom(HospitalRoom room);

        protected static void CreateThoughtbubble(NPCData data, NPCThoughtbubble.Types type)
        {
            // The bubble is instantiated without a parent; Setup receives the data and bubble type
            // to configure it.
            var go =
                Instantiate(PrefabResources.Instance.Get("Prefabs/IngameUI/NPC/panel_Thoughtbubble"))
                    .GetComponent<NPCThoughtbubble>();
            go.Setup(data, type);
        }

        /// <summary>
        /// Gets a PinHandler updated to the current or next possible room
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public T GetPinHandler<T>() where T : PinHandler
        {
            // Room-level handler types are read from the current room; any other handler type is
            // looked for on the character, and the interface is rebuilt once if it cannot be
            // found.
            if (searchInRoom.Contains(typeof(T)))
            {
                return CurrentRoom.GetComponentInAnchestor<T>();
            }

            if (this.GetComponentInAnchestor<T>() == null)
            {
                AddUserInterface();
            }

            return this.GetComponentInAnchestor<T>();
        }

        /// <summary>
        /// Gets a listener updated to the current or next possible room
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        /// <exception cref="NullReferenceException"></exception>
        public T GetProcessListener<T>() where T : IProcessListener
        {
            ProcessListenersHolder listeners;

            // Uses the same split as GetPinHandler, but a missing holder is reported with an
            // exception naming both the character type and the listener type instead of being
            // recreated.
            if (searchInRoom.Contains(typeof(T)))
            {
                listeners = CurrentRoom.GetComponentInAnchestor<ProcessListenersHolder>();
            }
            else
            {
                listeners = this.GetComponentInAnchestor<ProcessListenersHolder>();
            }

            if (listeners == null)
            {
                throw new NullReferenceException(GetType().Name + " unable to find ProcessListenersHolder for " + typeof(T).Name + "!");
            }

            return listeners.Get<T>();
        }

        private void OnAttachedToHolder(NPCData data)
        {
            // Nothing happens unless the InstantiatedNPCs runtime preference is set, the data is
            // this character's own instance (a reference comparison) and it has a holder.
            if (!RuntimePrefs.Get("InstantiatedNPCs", false))
            {
                return;
            }

            if (this.data != data)
            {
                return;
            }

            if (data.Holder == null)
            {
                return;
            }

            // The follow offset comes from the room found by the holder identifier, and
            // OnDriverMoved adds it to every driven position.
            FollowOffset = HospitalController.Instance.Active.FindRoom(data.Holder.Identifier).Offset;

            if (!data.Holder.Parent.IsRoof)
            {
                // Roof holders get no walking path; any other holder starts its path for this data
                // on the driver.
                Driver.Play(data.Holder.GetPath(data));
            }
        }

        #region Driver Logic

        protected AnimationPathDriver Driver
        {
            get
            {
                // Created on first access, so Awake, OnDestroy and Initialize share the same
                // driver instance.
                if (_driver == null)
                {
                    _driver = new AnimationPathDriver();
                }

                return _driver;
            }
        }

        private AnimationPathDriver _driver;

        public Vector3 FollowOffset
        {
            get { return Data.FollowOffset; }
            protected set { Data.FollowOffset = value; }
        }

        /// <summary>
        /// Restarts the current driver (use to update the path)
        /// </summary>
        public void RestartDriver()
        {
            // The offset is refreshed even when nothing is playing; a running driver then drops
            // the current and all queued calls and restarts the holder's path for this data.
            FollowOffset = HospitalController.Instance.Active.FindRoom(data.Holder.Identifier).Offset;

            if (!Driver.IsRunning)
            {
                return;
            }

            Driver.InterruptAll();
            Driver.Play(data.Holder.GetPath(data));
        }

        private void InitializeAnimationPathDriver()
        {
            // Subscribed once per character because Initialize binds data only once; a second
            // subscription would run each handler twice.
            Driver.Started += OnAnimationPathStarted;
            Driver.Ended += OnAnimationPathEnded;
            Driver.Moved += OnDriverMoved;
        }

        private void OnAnimationPathStarted(AnimationPath path)
        {
            // Any path start, including each queued call, clears arrival until a path finishes.
            HasArrivedRoom = false;
        }

        private void OnDriverMoved(Vector3 deltaMovement)
        {
            // The driver reports old minus new position, so a move toward larger X arrives here as
            // a negative delta and sets IsFlipped; only a nonzero horizontal delta changes facing.
            deltaMovement.y = 0;
            if (deltaMovement.x != 0.0f)
            {
                if (deltaMovement.x < 0.0f && !IsFlipped)
                {
                    IsFlipped = true;
                }
                else if (deltaMovement.x > 0.0f && IsFlipped)
                {
                    IsFlipped = false;
                }
            }
            
            // Only the stand and walk states are switched automatically; other states keep playing
            // while the character moves.
            if (StateMachine.CurrentState == NPCStates.Stand || StateMachine.CurrentState == NPCStates.Walk)
            {
                // A squared delta of 0.0000125 or less (about 0.0035 units per tick) counts as
                // standing still, so tiny interpolation steps do not make the character walk.
                if (deltaMovement.sqrMagnitude <= 0.0000125f)
                {
                    if (StateMachine.CurrentState != NPCStates.Stand)
                    {
                        StateMachine.Perform("stand");
                    }
                }
                else 
                {
                    if (StateMachine.CurrentState != NPCStates.Walk)
                    {
                        StateMachine.Perform("walk");
                    }
                }
            }

            // The path's height is discarded and the room's follow offset added, so the vertical
            // placement comes from FollowOffset; for example a driver position of (3, 1, 2) with
            // offset (10, 0.5, 0) becomes (13, 0.5, 2).
            var position = Driver.Position;
            position.y = 0;
            Position = position + FollowOffset;
        }

        protected abstract void ListenTo(Process process, bool listen);

        private void OnAnimationPathEnded(AnimationPath ended)
        {
            // A leaving character is not marked as arrived when its exit path ends.
            if (!IsLeaving)
            {
                HasArrivedRoom = true;
            }
        }

        #endregion

        /// <summary>
        /// Each path is fetched from AnimationContainer on first access and then cached in a static
        /// field shared by all characters.
        /// </summary>
        public static class GeneralAnimations
        {
            public static class Lobby
            {
                private static AnimationPath enter;

                private static AnimationPath leave;
                
                public static AnimationPath Enter
                {
                    get
                    {
                        if (enter == null)
                        {
                            enter = AnimationContainer.Instance.Get("lobby_enter", "center");
                        }

                        return enter;
                    }
                }

                public static AnimationPath Leave
                {
                    get
                    {
                        if (leave == null)
                        {
                            leave = AnimationContainer.Instance.Get("lobby_leave", "center");
                        }

                        return leave;
                    }
                }
            }

            public static class Corridors
            {
                public static class Left
                {
                    private static AnimationPath enter;

                    private static AnimationPath leave;

                    public static AnimationPath Enter
                    {
                        get
                        {
                            if (enter == null)
                            {
                                // The entry path is the cached leave path reversed, so both use
                                // the same points.
                                enter = Leave.Reversed;
                            }

                            return enter;
                        }
                    }

                    public static AnimationPath Leave
                    {
                        get
                        {
                            if (leave == null)
                            {
                                // The left corridor takes the "right" variant of "leave_0", and
                                // the right corridor below takes the "left" one.
                                leave = AnimationContainer.Instance.Get("leave_0", "right");
                            }

                            return leave;
                        }
                    }
                }

                public static class Right
                {
                    private static AnimationPath enter;

                    private static AnimationPath leave;

                    public static AnimationPath Enter
                    {
                        get
                        {
                            if (enter == null)
                            {
                                enter = Leave.Reversed;
                            }

                            return enter;
                        }
                    }

                    public static AnimationPath Leave
                    {
                        get
                        {
                            if (leave == null)
                            {
                                leave = AnimationContainer.Instance.Get("leave_0", "left");
                            }

                            return leave;
                        }
                    }
                }
            }

            public static class WaitingQueue
            {
                private static AnimationPath left;

                private static AnimationPath right;

                public static AnimationPath Left
                {
                    get
                    {
                        if (left == null)
                        {
                            // Takes the first path registered for the waiting queue on that side,
                            // or null if none exists; a null result is looked up again on the next
                            // access.
                            left = AnimationContainer.Instance.GetAllPathsForRoom("waitingqueue", "left").FirstOrDefault();
                        }

                        return left;
                    }
                }

                public static AnimationPath Right
                {
                    get
                    {
                        if (right == null)
                        {
                            right = AnimationContainer.Instance.GetAllPathsForRoom("waitingqueue", "right").FirstOrDefault();
                        }

                        return right;
                    }
                }
            }
        }

        /// <summary>
        /// Plays animation paths one call at a time, queueing further calls, and reports position
        /// changes through Moved. Ended fires only when the last queued call finishes, while
        /// Started fires for each call.
        /// </summary>
        public class AnimationPathDriver
        {
            public delegate void AnimationPathDriverCallback(AnimationPath trigger);
            public delegate void AnimationPathPositionChangedCallback(Vector3 deltaMovement);
            /// <summary>
            /// The call being played; null means idle, which IsRunning and Tick rely on.
            /// </summary>
            private AnimationCall current;
            private int currentTransitionIndex;
            private float timer;
            private float transitionDuration;
            /// <summary>
            /// Time elapsed across the current chain of calls; maxDuration is the summed duration
            /// of that chain, and NormalizedTime divides the two.
            /// </summary>
            private float duration;
            private float maxDuration;
            
            private readonly Queue<AnimationCall> queue = new Queue<AnimationCall>();

            public AnimationPathDriver()
            {
            }

            public event AnimationPathDriverCallback Started;
            public event AnimationPathPositionChangedCallback Moved;
            public event AnimationPathDriverCallback Ended;
            public event AnimationPathDriverCallback Interrupted;

            public Vector3 Position { get; private set; }
            public float NormalizedTime { get { return duration / maxDuration; } }
            public bool IsRunning { get { return current != null; } }

            public void Play(AnimationPath path, int startTransition = -1, int endTransition = -1)
            {
                if (path == null)
                {
                    throw new ArgumentNullException("path");
                }

                // Defaults of -1 select the whole path: transitions from the first point to the
                // last.
                if (startTransition == -1)
                {
                    startTransition = 0;
                }

                if (endTransition == -1)
                {
                    endTransition = path.Points.Length - 1;
                }

                if (current == null)
                {
                    // An empty range (end not after start) does not become current: the driver
                    // jumps to the start point and raises Started, Moved with a zero delta, and
                    // Ended at once.
                    if (endTransition - startTransition <= 0)
                    {
                        Position = path.Points[startTransition].Position;

                        if (Started != null)
                        {
                            Started(path);
                        }

                        if (Moved != null)
                        {
                            Moved(Vector3.zero);
                        }

                        if (Ended != null)
                        {
                            Ended(path);
                        }
                    }
                    else
                    {
                        current = new AnimationCall(path, startTransition, endTransition);
                        timer = 0.0f;
                        currentTransitionIndex = startTransition;
                        transitionDuration = current.Path.GetTransitionTime(currentTransitionIndex);
                        Position = current.Path.Points[currentTransitionIndex].Position;

                        // Timing is reset only when nothing is queued; a call started from the
                        // queue keeps counting, so NormalizedTime spans the whole chain.
                        if (queue.Count == 0)
                        {
                            duration = 0.0f;
                            maxDuration = current.Duration;
                        }

                        if (Started != null)
                        {
                            Started(current.Path);
                        }

                        // A zero tick positions the character on the first transition right away
                        // and raises Moved.
                        Tick(0.0f);
                    }
                }
                else
                {
                    // While a call is running, new requests are queued and their duration is added
                    // to the chain total.
                    AnimationCall c = new AnimationCall(path, startTransition, endTransition);
                    maxDuration += c.Duration;
                    queue.Enqueue(c);
                }
            }

            public void Interrupt(AnimationPath path)
            {
                if (path == null)
                {
                    throw new ArgumentNullException("path");
                }

                if (current == null)
                {
                    return;
                }

                // Interrupting the current path raises Interrupted and starts the next queued
                // call, if any; because that call is dequeued first, an emptied queue resets the
                // chain timing in Play.
                if (current.Path.Equals(path))
                {
                    if (Interrupted != null)
                    {
                        Interrupted(current.Path);
                    }

                    current = null;

                    if (queue.Count != 0)
                    {
                        AnimationCall call = queue.Dequeue();
                        Play(call.Path, call.StartTransition, call.EndTransition);
                    }
                }
                else if (queue.Select(c => c.Path).Contains(path))
                {
                    // A queued path is removed by rebuilding the queue without every call that
                    // uses that path, keeping the others in order.
                    Queue<AnimationCall> tmpQueue = new Queue<AnimationCall>(queue.ToArray()); // clone
                    queue.Clear();

                    while (tmpQueue.Count != 0)
                    {
                        AnimationCall call = tmpQueue.Dequeue();

                        if (!call.Path.Equals(path))
                        {
                            queue.Enqueue(call);
                        }
                    }
                }
            }

            public void InterruptAll()
            {
                if (current == null)
                {
                    return;
                }

                if (Interrupted != null)
                {
                    Interrupted(current.Path);
                }

                // Drops both the current call and the queue, raising Interrupted only for the
                // current path.
                current = null;
                queue.Clear();
            }

            public void Tick(float deltaTime)
            {
                if (current == null)
                {
                    return;
                }

                timer += deltaTime;
                // Only the per-transition timer is reset below; duration keeps accumulating for
                // NormalizedTime.
                duration += deltaTime;

                if (timer >= transitionDuration)
                {
                    // Any overshoot past the transition time is dropped instead of being carried
                    // into the next transition.
                    timer = 0.0f;

                    // Advances while the next transition exists and lies before EndTransition: for
                    // a call from 0 to 3, transitions 0, 1 and 2 play, and at index 2 the check 3
                    // < 3 fails, so the call ends.
                    if (current.Path.HasTransition(currentTransitionIndex + 1) && currentTransitionIndex + 1 < current.EndTransition)
                    {
                        ++currentTransitionIndex;
                        transitionDuration = current.Path.GetTransitionTime(currentTransitionIndex);
                    }
                    else
                    {
                        AnimationPath ended = current.Path;
                        current = null;

                        if (queue.Count != 0)
                        {
                            // Peeking before dequeuing keeps the queue non-empty while Play runs,
                            // so the chain timing is not reset for the continuation.
                            AnimationCall call = queue.Peek();
                            Play(call.Path, call.StartTransition, call.EndTransition);
                            queue.Dequeue();
                        }
                        else
                        {
                            if (Ended != null)
                            {
                                Ended(ended);
                            }
                        }

                        return;
                    }
                }

                if (current != null)
                {
                    var oldPosition = Position;
                    // Interpolates within the current transition by the fraction of its time
                    // elapsed, from 0 at its start to 1 at its end.
                    var newPosition = current.Path.InterpolateTransition(currentTransitionIndex, timer / transitionDuration);
                    Position = newPosition;

                    if (Moved != null)
                    {
                        // The delta is old minus new position; OnDriverMoved relies on this sign
                        // to choose facing.
                        Moved(oldPosition - newPosition);
                    }
                    
                }
            }

            private class AnimationCall
            {
                public AnimationCall(AnimationPath path, int startTransition, int endTransition)
                {
                    Path = path;
                    StartTransition = startTransition;
                    EndTransition = endTransition;

                    Duration = 0f;
                    // Sums the transition times in the half-open range from start to end: for end
                    // 3 and start 0 with one second per transition, Duration is 3.
                    for (int i = startTransition; i < endTransition; ++i)
                    {
                        Duration += Path.GetTransitionTime(i);
                    }
                }

                public AnimationPath Path { get; private set; }

                public int StartTransition { get; private set; }

                public int EndTransition { get; private set; }

                public float Duration { get; private set; }
            }
        }
    }
}
