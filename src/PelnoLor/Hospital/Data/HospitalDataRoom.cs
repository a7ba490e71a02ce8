/*
 * Holds the state of one hospital room slot: its type id, side, build progress, unlock flag, NPC
 * holder, pharmacy production slots and rest period, and reports changes through its events. After
 * construction, SetId must run to give the room its type and side, attach holder paths and, for
 * pharmacies, create the production slots. Building runs as InitializeBuild, which calls Build,
 * then repeated BuildTick calls until BuildEnd marks the room built and fires BuildReady (or
 * BuildFinished for the lobby), and then SetBuildFinished unlocks it. Identifiers come from a
 * static list shared by all rooms, and the break-room waiting queue is a static shared by all
 * rooms too.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using PelnoLor.Prototype;
using PelnoLor.Medicine;
using NonPlayerCharacter;
using PelnoLor.Animation;
using PelnoLor.Hospital.Pharmacy;
using Tutorial;
using UnityEngine;
using Json;

namespace PelnoLor.Hospital.Data
{
	/// <summary>
	/// Unity serializes the [SerializeField] fields only; event subscriptions and the cached
	/// upgrade are not stored, so OnAfterDeserialize restores them.
	/// </summary>
	[Serializable]
	public class HospitalDataRoom : ISerializationCallbackReceiver
	{
		public event HospitalRoomEvent Changed;

		public event HospitalRoomEvent BuildStarted;

		public event HospitalRoomEvent BuildChanged;

		public event HospitalRoomEvent BuildFinished;

		public event HospitalRoomEvent BuildReady;

		public event HospitalRoomEvent RestStarted;

		public event HospitalRoomEvent RestEnded;

		public event HospitalRoomEvent RestChanged;

		public bool IsEmpty => roomId == string.Empty;

		public bool IsRoof => roomId == "roof";

		public bool IsLobby => roomId == "lobby";

		public bool IsWaiting => roomId == "waiting";

		public bool IsSpecialTreatment => roomId == "investigation";

		public bool IsObservation => roomId == "observation";

		public bool IsIntensiveCareUnit => roomId == "investive_care_unit";

		public bool IsDermatology => roomId == "dermatology";

		public bool IsBreak => roomId == "break";

		/// <summary>
		/// Any id outside the listed kinds counts as treatment, so "investigation", "dermatology",
		/// "psychotherapy", "investive_care_unit" and unknown ids are all treatment rooms.
		/// </summary>
		public bool IsTreatment => !(IsEmpty || IsLobby || IsWaiting || IsObservation || IsPharmacy || IsBreak || IsRoof);

		/// <summary>
		/// Matches case-insensitively anywhere in the id, so an id like "Pharmacy_2" counts as a
		/// pharmacy.
		/// </summary>
		public bool IsPharmacy => roomId.ToLower().Contains("pharmacy");

		public bool IsPsychotherapy => roomId == "psychotherapy";

		public bool IsRestEnabled => IsSpecialTreatment;

		/// <summary>
		/// Side is lowercased before comparing, so "Left" counts as left; a side that is neither
		/// key makes both IsLeft and IsRight false.
		/// </summary>
		public bool IsLeft => side.ToLower().Equals(leftKey);

		public bool IsRight => side.ToLower().Equals(rightKey);

		public string Producer => producer;

		/// <summary>
		/// Non-pharmacy rooms read -1 and ignore writes; setting the level re-fetches the upgrade
		/// so ProductionAmount follows the new level.
		/// </summary>
		public int ProductionLevel
		{
			get
			{
				if (IsPharmacy)
					return productionLevel;

				return -1;
			}
			set
			{
				if (!IsPharmacy) return;
				productionLevel = value;
				FindCurrentUpgrade();
			}
		}

		public int ProductionAmount
		{
			get
			{
				if (IsPharmacy)
					return ProductionUpgrade.Capacity;

				return -1;
			}
		}

	    public ProductionSlot[] ProductionSlots => productionSlots;

	    /// <summary>
	    /// Returns the first slot in current array order that is not available; that order changes
	    /// when OnProductionSlotHasExpired reorders the array.
	    /// </summary>
	    public ProductionSlot FirstProductionSlot => productionSlots.Where(s => !s.IsAvailable).FirstOrDefault();

	    public int ProductionSlotsAvailable => productionSlots.Count(s => s.IsAvailable == true);

	    public bool IsProducing
		{
			get
			{
				bool producing = false;
				// Checks every medicine in production under this room's Identifier and reports
				// true if any of them is running.
				foreach (MedicineData medicine in Medicines.Instance.GetInProductionByRoom(Identifier))
				{
					if (medicine.Current.IsRunning)
						producing = true;
				}
				return producing;
			}
	    }

	    public bool IsProductionUpgradeAvailable
	    {
		    get
		    {
			    // Looks up the upgrade for the next level; it counts only if it exists and the
			    // player's level has reached its unlock level. For a non-pharmacy ProductionLevel
			    // is -1, so level 0 is asked for.
			    Upgrade upgrade = Prototypes.Instance.GetSlotCapacityUpgrade(roomId, ProductionLevel + 1);
			    return upgrade == null ? false : upgrade.UnlockLevel <= (int) GameController.Instance.Player.Level;
		    }
	    }

	    public bool IsDoctorAttachable => IsTreatment && !IsObservation && !IsSpecialTreatment && !IsBreak;

	    public bool IsPatientAttachable => IsTreatment || IsWaiting || IsObservation || IsSpecialTreatment || IsIntensiveCareUnit;

	    /// <summary>
	    /// The lobby is always assignable; other rooms must be built, unlocked, accept doctors and
	    /// have no doctor in the holder yet.
	    /// </summary>
	    public bool IsDoctorAssignable => IsLobby || (Builded && Unlocked && IsDoctorAttachable && !Holder.Slots.Contains<DoctorData>());

	    public bool IsPatientAssignable => Builded && Unlocked && IsPatientAttachable && Holder.CanRecieve<PatientData>();

	    public int Identifier
	    {
		    get { return identifier; }
		    private set
		    {
			    // A clash with an id already in the static list is resolved by
			    // FindUniqueIdentifier; the final id is then recorded, and nothing here ever
			    // removes it.
			    identifier = usedIndices.Contains(value) ? FindUniqueIdentifier(value) : value;
			    usedIndices.Add(identifier);
		    }
	    }

	    public string Side
	    {
		    get { return side; }
		    private set
		    {
			    side = value;
		    }
	    }
	    public string RoomId
	    {
		    get { return roomId; }
		    set { roomId = value; }
	    }
	    public bool Builded
	    {
		    get { return builded; }
		    set { builded = value; }
	    }

	    public bool Unlocked
	    {
		    get { return unlocked; }
		    set { unlocked = value; }
	    }

	    public NPCHolderData Holder
	    {
		    get { return holder; }
		    set { holder = value; }
	    }


	    /// <summary>
	    /// Zero once built; otherwise the rounded seconds from DateTime.UtcNow to buildFinished,
	    /// which go negative after that moment.
	    /// </summary>
	    public int RemainingTime => builded ? 0 : (int) Math.Round((buildFinished - DateTime.UtcNow).TotalSeconds);

        public static WaitingQueueData WaitingQueue
        {
            get { return waitingqueue; }
        }

        public bool HasStarted
        {
            get { return hasStarted; }
        }

        /// <summary>
        /// Start and end times are stored as DateTime.ToString text and parsed on every read, so
        /// writing and reading use the current culture's format.
        /// </summary>
        public DateTime StartTime
        {
            get { return DateTime.Parse(startTime); }
        }

        public DateTime EndTime
        {
            get { return DateTime.Parse(endTime); }
        }

        public int BuildDuration
        {
            get { return buildDuration; }
        }

        public int Level
        {
            get { return level; }

            set { level = value; }
        }

        public int UniqueId
        {
	        get { return uniqueId; }

	        set { uniqueId = value; }
        }

        #region Room Resting

	    public DateTime RestStartTime => DateTime.Parse(restStartTime);
	    public DateTime RestEndTime => DateTime.Parse(restEndTime);

	    /// <summary>
	    /// The constructor stores default DateTime strings, so a room with no rest period set
	    /// reports not resting.
	    /// </summary>
	    public bool IsResting => DateTime.Compare(GameController.Instance.GlobalTime, RestEndTime) < 0;

	    public int RestRemainingTime => IsResting ? (int) Math.Round((RestEndTime - GameController.Instance.GlobalTime).TotalSeconds) : 0;
	    
	    public int RestDuration => restDuration;
        
        #endregion

        #region Private Members
        private const string leftKey = "left";
        private const string rightKey = "right";
        [SerializeField] private int identifier = -1;
	    [SerializeField] private string side = string.Empty;
	    [SerializeField] private string roomId = string.Empty;

	    public HospitalDataRoom()
	    {
		    // Identifier must be set before the holder is created, because the holder receives it.
		    Identifier = GameUtility.Random(0, 65536);
		    Holder = new NPCHolderData(Identifier, false);
		    roomId = string.Empty;
		    buildFinished = new DateTime();
		    builded = false;
		    restStartTime = new DateTime().ToString();
		    restEndTime = new DateTime().ToString();
		    // Pharmacies start at production level 1; ProductionLevel hides this value for other
		    // rooms.
		    productionLevel = 1;
	    }

		[SerializeField] private bool builded;
		[SerializeField] private bool unlocked;
		[SerializeField] private DateTime buildFinished;
		private int oldReminingTime;
		private bool isBuilding;
        private bool listensToHolder;
        private static WaitingQueueData waitingqueue;
        
        [SerializeField] private bool hasStarted;
        [SerializeField] private string startTime;
        [SerializeField] private string endTime;
        [SerializeField] private int buildDuration;
        [SerializeField] private int level = -1;
        [SerializeField] private int uniqueId = -1;
        [HideInInspector] [SerializeField] private NPCHolderData holder;
        private static readonly List<int> usedIndices = new List<int>();

        #region Room Rest Values
	    [SerializeField] private string restStartTime;
	    [SerializeField] private string restEndTime;
	    [SerializeField] private int restDuration;
        #endregion

        #endregion

        #region Pharmacy Production Members
        [SerializeField] private string producer;
        [SerializeField] private int productionLevel;
        [NonSerialized] private Upgrade productionUpgrade;
        [SerializeField] private ProductionSlot[] productionSlots;
        #endregion

        /// <summary>
        /// Sets the type before SetSide and the pharmacy checks, since IsPharmacy and the path
        /// lookup read roomId. An existing producer is kept, so calling this again does not change
        /// the pharmacist skin.
        /// </summary>
        public void SetId(string roomId, string side, int uniqueId)
	    {
		    this.roomId = roomId;
		    SetSide(side);
		    UniqueId = uniqueId;
		    SetHolderPaths(AnimationContainer.Instance.GetAllPathsForRoom(roomId, side));
			
		    if (IsPharmacy)
		    {
				InitializeProductionSlots();

				if(string.IsNullOrEmpty(producer))
					producer = Pharmacist.PickSkinName();
			}
	    }

	    /// <summary>
	    /// The listensToHolder flag makes the HasChanged subscription happen once per instance, so
	    /// repeated calls do not fire Changed twice; the flag is not serialized, so the first call
	    /// after loading subscribes again.
	    /// </summary>
	    public void SetHolderPaths(params AnimationPath[] paths)
	    {
		    Holder.SetPaths(this, paths);

		    if (!listensToHolder)
		    {
			    Holder.HasChanged += FireChanged;
			    Holder.Parent = this;
			    listensToHolder = true;
		    }
	    }

	    private static int FindUniqueIdentifier(int identifier)
	    {
		    while (usedIndices.Contains(identifier))
		    {
			    // Each retry multiplies by two random factors; a zero result, which a zero factor
			    // produces, is replaced by a fresh random value so the loop can leave zero.
			    identifier = (identifier * GameUtility.Random(-4096, 4096) * GameUtility.Random(-8, 8)).GetHashCode();
			    if (identifier == 0)
				    identifier = GameUtility.Random(1, 65536);
		    }
		    return identifier;
	    }

	    private void FireChanged()
	    {
            if(Changed != null)
            {
		        Changed(this);
            }
	    }

	    public void SetLevel(int level)
	    {
		    Level = level;
		    FireChanged();
	    }


	    public void SetSide(string side)
	    {
		    Side = side;
		    FireChanged();
	    }

        #region Room Rest Events
        private void FireRestChanged()
        {
	        if(RestChanged != null)
	        {
		        RestChanged(this);
	        }
        }

        private void FireRestStarted()
        {
	        if(RestStarted != null)
	        {
		        RestStarted(this);
	        }
        }

        private void FireRestEnded()
        {
	        if(RestEnded != null)
	        {
		        RestEnded(this);
	        }
        }
        #endregion

        /// <summary>
        /// Ignored while a build is already running on this instance; the end time is GlobalTime
        /// plus the given seconds.
        /// </summary>
        public void Build(int seconds)
	    {
		    if (isBuilding)
		    {
				return;
		    }
		    buildFinished = GameController.Instance.GlobalTime.AddSeconds(seconds);
		    builded = false;
		    isBuilding = true;

		    if(BuildStarted != null)
		    {
				BuildStarted(this);
		    }
	    }

	    /// <summary>
	    /// Does nothing once unlocked. A non-lobby room passes only on the first call after
	    /// building, so BuildReady fires once; the lobby passes on every call until it is unlocked.
	    /// </summary>
	    public void BuildEnd()
	    {
		    if (unlocked)
		    {
				return;
		    }
		    if (!builded || IsLobby)
		    {
			    buildFinished = GameController.Instance.GlobalTime;
			    builded = true;
			    if (IsLobby)
			    {
				    if(BuildFinished != null)
				    {
					    BuildFinished(this);
				    }
			    }
			    else
			    {
				    if(BuildReady != null)
				    {
					    BuildReady(this);
				    }

				    // When the tutorial is on the BuildRooms step, it moves to the step for
				    // collecting the finished room.
				    if (Controller.Instance.IsActive && Controller.Instance.Current == Tutorials.BuildRooms)
				    {
					    Controller.Instance.SetToStep("CollectFinishedRoom");
				    }
			    }
		    }
	    }

	    public void SetBuildReadyAfterLoad()
	    {
		    if(BuildReady != null)
		    {
			    BuildReady(this);
		    }
	    }
	    public void SetBuildFinished()
		{
			unlocked = true;
			if(BuildFinished != null)
			{
				BuildFinished(this);
			}
	        FireChanged();
		}

	    /// <summary>
	    /// Meant to be called repeatedly: while GlobalTime is before buildFinished it fires
	    /// BuildChanged whenever the rounded remaining seconds differ from the previous call,
	    /// otherwise it ends the build.
	    /// </summary>
	    public void BuildTick()
	    {
		    if (DateTime.Compare(GameController.Instance.GlobalTime, buildFinished) < 0)
		    {
			    if (RemainingTime != oldReminingTime)
			    {
				    if(BuildChanged != null)
				    {
					    BuildChanged(this);
				    }
			    }
		    }
		    else
		    {
			    BuildEnd();
		    }

		    // Stored after the comparison so the next tick compares against this tick's value.
		    oldReminingTime = RemainingTime;

		    // The lobby ends its build on every tick, whatever the time.
		    if (IsLobby)
		    {
			    BuildEnd();
		    }
	    }

	    public bool CuresDisease(string diseaseId)
	    {
			return Prototypes.Instance.GetDiseases(roomId).Select(d => d.Id).Contains(diseaseId);
	    }

        /// <summary>
        /// Only a break room sets the shared queue, and a null queue leaves the existing one in
        /// place.
        /// </summary>
        public void SetBreakRoom(WaitingQueueData queue)
        {
			if (!IsBreak)
				return;

            if(queue != null)
            {
                waitingqueue = queue;
            }
        }

		/// <summary>
		/// Loaded lazily; stays null for non-pharmacies and when no upgrade prototype matches the
		/// level.
		/// </summary>
		public Upgrade ProductionUpgrade
		{
			get
			{
		        if(productionUpgrade == null)
				{
					FindCurrentUpgrade();
				}
		        return productionUpgrade;
			}
		}

		private void FindCurrentUpgrade()
		{
	        if (IsPharmacy)
			{
				productionUpgrade = Prototypes.Instance.GetSlotCapacityUpgrade(roomId, ProductionLevel);
	        }
		}
	    /// <summary>
	    /// Keeps an existing array of exactly 6 slots, as after loading, and rebuilds it otherwise.
	    /// </summary>
	    private void InitializeProductionSlots()
	    {
			if (!IsPharmacy)
				return;

		    if (productionSlots != null)
		    {
			    if (productionSlots.Length != 6)
			    {
				    CreateProductionSlots();
			    }
		    }
		    else
		    {
			    CreateProductionSlots();
		    }
		}

	    /// <summary>
	    /// Builds 6 slots, each hooked to OnProductionSlotHasExpired. Indices 2 and 5 pass true to
	    /// the constructor; indices 3 and 4 are set locked when any medicine made here belongs to a
	    /// room whose buildable version needs a higher player level, and unlocked otherwise.
	    /// </summary>
	    private void CreateProductionSlots()
	    {
		    var medicines = Prototypes.Instance.GetMedicinesByProductionRoom(roomId);

		    var medicneNotUnlocked = medicines.Where(
			    m => Prototypes.Instance.GetCurrentlyBuildableRoom(m.Room).UnlockLevel > GameController.Instance.Player.Level).FirstOrDefault();
			
			List<int> lockedSlots = new List<int> {2, 5};

		    productionSlots = new ProductionSlot[6];
		    
		    for (int i = 0; i < productionSlots.Length; i++)
		    {
				productionSlots[i] = new ProductionSlot(i, lockedSlots.Contains(i));
			    productionSlots[i].Expired += OnProductionSlotHasExpired;
				if (!lockedSlots.Contains(i) && i >= 3)
				{
					if (medicneNotUnlocked == null)
					{
						productionSlots[i].SetLocked(false);
					}
					else
					{
						productionSlots[i].SetLocked(true);
					}
				}
			}
	    }

	    /// <summary>
	    /// Rent-requiring slots check their rent; other locked slots re-check their lock against
	    /// the same player-level test used when the slots were created.
	    /// </summary>
	    public void CheckProductionSlots()
	    {
		    if (!IsPharmacy)
			    return;

		    var medicines = Prototypes.Instance.GetMedicinesByProductionRoom(roomId);

		    var medicneNotUnlocked = medicines.Where(
			    m => Prototypes.Instance.GetCurrentlyBuildableRoom(m.Room).UnlockLevel >
			         GameController.Instance.Player.Level).FirstOrDefault();

		    foreach (var slot in productionSlots)
		    {
			    if (slot.IsRentRequired)
			    {
				    slot.CheckRent();
			    }
			    else if (slot.IsLocked)
			    {
				    slot.CheckLock(medicneNotUnlocked != null ? true : false);
			    }
		    }
	    }

	    public void RentProductionSlot()
	    {
		    if (!IsPharmacy)
			    return;
				
			// Picks the lowest-Index slot that is not available; with none, nothing is bought or
			// changed.
			var slot = productionSlots.OrderBy(s => s.Index).Where(s => !s.IsAvailable).FirstOrDefault();

			if (slot == null)
				return;
				
			slot.PerformRent();
			slot.Price.Buy("BoughtRentProductionSlot");
		    FireChanged();
	    }

	    /// <summary>
	    /// Reorders all slots: ones needing no rent first, then rented slots by Ultimatum from
	    /// latest to earliest, then slots needing rent with none set. For example, with rent
	    /// Ultimatums T1 earlier than T2, the order is free slots, T2, T1, then unrented slots.
	    /// </summary>
	    private void OnProductionSlotHasExpired(ProductionSlot slot)
	    {
		    List<ProductionSlot> newOrder = new List<ProductionSlot>();
			newOrder.AddRange(productionSlots.Where(s => s.IsRentRequired == false));
			newOrder.AddRange(productionSlots.Where(s => s.IsRentRequired && s.Rent != null).OrderByDescending(s => s.Rent.Ultimatum));
			newOrder.AddRange(productionSlots.Where(s => s.IsRentRequired && s.Rent == null));
		    productionSlots = newOrder.ToArray();
			FireChanged();
	    }

	    /// <summary>
	    /// The end time is derived from the parsed start time, so both strings share a format;
	    /// hasStarted is set only after Build has run.
	    /// </summary>
	    public void InitializeBuild(int duration)
	    {
		    buildDuration = duration;
		    startTime = GameController.Instance.GlobalTime.ToString();
		    endTime = StartTime.AddSeconds(buildDuration).ToString();
		    FireChanged();
		    Build(buildDuration);
		    hasStarted = true;
		    FireChanged();
	    }

	    #region ISerializationCallbackReceiver

	    public void OnBeforeSerialize()
		{
		}
		
		/// <summary>
		/// Re-subscribes each slot's Expired handler, which serialization drops, and restores the
		/// cached upgrade.
		/// </summary>
		public void OnAfterDeserialize()
		{
	        FindCurrentUpgrade();
		    foreach (var slot in productionSlots)
		    {
			    slot.Expired += OnProductionSlotHasExpired;
		    }
		}

	    #endregion


	    #region Room Resting Methods

	    /// <summary>
	    /// Replays RestStarted when a loaded rest period is still running.
	    /// </summary>
	    public void CheckForRestPeriod()
	    {
		    if (IsResting)
		    {
			    FireRestStarted();
		    }
	    }

	    /// <summary>
	    /// Ending a rest moves its end time to now, so IsResting becomes false immediately.
	    /// </summary>
	    public void EndRestPeriod()
	    {
		    restEndTime = GameController.Instance.GlobalTime.ToString();

		    FireRestEnded();
	    }

	    public void InitializeRestPeriod(int duration)
	    {
		    restDuration = duration;
		    restStartTime = GameController.Instance.GlobalTime.ToString();
		    restEndTime = RestStartTime.AddSeconds(restDuration).ToString();

		    FireRestStarted();
	    }
	    #endregion
    }
}
