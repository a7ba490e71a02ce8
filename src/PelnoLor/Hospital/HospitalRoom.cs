/*
 * Drives one room slot of the hospital through three modal, static interaction modes (Build,
 * Assign and Swap), which share their selection state across every room and enter or leave the
 * camera save/restore and facade hiding together. Clicks route through OnClick, which reads which
 * mode is active to decide whether a tap builds, assigns an NPC, opens a dialog or cancels the
 * pending mode through HitNothing. Setup must run after Awake to bind the room's data, pick its
 * prototype, spawn its staff NPCs and UI panels, and resize its collider. PerformSwap moves an
 * already set-up room to another level and side and re-snaps its NPCs to the new paths.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PelnoLor.Animation;
using PelnoLor.Core;
using PelnoLor.Hospital.Data;
using PelnoLor.Prototype;
using NonPlayerCharacter;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;


namespace PelnoLor.Hospital
{
	/// <summary>
	/// Room component that receives click and double-click input, owns the room's data and UI
	/// canvas, and exposes static events for building and clicking shared by all rooms.
	/// </summary>
	[System.Serializable]
	public class HospitalRoom : MonoBehaviour, NonPlayerCharacter.IHolderData, PelnoLor.Events.IDoubleClick, PelnoLor.Events.IClick, PelnoLor.Events.IInputEvent
	{
		private const float horizontalOffset = 1.00878f;

		protected const float faccadeDistance = 0.19f;

		public delegate void HospitalRoomEvent(HospitalRoom trigger);

		/// <summary>
		/// Build mode: at most one pending build at a time, remembering the empty slot that started
		/// it.
		/// </summary>
		public static class Build
		{
			public delegate void BuildEvent();
			public static bool Expected { get; private set; }

			public static event BuildEvent Enabled;
			public static event BuildEvent Disabled;
			public static event BuildEvent Aborted;

			public static HospitalRoom EmptyRoom { get; private set; }

			public static bool AlreadySelectedAnEmptyRoom { get { return EmptyRoom != null; } }

			/// <summary>
			/// A second Enable while already expected returns at once, so the first EmptyRoom is
			/// kept; a null room sets the flag but leaves EmptyRoom unchanged.
			/// </summary>
			public static void Enable(HospitalRoom room)
			{
				if (Expected)
					return;

				Expected = true;
				if (room != null)
					EmptyRoom = room;

				if (!SaveHandler.Module.Get<bool>("DisabledCamera", false))
				{
					CameraControl.Instance.SaveCurrentPosition();

					HospitalController.Instance.Active.HideFaccade();
				}
				if (Enabled != null)
					Enabled();
			}

			/// <summary>
			/// Does nothing unless build mode is active, so calling it twice fires Disabled only
			/// once.
			/// </summary>
			public static void Disable()
			{
				if (!Expected)
					return;

				Expected = false;
				EmptyRoom = null;

				if (!SaveHandler.Module.Get<bool>("DisabledCamera", false))
				{
					CameraControl.Instance.ResetPosition();
				}

				if (Disabled != null)
					Disabled();
			}
		}

		/// <summary>
		/// Assign mode: pairs one selected NPC with one selected room, then attaches the NPC
		/// through AssignNPC.
		/// </summary>
		public static class Assign
		{
			public delegate void AssignEvent();
			public static UnityEngine.Events.UnityAction  action ;
            public static bool Expected { get; private set; }

            public static HospitalRoom SelectedRoom { get; private set; }
            public static NonPlayerCharacter.NPCData Selected { get; private set; }

            public static bool AlreadySelectedARoom { get { return SelectedRoom != null; } }
            public static bool AlreadySelectedANPC { get { return Selected != null; } }

            public static event AssignEvent Enabled;
            public static event AssignEvent Disabled;
            public static event AssignEvent Aborted;
            
            /// <summary>
            /// Not guarded by Expected. Choosing a patient clears any earlier room choice, while a
            /// doctor keeps one already set through SelectRoom.
            /// </summary>
            public static void Enable(NonPlayerCharacter.NPCData npc)
			{
				Expected = true;

				if (npc is PatientData)
					SelectedRoom = null;

				Select(npc);

				if (!SaveHandler.Module.Get<bool>("DisabledCamera", false))
				{
					CameraControl.Instance.SaveCurrentPosition();

					HospitalController.Instance.Active.HideFaccade();
				}
				if (Enabled != null)
					Enabled();
			}

			public static void SelectRoom(HospitalRoom room)
			{
				if (room != null)
					SelectedRoom = room;
			}

			private static void Select(NonPlayerCharacter.NPCData npc)
			{
				if (npc != null)
					Selected = npc;
			}
            

            /// <summary>
            /// Clears the room first. When no NPC was selected it returns there, so the camera is
            /// not reset and no event fires. Otherwise it ends the NPC's assign state and raises
            /// Disabled when valid is true, or Aborted when it is false.
            /// </summary>
            public static void Disable(bool valid)
			{
				if (!Expected)
					return;

				Expected = false;
				SelectedRoom = null;

				if (Selected == null)
					return;

				if (Selected is NonPlayerCharacter.DoctorData)
					(Selected as NonPlayerCharacter.DoctorData).Parent.FireAssignEnd();
				else if (Selected is NonPlayerCharacter.PatientData)
					(Selected as NonPlayerCharacter.PatientData).Parent.FireAssignEnd();
				
				Selected = null;

				if (!SaveHandler.Module.Get<bool>("DisabledCamera", false))
				{
					CameraControl.Instance.ResetPosition();
				}

				if (valid)
				{
					if (Disabled != null)
						Disabled();
				}
				else
				{
					if (Aborted != null)
						Aborted();
				}
			}
            
        }

		/// <summary>
		/// Swap mode: collects two distinct rooms and exchanges their level and side through
		/// SwapRooms.
		/// </summary>
		public static class Swap
		{
			public delegate void SwapEvent();
			public static bool IsEnabled { get; private set; }

			/// <summary>
			/// True while at least one of the two slots is still empty.
			/// </summary>
			public static bool Expected { get { return !AlreadySelectedFirstRoom || !AlreadySelectedSecondRoom; } }

			public static HospitalRoom FirstRoom { get; private set; }
			public static HospitalRoom SecondRoom { get; private set; }

			public static bool AlreadySelectedFirstRoom { get { return FirstRoom != null; } }
			public static bool AlreadySelectedSecondRoom { get { return SecondRoom != null; } }

			public static event SwapEvent Enabled;
			public static event SwapEvent Disabled;
			public static event SwapEvent Aborted;
			public static event SwapEvent FinishedSelection;
			public static event SwapEvent Selected;

			public static void Enable()
			{
				IsEnabled = true;

				FirstRoom = null;
				SecondRoom = null;

				if (!SaveHandler.Module.Get<bool>("DisabledCamera", false))
				{
					CameraControl.Instance.SaveCurrentPosition();

					HospitalController.Instance.Active.HideFaccade();
				}
				if (Enabled != null)
					Enabled();
			}

			public static void Disable()
			{
				IsEnabled = false;

				FirstRoom = null;
				SecondRoom = null;

				if (Selected != null)
					Selected();

				if (!SaveHandler.Module.Get<bool>("DisabledCamera", false))
				{
					CameraControl.Instance.ResetPosition();
				}
				if (Disabled != null)
					Disabled();
			}

			/// <summary>
			/// Clicking an already chosen room deselects it, and a third room is refused. Trace: A
			/// becomes first (Selected), B becomes second (FinishedSelection), A again clears first
			/// (Selected), then C fills first because the first slot is the empty one.
			/// </summary>
			public static bool SelectRoom(HospitalRoom room)
			{
				if (room == null)
				{
					if (Selected != null)
						Selected();
					return false;
				}
				else if (room == FirstRoom)
				{
					FirstRoom = null;

					if (Selected != null)
						Selected();
					return false;
				}
				else if (room == SecondRoom)
				{
					SecondRoom = null;

					if (Selected != null)
						Selected();
					return false;
				}
				else if (AlreadySelectedFirstRoom && AlreadySelectedSecondRoom)
					return false;

				if (AlreadySelectedFirstRoom)
					SecondRoom = room;
				else
					FirstRoom = room;

				if (AlreadySelectedFirstRoom && AlreadySelectedSecondRoom)
				{
					if (FinishedSelection != null)
						FinishedSelection();
				}
				else
				{
					if (Selected != null)
						Selected();
				}
				return true;
			}

			/// <summary>
			/// Requires both rooms to be selected. Both positions are read before either
			/// PerformSwap call, because PerformSwap overwrites the room's Data level and side.
			/// </summary>
			public static void SwapRooms()
			{
				string firstSide = FirstRoom.Data.Side;
				int firstLevel = FirstRoom.Data.Level;
				// Level 3 gives 4 on the left and 5 on the right, so the two slots of a level get
				// consecutive numbers.
				int firstId = (firstLevel * 2) - (firstSide == "left" ? 2 : 1);

				string secondSide = SecondRoom.Data.Side;
				int secondLevel = SecondRoom.Data.Level;
				int secondId = (secondLevel * 2) - (secondSide == "left" ? 2 : 1);

				FirstRoom.PerformSwap(secondLevel, secondSide, secondId);
				SecondRoom.PerformSwap(firstLevel, firstSide, firstId);

				// Logged before Disable, which nulls FirstRoom and SecondRoom.
				Debug.Log("[HospitalRoom.Swap FirstRoom("+FirstRoom.name+") from " + firstLevel + "("+firstSide+") to " + secondLevel + "("+secondSide+")]");
				Debug.Log("[HospitalRoom.Swap SecondRoom("+SecondRoom.name+") from " + secondLevel + "("+secondSide+") to " + firstLevel + "("+firstSide+")]");

				Disable();
				PlayerPrefs.SetInt("RoomChangeTotalChanges", PlayerPrefs.GetInt("RoomChangeTotalChanges", 1) + 1);
				SoundManager.Instance.InvokeSound(SoundManager.Sounds.BuildRoom, 0.0f, false);

				HospitalController.Instance.Active.Save("HospitalRoom.SwapRooms");
			}
		}
        
		public event HospitalRoomEvent Focused;
		public event HospitalRoomEvent LostFocus;
		public static event HospitalRoomEvent Built;
		public static event HospitalRoomEvent Clicked;
		public event HospitalRoomEvent Swapped;
        
		/// <summary>
		/// Lets other code suppress HitNothing, so empty taps stop cancelling build or assign mode.
		/// </summary>
		private static bool isHitNothingEnabled = true;
		public static bool IsHitNothingEnabled
		{
			get
			{
				return isHitNothingEnabled;
			}
			set
			{
				isHitNothingEnabled = value;
			}
		}
		
		public PelnoLor.Prototype.Room Entry { get; private set; }
		public PelnoLor.Hospital.Data.HospitalDataRoom Data { get; protected set; }
		private UnityEngine.GameObject uiInstance;

		private HospitalLevel level;
		/// <summary>
		/// Found lazily in the parents and cached after the first lookup.
		/// </summary>
		public HospitalLevel Level
		{
			get
			{
				if (level == null)
					level = base.GetComponentInParent<HospitalLevel>();

				return level;
			}
		}
        public bool Interactable { get; set; }
        public float Width { get; private set; }
        public float Height { get; private set; }
        Bounds bounds;
		public Vector3 Offset
		{
			get
			{
				Vector3 v = Vector3.zero;
				if(!Data.IsLobby)
					v.y = 0.0f;

				v.y = this.transform.position.y;
				return v;
			}
		}

		public PelnoLor.Animation.AnimationPath[] Paths { get; private set; }
		/// <summary>
		/// Null until Setup or SetupEmpty has assigned Data.
		/// </summary>
		public NonPlayerCharacter.NPCHolderData Holder
		{
			get { return Data != null ? Data.Holder : null; }
		}

		bool focused;
		public bool HasFocus
		{
			get
			{
				return focused;
			}
			protected set
			{
				if (focused != value)
					focused = value;
			}
		}
		/// <summary>
		/// Tests the enlarged bounds built in Awake against the main camera's frustum.
		/// </summary>
		public bool IsDisplayed
		{
			get { return GeometryUtility.TestPlanesAABB(GeometryUtility.CalculateFrustumPlanes(Camera.main), bounds); }
		}

		/// <summary>
		/// Runs before Setup. It subscribes to the camera's focus loss and builds the visibility
		/// box.
		/// </summary>
		protected virtual void Awake()
		{
            base.gameObject.layer = (int)DefaultLayer.Clickable;
			CameraControl.Instance.OnLostFocus += OnLostFocus;
			// Bounds are built here and moved along on swaps. Example: a collider of size (4, 2, 1) becomes (4, 4,
			// 0.5), square in x and y and thin in depth.
			bounds = GetComponent<BoxCollider>().bounds;
			Vector3 size = bounds.size;
			size.y *= 2.0f;
			size.x = size.y;
			size.z = 0.5f;
			bounds.size = size;

			this.Interactable = true;
		}

		/// <summary>
		/// Checks are ordered: swap mode swallows the click, a visible facade is hidden and
		/// consumes it, then the result depends on whether the slot is empty and which mode is
		/// active.
		/// </summary>
		public virtual void OnClick(Vector3 pos)
		{
			if (HospitalRoom.Swap.IsEnabled)
				return;
			else if (Level != null && Level.Hospital.IsFaccedeVisible)
			{
				Level.Hospital.HideFaccade();
				return;
			}

			// Rooms still lacking data, such as before Setup, ignore clicks.
			if (this.Data == null)
				return;
			if (!this.Data.IsEmpty)
			{
				if (Assign.Expected)
				{
					if (!Assign.AlreadySelectedARoom || (Assign.AlreadySelectedANPC && !Assign.Selected.Parent.FitsTo(Assign.SelectedRoom)))
					{
						// A patient cannot be reassigned to the room they are already in. A room
						// that accepts neither doctors nor patients is simply not selected.
						if (Assign.Selected is NonPlayerCharacter.PatientData && this.Data.Equals(Assign.Selected.Parent.CurrentRoom.Data))
							return;
						else if (this.Data.IsDoctorAssignable || this.Data.IsPatientAssignable)
							Assign.SelectRoom(this);
					}

					if (Assign.AlreadySelectedARoom && Assign.AlreadySelectedANPC)
					{
						AssignNPC();
						FireClicked();
						return;
					}
				}
				else if (this.Data.IsPharmacy)
				{
					// Outside assign mode, a pharmacy opens its own dialog instead of cancelling
					// modes.
					PharmacyDialog dialog = PelnoLor.UI.DialogContainer.Instance.Get<PharmacyDialog>();
					dialog.Open();
					dialog.Setup(this);

					FireClicked();
					return;
				}
				
				// A click on a built room that led to nothing above cancels any pending build or
				// assign mode.
				HitNothing();
				FireClicked();
				return;
			}
			
			// An empty slot clicked during patient assignment switches to build mode, with the
			// treatment tab filtered to the room named by the selected NPC's disease.
			if (Assign.Expected)
			{
				PelnoLor.UI.BuildRoomsDialog dialog = PelnoLor.UI.DialogContainer.Instance.Get<PelnoLor.UI.BuildRoomsDialog>();

				PelnoLor.UI.BuildRoomsDialog.Tabs tab = PelnoLor.UI.BuildRoomsDialog.Tabs.Treatment;
				string specialization = Assign.Selected is PatientData ? (Assign.Selected as PatientData).Disease.Room : string.Empty;

				dialog.SetTab(tab, specialization);
				// Aborting first restores the camera, so Build.Enable below saves a fresh
				// position.
				Assign.Disable(false);
				Build.Enable(this);

				dialog.Open();
				return;
			}
			else if (Build.Expected)
			{
				BuildRoom();
			}
			else
			{
				// With no mode active, a tap on an empty slot starts build mode with an unfiltered
				// treatment tab.
				PelnoLor.UI.BuildRoomsDialog dialog = PelnoLor.UI.DialogContainer.Instance.Get<PelnoLor.UI.BuildRoomsDialog>();
				if (dialog != null)
				{
					Build.Enable(this);
					dialog.Open();

					dialog.SetTab(PelnoLor.UI.BuildRoomsDialog.Tabs.Treatment, string.Empty);
				}
			}
			FireClicked();
		}
		void FireClicked()
		{
			if (Clicked != null)
				Clicked(this);
		}


		/// <summary>
		/// Returns without leaving assign mode when no room is chosen or the NPC does not fit the
		/// room, so the player can pick another room.
		/// </summary>
		public void AssignNPC()
		{
			if (Assign.SelectedRoom == null)
				return;

			if (!Assign.Selected.Parent.FitsTo(Assign.SelectedRoom))
				return;

		
			if (Assign.Selected is NonPlayerCharacter.DoctorData)
				(Assign.Selected.Parent as NonPlayerCharacter.Doctor).AttachToRoom(Assign.SelectedRoom);
			else if (Assign.Selected is NonPlayerCharacter.PatientData)
				(Assign.Selected.Parent as NonPlayerCharacter.Patient).AttachToRoom(Assign.SelectedRoom);

			Assign.Disable(true);
		}

		/// <summary>
		/// Builds the prototype currently selected in Prototypes into this slot's side of the level
		/// data.
		/// </summary>
		public void BuildRoom()
		{
			PelnoLor.Hospital.Data.HospitalDataLevel level;
			// An editable level gets freshly generated level data; otherwise the room's existing
			// level data is written to.
			if (this.Level.IsEditable)
				level = this.Level.Hospital.Data.GenerateLevel();
			else
				level = this.Level.Data;

		

			Price price = Prototypes.Instance.GetSelectedRoom().Price;
			// When the price cannot be paid, nothing changes and build mode stays active.
			if (price.CanBeBought)
			{
				price.Buy("BoughtRoom(" + Prototypes.Instance.GetSelectedRoom().Name + ")");
				if (this.Data.IsLeft)
					level.SetLeft(Prototypes.Instance.GetSelectedRoom().Id);
				else
					level.SetRight(Prototypes.Instance.GetSelectedRoom().Id);

				HospitalController.Instance.Active.Save();
				Prototypes.Instance.SelectRoom(null);
				
				HospitalController.Instance.ActivateDefaultMode();
				Build.Disable();

				SoundManager.Instance.InvokeSound(SoundManager.Sounds.BuildRoom, 0.0f, false);

				if (Built != null)
					Built(this);
			}
		}

		/// <summary>
		/// Toggles camera focus. HasFocus is cleared only by OnLostFocus, and Focused fires in both
		/// branches.
		/// </summary>
		public virtual void OnDoubleClick(Vector3 pos)
		{
			if (HasFocus)
			{
				CameraControl.Instance.LeaveFocusMode(true);
			}
			else
			{
				// Example: a room at y = 10 with Height 4 focuses on y = 12.
				CameraControl.Instance.EnterFocusMode(transform.position.x, transform.position.y + Height / 2);
				HasFocus = true;
			}

			if (Focused != null)
				Focused(this);
		}
		public void OnDoubleClickInterrupted(Vector3 pos)
		{
			HitNothing();
		}

		/// <summary>
		/// Static handler for taps that hit no room. Build mode is reset; assign mode also discards
		/// the buffered NPC before aborting.
		/// </summary>
		public static void HitNothing()
		{
			if (!IsHitNothingEnabled)
				return;
			else if (Build.Expected)
			{
				HospitalController.Instance.ResetBuildMode();
				Build.Disable();
			}
			else if (Assign.Expected)
			{
				// The buffered NPC is removed from the controller before its GameObject is
				// destroyed and the reference cleared.
				if (NPCController.Instance.Buffer != null)
				{
					NPCController.Instance.Remove(NPCController.Instance.Buffer);
                    
					UnityEngine.Object.Destroy(NPCController.Instance.Buffer.gameObject);
					NPCController.Instance.Buffer = null;
				}

				Assign.Disable(false);
			}
		}

		/// <summary>
		/// Same toggle as OnDoubleClick but raises no Focused event.
		/// </summary>
		public void SetFocus()
		{
			if (HasFocus)
			{
				CameraControl.Instance.LeaveFocusMode(true);
			}
			else
			{
				CameraControl.Instance.EnterFocusMode(transform.position.x, transform.position.y + Height / 2);
				HasFocus = true;
			}
		}

		/// <summary>
		/// Called by CameraControl for every room, so it filters to the one that had focus before
		/// raising LostFocus.
		/// </summary>
		void OnLostFocus()
		{
			if (!HasFocus)
				return;
			HasFocus = false;
			if (LostFocus != null)
				LostFocus(this);
		}

		/// <summary>
		/// Binds data and builds visuals. Lobby and roof rooms take their prototype directly, while
		/// level rooms pick a buildable variant by how many of that room already exist.
		/// </summary>
		public void Setup(PelnoLor.Hospital.Data.HospitalDataRoom data)
		{
			if (!data.IsLobby && !data.IsRoof)
			{
				// Example: 3 rooms with this id in the hospital data give 2, and a result below
				// zero is clamped to 0.
				int count = this.Level.Hospital.Data.Count(data.RoomId) - 1;
				if (count < 0)
					count = 0;
				
				// Data with level -1 is given this room's level index and then registered in the
				// active hospital data.
				if(data.Level == -1)
				{
					data.SetLevel(Level.Data.Index);
					HospitalController.Instance.Active.Data.AddRoom(data);
				}
					
				this.Entry = Prototypes.Instance.GetCurrentlyBuildableRoom(data.RoomId, count);
			}
			else
				this.Entry = Prototypes.Instance.Get<PelnoLor.Prototype.Room>(data.RoomId);

			this.Data = data;
			this.Data.SetHolderPaths(Animation.AnimationContainer.Instance.GetAllPathsForRoom(Entry.Id, this.Data.Side));

			Paths = Animation.AnimationContainer.Instance.GetAllPathsForRoom(Entry.Id, this.Data.Side);
			// An unstarted build begins with the prototype's full duration; a started one resumes
			// with the whole seconds left until EndTime, which are negative once that time has
			// passed.
			if (!this.Data.Builded)
			{
				if(!this.Data.HasStarted)
					this.Data.InitializeBuild(Entry.BuildDuration);
				else
					this.Data.Build((int)(this.Data.EndTime - System.DateTime.UtcNow).TotalSeconds);
			}
			// The object name is the converted prototype name without "Room", followed by the side
			// in parentheses.
			name = StringExtension.FromUnderscoreToCamelCase(Entry.Name).Replace("Room", string.Empty) + "(" + Data.Side + ")";
			
			if(this.Data.IsObservation)
				NPCController.Instance.CreateNurse(this.transform, this.Data.RoomId);
			else if(this.Data.IsSpecialTreatment)
				NPCController.Instance.CreateHeadOfDepartment(this.transform, this.Data.RoomId);

			if (this.Data.IsPharmacy)
			{
				this.pharmacist = NPCController.Instance.CreatePharmacist(this);
			}

			// The UI is created only on the first Setup, so later calls do not duplicate panels.
			if(uiInstance == null)
			{
				if(Entry.Type == "pharmacy")
					uiInstance = UnityEngine.Object.Instantiate(PrefabResources.Instance.Get("Prefabs/IngameUI/Room/canvas_PharmaUI"));
				else
					uiInstance = UnityEngine.Object.Instantiate(PrefabResources.Instance.Get("Prefabs/IngameUI/Room/canvas_RoomUI"));
				uiInstance.transform.SetParent(this.transform, false);
				uiInstance.transform.SetAsLastSibling();
				uiInstance.name = uiInstance.name.Replace("(Clone)", string.Empty);
				uiInstance.GetComponent<PelnoLor.Hospital.UI.Room>().Setup(this);
				uiInstance.GetComponentInAnchestor<PelnoLor.Hospital.UI.RoomPinHandler>().Setup(this);

				if (!this.Data.IsLobby)
				{
					// Standby panels go only to treatment and pharmacy rooms inside the level.
					if (this.Data.IsTreatment || this.Data.IsPharmacy)
					{
						UnityEngine.GameObject prefab = PrefabResources.Instance.Get("Prefabs/IngameUI/Room/panel_RoomStandby");
						UnityEngine.GameObject instance = UnityEngine.Object.Instantiate(prefab);
						instance.name = instance.name.Replace("(Clone)", string.Empty);
						instance.transform.SetParent(uiInstance.transform, false);
						instance.GetComponent<PelnoLor.Hospital.UI.RoomStandby>().Setup(this);
					}
				}
				if (this.Data.IsObservation)
				{
					UnityEngine.GameObject prefab = PrefabResources.Instance.Get("Prefabs/IngameUI/Room/panel_Observation");
					UnityEngine.GameObject instance = UnityEngine.Object.Instantiate(prefab);
					instance.transform.SetParent(uiInstance.transform, false);
					instance.name = instance.name.Replace("(Clone)", string.Empty);
				}
				if (this.Data.IsSpecialTreatment)
				{
					UnityEngine.GameObject prefab = PrefabResources.Instance.Get("Prefabs/IngameUI/Room/panel_HeadOfDepartment");
					UnityEngine.GameObject instance = UnityEngine.Object.Instantiate(prefab);
					instance.transform.SetParent(uiInstance.transform, false);
					instance.name = instance.name.Replace("(Clone)", string.Empty);
					instance.GetComponent<PelnoLor.UI.RoomHeadOfDepartment>().Setup(this);

					UnityEngine.GameObject breakTimer = PrefabResources.Instance.Get("Prefabs/IngameUI/Room/panel_DoctorBreak");
					UnityEngine.GameObject breakPanel = UnityEngine.Object.Instantiate(breakTimer);
					breakPanel.name = breakPanel.name.Replace("(Clone)", string.Empty);
					breakPanel.transform.SetParent(uiInstance.transform, false);
					breakPanel.GetComponent<PelnoLor.Hospital.UI.RoomDoctorBreak>().SetRoom(this as PelnoLor.Hospital.SpecialTreatmentRoom);

					this.Data.CheckForRestPeriod();
				}
				// Only level rooms can be swapped, so only they get the swap canvas, which is
				// parented to the room and not to the UI canvas.
				if(!(this.Data.IsLobby || this.Data.IsRoof)) //is Level Room
				{
					UnityEngine.GameObject prefab = PrefabResources.Instance.Get("Prefabs/IngameUI/Room/canvas_SwapUI");
					UnityEngine.GameObject instance = UnityEngine.Object.Instantiate(prefab);
					instance.transform.SetParent(this.transform, false);
					instance.transform.SetAsLastSibling();

					instance.GetComponent<PelnoLor.Hospital.UI.RoomSwapUI>().Setup(this);
				}
			}
			

			// Width and Height come from the world-space bounds before the depth is reduced to
			// 0.25.
			BoxCollider collider = this.GetComponent<BoxCollider>();
			if(collider != null)
			{
				UnityEngine.Vector3 cSize = collider.bounds.size;
				float z = cSize.z;
				cSize.z = 0.25f;
				Width = cSize.x;
				Height = cSize.y;
				collider.size = cSize;

				Vector3 size = collider.center;
				// The center is pushed back so the thinner box sits at the rear. Example: an
				// original depth of 1 gives a center z of 0.625.
				size.z = z * 0.5f + cSize.z * 0.5f;
				collider.center = size;
			}

			// Break rooms skip door setup.
			if(!this.Data.IsBreak)
			{
				Door[] doors = this.GetComponentsInChildren<Door>(true);
				foreach(Door door in doors)
				{
					door.Setup(this);
				}
			}

			
			// Added at most once, and never for lobby or empty slots.
			if (!Data.IsLobby && !Data.IsEmpty && this.processController == null)
			{
				this.processController = this.gameObject.AddComponent<Core.RoomProcessController>();
				this.processController.Setup(this);
			}
		}

		/// <summary>
		/// Throws for data that is not empty. Only Data and the placeholder canvas are set, so
		/// Entry stays unset for empty slots.
		/// </summary>
		public void SetupEmpty(PelnoLor.Hospital.Data.HospitalDataRoom empty)
		{
			if(!empty.IsEmpty)
				throw new PelnoLor.Hospital.Data.HospitalDataException("Data doesn't represent an empty room!");

			this.Data = empty;
			
			UnityEngine.GameObject prefab = PrefabResources.Instance.Get("Prefabs/IngameUI/Room/canvas_RoomPlaceholder");
			UnityEngine.GameObject instance = UnityEngine.Object.Instantiate(prefab);
			instance.transform.SetParent(this.transform, false);
			instance.name = instance.name.Replace("(Clone)", string.Empty);
		}

		/// <summary>
		/// Rewrites data, level storage, parent, position and NPC paths for the new slot; SwapRooms
		/// calls it for both rooms with each other's old values.
		/// </summary>
		public void PerformSwap(int level, string side, int uniqueId)
		{
			this.Data.SetLevel(level);
			this.Data.SetSide(side);

			// Only the child mesh for the new side stays active.
			this.GetComponentInAnchestorsByName<Transform>("room_right").gameObject.SetActive(side == "right");
			this.GetComponentInAnchestorsByName<Transform>("room_left").gameObject.SetActive(side == "left");

			HospitalController.Instance.Active.Data.Levels.Where(lvl => lvl.Index == level).FirstOrDefault().OverrideRoom(side, this.Data);
			HospitalController.Instance.Active.Save();
			
			// The level object is looked up by its name, and the room keeps its local values when
			// reparented.
			Vector3 oldPosition = this.transform.position;
			GameObject lvlObj = GameObject.Find("HospitalLevel-" + level);
			this.transform.SetParent(lvlObj.transform, false);

			Mesh mesh = GameUtility.FindWidest(this.GetComponentsInChildren<MeshFilter>(true).Select(v => v.mesh).ToArray());
			// The widest child mesh sets the spacing. Example: a width of 0.12 becomes 12, while a
			// width of 3.5 stays 3.5.
			float meshWidth = mesh.bounds.size.x * (mesh.bounds.size.x < 1.0f ? 100 : 1);

			// A right-side room is placed left of center by half the level width, and a left-side
			// room mirrors it, each inset by half the mesh width plus horizontalOffset.
			if (side == "right")
				this.transform.localPosition = new UnityEngine.Vector3(-HospitalLevel.Width / 2 + meshWidth / 2 + HospitalRoom.horizontalOffset, 0.0f, 0.0f);
			else
				this.transform.localPosition = new UnityEngine.Vector3(+HospitalLevel.Width / 2 - meshWidth / 2 - HospitalRoom.horizontalOffset, 0.0f, 0.0f);
			bounds.center += this.transform.position - oldPosition;

			// NPCs already in the room are moved to the new side's paths and their drivers
			// restarted, so they do not walk along the old positions.
			this.Holder.SetPaths(false, Animation.AnimationContainer.Instance.GetAllPathsForRoom(this.Data.RoomId, side));
			Paths = Animation.AnimationContainer.Instance.GetAllPathsForRoom(this.Data.RoomId, side);
			foreach (NonPlayerCharacter.NPCData npc in Holder.Slots)
			{

				Animation.AnimationPath path = Holder.GetPath(npc);
				npc.Parent.SnapTo(path);
				npc.Parent.RestartDriver();
			}

			if (this.HasPharmacist)
				this.Pharmacist.SetPosition();


			// Renamed because the side in the name has changed.
			name = StringExtension.FromUnderscoreToCamelCase(Entry.Name).Replace("Room", string.Empty) + "(" + Data.Side + ")";
			UnityEngine.GameObject effectPrefab = PrefabResources.Instance.Get("Prefabs/Effects/particle_OnSwapped");
			UnityEngine.GameObject effectInstance = UnityEngine.Object.Instantiate(effectPrefab);
			effectInstance.transform.SetParent(this.transform, false);
			effectInstance.transform.SetAsLastSibling();

			if (Swapped != null)
				Swapped(this);
		}

		#region Holder
		public bool HasPharmacist
		{
			get { return pharmacist != null && pharmacist != null; }
		}
		NonPlayerCharacter.Pharmacist pharmacist;
		public NonPlayerCharacter.Pharmacist Pharmacist
		{
			get { return pharmacist; }
		}
		#endregion

		/// <summary>
		/// Created in Setup for built level rooms only; null otherwise.
		/// </summary>
		RoomProcessController processController;
    }

}
