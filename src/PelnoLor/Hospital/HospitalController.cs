/*
 * Keeps a single controller that builds the hospital from a prefab and tracks which hospital is
 * active. Initialize starts a coroutine that instantiates the prefab, sets it up and loads it, and
 * waits frame by frame until loading ends. Only after that does it show the facade, record the
 * hospital, raise OnModeChanged(false) and BuildedHospital, and finally set IsInitialized.
 * Switching between edit and default mode only stores the mode and raises OnModeChanged, which
 * edit levels listen to. The remaining methods query the hospitals' levels: the rooms on them, how
 * many rooms share an id, and a break room for a doctor.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PelnoLor.Core;
using PelnoLor.Exception;
using PelnoLor.Hospital.Data;
using PelnoLor.Prototype;
using NonPlayerCharacter;
using UnityEngine;
using Random = UnityEngine.Random;

namespace PelnoLor.Hospital
{
	public class HospitalController : MonoBehaviour
	{
		private enum Modes
		{
			Default,
			Edit
		}

		public delegate void HospitalControlEvent();

		public delegate void ModeEvent(bool editMode);

		public ModeEvent OnModeChanged;

		public static HospitalController Instance { get; private set; }
		
		public event HospitalControlEvent BuildedHospital;
	
		public bool IsInitializing
		{
			get { return isInitializing; }
		}

        private readonly List<Hospital> hospitals = new List<Hospital>();

		private readonly List<HospitalRoom> allRooms = new List<HospitalRoom>();

		private Modes mode;
		private GameObject hospitalPrefab;
		public static int RoomCounter { get; set; }


		private Hospital active;
		private Environment environment;
		private bool isInitializing;
		private int step;

		public bool IsInitialized { get; private set;	}
		
		public int Count
		{
			get { return hospitals.Count; }
		}
		
		/// <summary>
		/// The setter moves the camera zoom-out and interaction handlers from the previous hospital
		/// to the new one, so only the active hospital's facade reacts to the camera. Assigning
		/// null only unsubscribes.
		/// </summary>
		public Hospital Active
		{
			get { return active; }
			private set
			{
				if (active != null)
				{
					CameraControl.Instance.OnZoomedOut -= active.ActivateFaccade;
					CameraControl.Instance.OnInteraction -= active.DeactivateFaccade;
				}

				active = value;

				if (value != null)
				{
					CameraControl.Instance.OnZoomedOut += active.ActivateFaccade;
					CameraControl.Instance.OnInteraction += active.DeactivateFaccade;
				}
			}
		}

		public Environment Environment
		{
			get { return environment; }
		}

		public IEnumerable<HospitalRoom> AllRooms
		{
			get
			{
				var allLevels = hospitals.SelectMany(l => l.Levels);
				var rooms = new List<HospitalRoom>();
				rooms.AddRange(allLevels.Where(l => l.Left != null).Select(l => l.Left));
				rooms.AddRange(allLevels.Where(l => l.Right != null).Select(l => l.Right));
				// Left rooms come before right rooms, and Distinct drops any room reached through
				// more than one level side.
				return rooms.Distinct();
			}
		}

		private void Awake()
		{
			if (Instance == null)
			{
				Instance = this;
			}

			// A second instance destroys only this component, not its GameObject. Destroy is
			// deferred, so the rest of Awake still runs for it.
			if (Instance != this)
			{
				Destroy(this);
			}

			if (transform.root == null)
			{
				DontDestroyOnLoad(gameObject);
			}

			hospitalPrefab = PrefabResources.Instance.Get("Prefabs/Hospital");
		}

		public void Initialize()
		{
			// isInitializing is set below and never cleared here, so once the coroutine has
			// started, every later call returns at this point.
			if (isInitializing)
			{
				return;
			}

			if (hospitalPrefab == null)
			{
				hospitalPrefab = PrefabResources.Instance.Get("Prefabs/Hospital");
				if (hospitalPrefab == null)
				{
					throw new InitialisationException("Unable to load hospital prefab!");
				}
			}

			if (!IsInitialized && !isInitializing)
			{
				isInitializing = true;
				StartCoroutine(InitializeHospital());
				// StartCoroutine runs the coroutine up to its first yield before this line, so
				// environment is still unset while the hospital is being set up.
				environment = this.GetComponentInAnchestorsByName<Environment>("Environment");
			}
		}

		private IEnumerator InitializeHospital()
		{
			var hospital = Instantiate(hospitalPrefab);
			hospital.transform.SetParent(transform, false);
			Active = hospital.GetComponent<Hospital>();
			Active.Setup(0);
			Active.Load();
			// Polls once per frame. If loading never completes, IsInitialized never becomes true.
			while (!Active.IsLoaded)
			{
				yield return null;
			}

			Active.ActivateFaccade();
			hospitals.Add(Active);

			if (OnModeChanged != null)
			{
				OnModeChanged(false);
			}

			if (BuildedHospital != null)
			{
				BuildedHospital();
			}
			
			IsInitialized = true;
		}

		private void Tick(float deltaTime)
		{
		}

		public void ActivateEditMode()
		{
			mode = Modes.Edit;
			if (OnModeChanged != null)
			{
				OnModeChanged(true);
			}
		}

		public void ActivateDefaultMode()
		{
			mode = Modes.Default;
			if (OnModeChanged != null)
			{
				OnModeChanged(false);
			}
		}

		public void Add(Room room)
		{
			var data = Active.Data.Current;
			if (data != null)
			{
				Prototypes.Instance.SelectRoom(room);
			}
		}

		public void ResetBuildMode()
		{
			if (Active.Levels.Count <= 0)
			{
				return;
			}

			// When an active edit level exists, the roof was raised one level height to sit above
			// it, so here it is lowered by HospitalLevel.Height and its characters are placed
			// again.
			bool hasEditLevel = active.GetComponentsInChildren<HospitalLevel>().Select(l => l.IsEditable && l.isActiveAndEnabled).Contains(true);
			
			HospitalLevel level = Active.Levels[Active.Levels.Count - 1];

			if (hasEditLevel)
			{
				Active.Roof.transform.localPosition -= new Vector3(0, HospitalLevel.Height, 0);
				Active.Roof.ReplaceNonPlayerCharacters();
			}

			Prototypes.Instance.SelectRoom(null);
			
			ActivateDefaultMode();
		}

		public int GetRoomCountById(string id, int hospitalId = 0)
		{
			// hospitalId indexes the hospitals list. The active hospital's data is used only while
			// the list is empty, and an index outside the list throws. For example, a level whose
			// left and right rooms both have id "lab" adds 2.
			var data = active.Data;
			if (hospitals.Count > 0)
			{
				data = hospitals[hospitalId].Data;
			}
			
            int count = 0;
            foreach (var level in data.Levels)
            {
                if (level.Left != null && level.Left.RoomId == id)
                {
                    count++;
                }
                if (level.Right != null && level.Right.RoomId == id)
                {
                    count++;
                }
            }
            return count;
        }

		public HospitalRoom GetBreakRoomForDoctor(NPC doctor)
		{
			HospitalRoom first = null;
			// Break rooms that are not built or not unlocked are skipped. The method returns the
			// first usable room with a free spot for this doctor; otherwise the first usable room
			// even though it is full; otherwise null.
			foreach (var breakRoom in Active.AllBreakRooms)
			{
				if (breakRoom.Data.Builded == false || breakRoom.Data.Unlocked == false)
				{
					continue;
				}
				
				if (first == null)
				{
					first = breakRoom;
				}

				if (breakRoom.Holder.HasFreeSpot(doctor.Data))
				{
					return breakRoom;
				}
			}
			
			return first;
		}
	}
}
