/*
 * Drives one hospital doctor in the Unity scene. A small state machine turns the named transitions
 * walk, stand, sit, cure and training into Spine animations. AttachToRoom moves the doctor's data
 * from one room holder to another and queues animation paths on the Driver for the walk between
 * rooms, corridors, the lobby, the break-room waiting queue and the roof. When a path ends or the
 * doctor is snapped into place, CheckPerformance picks a pose for the current room and may start a
 * Recovery or Training coroutine; that coroutine waits until the hospital is initialized and
 * TryToListenTo can attach the doctor and its UI to the process. Process start, end and collection
 * callbacks then switch animations, update the DoctorData and send recovered or trained doctors
 * back to the lobby. A nested helper times golf ball animations on the game tick during training.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;
using PelnoLor;
using PelnoLor.Animation;
using PelnoLor.Hospital;
using PelnoLor.Hospital.Data;
using PelnoLor.Hospital.UI;
using PelnoLor.Processes;
using PelnoLor.Prototype;
using Alvario.Modules.Processes;
using Process = Alvario.Modules.Processes.Process;
using UnityEngine;
using Spine.Unity;

namespace NonPlayerCharacter
{
  [Serializable]
  public class Doctor : NPC
  {
    // ##### consts #####
    private const  string prefabPath = "Prefabs/IngameUI/Staff/canvas_DoctorUI";
    /// <summary>
    /// When true, room attachment, path start and end, and training invocation write timestamped
    /// debug messages. It is static, so it applies to every doctor.
    /// </summary>
    private static bool   log        = false;

    // ##### private members #####
    private SkeletonAnimation skeletonAnimation;
    /// <summary>
    /// Left null until the Golfing property first builds it.
    /// </summary>
    private GolfingController golfing;
    /// <summary>
    /// Set by Idle once an idle path starts in a corridor, and cleared whenever the doctor is
    /// attached to a room. While it is set, leaving the current holder also clears HasArrivedRoom.
    /// </summary>
    private bool              idles;
    /// <summary>
    /// Passed to FindCorridor in Idle and replaced by the result. When it is null, Idle plays the
    /// lobby enter path. When it is non-null, idle paths follow the corridor's height.
    /// </summary>
    private HospitalLevel     currentCorridor;
    /// <summary>
    /// The holder's slot path for this doctor, refreshed by DoubleCheckPosition; its last point
    /// gives the resting position.
    /// </summary>
    private AnimationPath     currentPath;

    // ##### constructors #####

    public Doctor() {}

    // ##### events #####

    public event NPCEvent StartedAnimation;

    /// <summary>
    /// Raised by any doctor, with the runtime type of the collected process, when a Recovery or
    /// Training collectable is collected.
    /// </summary>
    public static event ProcessCallback Recovered;
    public static event ProcessCallback Trained;

    // ##### properties #####

    public bool IsWalking { get; private set; }

    /// <summary>
    /// Hands the UI prefab constant to the base NPC.
    /// </summary>
    protected override string PrefabPath { get { return prefabPath; } }

    /// <summary>
    /// Reads FlipX from the Spine skeleton. Any exception while reading, for example before a
    /// skeleton exists, is reported as not flipped. The setter has no such guard.
    /// </summary>
    public override bool IsFlipped
    {
      get
      {
        bool flipped = false;

        try
        {
          flipped = Animation.Skeleton.FlipX;
        }
        catch
        {
          return false;
        }

        return flipped;
      }
      protected set { Animation.Skeleton.FlipX = value; }
    }

    /// <summary>
    /// Looks up the first SkeletonAnimation among the children once and caches it. The this == null
    /// test uses Unity's object equality, so a destroyed doctor returns null.
    /// </summary>
    public SkeletonAnimation Animation
    {
      get
      {
        if (this == null)
          return null;

        if (skeletonAnimation == null)
          skeletonAnimation = GetComponentInChildren<SkeletonAnimation>();

        return skeletonAnimation;
      }
    }

    public static bool Selected { get; private set; }

    /// <summary>
    /// True while this doctor's data sits in the hospital-wide waiting queue for break rooms.
    /// </summary>
    public bool IsWaiting
    {
      get
      {
        return HospitalController.Instance.Active.Data.Waitingqueue.Contains(Data);
      }
    }

    /// <summary>
    /// On first use, wraps the SkeletonAnimation found on an ancestor object named "GolfBall".
    /// </summary>
    private GolfingController Golfing
    {
      get
      {
        if (golfing == null)
          golfing = new GolfingController(this.GetComponentInAnchestorsByName<SkeletonAnimation>("GolfBall"));

        return golfing;
      }
    }

    // ##### methods #####

    protected override void InitializeStateMachine()
    {
      // Each transition name is registered from a set of source states to one target state, and
      // every transition calls OnStateMachineTransition with its name. Only walk and stand can
      // leave Treatment or Training. Cure and training are reachable only from the listed walking,
      // standing and (for cure) sitting states.
      StateMachine = new StateMachine<NPCStates, string>();

      #region walk
      // The self transition lets "walk" be performed while already walking, which Idle and
      // OnAnimationPathStarted rely on.
      StateMachine.AddTransition(NPCStates.Walk, "walk", NPCStates.Walk);
      StateMachine.AddTransition(NPCStates.Stand, "walk", NPCStates.Walk);
      StateMachine.AddTransition(NPCStates.Sit, "walk", NPCStates.Walk);
      StateMachine.AddTransition(NPCStates.Treatment, "walk", NPCStates.Walk);
      StateMachine.AddTransition(NPCStates.Training, "walk", NPCStates.Walk);
      StateMachine.AddEventsToTransitions("walk", () => OnStateMachineTransition("walk"));
      #endregion
      #region stand
      StateMachine.AddTransition(NPCStates.Stand, "stand", NPCStates.Stand);
      StateMachine.AddTransition(NPCStates.Walk, "stand", NPCStates.Stand);
      StateMachine.AddTransition(NPCStates.Sit, "stand", NPCStates.Stand);
      StateMachine.AddTransition(NPCStates.Treatment, "stand", NPCStates.Stand);
      StateMachine.AddTransition(NPCStates.Training, "stand", NPCStates.Stand);
      StateMachine.AddEventsToTransitions("stand", () => OnStateMachineTransition("stand"));
      #endregion
      #region sit
      StateMachine.AddTransition(NPCStates.Sit, "sit", NPCStates.Sit);
      StateMachine.AddTransition(NPCStates.Walk, "sit", NPCStates.Sit);
      StateMachine.AddTransition(NPCStates.Stand, "sit", NPCStates.Sit);
      StateMachine.AddEventsToTransitions("sit", () => OnStateMachineTransition("sit"));
      #endregion
      #region cure
      StateMachine.AddTransition(NPCStates.Walk, "cure", NPCStates.Treatment);
      StateMachine.AddTransition(NPCStates.Stand, "cure", NPCStates.Treatment);
      StateMachine.AddTransition(NPCStates.Sit, "cure", NPCStates.Treatment);
      StateMachine.AddEventsToTransitions("cure", () => OnStateMachineTransition("cure"));
      #endregion
      #region training
      StateMachine.AddTransition(NPCStates.Walk, "training", NPCStates.Training);
      StateMachine.AddTransition(NPCStates.Stand, "training", NPCStates.Training);
      StateMachine.AddEventsToTransitions("training", () => OnStateMachineTransition("training"));
      #endregion

      // The doctor begins in Stand, the target of the "stand" transition.
      StateMachine.Start(NPCStates.Stand);
    }

    /// <summary>
    /// Maps a transition name to a looping Spine animation: stand plays "idle", walk and sit play
    /// their own names, and cure asks the room prototype for its doctor animation. "training" has
    /// no case; the golf swing is played by OnProcessStarted right after that transition is
    /// performed.
    /// </summary>
    private void OnStateMachineTransition(string transitionName)
    {
      switch (transitionName)
      {
        case "stand":
          PlaySpineAnimation("idle", true);
          break;
        case "walk":
        case "sit":
          PlaySpineAnimation(transitionName, true);
          break;
        case "cure":
          // Cure needs CurrentRoom and its data to be set, because the animation comes from the
          // prototype keyed by the room id.
          string handlerId = CurrentRoom.Data.RoomId;
          string animation = Prototypes.Instance.Get<PelnoLor.Prototype.Room>(handlerId).DoctorAnimation;
          PlaySpineAnimation(animation, true);
          break;
        case "leave":
          PlaySpineAnimation("joy", false);
          Animation.AnimationState.AddAnimation(0, "walk", true, 0f);
          break;
        default:
          break;
      }
    }
    
    /// <summary>
    /// Unhooks the path-end, Spine event, state machine, training, recovery and waiting-queue
    /// handlers. TrainingInvoked is static, so without this a destroyed doctor would still be
    /// called on every training invocation.
    /// </summary>
    protected override void OnDestroy()
    {
      base.OnDestroy();

      Driver.Ended -= OnAnimationPathEnd;

      Animation.AnimationState.Event -= OnAnimationEvent;

      StateMachine.ClearAllEvents();

      DoctorData.TrainingInvoked -= OnTrainingInvoked;

      // Data may not be DoctorData, so the instance recovery event is removed only when the cast
      // succeeds.
      var d = Data as DoctorData;
      if (d != null)
        d.RecoveryInvoked -= OnRecoveryInvoked;

      HospitalController.Instance.Active.Data.Waitingqueue.Removed -= OnBreakRoomCanBeEntered;
    }

    /// <summary>
    /// Initializes the skeleton and turns interaction on. It also subscribes to waiting-queue
    /// removals, so every doctor hears when any entry leaves the queue.
    /// </summary>
    protected override void Awake()
    {
      base.Awake();

      Animation.Initialize(true);

      Interactable = true;

      HospitalController.Instance.Active.Data.Waitingqueue.Removed += OnBreakRoomCanBeEntered;
    }

    /// <summary>
    /// Accepts only DoctorData and throws ArgumentException for anything else. The recovery event
    /// is per data object; the training event is static, so OnTrainingInvoked filters by identity.
    /// The skin is set before the second Initialize so it takes effect. The GameObject is renamed
    /// from the runtime type and skin: skin "a" gives "Doctor(a)".
    /// </summary>
    protected override void Customize(NPCData data)
    {
      if (!(data is DoctorData))
        throw new ArgumentException("Expects DoctorData", "data");

      (data as DoctorData).RecoveryInvoked += OnRecoveryInvoked;
      DoctorData.TrainingInvoked += OnTrainingInvoked;

      Animation.initialSkinName = Data.Skin;
      Animation.Initialize(true);

      // The pin handler is bound here; path start and end later hide and show it.
      GetPinHandler<DoctorPinHandler>().Setup(this);

      Driver.Started += OnAnimationPathStarted;
      Driver.Ended   += OnAnimationPathEnd;

      name = this.GetType().Name + "(" + Data.Skin + ")";
    }

    /// <summary>
    /// Coroutine that polls once per frame until the "HospitalInitialized" runtime pref is true and
    /// a room with data is assigned. A doctor in a break room who is not queued starts Recovery. A
    /// doctor on the roof starts Training. It then waits until each process type can be listened
    /// to, marks the load as done and corrects the position.
    /// </summary>
    protected override IEnumerator InvokeAfterLoad()
    {
      while (!RuntimePrefs.Get<bool>("HospitalInitialized", false))
        yield return null;

      while (CurrentRoom == null)
        yield return null;

      while (CurrentRoom.Data == null)
        yield return null;

      if (CurrentRoom.Data.IsBreak && !IsWaiting)
        StartCoroutine(InvokeProcess<Recovery>());

      if (CurrentRoom.Data.IsRoof)
        StartCoroutine(InvokeProcess<Training>());

      // Lobby doctors mark the load as done early; the listener loops below still run for them.
      if (CurrentRoom.Data.IsLobby)
        InvokedAfterLoad = true;

      // wait until every Process is UI attached

      while(!TryToListenTo<Treatment>())
        yield return null;

      // Each loop yields a frame while TryToListenTo returns false. A true result also covers the
      // case where nothing was attached.
      while (!TryToListenTo<Recovery>())
        yield return null;

      while (!TryToListenTo<Training>()) // will only attach to existing training
        yield return null;

      InvokedAfterLoad = true;
      // Moves the doctor to another room that claims it, or else to the end of its slot path.
      DoubleCheckPosition();
    }

    /// <summary>
    /// Only plain treatment rooms without a doctor in any slot qualify. Observation and special
    /// treatment rooms, and every other room type, return false.
    /// </summary>
    protected override bool FitsToSpecificRoom(HospitalRoom room)
    {
      if (room.Data.IsObservation || room.Data.IsSpecialTreatment)
        return false;

      if (room.Data.IsTreatment && !room.Data.Holder.Slots.Contains<DoctorData>())
        return true;

      return false;
    }

    /// <summary>
    /// Returns false to mean "try again later": the room, data or holder is missing, the doctor has
    /// not arrived, the slots are null, or the pin handler or recovery panel does not exist yet.
    /// Returns true when the work is done, whether or not anything was attached. The doctor itself
    /// always listens. Recovery adds the pin handler and a RecoveryPanel set up for the current
    /// room, and Training adds the pin handler.
    /// </summary>
    internal override bool TryToListenTo<T>()
    {
      if (CurrentRoom == null)
        return false;

      if (CurrentRoom.Data == null || CurrentRoom.Holder == null)
        return false;

      if (!HasArrivedRoom)
        return false;

      System.Type processType = typeof(T);
      T process = Data.Processor.FirstOrDefault<T>();
      
      // A missing Recovery or Training ends here as success with nothing attached. A missing
      // Treatment continues, because in treatment rooms the patient's processor is searched
      // instead.
      if (process == null
        && !processType.Equals(typeof(Treatment))) // only Treatment may not exist. The other ones must, to start a new one, etc..
        return true;

      IProcessListener secondary                   = null; // additional views will also be attached
      List<IProcessListener> processListenerList   = new List<IProcessListener>();
      processListenerList.Add(this);                       // add always the owner

      // The patient lookup happens only in treatment, ICU or special treatment rooms with a
      // PatientData slot. Otherwise the doctor's own lookup, possibly null, is kept.
      if (processType.Equals(typeof(Treatment)))
      {
        if (CurrentRoom.Holder.Slots == null)
          return false;

        if (CurrentRoom.Data.IsTreatment || CurrentRoom.Data.IsIntensiveCareUnit || CurrentRoom.Data.IsSpecialTreatment)
        {
          if (CurrentRoom.Holder.Slots.Contains<PatientData>())
          {
            PatientData patientData = CurrentRoom.Holder.Slots.First<PatientData>();
            process = patientData.Processor.FirstOrDefault<T>(); // override process variable
            
            if (process == null)
              return true; // no process can be listened at the moment, so accept as valid
          }
        }
      }
      else if (processType.Equals(typeof(Recovery)))
      {
        secondary = GetPinHandler<DoctorPinHandler>();

        if (secondary == null) // dependency does not exist already - ignore adding it
          return false;

        processListenerList.Add(secondary);

        secondary = GetProcessListener<RecoveryPanel>();

        if (secondary == null) // dependency does not exist already - ignore adding it
          return false;

        (secondary as RecoveryPanel).Setup(CurrentRoom);
        // The panel is configured for the current room before it attaches, so it shows this room's
        // recovery.
        processListenerList.Add(secondary);
      }
      else if (processType.Equals(typeof(Training)))
      {
        secondary = GetPinHandler<DoctorPinHandler>();

        if (secondary == null) // dependency does not exist already - ignore adding it
          return false;

        processListenerList.Add(secondary);
      }

      // Example: Treatment in a treatment room with no patient leaves process null, so nothing
      // attaches, yet true is returned and the caller stops retrying.
      if (process != null)
      {
        foreach (IProcessListener li in processListenerList)
          li.AttachTo(process);
      }

      return true;
    }
    
    /// <summary>
    /// Clicking a doctor does nothing in this class.
    /// </summary>
    protected override void OnClick()
    {
    }
    
    /// <summary>
    /// Shows a pin of the given type through this doctor's pin handler.
    /// </summary>
    public void ForcePin(PinTypes type)
    {
      GetPinHandler<DoctorPinHandler>().SpawnPin(type);
    }

    /// <summary>
    /// Moves the data from its old holder to room's holder and plays the walk. It returns early
    /// when room's holder already contains the data, or when the data's holder is room's holder. A
    /// full target throws NPCException unless it belongs to the lobby, roof or a break room. With
    /// the leave and enter paths chosen, a lobby target plays the exits and idles, a full break
    /// room queues the doctor, and anything else goes through SetAnimationFlow. Finally the arrival
    /// time is stamped and change events fire.
    /// </summary>
    public override void AttachToRoom(HospitalRoom room)
    {
      if (log)
        Debug.Log("AttachToRoom(" + room.name + ") at " + System.DateTime.Now);

      if (room != null && (room.Holder.Contains(Data)))
        return;

      if (Data.Holder != null && room != null)
      {
        if (!Data.Holder.Equals(room.Holder))
        {
          // Full lobby, roof and break rooms are tolerated; a full break room sends the doctor to
          // the waiting queue further down.
          if(!room.Holder.HasFreeSpot(Data) && !room.Holder.Parent.IsLobby && !room.Holder.Parent.IsRoof && !room.Holder.Parent.IsBreak)
            throw new NPCException(name + " cannot be attached to the room " + room.name + " because it has no free slot!");
        }
        else
        {
          return;
        }
      }

      HospitalDataRoom roomLeave                 = null;
      AnimationPath    roomLeavePath             = null;

      if (Data.Holder != null)
      {
        roomLeave = Data.Holder.Parent;

        if (roomLeave.IsLobby)
        {
          roomLeavePath = GeneralAnimations.Lobby.Leave;
        }
        else if (roomLeave.IsTreatment || roomLeave.IsBreak)
        {
          // A queued doctor, or one its holder no longer contains, uses the lobby leave path
          // instead of reversing its slot path.
          if (IsWaiting || !Data.Holder.Contains(Data))
          {
            roomLeavePath = GeneralAnimations.Lobby.Leave;
          }
          else
          {
            roomLeavePath = Data.Holder.GetPath(Data).Reversed;
          }

          // The follow offset switches to the room being left before its path plays.
          // OnAnimationPathStarted changes it again for enter, idle and queue paths.
          FollowOffset = HospitalController.Instance.Active.FindRoom(roomLeave.Holder.Identifier).Offset;
          FireLeaveRoom();
        }

        // The old holder gives up the data before the new one takes it, so the doctor never sits
        // in two holders here.
        Data.Holder.Remove(Data);
        FireRemoved();

        // A doctor that was idling loses its arrival flag, so process listening waits for the new
        // arrival.
        if(idles)
          HasArrivedRoom = false;
      }

      HospitalDataRoom roomEnter             = null;
      AnimationPath    roomEnterPath         = null;
      bool needIdle                          = false;
      bool needWait                          = false;

      if (room != null)
      {
        // Entering the lobby means idling rather than walking into a slot.
        needIdle              = room.Data.IsLobby;
        CurrentRoom           = room;

        room.Holder.Add(Data);
        roomEnter             = room.Data;

        if (roomEnter.IsTreatment)
        {
          // Treatment rooms provide the slot path for this doctor; break rooms do so only when a
          // spot is free.
          roomEnterPath = room.Holder.GetPath(Data);
        }
        else if(roomEnter.IsBreak)
        {
          // Checked after the data was added to this holder above.
          if (roomEnter.Holder.HasFreeSpot(Data)) // there is still free space, just go there
          {
            roomEnterPath = room.Holder.GetPath(Data);
          }
          else // have to wait, till there is free space in the breakroom
          {
            needWait    = true;
          }
        }

        idles = false;

        // Ordinary rooms get a room bubble and the roof gets a training bubble. The lobby gets
        // none here, because Idle creates its own.
        if (!needIdle && !room.Data.IsRoof)
          CreateThoughtbubble(Data, NPCThoughtbubble.Types.Room);
        else if(room.Data.IsRoof)
          CreateThoughtbubble(Data, NPCThoughtbubble.Types.Training);

        FireAttached();
      }

      // For a lobby target, the old room's leave path and the corridor exit on its side play
      // first, unless the doctor comes from the roof or from nowhere; Idle then follows.
      if (needIdle)
      {
        if (roomLeave != null && !roomLeave.IsRoof)
        {
          Driver.Play(roomLeavePath);

          if (roomLeave.IsLeft)
            Driver.Play(GeneralAnimations.Corridors.Left.Leave);
          else
            Driver.Play(GeneralAnimations.Corridors.Right.Leave);
        }
        Idle();
      }
      else if (needWait)
      {
        AttachToWaitingQueue(roomLeave, roomLeavePath);
      }
      else
      {
        SetAnimationFlow(roomLeave, roomLeavePath, roomEnter, roomEnterPath);
      }

      // The arrival time is stored in UTC.
      Data.SetArrivalTime(System.DateTime.UtcNow);

      // If this doctor was the one selected for assignment, that assignment is ended.
      if (Data.Equals(HospitalRoom.Assign.Selected))
        FireAssignEnd();

      FireChanged();

      if (log)
        Debug.Log("END OF AttachToRoom(" + room.name + ") at " + System.DateTime.Now);
    }

    /// <summary>
    /// Queues paths on the Driver in order: leave path, corridor exit and entry, enter path.
    /// Leaving a treatment or break room on one level for a room on another plays the reversed slot
    /// path, the corridor exit on the old side, the corridor entry on the new side, then the slot
    /// path. On the same level the two slot paths run back to back. With no room to leave, only the
    /// entry is played; with no room to enter, NPCException is thrown.
    /// </summary>
    private void SetAnimationFlow(HospitalDataRoom leave, AnimationPath roomLeavePath, HospitalDataRoom enter, AnimationPath roomEnterPath)
    {
      if (leave != null && enter != null)
      {
        if (leave.IsRoof && log)
        {
          Debug.Log("leave roof!");
        }
        else if (leave.IsLobby && currentCorridor == null)
        {
          Driver.Play(roomLeavePath);
        }

        HospitalLevel previousLevel = null;

        // Only treatment and break rooms have a level here; lobby or roof departures leave
        // previousLevel null.
        if (leave.IsBreak || leave.IsTreatment)
        {
          previousLevel = HospitalController.Instance.Active.FindRoom(leave.Holder.Identifier).Level;
          Driver.Play(roomLeavePath);
        }

        HospitalLevel nextLevel = null;

        if (enter.IsBreak || enter.IsTreatment)
          nextLevel = HospitalController.Instance.Active.FindRoom(enter.Holder.Identifier).Level;

        if (nextLevel != null && previousLevel != null)
        {
          if (!previousLevel.Equals(nextLevel))
          {
            if (leave.IsLeft)
            {
              Driver.Play(GeneralAnimations.Corridors.Left.Leave);
            }
            else
            {
              Driver.Play(GeneralAnimations.Corridors.Right.Leave);
            }

            if (enter.IsLeft)
            {
              Driver.Play(GeneralAnimations.Corridors.Left.Enter);
            }
            else
            {
              Driver.Play(GeneralAnimations.Corridors.Right.Enter);
            }
          }
        }
        else
        {
          if (leave != null)
          {
            if (leave.IsTreatment || leave.IsBreak)
            {
              if (leave.IsLeft)
              {
                Driver.Play(GeneralAnimations.Corridors.Left.Leave);
              }
              else
              {
                Driver.Play(GeneralAnimations.Corridors.Right.Leave);
              }
            }
          }

          if (enter != null)
          {
            if (enter.IsTreatment || enter.IsBreak)
            {
              if (enter.IsLeft)
              {
                Driver.Play(GeneralAnimations.Corridors.Left.Enter);
              }
              else
              {
                Driver.Play(GeneralAnimations.Corridors.Right.Enter);
              }
            }
          }
        }

        // The roof has no slot path. The doctor is placed there by the snap in CheckPerformance.
        if (!enter.IsRoof)
          Driver.Play(roomEnterPath);
      }
      else if (leave == null && enter != null)
      {
        // A first entry into the lobby skips the corridor animation.
        if (!enter.IsLobby)
        {
          if (enter.IsLeft)
          {
            Driver.Play(GeneralAnimations.Corridors.Left.Enter);
          }
          else
          {
            Driver.Play(GeneralAnimations.Corridors.Right.Enter);
          }
        }

        Driver.Play(roomEnterPath);
      }
      else
        throw new NPCException("unhandled case! leave == " + leave + ", enter == " + enter);
    }

    /// <summary>
    /// Subscribes to Spine animation events, which is how the golf ball trigger reaches this
    /// doctor.
    /// </summary>
    private void Start()
    {
      Animation.AnimationState.Event += OnAnimationEvent;
    }

    /// <summary>
    /// Picks a random idle path and returns if there is none. Without a corridor it plays the lobby
    /// enter path. Otherwise it walks the idle path, faces its direction, and marks the doctor as
    /// idling and not arrived.
    /// </summary>
    private void Idle()
    {
      AnimationPath idlePath = AnimationContainer.Instance.GetIdlePaths().Random();

      if (idlePath == null)
        return;

      CreateThoughtbubble(Data, NPCThoughtbubble.Types.Idle);
      currentCorridor = HospitalController.Instance.Active.FindCorridor(currentCorridor);

      if (currentCorridor == null) // uses carpet in lobby if corridor is left out
        Driver.Play(GeneralAnimations.Lobby.Enter);
      else
      {
        Driver.Play(idlePath);

        // Flip is set for left paths only when the transform's rotation y component is zero, and
        // cleared for right paths only when it is non-zero. In other cases the current flip stays.
        if (idlePath.IsLeft && this.transform.rotation.y == 0)
          IsFlipped = true;
        else if (idlePath.IsRight && this.transform.rotation.y != 0)
          IsFlipped = false;
      
        StateMachine.Perform("walk");
        HasArrivedRoom = false; // it is an idle, do not listen to process, because maybe it will be treatment later
        idles = true;
      }
    }

    /// <summary>
    /// Plays the named animation on track 0, replacing whatever that track held. A name missing
    /// from the skeleton data falls back: "SitIdle" becomes "sit_idle" and anything else becomes
    /// "idle". The sound hook receives the name that actually plays; for example, an unknown
    /// "golf9" plays and sounds as "idle".
    /// </summary>
    private void PlaySpineAnimation(string name, bool loop)
    {
      if (Animation == null)
        return;

      if (Animation.SkeletonDataAsset.GetSkeletonData(true).Animations.Where(n => n.Name == name).FirstOrDefault() == null)
      {
        if (name == "SitIdle")
          name = "sit_idle";
        else
          name = "idle";
      }

      Animation.AnimationState.SetAnimation(0, name, loop);

      SoundManager.Instance.InvokeNPCSound(this, name);
    }

    /// <summary>
    /// Only the "golfball_trigger" event is handled; it launches a golf ball animation through the
    /// golfing helper.
    /// </summary>
    private void OnAnimationEvent(Spine.TrackEntry te, Spine.Event e)
    {
      if (e.Data.Name.Equals("golfball_trigger"))
      {
        if (Golfing != null)
          Golfing.InvokeGolfBall();
      }
    }

    /// <summary>
    /// Coroutine that waits for hospital initialization, a room with data and arrival. It then acts
    /// only for Training on the roof or Recovery in a break room. An existing process of that type
    /// in the doctor's processor is reused. Otherwise a Recovery with the prototype duration, or a
    /// Training timed for the next level from now, is created and added. The process starts only
    /// after listeners are attached.
    /// </summary>
    public IEnumerator InvokeProcess<T>() where T : Process
    {
      while (!RuntimePrefs.Get<bool>("HospitalInitialized", false))
        yield return null;

      while (CurrentRoom == null)
        yield return null;

      while (CurrentRoom.Data == null)
        yield return null;

      while (!HasArrivedRoom)
        yield return null;


      System.Type t = typeof(T);
      int     duration = 0;
      DoctorData doctorData = Data as DoctorData;

      bool shallInvoke = false;

      shallInvoke |= t.Equals(typeof(Training)) && CurrentRoom.Data.IsRoof;
      shallInvoke |= t.Equals(typeof(Recovery)) && CurrentRoom.Data.IsBreak;

      if (shallInvoke)
      {
        bool hasToStartProcess = false;
        T process = Data.Processor.FirstOrDefault<T>();

        if (process == null)
        {
          if (t.Equals(typeof(Recovery)))
          {
            // The cast to int drops any fraction: a duration of 90.7 becomes 90.
            duration = (int)Prototypes.Instance.GetProcessDuration(ProcessTypes.Recovery);

            process = new Recovery(duration, false) as T;

            hasToStartProcess = true;
          }
          else if (t.Equals(typeof(Training)))
          {
            // Training uses the duration of the next level: a level 2 doctor trains for level 3's
            // duration.
            duration = (int)Prototypes.Instance.GetDoctorLevel(doctorData.Level + 1).Duration;
            DateTime dateTime = DateTime.UtcNow;

            if (process == null)
              hasToStartProcess = true;

            process = new Training(duration, dateTime) as T;
          }

          doctorData.Processor.AddProcess(process);
        }
        else if(t.Equals(typeof(Training)))
          hasToStartProcess = !process.HasEnded;

        // Starting only after attaching ensures this doctor's started handler receives the start.
        while (!TryToListenTo<T>())
          yield return null; // wait until UI is loaded

        process.Start();
      }
    }

    /// <summary>
    /// Hobby animation names for recovering doctors in odd slots.
    /// </summary>
    private static readonly string[] hobbies = new string[] { "music", "reading", "break" };

    /// <summary>
    /// Next's upper bound is exclusive, so the index is 0, 1 or 2 and each hobby is possible.
    /// </summary>
    private void StartHobby()
    {
      System.Random r = new System.Random();
      string hobby = hobbies[r.Next(0, hobbies.Length)];

      PlaySpineAnimation(hobby, true);
    }

    /// <summary>
    /// Plays one random golf swing without looping. During training, Golfing.Waited also calls
    /// this, so a new swing follows each finished ball wait.
    /// </summary>
    private void PlayGolf()
    {
      PlaySpineAnimation(GolfingController.PickRandomGolfingAnimation(), false);
    }

    /// <summary>
    /// Finds the ancestor named "GolfBall" and calls SetActive only when the state differs.
    /// </summary>
    private void SetGolfBallActive(bool active)
    {
      GameObject temp = this.GetComponentInAnchestorsByName<Transform>("GolfBall").gameObject;

      if (temp.activeSelf != active)
        temp.SetActive(active);
    }

    #region MovementActions

    /// <summary>
    /// Called from AttachToRoom after the doctor was added to a full break room's holder; removing
    /// it again leaves a queued doctor without a slot. A doctor already in the queue is just
    /// snapped to its queue point. Otherwise it is enqueued and walks to its queue index on the
    /// queue path for the break room's side. If the doctor is not yet queued, leave must be
    /// non-null, because its holder gives the previous level.
    /// </summary>
    public void AttachToWaitingQueue(HospitalDataRoom leave = null, AnimationPath leavePath = null)
    {

      if (Data.Holder != null)
        Data.Holder.Remove(Data);

      WaitingQueueData data     = HospitalController.Instance.Active.Data.Waitingqueue;
      HospitalRoom     room     = HospitalController.Instance.Active.BreakRoom;

      if (data.Contains(Data))
      {
        CurrentRoom   = room;
        FollowOffset  = CurrentRoom.Offset;
        SnapTo(data.GetDestinationPoint(Data));
      }
      else
      {
        data.Add(Data);

        int transitionIndex      = data.GetTransitionIndex(Data);
        int levelsDifference     = 0;

        AnimationPath waitingAnimation;

        if (room.Data.IsLeft)
        {
          waitingAnimation = GeneralAnimations.WaitingQueue.Left;
        }
        else
        {
          waitingAnimation = GeneralAnimations.WaitingQueue.Right;
        }

        HospitalLevel previousLevel = HospitalController.Instance.Active.FindRoom(leave.Holder.Identifier).Level;

        if(leavePath != null)
          Driver.Play(leavePath);

        // On a different level the doctor exits through the corridor and plays the queue path up
        // to its transition index.
        if (!room.Level.Equals(previousLevel))
        {
          if (leave.IsLeft)
            Driver.Play(GeneralAnimations.Corridors.Left.Leave);
          else
            Driver.Play(GeneralAnimations.Corridors.Right.Leave);

          Driver.Play(waitingAnimation, levelsDifference, transitionIndex);
        }
        else
        {
          // Play from current position to the first position in given AnimationPath

          AnimationPoint currentPoint     = leavePath.Points.LastOrDefault();
          AnimationPoint firstPointOfPath = waitingAnimation.Points.FirstOrDefault();


          Vector3 currentVector     = currentPoint.Position;
          Vector3 firstPointOfPathV = firstPointOfPath.Position;

          currentVector.y     = 0f;
          firstPointOfPathV.y = 0f;

          // Squared horizontal distances, with y zeroed, are compared. Example: end of leave path
          // at (0,0,0), queue start at (2,0,0) gives 4, and queue point at (4,0,0) gives 16, so 4
          // is passed as the single segment weight of the two-point path.
          float distanceNewPath = (firstPointOfPathV - currentVector).sqrMagnitude;

          AnimationPoint destinationPoint = waitingAnimation.Points.ElementAtOrDefault(transitionIndex);
          Vector3 destinationVector       = destinationPoint.Position;

          destinationVector.y             = 0f;

          float distanceToPoint           = (destinationVector - currentVector).sqrMagnitude;
          float distanceRatio             = distanceToPoint / distanceNewPath;

          Driver.Play(
                      new AnimationPath(
                                          new AnimationPoint[]{ currentPoint, destinationPoint }, 
                                          new float[] { distanceRatio }
                                        )
                     );
        }
      }

      // The doctor counts as being in the break room even while queued, and faces the default
      // direction.
      CurrentRoom  = room;
      IsFlipped    = false;
    }

    /// <summary>
    /// Chooses the first break room with a free spot, or the first listed one if none has a spot,
    /// and adds the data there if it is not already in its slots. The doctor walks from its queue
    /// point to the start of the room's slot path, plays that path, leaves the queue and begins
    /// recovering.
    /// </summary>
    public void EnterBreakRoom()
    {
      WaitingQueueData data = HospitalController.Instance.Active.Data.Waitingqueue;

      HospitalRoom targetRoom = null;

      foreach (HospitalRoom br in HospitalController.Instance.Active.AllBreakRooms)
      {
        if (targetRoom == null) // is needed if all breakrooms are out of slots - random breakroom will be picked
          targetRoom = br;

        if (br.Holder.HasFreeSpot(Data))
        {
          targetRoom = br;
          break;
        }
      }
        
      if (targetRoom != null)
      {
        if(!targetRoom.Holder.Slots.Contains(Data))
          targetRoom.Holder.Add(Data);
      }

      AnimationPath waitingAnimation;

      if (targetRoom.Data.IsLeft)
      {
        waitingAnimation = GeneralAnimations.WaitingQueue.Left;
      }
      else
      {
        waitingAnimation = GeneralAnimations.WaitingQueue.Right;
      }

      AnimationPath               targetAnimation  = targetRoom.Data.Holder.GetPath(Data);
      AnimationPoint              currentPoint     = waitingAnimation.Points.ElementAtOrDefault(data.GetTransitionIndex(Data));

      // ElementAtOrDefault gives null for an index outside the queue path, so the live transform
      // position is used instead.
      if (currentPoint == null)
        currentPoint = new AnimationPoint("currentPoint", transform.position);

      AnimationPoint              firstPointOfPath = waitingAnimation.Points.FirstOrDefault();
      AnimationPoint              firstPointOfTarg = targetAnimation.Points.FirstOrDefault();

      Vector3 firstPointOfPathV                    = firstPointOfPath.Position;
      Vector3 firstPointOfTargV                    = firstPointOfTarg.Position;
      Vector3 currentVector                        = currentPoint.Position;

      firstPointOfPathV.y                          = 0f;
      firstPointOfTargV.y                          = 0f;
      currentVector.y                              = 0f;
                
      // Example: queue start (0,0,0) and target start (3,0,4) give 25; current point (3,0,0) gives
      // 16; the weight is 16 / 25 = 0.64.
      float distanceNewPath                        = (firstPointOfPathV - firstPointOfTargV).sqrMagnitude;
      float distanceToPoint                        = (currentVector - firstPointOfTargV).sqrMagnitude;
      float distanceRatio                          = distanceToPoint / distanceNewPath;

      Driver.Play(new AnimationPath(new AnimationPoint[] { currentPoint, firstPointOfTarg }, new float[] { distanceRatio }));
      Driver.Play(targetAnimation);

      // The queue entry is dropped only after the paths are built, because GetTransitionIndex
      // above reads this doctor's queue position.
      if (data.Contains(Data))
        data.Remove(Data);
      (Data as DoctorData).Recover();
    }

    /// <summary>
    /// Walks a queued doctor from its live position to the point at its current queue index, with a
    /// fixed segment weight of 0.5.
    /// </summary>
    private void MoveToNextPosition()
    {
      WaitingQueueData data     = HospitalController.Instance.Active.Data.Waitingqueue;
      HospitalRoom     room     = HospitalController.Instance.Active.BreakRoom;

      AnimationPath waitingAnimation;

      if (room.Data.IsLeft)
      {
        waitingAnimation = GeneralAnimations.WaitingQueue.Left;
      }
      else
      {
        waitingAnimation = GeneralAnimations.WaitingQueue.Right;
      }

      AnimationPoint currentPoint = new AnimationPoint("currentPoint", transform.position);
      int destinationIndex        = data.GetTransitionIndex(Data);
      AnimationPoint point        = waitingAnimation.Points.ElementAtOrDefault(destinationIndex);

      Driver.Play(new AnimationPath(new AnimationPoint[]{ currentPoint, point }, new float[] { 0.5f }));
    }

    #endregion

    private void AttachToOldTreatmentRoom()
    {
      HospitalRoom room = HospitalController.Instance.Active.FindRoom((Data as DoctorData).OldTreatmentRoom);

      bool attachedToOld = false;

      if (room != null)
      {
        if (!room.Data.Holder.Slots.Contains<DoctorData>())
        {
          HasArrivedRoom = false;

          AttachToRoom(room);
          attachedToOld = true;
        }
      }

      if (!attachedToOld)// Try again in Lobbies/Corridors
        AttachToRoom(HospitalController.Instance.Active.Lobby);
    }

    /// <summary>
    /// Shows the pin again and lets CheckPerformance pose the doctor once it is placed in a room.
    /// </summary>
    protected override void OnSnappedTo()
    {
      base.OnSnappedTo();

      GetPinHandler<DoctorPinHandler>().SetActive(true);

      if (CurrentRoom != null)
        CheckPerformance();
    }

    /// <summary>
    /// Any path start switches to walking and hides the pin. Follow offset rules, where later ones
    /// win: corridor or lobby enter paths and queue paths follow the current room, and idle paths
    /// follow only the corridor's height.
    /// </summary>
    private void OnAnimationPathStarted(AnimationPath path)
    {
      if (log)
        Debug.Log("OnAnimationPathStarted(" + path.Identifier + ") at " + System.DateTime.Now);

      StateMachine.Perform("walk");
      IsWalking = true;

      GetPinHandler<DoctorPinHandler>().SetActive(false);

      if ((path.IsCorridorPath && path.IsEnterPath || path.IsLobbyPath && path.IsEnterPath))
        FollowOffset = CurrentRoom.Offset;

      if (path.IsIdle && currentCorridor != null)
        FollowOffset = new Vector3(0, currentCorridor.transform.position.y, 0);
      
      if(path.IsWaitingQueue)
        FollowOffset = CurrentRoom.Offset;

      FirePathStarted();
    }

    /// <summary>
    /// Shows the pin and clears walking. Outside the lobby it reports arrival and, except on the
    /// roof, corrects the position. It then picks a pose, fixes the facing and stops the walking
    /// sound. CurrentRoom must be set when a path ends.
    /// </summary>
    private void OnAnimationPathEnd(AnimationPath path) // called if path is ended by elements[] logic or by index from Driver.Play
    {
      if (log)
        Debug.Log("OnAnimationPathEnd(" + path.Identifier + ") at " + System.DateTime.Now);
      
      GetPinHandler<DoctorPinHandler>().SetActive(true);
      IsWalking = false;

      if (!CurrentRoom.Data.IsLobby) // arrived room, arrived doctor maybe leaves when finished
      {
        FireArrivedRoom();

        if (!CurrentRoom.Data.IsRoof)
          DoubleCheckPosition();
      }

      CheckPerformance();

      CheckFlip();

      StopCurrentSound();
    }

    /// <summary>
    /// Roof and break rooms are skipped. If another room holds this doctor as the first DoctorData
    /// in its slots, the doctor is moved there with AttachToRoom's leave and enter logic, minus the
    /// free-slot check, the queued-leave variant, the arrival time and the change events. Otherwise
    /// the doctor is placed at the last point of its slot path.
    /// </summary>
    public void DoubleCheckPosition()
    {
      if (CurrentRoom.Data.IsRoof)
        return;

      if (CurrentRoom.Data.IsBreak)
        return;

      currentPath = Data.Holder.GetPath(Data);

      // Check if another room is holding the doctor in one of its slots

      foreach(HospitalRoom room in HospitalController.Instance.Active.Rooms)
      {
        if (room == null)
          continue;

        if (room.Holder.Slots.OfType<DoctorData>().FirstOrDefault() == Data && room != CurrentRoom)
        {
          HospitalDataRoom       roomLeave                  = null;
          AnimationPath    roomLeavePath              = null;

          if (Data.Holder != null)
          {
            roomLeave = Data.Holder.Parent;
    
            if (roomLeave.IsLobby)
            {
              roomLeavePath = GeneralAnimations.Lobby.Leave;
            }
            else if (roomLeave.IsTreatment || roomLeave.IsBreak)
            {
              roomLeavePath = Data.Holder.GetPath(Data).Reversed;

              FollowOffset = HospitalController.Instance.Active.FindRoom(roomLeave.Holder.Identifier).Offset;
              FireLeaveRoom();
            }

            Data.Holder.Remove(Data);
            FireRemoved();

            if(idles)
              HasArrivedRoom = false;
          }

          HospitalDataRoom roomEnter             = null;
          AnimationPath    roomEnterPath         = null;
          bool needIdle                          = false;
          bool needWait                          = false;

          if (room != null)
          {
            needIdle              = room.Data.IsLobby;
            CurrentRoom           = room;

            room.Holder.Add(Data);
            roomEnter             = room.Data;

            if (roomEnter.IsTreatment)
            {
              roomEnterPath = room.Holder.GetPath(Data);
            }
            else if(roomEnter.IsBreak)
            {
              if (roomEnter.Holder.HasFreeSpot(Data)) // there is still free space, just go there
              {
                roomEnterPath = room.Holder.GetPath(Data);
              }
              else // have to wait, till there is free space in the breakroom
              {
                needWait    = true;
              }
            }

            idles = false;

            if (!needIdle && !room.Data.IsRoof)
              CreateThoughtbubble(Data, NPCThoughtbubble.Types.Room);
            else if(room.Data.IsRoof)
              CreateThoughtbubble(Data, NPCThoughtbubble.Types.Training);

            FireAttached();
          }

          // The same dispatch as AttachToRoom: lobby idle, queue when the break room is full,
          // otherwise the normal flow.
          if (needIdle)
          {
            if (roomLeave != null && !roomLeave.IsRoof)
            {
              Driver.Play(roomLeavePath);

              if (roomLeave.IsLeft)
                Driver.Play(GeneralAnimations.Corridors.Left.Leave);
              else
                Driver.Play(GeneralAnimations.Corridors.Right.Leave);
            }
            Idle();
          }
          else if (needWait)
          {
            AttachToWaitingQueue(roomLeave, roomLeavePath);
          }
          else
          {
            SetAnimationFlow(roomLeave, roomLeavePath, roomEnter, roomEnterPath);
          }

          return;
        }
      }
      
      // If doctor is not in one of Doctor slots, determine the last point of AnimationPath which is in use and compare both positions - Update the On-Screen position of Doctor if needed

      AnimationPoint pointInUse = currentPath.Points.LastOrDefault();

      if (pointInUse == null)
        return;
      
      Vector3 position = pointInUse.Position;
      // Only x and z come from the path point; y comes from the room. Point (5,0,2) in a room at
      // height 12 gives (5,12,2).
      position.y = CurrentRoom.transform.position.y;
      
      if (Position != position)
        Position = position;
    }

    /// <summary>
    /// Chooses a pose from the current room type. In a break room a queued doctor stands. Others
    /// sit in slots 0 to 2 and stand from slot 3 on, and slot 2 in right rooms and slot 1 in left
    /// rooms are flipped; Recovery is then started or resumed. The roof snaps to a random point,
    /// the lobby idles, psychotherapy sits and treatment stands. A room with both the psychotherapy
    /// and treatment flags takes the sit branch.
    /// </summary>
    private void CheckPerformance()
    {
      if (CurrentRoom.Data.IsBreak)
      {
        if (IsWaiting)
        {
          StateMachine.Perform("stand");
        }
        else
        {
          if (Data.Slot < 3)
            StateMachine.Perform("sit");
          else
            StateMachine.Perform("stand");

          if (Data.Slot == 2 && CurrentRoom.Data.IsRight) // flip bed slot right
            IsFlipped = true;
          else if (Data.Slot == 1 && CurrentRoom.Data.IsLeft) // flip bed slot left
            IsFlipped = true;

          StartCoroutine(InvokeProcess<Recovery>());
        }
      }
      else if (CurrentRoom.Data.IsRoof)
      {
        SnapTo((CurrentRoom as HospitalRoof).GetRandomPoint());
      }
      else if (CurrentRoom.Data.IsLobby)
      {
        Idle();
      }
      else if (CurrentRoom.Data.IsPsychotherapy)
      {
        StateMachine.Perform("sit");
      }
      else if (CurrentRoom.Data.IsTreatment)
      {
        StateMachine.Perform("stand");
      }
    }

    /// <summary>
    /// Ignores other doctors' data. AttachToRoom then either walks this doctor into the break room
    /// or queues it when the room is full.
    /// </summary>
    private void OnRecoveryInvoked(DoctorData data)
    {
      if (data != Data)
        return;

      AttachToRoom(HospitalController.Instance.Active.BreakRoom);
    }

    /// <summary>
    /// TrainingInvoked is static, so every doctor receives every invocation; only the matching one
    /// starts training.
    /// </summary>
    private void OnTrainingInvoked(DoctorData data)
    {
      if (data != Data)
        return;

      if (log)
        Debug.Log("OnTrainingInvoked(" + data.Name + ") at " + System.DateTime.Now);

      StartCoroutine(InvokeProcess<Training>());
    }

    /// <summary>
    /// Runs on every doctor for each queue removal. If the removed entry is this doctor, it takes
    /// the first break room with a free spot: it walks there with AttachToRoom if that is another
    /// room, or enters its current break room directly. If no room has a spot, nothing happens.
    /// Doctors still waiting move up to their new queue index.
    /// </summary>
    private void OnBreakRoomCanBeEntered(NPCData data)
    {
      if (Data.Equals(data)) // npc no longer is waiting in the queue
      {
        foreach (HospitalRoom room in HospitalController.Instance.Active.AllBreakRooms)
        {
          if (room == null)
            continue;

          if (!room.Holder.HasFreeSpot(Data))
            continue;

          if (room != data.Parent.CurrentRoom)
          {
            AttachToRoom(room);
          }
          else
          {
            EnterBreakRoom();
          }

          break;
        }
      }
      else if (IsWaiting)
      {
        MoveToNextPosition();
      }
    }

    /// <summary>
    /// Recovery marks the doctor as recovering; odd slots start a hobby and even slots sit, so slot
    /// 1 gets a hobby and slot 2 sits. Treatment marks treating and plays an animation named after
    /// the lowercased room id, so "AbC" becomes "abc"; ICU and dermatology rooms use other names.
    /// Training moves the doctor to the roof if needed, shows the ball and swings on every wait.
    /// </summary>
    private void OnProcessStarted(Process process)
    {
      if (process is Recovery)
      {
        (Data as DoctorData).Recover();
  
        if(Data.Slot % 2 != 0)
          StartHobby();
        else
          StateMachine.Perform("sit");
      }

      if (process is Treatment)
      {
        
        (Data as DoctorData).Treat();

        string animationName = CurrentRoom.Data.RoomId.ToLower();

        if (CurrentRoom.Data.IsIntensiveCareUnit)
          animationName = "intensive_care_unit";
        else if(CurrentRoom.Data.IsDermatology)
          animationName = Prototypes.Instance.Get<PelnoLor.Prototype.Room>(CurrentRoom.Data.RoomId).DoctorAnimation;

        PlaySpineAnimation(animationName, true);
      }

      if (process is Training)
      {
        // A Training start away from the roof first sends the doctor there.
        if (!CurrentRoom.Data.IsRoof)
          AttachToRoom(HospitalController.Instance.Active.Roof);

        SetGolfBallActive(true);

        StateMachine.Perform("training");
        PlayGolf();

        // These subscriptions are removed in OnProcessEnd when the Training ends.
        GameController.Tick += Golfing.TickWaitTimer;
        Golfing.Waited += PlayGolf;
      }
    }
     
    /// <summary>
    /// Treatment end stops the sound and stands. Training end unhooks the golf timer, stands and
    /// hides the ball. Recovery end changes nothing here; the doctor leaves the break room when the
    /// recovery is collected.
    /// </summary>
    private void OnProcessEnd(Process process)
    {
      if (process is Treatment)
      {
        StopCurrentSound();
        StateMachine.Perform("stand");
      }

      if (process is Training)
      {
        GameController.Tick -= Golfing.TickWaitTimer;
        Golfing.Waited -= PlayGolf;

        StateMachine.Perform("stand");

        SetGolfBallActive(false);
      }
    }

    /// <summary>
    /// Treatment collection only marks the doctor as treated. Recovery and Training collection
    /// update the data, send the doctor to the lobby and raise the matching static event with the
    /// collectable's runtime type.
    /// </summary>
    private void OnCollectableProcessCollected(ICollectable collectable)
    {
      ProcessCallback callback = null;

      if (collectable is Treatment)
      {
        (Data as DoctorData).SetTreated();
      }

      if (collectable is Recovery)
      {
        DoctorData data = Data as DoctorData;

        data.SetRecovered();

        AttachToRoom(HospitalController.Instance.Active.Lobby);

        callback = Recovered;
      }

      if (collectable is Training)
      {
        (Data as DoctorData).SetTrained();

        AttachToRoom(HospitalController.Instance.Active.Lobby);

        callback = Trained;
      }

      if (callback != null)
        callback(collectable.GetType());
    }

    /// <summary>
    /// Hooked only for Recovery processes; forwards the collection to the base NPC.
    /// </summary>
    private void OnActivityCollect(Process p)
    {
      FireActivityCollected();
    }

    /// <summary>
    /// Subscribes or unsubscribes the same handler set symmetrically. C# events accept duplicate
    /// subscriptions, so listening twice without unlistening runs each handler twice.
    /// </summary>
    protected override void ListenTo(Process process, bool listen)
    {
      if (listen)
      {
        if (process is ICollectable)
          (process as ICollectable).Collected += OnCollectableProcessCollected;

        if (process is Recovery)
          (process as ActivityProcess).ActivityCollected += OnActivityCollect;

        process.Started += OnProcessStarted;
        process.Ended += OnProcessEnd;
      }
      else
      {
        if (process is ICollectable)
          (process as ICollectable).Collected -= OnCollectableProcessCollected;

        if (process is Recovery)
          (process as ActivityProcess).ActivityCollected -= OnActivityCollect;

        process.Started -= OnProcessStarted;
        process.Ended -= OnProcessEnd;
      }
    }

    /// <summary>
    /// Builds a diagnostic summary of room, process and DoctorData state; data that is not
    /// DoctorData yields an error string instead.
    /// </summary>
    public override string ToString()
    {
      DoctorData data = Data as DoctorData;

      if (data == null)
        return "[Doctor.ERROR] Unreadable DoctorData found for " + name;

      string currentName = CurrentRoom == null  ? "null" : CurrentRoom.name;
      string currentProcessName = Data.Processor.Current == null ? "null" : Data.Processor.Current.ToString();

      return "Doctor(Name = " + data.Name + ", CurrentRoom = " + currentName
        + ", CurrentProcess = " + currentProcessName + ", OldTreatmentRoom = " + data.OldTreatmentRoom + ", IsAssignable = "
        + data.IsAssignable + ", NeedsRecovery = " + data.NeedsRecovery + ", IsInRecovery = " + data.IsInRecovery
        + ", IsRecovered = " + data.IsRecovered + ", IsInTraining = " + data.IsInTraining + ", IsInTreatment = "
        + data.IsInTreatment
        + ", Level = " + data.Level + ", IsAtMaximumLevel = " + data.IsAtMaximumLevel + ", IsFullyTrained = "
        + data.IsFullyTrained + ", CurrentStamina = " + data.CurrentStamina + ", MaxStamina = " + data.MaxStamina
        + ", Position = " + data.Position + ")";
    }

    /// <summary>
    /// Preserve Class GolfingController due to Performance issues in update methods. The GolfingController Class does not need more information than on the Doctor Subclass.
    /// </summary>
    private class GolfingController
    {
      /// <summary>
      /// Counts down by the delta passed to TickWaitTimer while a ball animation runs.
      /// </summary>
      private float waitTimer;
      /// <summary>
      /// Makes the setup-pose reset happen once per wait.
      /// </summary>
      private bool resetGolfballPosition = false;

      private const float waitOffset = 0.5f; // used for a nice animation on the ball

      /// <summary>
      /// While true, new ball launches are ignored and the timer counts down.
      /// </summary>
      private bool isWaiting = false;

      public delegate void GolfEvent();

      public event GolfEvent Waited;

      /// <summary>
      /// Static, so every doctor draws from the animation list of the first golf ball skeleton a
      /// controller was created with.
      /// </summary>
      private static Spine.Animation[] possibleGolfBallAnimations = null;

      private SkeletonAnimation golfball;

      /// <summary>
      /// Doctor swing animation names picked by PickRandomGolfingAnimation.
      /// </summary>
      private static readonly string[] animations = new string[]{ "golf"
                                                                ,"golf2"
                                                                ,"golf3"
                                                                ,"golf4" };

      /// <summary>
      /// Fills the shared animation cache only on the first construction.
      /// </summary>
      public GolfingController(SkeletonAnimation golfball)
      {
        this.golfball = golfball;

        if (possibleGolfBallAnimations == null)
          possibleGolfBallAnimations = this.golfball.Skeleton.Data.Animations.ToArray();
      }

      /// <summary>
      /// Ends the wait without raising Waited.
      /// </summary>
      public void Interrupt()
      {
        isWaiting = false;
      }

      /// <summary>
      /// Example: a ball animation lasting 2.0 sets the timer to 2.5. After 2.0 has elapsed the
      /// timer reaches 0.5 and the ball resets to its setup pose once. At 2.5 the wait ends and
      /// Waited fires, which starts the next swing during training.
      /// </summary>
      public void TickWaitTimer(float deltaTime)
      {
        if (!isWaiting)
          return;

        // stops the animation from jumping suddenly
        waitTimer -= deltaTime;

        if (waitTimer - waitOffset <= 0 && !resetGolfballPosition)
        {
          golfball.Skeleton.SetToSetupPose();
          resetGolfballPosition = true;
        }

        if (waitTimer <= 0)
        {
          isWaiting = false;

          if (Waited != null)
            Waited();
        }
      }

      /// <summary>
      /// Clears track 0 before queueing the picked animation with no delay, so an earlier ball
      /// animation cannot run before it. Returns the animation's duration.
      /// </summary>
      private float StartGolfBallAnimation()
      {
        Spine.Animation picked = PickRandomGolfBallAnimation();

        golfball.AnimationState.ClearTrack(0);

        golfball.AnimationState.AddAnimation(0, picked, false, 0f);

        return picked.Duration;
      }

      /// <summary>
      /// Ignored while a wait is running. Otherwise the timer is set to the ball animation's length
      /// plus the offset.
      /// </summary>
      public void InvokeGolfBall()
      {
        if (isWaiting)
          return;

        resetGolfballPosition = false;

        waitTimer = StartGolfBallAnimation() + waitOffset;

        isWaiting = true;
      }

      private static Spine.Animation PickRandomGolfBallAnimation()
      {
        // The integer Range excludes its upper bound, so every cached animation is a valid pick.
        return possibleGolfBallAnimations[UnityEngine.Random.Range(0, possibleGolfBallAnimations.Length)];
      }

      public static string PickRandomGolfingAnimation()
      {
        // Uses the same exclusive upper bound, giving one of the four swing names.
        return animations[UnityEngine.Random.Range(0, animations.Length)];
      }
    }
  }
}
