/*
 * Runs one hospital patient in the scene: it moves the patient between rooms by queuing walk
 * animation paths, starts and listens to treatment and observation processes according to the room
 * type, and pays out rewards when a finished treatment is collected. A room change first updates
 * the holders' slot data, then SetAnimationFlow queues leave, corridor and enter paths on Driver.
 * When Driver reports a path end, OnAnimationPathEnd seats the patient and calls InvokeProcesses.
 * Processes reach their UI through TryToListenTo, which callers retry every frame until the
 * hospital is initialized, the room is known and the handlers exist. A string-keyed state machine
 * maps walk, sit, stand, cure and leave events to Spine animations.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PelnoLor;
using PelnoLor.Animation;
using PelnoLor.Boosters;
using PelnoLor.Hospital;
using PelnoLor.Hospital.Data;
using PelnoLor.Hospital.UI;
using PelnoLor.Prototype;
using PelnoLor.Processes;
using PelnoLor.UI;
using NonPlayerCharacter.Doctors;
using Spine;
using Spine.Unity;
using Tutorial;
using UnityEngine;
using Alvario.Modules.Processes;
using Process = Alvario.Modules.Processes.Process;
using Prototypes = PelnoLor.Prototype.Prototypes;
namespace NonPlayerCharacter
{
	[Serializable]
	public class Patient : NPC
	{
				/// <summary>
				/// Raised with the concrete process type when a Treatment or Observation is
				/// collected in OnCollectableProcessCollected.
				/// </summary>
				public static event ProcessCallback ProcessEnded;

				/// <summary>
				/// Static delegate fields rather than events, so any code can assign or invoke
				/// them. Cured is invoked from OnProcessEnd when a Treatment ends and the patient
				/// data is not yet marked cured.
				/// </summary>
				public static NPC.NPCEvent Cured;

				/// <summary>
				/// Invoked from OnProcessEnd whenever an Observation ends.
				/// </summary>
				public static NPC.NPCEvent Observed;

				public static NPC.NPCEvent Investigated;

				private const string prefabPath = "Prefabs/IngameUI/Patient/canvas_PatientUI";

		/// <summary>
		/// Cache behind the Animation property; it is looked up again whenever its name no longer
		/// matches the patient's age.
		/// </summary>
		private SkeletonAnimation skeletonAnimation;

				/// <summary>
				/// Most recently entered room; OnAnimationPathStart copies its Offset onto corridor
				/// enter paths.
				/// </summary>
				private HospitalRoom entered;

		/// <summary>
		/// Set only by OnLobbyTimerExpired; makes the walk transition play "disappointed_walk"
		/// instead of "walk".
		/// </summary>
		private bool isAngry;

		/// <summary>
		/// Written by DoubleCheckPosition each time it resolves the slot path.
		/// </summary>
		private AnimationPath currentPath;

				public static bool Selected { get; private set; }

				public bool IsDragged { get; private set; }

		/// <summary>
		/// Flip state lives on the Spine skeleton itself, so it follows whichever skeleton
		/// Animation currently resolves.
		/// </summary>
		public override bool IsFlipped
		{
			get
			{
				return Animation.Skeleton.FlipX;
			}
			protected set
			{
				Animation.Skeleton.FlipX = value;
			}
		}

		/// <summary>
		/// Looks up a SkeletonAnimation named after the age plus "Spine"; an age value X resolves
		/// "XSpine". A cached skeleton whose name no longer matches is replaced, so a changed age
		/// switches skeletons on the next access.
		/// </summary>
		public SkeletonAnimation Animation
		{
			get
			{
				if (this.skeletonAnimation == null)
				{
					this.skeletonAnimation = this.GetComponentInAnchestorsByName<SkeletonAnimation>(base.Data.Age + "Spine");
				}
				else if (this.skeletonAnimation.name != base.Data.Age + "Spine")
				{
					this.skeletonAnimation = this.GetComponentInAnchestorsByName<SkeletonAnimation>(base.Data.Age + "Spine");
				}
				return this.skeletonAnimation;
			}
		}

				/// <summary>
				/// Returns the same text as the prefabPath constant.
				/// </summary>
				protected override string PrefabPath
		{
			get
			{
				return "Prefabs/IngameUI/Patient/canvas_PatientUI";
			}
		}

		/// <summary>
		/// Clicks reach the pin only while it is active; it is switched off during walking and
		/// leaving.
		/// </summary>
		protected override void OnClick()
		{
			PatientPinHandler pinHandler = GetPinHandler<PatientPinHandler>();
			if (pinHandler.IsActive)
			{
				pinHandler.PerformClick();
			}
		}

		/// <summary>
		/// Accepts only PatientData and throws otherwise. Child patients switch from the first
		/// child object to the second before the skeleton is first resolved. The initial skin must
		/// be set before Initialize so the skeleton is built with it. Driver path events are hooked
		/// here, so arrival handling only runs once Customize has been called.
		/// </summary>
		protected override void Customize(NPCData data)
		{
			if (!(data is PatientData))
			{
				throw new ArgumentException("Expected PatientData!", "data");
			}
			PatientData patientData = data as PatientData;
			// Lets a doctor entering the same room trigger OnRecievedNeighbour, which can start a
			// pending treatment.
			base.Data.OtherEnteredRoom += this.OnRecievedNeighbour;
			if (Data.Age == NPCAge.Child)
			{
				transform.GetChild(0).gameObject.SetActive(false);
				transform.GetChild(1).gameObject.SetActive(true);
			}
			Animation.initialSkinName = base.Data.Skin;
			Animation.Initialize(true);
			Animation.Initialize(true);
			this.PlaySpineAnimation("idle", true);
			Driver.Started += OnAnimationPathStart;
			Driver.Ended += OnAnimationPathEnd;
			GetPinHandler<PatientPinHandler>().Setup(patientData);
		}

		/// <summary>
		/// Returns early when the patient already sits in this room, or when the target holder
		/// equals the current one. Throws NPCException when a different target holder has no free
		/// spot. A null room only removes the patient, which queues a leave walk out of the
		/// hospital.
		/// </summary>
		public override void AttachToRoom(HospitalRoom room)
		{
			if (room != null && room.Holder.Contains(Data) && CurrentRoom == room)
			{
				return;
			}
			if (Data.Holder != null && room != null)
			{
				if (!Data.Holder.Equals(room.Holder))
				{
					if (!room.Holder.HasFreeSpot(Data))
					{
						throw new NPCException(base.name + " cannot be attached to the room " + room.name + " because it has no free slot!");
					}
				}
				else
				{
					return;
				}
			}
			HospitalDataRoom holderData = null;
			AnimationPath roomLeavePath = null;
			if (Data.Holder != null)
			{
				holderData = Data.Holder.Parent;
				if (holderData.IsLobby)
				{
					// The lobby leave path is keyed by the slot path's identifier plus "_leave" in
					// the "center" group; an identifier X yields "X_leave". Other rooms simply
					// walk their slot path backwards.
					string roomKey = Data.Holder.GetPath(Data).Identifier;
					roomLeavePath = AnimationContainer.Instance.Get(roomKey + "_leave", "center");
				}
				else
				{
					roomLeavePath = Data.Holder.GetPath(Data).Reversed;
				}
				// Leave and removed events bracket the removal, so listeners see the patient still
				// in the old holder on leave and already gone on removal.
				FireLeaveRoom();
				Data.Holder.Remove(Data);
				FireRemoved();
			}
			HospitalDataRoom enterData = null;
			AnimationPath roomEnterPath = null;
			if (room != null)
			{
				CurrentRoom = room;
				entered = CurrentRoom;
				// The patient must be added before GetPath, because the enter path depends on the
				// slot the holder assigns.
				room.Holder.Add(Data);
				enterData = room.Data;
				roomEnterPath = room.Holder.GetPath(Data);
				if (!room.Data.IsLobby)
				{
					NPC.CreateThoughtbubble(Data, NPCThoughtbubble.Types.Room);
				}
				FireAttached();
			}
			// holderData is null on first placement and enterData is null when leaving;
			// SetAnimationFlow picks its case from which side is null.
			this.SetAnimationFlow(holderData, roomLeavePath, enterData, roomEnterPath);
			Data.SetArrivalTime(DateTime.UtcNow);
			// Closes room assignment mode when this patient was the one being assigned.
			if (Data.Equals(HospitalRoom.Assign.Selected))
			{
				FireAssignEnd();
			}
		}

		/// <summary>
		/// Replays the walk for the current placement without changing holder contents or firing
		/// room events. The leave path comes from Data.Holder and the enter path from CurrentRoom,
		/// so the patient walks out of its slot and back in.
		/// </summary>
		public void RefreshAnimationFlow()
		{
			HospitalRoom hospitalRoom = CurrentRoom;
			HospitalDataRoom holderData = null;
			AnimationPath roomLeavePath = null;
			if (Data.Holder != null)
			{
				holderData = Data.Holder.Parent;
				if (holderData.IsLobby)
				{
					string roomKey = Data.Holder.GetPath(Data).Identifier;
					roomLeavePath = AnimationContainer.Instance.Get(roomKey + "_leave", "center");
				}
				else
				{
					roomLeavePath = Data.Holder.GetPath(Data).Reversed;
				}
			}
			HospitalDataRoom enterData = null;
			AnimationPath roomEnterPath = null;
			if (hospitalRoom != null)
			{
				CurrentRoom = hospitalRoom;
				entered = CurrentRoom;
				enterData = hospitalRoom.Data;
				roomEnterPath = hospitalRoom.Holder.GetPath(Data);
			}
			this.SetAnimationFlow(holderData, roomLeavePath, enterData, roomEnterPath);
		}

		/// <summary>
		/// Queues paths on Driver in order. With only an enter room it plays the slot path; with
		/// only a leave room it plays the room exit and then the corridor exit on that room's side.
		/// Otherwise it plays room exit, corridor exit, corridor enter and room enter, and skips
		/// both corridor parts when two non-lobby rooms are on the same level. Leaving the lobby
		/// skips the corridor exit: lobby to a left-side room gives lobby exit, Left.Enter, room
		/// enter.
		/// </summary>
		private void SetAnimationFlow(HospitalDataRoom leave, AnimationPath roomLeavePath, HospitalDataRoom enter, AnimationPath roomEnterPath)
		{
			if (leave == null && enter != null)
			{
				Driver.Play(roomEnterPath);
				return;
			}
			if (leave != null && enter == null)
			{
				Driver.Play(roomLeavePath);
				if (leave.IsLeft)
				{
					Driver.Play(GeneralAnimations.Corridors.Left.Leave);
				}
				else
				{
					Driver.Play(GeneralAnimations.Corridors.Right.Leave);
				}
				return;
			}
			// Both rooms are looked up only to compare their levels.
			HospitalRoom leaveRoom = HospitalController.Instance.Active.FindRoom(leave.Holder.Identifier);
			HospitalRoom enterRoom = HospitalController.Instance.Active.FindRoom(enter.Holder.Identifier);
			bool level = false;
			// level stays false whenever either side is the lobby, which forces the corridor enter
			// path.
			if (!leave.IsLobby && !enter.IsLobby)
			{
				level = leaveRoom.Level.Equals(enterRoom.Level);
			}
			Driver.Play(roomLeavePath);
			if (!level && !leave.IsLobby)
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
			if (!level)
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

		/// <summary>
		/// Runs after a load and waits one frame at a time until the hospital is initialized, the
		/// current room exists and its data is set. It then restarts an uncured patient's treatment
		/// when a recovered doctor is present or the room is special treatment, and restarts
		/// observation in observation rooms. Finally it retries listener setup for both process
		/// types until each succeeds, then snaps the position.
		/// </summary>
		protected override IEnumerator InvokeAfterLoad()
		{
			while (!RuntimePrefs.Get("HospitalInitialized", false))
			{
				yield return null;
			}
			while (CurrentRoom == null)
			{
				yield return null;
			}
			while (CurrentRoom.Data == null)
			{
				yield return null;
			}
			PatientData data = Data as PatientData;
			if (!data.IsCured)
			{
				// Errors from the room checks are logged so the coroutine still reaches listener
				// setup.
				try
				{
					if (CurrentRoom.Data.IsTreatment || CurrentRoom.Data.IsIntensiveCareUnit)
					{
						if (CurrentRoom.Holder.ContainsRecoveredDoctor || CurrentRoom.Data.IsSpecialTreatment)
						{
							StartCoroutine(this.InvokeProcess<Treatment>());
						}
					}
				}
				catch (Exception ex)
				{
					Debug.LogError("[Patient.InvokeAfterLoad(" + CurrentRoom + "). Message(" + ex.Message + ")]");
				}
			}
			if (CurrentRoom.Data.IsObservation)
			{
				StartCoroutine(this.InvokeProcess<Observation>());
			}
			// TryToListenTo returns true when no process of that type exists, so these loops end
			// at once for patients without one.
			while (!this.TryToListenTo<Treatment>())
			{
				yield return null;
			}
			while (!this.TryToListenTo<Observation>())
			{
				yield return null;
			}
			this.DoubleCheckPosition();
			base.InvokedAfterLoad = true;
			yield break;
		}

		/// <summary>
		/// Observation rooms fit only patients not yet observed and below maximum disease quality;
		/// ICU and special treatment rooms fit every patient; treatment rooms need a matching cure;
		/// any other room fits only if it is a waiting room.
		/// </summary>
		protected override bool FitsToSpecificRoom(HospitalRoom room)
		{
			PatientData p = Data as PatientData;
			if (room.Data.IsObservation)
			{
				return !p.AlreadyObserved && !p.IsMaximumDiseaseQuality;
			}
			if (room.Data.IsIntensiveCareUnit || room.Data.IsSpecialTreatment)
			{
				return true;
			}
			if (room.Data.IsTreatment)
			{
				return room.Data.CuresDisease(p.Disease.Id);
			}
			return room.Data.IsWaiting;
		}

		/// <summary>
		/// Subscribes to static events that every patient receives; OnDestroy removes the same
		/// handlers so destroyed patients are not called.
		/// </summary>
		protected override void Awake()
		{
			base.Awake();
			Interactable = true;
			HospitalLobby.TimerExpired += OnLobbyTimerExpired;
			NPC.LeftHospital += this.OnLeftHospital;
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			HospitalLobby.TimerExpired -= this.OnLobbyTimerExpired;
			NPC.LeftHospital -= this.OnLeftHospital;
		}

		/// <summary>
		/// False means "try again later": the hospital is not initialized, there is no room yet, or
		/// a required pin handler or panel is missing. When false, nothing is attached. True means
		/// either no process of type T exists or every collected listener was attached. The patient
		/// itself always listens; a Treatment in a treatment or ICU room also attaches room pin,
		/// patient pin and treatment panel, and an Observation in an observation room attaches
		/// patient pin and observation panel.
		/// </summary>
		internal override bool TryToListenTo<T>()
		{
			if (!RuntimePrefs.Get("HospitalInitialized", false))
			{
				return false;
			}
			if (CurrentRoom == null)
			{
				return false;
			}
			Type t = typeof(T);
			T process = Data.Processor.FirstOrDefault<T>();
			if (process == null)
			{
				return true;
			}
			List<IProcessListener> processListenerList = new List<IProcessListener>
			{
				this
			};
			if (t.Equals(typeof(Treatment)))
			{
				if (CurrentRoom.Data.IsTreatment || CurrentRoom.Data.IsIntensiveCareUnit)
				{
					RoomPinHandler roomPinHandler = GetPinHandler<RoomPinHandler>();
					if (roomPinHandler == null)
					{
						return false;
					}
					processListenerList.Add(roomPinHandler);
					PatientPinHandler patientPinHandler = GetPinHandler<PatientPinHandler>();
					if (patientPinHandler == null)
					{
						return false;
					}
					processListenerList.Add(patientPinHandler);
					TreatmentPanel treatmentPanel = GetProcessListener<TreatmentPanel>();
					if (treatmentPanel == null)
					{
						return false;
					}
					processListenerList.Add(treatmentPanel);
					// The panel is set up before attaching so it already knows the patient and
					// room when process events arrive.
					treatmentPanel.Setup(Data as PatientData, CurrentRoom);
				}
			}
			else if (t.Equals(typeof(Observation)) && CurrentRoom.Data.IsObservation)
			{
				PatientPinHandler patientPinHandler = GetPinHandler<PatientPinHandler>();
				if (patientPinHandler == null)
				{
					return false;
				}
				processListenerList.Add(patientPinHandler);
				ObservationPanel observationPanel = GetProcessListener<ObservationPanel>();
				if (observationPanel == null)
				{
					return false;
				}
				processListenerList.Add(observationPanel);
				observationPanel.Setup(Data as PatientData, CurrentRoom);
			}
			foreach (IProcessListener processListener in processListenerList)
			{
				processListener.AttachTo(process);
			}
			return true;
		}

		/// <summary>
		/// Waits for hospital initialization, then acts only when the room type matches T. A
		/// missing process is created and added to the patient's processor; afterwards the
		/// coroutine waits until listeners are attached. Observation always starts. Treatment
		/// starts only in a special treatment room or once a recovered doctor's NPC is also
		/// listening.
		/// </summary>
		private IEnumerator InvokeProcess<T>() where T : Process
		{
			while (!RuntimePrefs.Get("HospitalInitialized", false))
			{
				yield return null;
			}
			Type t = typeof(T);
			PatientData data = Data as PatientData;
			int duration = 0;
			bool shallInvoke = false;
			shallInvoke |= (t.Equals(typeof(Treatment)) && (CurrentRoom.Data.IsTreatment || CurrentRoom.Data.IsIntensiveCareUnit || CurrentRoom.Data.IsSpecialTreatment));
			shallInvoke |= (t.Equals(typeof(Observation)) && CurrentRoom.Data.IsObservation);
			if (shallInvoke)
			{
				bool autoStart = !t.Equals(typeof(Treatment));
				T process = Data.Processor.FirstOrDefault<T>();
				if (process == null)
				{
					if (t.Equals(typeof(Treatment)))
					{
						if (!data.IsCured)
						{
							// A cured patient keeps a duration of 0.
							duration = data.InitialTreatmentDuration;
						}
						DoctorData doctor = Data.Holder.Slots.First<DoctorData>();
						// Without a doctor in the slots no speed reduction applies.
						if (doctor != null)
						{
							NonPlayerCharacter.Doctors.Attribute speedAttribute = doctor.Attributes.Get(Attributes.Speed);
							if (speedAttribute == null)
							{
								throw new NullReferenceException("unable to find attribute for type! " + Attributes.Speed);
							}
							float level = speedAttribute.Level;
							global::PelnoLor.Prototype.DoctorAttribute prototypeStats = PelnoLor.Prototype.Prototypes.Instance.Get<global::PelnoLor.Prototype.DoctorAttribute>("speed");
							float bonusValue = prototypeStats.BonusValue;
							// Duration shrinks by level times bonus as a fraction and is truncated
							// to int. Example: 100 with level 2 and bonus 0.1 gives 100 - 20 = 80.
							duration -= (int)((float)duration * (level * bonusValue));
						}
						process = new Treatment(duration, false) as T;
					}
					else if (t.Equals(typeof(Observation)))
					{
						// Observation length comes from the prototype, and the process also
						// receives the patient's disease quality value.
						duration = (int)PelnoLor.Prototype.Prototypes.Instance.GetProcessDuration(ProcessTypes.Observation);
						process = new Observation(duration, data.DiseaseQuality.QualityValue, false) as T;
					}
					Data.Processor.AddProcess(process);
				}
				while (!this.TryToListenTo<T>())
				{
					yield return null;
				}
				if (t.Equals(typeof(Treatment)))
				{
					if (CurrentRoom.Holder.Slots.Contains<DoctorData>())
					{
						DoctorData doctorData = CurrentRoom.Data.Holder.Slots.First<DoctorData>();
						if (doctorData.IsRecovered)
						{
							if (doctorData != null)
							{
								// Waits until the doctor's NPC has its listeners attached, so the
								// doctor's UI follows the treatment from its start.
								while (!doctorData.Parent.TryToListenTo<Treatment>())
								{
									yield return null;
								}
								autoStart = true;
							}
						}
						else if (Interactable)
						{
							// Clearing Interactable first keeps the resting-doctor message from
							// appearing again on later calls while the patient stays
							// non-interactive; the message is suppressed while the tutorial
							// controller is active.
							Interactable = false;
							if (!Controller.Instance.IsActive)
							{
								DialogContainer.Instance.Get<InformationDialog>().ShowMessage("message_doctorIsRested");
							}
						}
					}
					else if (CurrentRoom.Data.IsSpecialTreatment)
					{
						autoStart = true;
					}
				}
				if (autoStart)
				{
					process.Start();
				}
			}
			yield break;
		}

		/// <summary>
		/// Called on every arrival. Lobby patients get no process. Treatment-type rooms start
		/// treatment when the room is special treatment and not resting, or holds a recovered
		/// doctor. Observation rooms start observation.
		/// </summary>
		private void InvokeProcesses()
		{
			if (Data.Holder.Parent.IsLobby)
			{
				return;
			}
			if (CurrentRoom.Data.IsTreatment || CurrentRoom.Data.IsIntensiveCareUnit || CurrentRoom.Data.IsSpecialTreatment)
			{
				if ((CurrentRoom.Data.IsSpecialTreatment && !CurrentRoom.Data.IsResting) || CurrentRoom.Holder.ContainsRecoveredDoctor)
				{
					StartCoroutine(this.InvokeProcess<Treatment>());
				}
			}
			else if (Data.Holder.Parent.IsObservation)
			{
				StartCoroutine(this.InvokeProcess<Observation>());
			}
		}

		/// <summary>
		/// Subscribe and unsubscribe branches must list the same handlers, or detaching would leave
		/// handlers behind on the process.
		/// </summary>
		protected override void ListenTo(Process process, bool listen)
		{
			if (listen)
			{
				if (process is ActivityProcess)
				{
					(process as ActivityProcess).ActivityCollected += this.OnActivityCollected;
				}
				if (process is ICollectable)
				{
					(process as ICollectable).Collected += this.OnCollectableProcessCollected;
				}
				process.Started += this.OnProcessStart;
				process.Ended += this.OnProcessEnd;
				process.TimeReduced += this.OnProcessTimeReduced;
				return;
			}
			if (process is ActivityProcess)
			{
				(process as ActivityProcess).ActivityCollected -= this.OnActivityCollected;
			}
			if (process is ICollectable)
			{
				(process as ICollectable).Collected -= this.OnCollectableProcessCollected;
			}
			process.Started -= this.OnProcessStart;
			process.Ended -= this.OnProcessEnd;
			process.TimeReduced -= this.OnProcessTimeReduced;
		}

		/// <summary>
		/// Treatment and observation both lock interaction while running; a treatment also switches
		/// the state machine to "cure", which plays the room's patient animation.
		/// </summary>
		private void OnProcessStart(Process process)
		{
			if (process is Observation || process is Treatment)
			{
				Interactable = false;
			}
			if (process is Treatment)
			{
				StateMachine.Perform("cure");
			}
			FireChanged();
		}

		/// <summary>
		/// Reductions of exactly zero do not fire a change notification.
		/// </summary>
		private void OnProcessTimeReduced(Process process, float time)
		{
			if ((double)time == 0.0)
			{
				return;
			}
			FireChanged();
		}

		/// <summary>
		/// A collectable process leaves the patient interactable only when it cannot be collected.
		/// A Treatment end stops the sound, seats the patient, ends the main tutorial if it is
		/// running, and increments the saved "PatientsCured" counter, which starts from 0 when
		/// absent.
		/// </summary>
		private void OnProcessEnd(Process process)
		{
			bool fireProcessRemoved = false;
			if (process is ICollectable)
			{
				Interactable = !((ICollectable)process).CanBeCollected;
			}
			if (process is Observation && Observed != null)
			{
				Observed(this);
			}
			if (process is Treatment)
			{
				StopCurrentSound();
				StateMachine.Perform("sit");
				if (Controller.Instance.IsActive && Controller.Instance.IsInMainTutorial)
				{
					Controller.Instance.SetToEnd();
				}
				SaveHandler.Module.Set<int>("PatientsCured", SaveHandler.Module.Get<int>("PatientsCured", 0) + 1);
				if (!(Data as PatientData).IsCured && Cured != null)
				{
					Cured(this);
				}
			}
			if (fireProcessRemoved)
			{
				if (Patient.ProcessEnded != null)
				{
					Patient.ProcessEnded(process.GetType());
				}
				FireChanged();
			}
		}

		/// <summary>
		/// Collecting a Treatment marks the patient cured, pays every reward and sends the patient
		/// away. Soft currency with a doctor pays value times doctor skill, and with an active
		/// money booster it uses one booster charge and also multiplies by impact plus one: 100 ×
		/// 1.5 × (0.5 + 1) = 225. Soft currency without a doctor pays value plus value times the
		/// chief bonus: 100 + 100 × 0.2 = 120. Other currencies pay at factor 1. Collecting an
		/// Observation marks the patient observed and interactable again.
		/// </summary>
		private void OnCollectableProcessCollected(ICollectable collectable)
		{
			bool fireProcessRemoved = false;
			if (collectable is Treatment)
			{
				PatientData patientData = Data as PatientData;
				DoctorData doctor = patientData.Holder.Slots.First<DoctorData>();
				patientData.SetCured();
				foreach (Price reward in patientData.TreatmentRewards)
				{
					if (reward.Currency == Currencies.SoftCurrency && doctor != null)
					{
						if (BoosterController.Instance.HasActive(Boosts.Money))
						{
							BoosterController.Instance.Reduce(Boosts.Money, 1);
							float value = reward.Value * doctor.GetAttributeValue(Attributes.Skill) * (Constants.Instance.Get(Boosts.Money.ToString() + "BoostImpact") + 1f);
							Price boostedPrice = new Price(Currencies.SoftCurrency, value, true);
							boostedPrice.Collect(1f);
						}
						else
						{
							reward.Collect(doctor.GetAttributeValue(Attributes.Skill));
						}
					}
					else if (reward.Currency == Currencies.SoftCurrency)
					{
						Price chiefPrice = new Price(Currencies.SoftCurrency, reward.Value + reward.Value * Constants.Instance.Get("ChiefDoctorBonusReward"), true);
						chiefPrice.Collect(1f);
					}
					else
					{
						reward.Collect(1f);
					}
				}
				Leave();
				fireProcessRemoved = true;
			}
			if (collectable is Observation)
			{
				(Data as PatientData).SetObserved();
				Interactable = true;
				fireProcessRemoved = true;
			}
			if (fireProcessRemoved)
			{
				if (Patient.ProcessEnded != null)
				{
					Patient.ProcessEnded(collectable.GetType());
				}
				FireChanged();
			}
		}

		private void OnActivityCollected(Process p)
		{
			FireActivityCollected();
		}

		/// <summary>
		/// Each path start puts the patient in walk state, locks interaction and hides the pin.
		/// Corridor enter paths then take the target room's offset unless the patient is leaving.
		/// </summary>
		private void OnAnimationPathStart(AnimationPath path)
		{
			StateMachine.Perform("walk");
			Interactable = false;
			HasArrivedRoom = false;
			GetPinHandler<PatientPinHandler>().SetActive(false);
			if (IsLeaving)
			{
				return;
			}
			if (path.IsCorridorPath && path.IsEnterPath && entered != null)
			{
				FollowOffset = entered.Offset;
			}
		}

		/// <summary>
		/// A leaving patient is destroyed at the end of its path after arrival listeners are
		/// notified. Otherwise the patient is seated, faced correctly, its processes started and
		/// its position snapped.
		/// </summary>
		private void OnAnimationPathEnd(AnimationPath path)
		{
			if (IsLeaving)
			{
				FireArrivedRoom();
				UnityEngine.Object.Destroy(base.gameObject);
				return;
			}
			HasArrivedRoom = true;
			Interactable = true;
			GetPinHandler<PatientPinHandler>().SetActive(true);
			StopCurrentSound();
			StateMachine.Perform("sit");
			CheckFlip();
			InvokeProcesses();
			FireArrivedRoom();
			DoubleCheckPosition();
		}

		/// <summary>
		/// Snaps the patient to the last point of its slot path, using the y position of the room's
		/// parent transform. If the patient does not fit its current room, and that room is neither
		/// observation nor lobby, it walks through the active hospital's rooms. The first room
		/// whose first patient slot holds this patient triggers the same detach and attach steps as
		/// AttachToRoom, with a new walk, and the method returns without snapping. Exceptions are
		/// logged rather than thrown.
		/// </summary>
		public void DoubleCheckPosition()
		{
			try
			{
				currentPath = Data.Holder.GetPath(Data);
				AnimationPoint animationpoint = currentPath.Points.LastOrDefault<AnimationPoint>();
				if (animationpoint == null)
				{
					return;
				}
				Vector3 newPos = animationpoint.Position;
				newPos.y = CurrentRoom.gameObject.transform.parent.position.y;
				if (!this.FitsToSpecificRoom(CurrentRoom) && !CurrentRoom.Data.IsObservation && !CurrentRoom.Data.IsLobby)
				{
					foreach (HospitalRoom room in HospitalController.Instance.Active.Rooms)
					{
						// Matches only when this patient is the first PatientData in the room's
						// slots.
						if ((from n in room.Holder.Slots.OfType<PatientData>()
						select n).FirstOrDefault<PatientData>() == Data)
						{
							HospitalDataRoom holderData = null;
							AnimationPath roomLeavePath = null;
							if (Data.Holder != null)
							{
								holderData = Data.Holder.Parent;
								if (holderData.IsLobby)
								{
									string roomKey = Data.Holder.GetPath(Data).Identifier;
									roomLeavePath = AnimationContainer.Instance.Get(roomKey + "_leave", "center");
								}
								else
								{
									roomLeavePath = Data.Holder.GetPath(Data).Reversed;
								}
								FireLeaveRoom();
								Data.Holder.Remove(Data);
								FireRemoved();
							}
							HospitalDataRoom enterData = null;
							AnimationPath roomEnterPath = null;
							if (room != null)
							{
								CurrentRoom = room;
								entered = CurrentRoom;
								room.Holder.Add(Data);
								enterData = room.Data;
								roomEnterPath = room.Holder.GetPath(Data);
								if (!room.Data.IsLobby)
								{
									NPC.CreateThoughtbubble(Data, NPCThoughtbubble.Types.Room);
								}
								FireAttached();
							}
							this.SetAnimationFlow(holderData, roomLeavePath, enterData, roomEnterPath);
							Data.SetArrivalTime(DateTime.UtcNow);
							return;
						}
					}
				}
				if (Position != newPos)
				{
					Position = newPos;
				}
			}
			catch (Exception ex)
			{
				// Unity's overloaded equality treats a destroyed object as null, so a destroyed
				// patient gets a generic message instead of one that reads its name.
				if (this == null)
				{
					Debug.LogError("[FATAL ERROR on Patient]");
				}
				else
				{
					Debug.LogError("[Unable to refresh Patient(" + base.name + "). Failed with exception(" + ex.Message + ")]");
				}
			}
		}

		/// <summary>
		/// Only a doctor arriving in a treatment or ICU room starts treatment; other neighbours are
		/// ignored.
		/// </summary>
		private void OnRecievedNeighbour(NPCData neighbour)
		{
			if (CurrentRoom.Data.IsTreatment || CurrentRoom.Data.IsIntensiveCareUnit)
			{
				if (neighbour.IsDoctor)
				{
					StartCoroutine(this.InvokeProcess<Treatment>());
				}
			}
		}

		/// <summary>
		/// Every NPC receives this static event, so each patient reacts only to its own departure.
		/// </summary>
		private void OnLeftHospital(NPC npc)
		{
			if (!npc.Equals(this))
			{
				return;
			}
			Interactable = false;
			StateMachine.Perform("leave");
			FireLeaveRoom();
		}

		/// <summary>
		/// The timer event reaches all patients, but only those still in the lobby leave. They show
		/// an angry bubble and a disappointed animation, and isAngry makes their walk use the
		/// disappointed animation.
		/// </summary>
		private void OnLobbyTimerExpired()
		{
			if (!CurrentRoom.Data.IsLobby)
			{
				return;
			}
			IsLeaving = true;
			GetPinHandler<PatientPinHandler>().SetActive(false);
			NPC.CreateThoughtbubble(Data, NPCThoughtbubble.Types.Angry);
			this.PlaySpineAnimation("disappointed", true);
			isAngry = true;
			StartCoroutine(this.InvokeLeave());
		}

		/// <summary>
		/// Uses the same leaving flow as a lobby timeout, but with an idle bubble and the normal
		/// walk.
		/// </summary>
		public void Transfer()
		{
			IsLeaving = true;
			GetPinHandler<PatientPinHandler>().SetActive(false);
			NPC.CreateThoughtbubble(Data, NPCThoughtbubble.Types.Idle);
			this.PlaySpineAnimation("walk", true);
			isAngry = false;
			StartCoroutine(this.InvokeLeave());
		}

		/// <summary>
		/// After the patient is dropped onto a slot, the sound stops and the pin returns; only
		/// lobby and waiting rooms seat the patient at once.
		/// </summary>
		protected override void OnSnappedTo()
		{
			base.OnSnappedTo();
			if (CurrentSound != null)
			{
				CurrentSound.Stop();
			}
			GetPinHandler<PatientPinHandler>().SetActive(true);
			if (CurrentRoom.Data.IsLobby || CurrentRoom.Data.IsWaiting)
			{
				StateMachine.Perform("sit");
			}
		}

		/// <summary>
		/// Builds the machine only once and starts it in Stand. "cure" is accepted from Walk,
		/// Stand, Sit and Treatment, and "leave" from the same four states. Each event's callback
		/// forwards its name to OnStateMachineTransition, which plays the matching animation.
		/// </summary>
		protected override void InitializeStateMachine()
		{
			if (this.StateMachine != null)
			{
				return;
			}
			this.StateMachine = new StateMachine<NPCStates, string>();
			this.StateMachine.AddTransition(NPCStates.Stand, "stand", NPCStates.Stand, new Action[0]);
			this.StateMachine.AddTransition(NPCStates.Walk, "stand", NPCStates.Stand, new Action[0]);
			this.StateMachine.AddTransition(NPCStates.Sit, "stand", NPCStates.Stand, new Action[0]);
			this.StateMachine.AddEventsToTransitions("stand", new Action[]
			{
				delegate()
				{
					this.OnStateMachineTransition("stand");
				}
			});
			this.StateMachine.AddTransition(NPCStates.Sit, "sit", NPCStates.Sit, new Action[0]);
			this.StateMachine.AddTransition(NPCStates.Walk, "sit", NPCStates.Sit, new Action[0]);
			this.StateMachine.AddTransition(NPCStates.Stand, "sit", NPCStates.Sit, new Action[0]);
			this.StateMachine.AddEventsToTransitions("sit", new Action[]
			{
				delegate()
				{
					this.OnStateMachineTransition("sit");
				}
			});
			this.StateMachine.AddTransition(NPCStates.Walk, "walk", NPCStates.Walk, new Action[0]);
			this.StateMachine.AddTransition(NPCStates.Sit, "walk", NPCStates.Walk, new Action[0]);
			this.StateMachine.AddTransition(NPCStates.Stand, "walk", NPCStates.Walk, new Action[0]);
			this.StateMachine.AddEventsToTransitions("walk", new Action[]
			{
				delegate()
				{
					this.OnStateMachineTransition("walk");
				}
			});
			this.StateMachine.AddTransition(NPCStates.Walk, "cure", NPCStates.Treatment, new Action[0]);
			this.StateMachine.AddTransition(NPCStates.Stand, "cure", NPCStates.Treatment, new Action[0]);
			this.StateMachine.AddTransition(NPCStates.Sit, "cure", NPCStates.Treatment, new Action[0]);
			this.StateMachine.AddTransition(NPCStates.Treatment, "cure", NPCStates.Treatment, new Action[0]);
			this.StateMachine.AddEventsToTransitions("cure", new Action[]
			{
				delegate()
				{
					this.OnStateMachineTransition("cure");
				}
			});
			this.StateMachine.AddTransition(NPCStates.Walk, "leave", NPCStates.Leaving, new Action[0]);
			this.StateMachine.AddTransition(NPCStates.Stand, "leave", NPCStates.Leaving, new Action[0]);
			this.StateMachine.AddTransition(NPCStates.Sit, "leave", NPCStates.Leaving, new Action[0]);
			this.StateMachine.AddTransition(NPCStates.Treatment, "leave", NPCStates.Leaving, new Action[0]);
			this.StateMachine.AddEventsToTransitions("leave", new Action[]
			{
				delegate()
				{
					this.OnStateMachineTransition("leave");
				}
			});
			this.StateMachine.Start(NPCStates.Stand);
		}

		/// <summary>
		/// "sit" first unflips the patient, then flips it in the lobby, or in a waiting room for
		/// slot 0 on the left side or any other slot on the right; slot 2 in a right waiting room
		/// is flipped. "cure" plays the room prototype's patient animation, with dermatology using
		/// "general_medical_practice". "leave" plays "joy" once and queues a looping "walk" after
		/// it.
		/// </summary>
		private void OnStateMachineTransition(string transitionName)
		{
			switch (transitionName)
			{
			case "sit":
				this.PlaySpineAnimation("sit_idle", true);
				this.IsFlipped = false;
				this.IsFlipped |= Data.Holder.Parent.IsLobby;
				IsFlipped |= (Data.Holder.Parent.IsWaiting && ((Data.Holder.Parent.IsLeft && Data.Slot == 0) || (Data.Holder.Parent.IsRight && Data.Slot != 0)));
				break;
			case "stand":
				this.PlaySpineAnimation("idle", true);
				break;
			case "walk":
				this.PlaySpineAnimation((!isAngry) ? "walk" : "disappointed_walk", true);
				break;
			case "cure":
			{
				string roomId = CurrentRoom.Data.RoomId;
				string animationName = Prototypes.Instance.Get<global::PelnoLor.Prototype.Room>(roomId).PatientAnimation;
				if (CurrentRoom.Data.IsDermatology)
				{
					animationName = "general_medical_practice";
				}
				this.PlaySpineAnimation(animationName, true);
				break;
			}
			case "leave":
				this.PlaySpineAnimation("joy", false);
				Animation.AnimationState.AddAnimation(0, "walk", true, 0f);
				break;
			default:
				return;
			}
		}

		/// <summary>
		/// Child patients map "children_ward" to "children_warden" before the lookup. A name
		/// missing from the skeleton data falls back to "sit_idle" for "SitIdle" and to "idle"
		/// otherwise. The sound is chosen by the final name.
		/// </summary>
		private void PlaySpineAnimation(string name, bool loop)
		{
			if (name == "children_ward" && Data.Age == NPCAge.Child)
			{
				name = "children_warden";
			}
			if ((from n in Animation.SkeletonDataAsset.GetSkeletonData(true).Animations
			where n.Name == name
			select n).FirstOrDefault<Spine.Animation>() == null)
			{
				if (name == "SitIdle")
				{
					name = "sit_idle";
				}
				else
				{
					name = "idle";
				}
			}
			Animation.AnimationState.SetAnimation(0, name, loop);
			SoundManager.Instance.InvokeNPCSound(this, name);
		}

		/// <summary>
		/// Starts the walk after a random delay of 0.25 to 1.5 seconds. The lobby path key must be
		/// read before Remove, because GetPath needs the patient's slot. IsLeaving set by the
		/// callers makes OnAnimationPathEnd destroy the patient when the walk ends.
		/// </summary>
		private IEnumerator InvokeLeave()
		{
			yield return new WaitForSeconds(UnityEngine.Random.Range(0.25f, 1.5f));
			string lobbyEnterKey = Data.Holder.GetPath(Data).Identifier;
			Driver.Play(AnimationContainer.Instance.Get(lobbyEnterKey + "_leave", "center"));
			Data.Holder.Remove(Data);
			GetPinHandler<PatientPinHandler>().SetActive(false);
			FireLeaveRoom();
			yield break;
		}
	}
}
