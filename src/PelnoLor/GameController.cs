/*
 * Runs the whole game lifecycle as a frame-driven state machine inside one persistent
 * MonoBehaviour. Awake wires subsystems to static events, registers the save, encryption,
 * checksum, file-request and process modules, and queues loaders and initializables. Update then
 * moves through Starting, Requesting, Loading, Decrypting, Checking, Intializing and Building,
 * firing the matching event at each step, until it reaches Running, where it fires the per-frame
 * tick events. Each state sets currentState from nextState and then sets nextState to the state
 * after it. Outside the state machine the class handles saving on pause, focus loss and quit,
 * pausing and resuming, timed one-off callbacks, delayed ads and auto-collecting pins.
 */
using Connection;
using PelnoLor.Animation;
using PelnoLor.Container;
using PelnoLor.Core;
using PelnoLor.Hospital;
using PelnoLor.Hospital.UI;
using PelnoLor.Language;
using PelnoLor.Payment;
using PelnoLor.Prototype;
using PelnoLor.UI;
using NonPlayerCharacter;
using Quests;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Tutorial;
using Alvario.Modules.AdvancedEncryption;
using Alvario.Modules.ChecksumChecker;
using Alvario.Modules.Core;
using Alvario.Modules.FileRequest;
using Alvario.Modules.Processes;
using Alvario.Modules.SaveLoad;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using PelnoLor.Medicine;
using PelnoLor.Boosters;
using PelnoLor.Processes;
using UnityEngine.Advertisements;
using PelnoLor.Events;

namespace PelnoLor
{
    [AddComponentMenu("Controller/GameController")]
    public class GameController : MonoBehaviour, IInitializable
    {
        /// <summary>
        /// Signature for lifecycle events that carry no data, such as Started, Loaded and Save.
        /// </summary>
        public delegate void GameDelegate();
        /// <summary>
        /// Signature for per-frame events; Update passes Time.deltaTime as the argument.
        /// </summary>
        public delegate void GameTickDelegate(float deltaTime);
        /// <summary>
        /// Signature for the event that tells the save module where a load came from; FireFrom
        /// always passes "States.Loading".
        /// </summary>
        public delegate void LoadDelegate(string from);
        /// <summary>
        /// Found on this GameObject or added in Awake, and ticked in both normal and tutorial mode.
        /// </summary>
        private RaycastHandler raycastHandler;
        /// <summary>
        /// While true, PerformPause ignores pause requests so a playing video is not interrupted.
        /// </summary>
        private bool isVideoActive = false;
        /// <summary>
        /// Guards the Building state so the Building coroutine is started once, even though Update
        /// re-enters that state every frame until the coroutine moves on.
        /// </summary>
        private bool startedBuilding = false;
        /// <summary>
        /// Backing field for Mode; the setter also marks a mode as chosen.
        /// </summary>
        private Modes mode;

        /// <summary>
        /// Raised in the Loading state before Loaded, so the save module's Load runs before the
        /// Loaded handlers read saved data.
        /// </summary>
        public static event LoadDelegate LoadedFrom;

        public static event GameDelegate Started;
        public static event GameDelegate Pause;
        public static event GameDelegate Initialized;
        public static event GameDelegate Built;
        public static event GameDelegate Checked;
        public static event GameDelegate Decrypted;
        public static event GameDelegate Requested;
        public static event GameDelegate Loaded;
        public static event GameDelegate Save;
        public static event GameDelegate Resume;
        public static event GameDelegate End;
        /// <summary>
        /// The three normal tick events fire in this order each Running frame: input and quests in
        /// PreTick, game systems in Tick, then AfterTick.
        /// </summary>
        public static event GameTickDelegate PreTick;
        public static event GameTickDelegate Tick;
        public static event GameTickDelegate AfterTick;

        /// <summary>
        /// Tutorial counterparts of the tick events, fired instead of the normal ones while the
        /// tutorial controller is active.
        /// </summary>
        public static event GameTickDelegate TutorialPreTick;
        public static event GameTickDelegate TutorialTick;
        public static event GameTickDelegate TutorialAfterTick;

        /// <summary>
        /// Singleton set by the first Awake; Fire uses it to read IsSaveEnabled.
        /// </summary>
        public static GameController Instance { get; private set; }

        public bool CanBeInitialized { get; private set; }
        public bool IsInitialized { get; private set; }

        /// <summary>
        /// Set to true only by PerformResume; until then IsPaused is false and pause and
        /// application-pause saves are skipped.
        /// </summary>
        public static bool GameStarted { get; private set; }
        public bool IsVideoActive
        {
            get { return isVideoActive; }
            set { isVideoActive = value; }
        }

        public FileRequestHandler Requests { get; set; }
        public bool IsBuilding { get { return currentState == States.Building; } }
        public bool IsRunning { get { return currentState == States.Running; } }
        /// <summary>
        /// Reports paused only after the game has been resumed at least once, so a pause before
        /// that is not shown as paused.
        /// </summary>
        public bool IsPaused { get { return currentState == States.Paused && GameStarted; } }
        public Player Player { get; private set; }
        public TimeRequest TimeRequest { get; private set; }
        public ConfigRequest ConfigRequest { get; private set; }
        public RaycastHandler RaycastHandler { get { return raycastHandler; } }
        /// <summary>
        /// Looks up the skip button of the time-skip dialog by its name "btn_Skip" via
        /// GetComponentInAnchestorsByName, or returns null when the container has no such dialog.
        /// </summary>
        private Component timeSkip
        {
            get
            {
                var dialog = DialogContainer.Instance.Get<TimeSkipDialog>();
                if (dialog != null)
                    return dialog.GetComponentInAnchestorsByName<Button>("btn_Skip");

                return null;
            }
        }

        /// <summary>
        /// Turned off while a tutorial runs; Fire drops every Save event while it is false.
        /// </summary>
        public bool IsSaveEnabled { get; private set; }
        public bool HasSelectedMode { get; private set; }
        /// <summary>
        /// Setting any mode also sets HasSelectedMode, which the Starting state waits for before
        /// the lifecycle can begin.
        /// </summary>
        public Modes Mode
        {
            get { return mode; }
            set
            {
                mode = value;
                HasSelectedMode = true;
            }
        }

        /// <summary>
        /// Always UTC now; the value is computed on each read and not stored.
        /// </summary>
        public DateTime GlobalTime { get { return DateTime.UtcNow; } }
        /// <summary>
        /// Lets the tick handler return early without building a query when no timed process is
        /// queued.
        /// </summary>
        private static bool GameProcessesEmpty { get { return GameProcesses.Count == 0; } }

        /// <summary>
        /// State to switch to once the current state finishes; Awake overrides this start value
        /// with Requesting.
        /// </summary>
        private States nextState = States.Loading;
        private States currentState = States.Starting;
        private States oldState = States.Starting;
        /// <summary>
        /// Holds the file requests; the Loading state polls it each frame until it reports Done and
        /// Checked.
        /// </summary>
        public readonly LoadingController Loader = new LoadingController();
        /// <summary>
        /// Initialized in order in the Intializing state; Awake fills it after its own Initialize
        /// call.
        /// </summary>
        private List<IInitializable> toInitialize = new List<IInitializable>();
        private List<IDecryptable> toDecrypt = new List<IDecryptable>();
        private List<ICheckable> toCheck = new List<ICheckable>();
        /// <summary>
        /// Each entry gets its Request call once, in the Requesting state.
        /// </summary>
        private List<ConnectionRequest> connectionRequests = new List<ConnectionRequest>();
        /// <summary>
        /// Seconds between the repeated NPC process refreshes that start after Built.
        /// </summary>
        private static float refreshDelay = 2f;

        /// <summary>
        /// Handled by the Building coroutine, which first makes the hospital finish initializing
        /// when it reaches a SceneInitialisationController.
        /// </summary>
        private readonly List<IInitializable> toBuild = new List<IInitializable>();
        /// <summary>
        /// Static map from a time string to the callbacks due at that time; keys come from
        /// DateTime.ToString and are parsed back in OnCheckGameProcesses.
        /// </summary>
        private static Dictionary<string, Action> GameProcesses = new Dictionary<string, Action>();
        

        private void Awake()
        {
            // Keeps the first instance; a later duplicate removes only this component, not its
            // GameObject, and stops before any wiring so no handler is subscribed twice.
            if (Instance == null)
            {
                Instance = this;
            }
            else if (Instance != this)
            {
                Destroy(this);
                return;
            }

            if(transform.root == null)
                DontDestroyOnLoad(gameObject);

            // At this point toInitialize is still empty, so Initialize runs no entries and sets
            // IsInitialized to true.
            EnableInitialisation();
            Initialize();

            // Vertical sync is turned off because Unity ignores targetFrameRate while vSyncCount
            // is not zero.
            QualitySettings.vSyncCount = 0;
            Application.targetFrameRate = 30;

            IsSaveEnabled = true;

            Player = new Player(true);

            // Input stays off until the Built event turns it back on.
            PlayerInputEvent.Instance.EnableAll(false);

            RuntimePrefs.Set("HospitalInitialized", false);
            // Choosing a mode here sets HasSelectedMode, so the Starting state can proceed on the
            // first Update.
            Mode = Modes.Balancing;

            PlayerPrefs.SetInt("TutorialsEnabled", 1);

            // The same secret key goes to the save module and to the encryption module registered
            // below.
            var saveLoadModule = new SaveLoadAndBackup("saveGame.txt", "saveGame_backup.txt", GlobalConstants.SecretKey);
            ModuleManager.RegisterModule<ISaveLoadModule>(saveLoadModule);

            // Multicast handlers run in the order added, so the quest controller and the player
            // run before the save module's own Save.
            Save += QuestController.Instance.Save;
            Save += Player.Save;
            Save += saveLoadModule.Save;

            // The save module gets its Load through LoadedFrom, which fires before Loaded, so the
            // Player and controller Load handlers below run after it.
            LoadedFrom += saveLoadModule.Load;
            Loaded += Player.Load;
            Loaded += DoctorController.Instance.Load;
            Loaded += Medicines.Instance.Load;
            Loaded += BoosterController.Instance.Load;
            Loaded += SaleController.Instance.Load;
            Loaded += TuneManager.Instance.Load;
            
            IChecksumCheckerModule checksumCheckerModule = new ChecksumCheckerModule();
            ModuleManager.RegisterModule<IChecksumCheckerModule>(checksumCheckerModule);
            IAdvancedEncryptionModule encryption = new AdvancedEncryptionModule(GlobalConstants.SecretKey, AdvancedEncryptionModule.Cryptors.AES);
            ModuleManager.RegisterModule<IAdvancedEncryptionModule>(encryption);

            // The save module is given the encryption and checksum modules after both are
            // registered.
            saveLoadModule.UseEncryption(encryption);
            saveLoadModule.UseKeyHashing(checksumCheckerModule);

            ModuleManager.RegisterModule<IFileRequestModule>(new FileRequestModule(this));
            ModuleManager.RegisterModule<IProcessModule>(new ProcessModule());

            // The time request is added to connectionRequests, so it is sent once in the
            // Requesting state.
            TimeRequest = new TimeRequest(this);
            connectionRequests.Add(TimeRequest);

            Requests = new FileRequestHandler();
            // Each file request pairs a target with an external file path and a resource path; the
            // loader handles them in the Loading state.
            Requests.AddRequest(AnimationContainer.Instance, @"\\fileserver.example\public\Games\EvvolorHospitalTower\02_Gamedesign\03_Balancing\Config\Animations.json", "Config/Animations");
            Requests.AddRequest(LanguageLoader.Instance, @"\\fileserver.example\public\Games\EvvolorHospitalTower\02_Gamedesign\03_Balancing\Config\Language.csv", "Config/Language");
            Loader.Add(Requests);

            InputControl playerControl;
            // Touch input on device builds other than Windows players, mouse input in the editor
            // and on Windows, each with its own threshold and zoom sensitivity.
            if (!Application.isEditor && Application.platform != RuntimePlatform.WindowsPlayer)
            {
                playerControl = new TouchControl();
                playerControl.SetThreshold(0.4f);
                playerControl.ZoomSensitivity = 0.3f;
            }
            else
            {
                playerControl = new MouseControl();
                playerControl.SetThreshold(0.25f);
                playerControl.ZoomSensitivity = 0.65f;
            }

            playerControl.Enabled = true;
            
            // Input and quest checks go in the pre-tick phases so they run before the systems
            // ticked in Tick.
            PreTick += playerControl.Check;
            PreTick += QuestMediator.Tick;
            TutorialPreTick += playerControl.Check;
            TutorialPreTick += QuestMediator.Tick;

            Tick += NPCController.Instance.CheckPossibleSpawn;
            Tick += BoosterController.Instance.Tick;
            Tick += SaleController.Instance.Tick;
            Tick += AnimationController.Instance.PerformAnimationStep;
            // The timed callbacks added with AddGameProcess are checked on every normal tick, but
            // they are not in the tutorial tick list.
            Tick += OnCheckGameProcesses;
            Tick += LanguageLoader.Instance.CheckLanguageInInterval;

            TutorialTick += NPCController.Instance.RefreshCurrentProcesses;
            TutorialTick += Medicines.Instance.Tick;
            TutorialTick += BoosterController.Instance.Tick;
            TutorialTick += AnimationController.Instance.PerformAnimationStep;
            TutorialTick += LanguageLoader.Instance.CheckLanguageInInterval;
            
            raycastHandler = GetComponent<RaycastHandler>();

            if (raycastHandler == null)
            {
                raycastHandler = gameObject.AddComponent<RaycastHandler>();
            }

            Tick += raycastHandler.Tick;
            TutorialTick += raycastHandler.Tick;
            
            Initialized += QuestController.Instance.Load;
            Initialized += QuestMediator.InitializeEventListening;
            Initialized += SoundManager.Instance.Initialize;
            Initialized += TuneHandler.Instance.Initialize;
            Initialized += TrackingHandler.Instance.Initialize;
            // Reading the instance only makes sure the offer controller singleton is created now;
            // the value is discarded.
            _ = Offers.OfferController.Instance;

            // Initialized in this order in the Intializing state; a later entry is not reached
            // until every earlier one reports IsInitialized.
            toInitialize.Add(NamesContainer.Instance);
            toInitialize.Add(AnimationContainer.Instance);
            toInitialize.Add(NPCController.Instance);
            toInitialize.Add(LanguageLoader.Instance);
            toInitialize.Add(Prototypes.Instance);
            toInitialize.Add(Constants.Instance);

            toBuild.Add(SceneInitialisationController.Instance);

            Built += GameLogger.Initialize;
            Built += ProcessMediator.InitializeListeningToRooms;
            // Input disabled at the top of Awake comes back on only once the scene has been built.
            Built += () => PlayerInputEvent.Instance.EnableAll(true);
            // Starts the endless NPC refresh loop only after the build is done.
            Built += () => StartCoroutine(RefreshCurrentProcesses());

            // The first Update begins in Starting and then moves to Requesting.
            currentState = States.Starting;
            nextState = States.Requesting;

            // Whenever any dialog opens, room assignment is disabled.
            Dialog.Opened += assignmentDialog => HospitalRoom.Assign.Disable(false);
            GameStarted = false;
        }

        private void Start()
        {
            // Runs in Start so the tutorial requests are added to Requests after Awake has created
            // it and before Update reaches the Loading state.
            EnableTutorial();
        }
        
        /// <summary>
        /// Refreshes NPC processes every refreshDelay seconds, waits for a fixed update, then
        /// starts a new copy of itself, so it never ends on its own.
        /// </summary>
        private IEnumerator RefreshCurrentProcesses()
        {
            yield return new WaitForSeconds(refreshDelay);

            NPCController.Instance.RefreshCurrentProcesses(0f);

            yield return new WaitForFixedUpdate();
            StartCoroutine(RefreshCurrentProcesses());
        }

        private void EnableTutorial()
        {
            // Awake writes 1 to this preference, so the default of 0 applies only if the key is
            // missing.
            if (PlayerPrefs.GetInt("TutorialsEnabled", 0) == 0)
            {
                return;
            }

            // Saving is blocked while a tutorial runs; when the tutorial ends, saving is turned
            // back on and a save runs at once.
            Controller.Instance.Started += () =>
            {
                IsSaveEnabled = false;
                Listener.Instance.InitializeEventListening(true);
                Controller.Instance.InitializeEventListening();
            };

            Controller.Instance.Ended += () =>
            {
                IsSaveEnabled = true;
                PerformSave();
            };

            Loaded += TutorialRequests.Instance.OnLoaded;
            Player.LeveledUp += TutorialRequests.Instance.OnPlayerLevelUp;
            
            // Each tutorial request is added to Requests, so the Loading state waits for these
            // files as well.
            foreach (var item in TutorialRequests.Instance)
            {
                Requests.AddRequest(item, item.OpenPath, item.ResourcePath);
            }

            TutorialChecker.InitializeEventListening();
        }

        /// <summary>
        /// Each state ends by copying nextState into currentState and setting a new nextState,
        /// giving the order Starting, Requesting, Loading, Decrypting, Checking, Intializing,
        /// Building, Running.
        /// </summary>
        private void Update()
        {
            switch (currentState)
            {
                case States.Starting:
                    if (!HasSelectedMode)
                        return;
                    Fire(Started);
                    currentState = nextState;
                    nextState = States.Loading;
                    break;
                case States.Requesting:
                    connectionRequests.ForEach(request => request.Request());
                    Fire(Requested);
                    currentState = nextState;
                    nextState = States.Decrypting;
                    break;
                case States.Loading:
                    // Called every frame while loading; the state returns and tries again next
                    // frame until the loader is Done and then Checked.
                    Loader.LoadAll();

                    if (!Loader.Done)
                        return;

                    Loader.CheckAll();

                    if (!Loader.Checked)
                        return;

                    EnableInitialisation();

                    // LoadedFrom fires first so the save module's Load runs before the Loaded
                    // handlers.
                    FireFrom(LoadedFrom);

                    Fire(Loaded);
                    currentState = nextState;
                    nextState = States.Checking;
                    break;
                case States.Decrypting:
                    // Stays in this state while any item reports that it is not yet decrypted; an
                    // empty list counts as done.
                    if (!Decrypt())
                        return;

                    Fire(Decrypted);

                    currentState = nextState;
                    nextState = States.Intializing;
                    break;
                case States.Checking:
                    Fire(Checked);
                    currentState = nextState;
                    nextState = States.Building;
                    break;
                case States.Intializing:
                    // If an entry is not initialized yet, the state returns and the next frame
                    // runs the loop again from the first entry, calling Initialize again on the
                    // earlier ones.
                    foreach (IInitializable init in toInitialize)
                    {
                        // A SingleInitializable is called through that type, so its own Initialize
                        // is used instead of the interface call.
                        if (init is SingleInitializable)
                            (init as SingleInitializable).Initialize();
                        else
                            init.Initialize();

                        if (!init.IsInitialized)
                            return;
                    }

                    // Runs after the loop, so every entry in toInitialize is initialized first and
                    // Player.Id comes from data loaded earlier.
                    PaymentManager.Instance.Initialize(Player.Id);

                    // Runs here so that Constants, needed for the starting currency amounts, is
                    // already initialized.
                    InitializeFirstStart();
                    Fire(Initialized);
                    currentState = nextState;
                    nextState = States.Running;
                    break;
                case States.Building:
                    if (!startedBuilding)
                    {
                        // The coroutine itself sets currentState, which moves the game on to
                        // Running.
                        StartCoroutine(Building());
                        startedBuilding = true;
                    }
                    break;
                case States.Running:
                    // While the tutorial controller is active only the tutorial ticks run, and
                    // Escape is not handled.
                    if (Controller.Instance.IsActive)
                    {
                        FireTick(TutorialPreTick, Time.deltaTime);
                        FireTick(TutorialTick, Time.deltaTime);
                        FireTick(TutorialAfterTick, Time.deltaTime);
                    }
                    else
                    {
                        if (Input.GetKeyDown(KeyCode.Escape))
                        {
                            var quitDialog = DialogContainer.Instance.Get<QuitGameDialog>();

                            // The quit dialog opens on Escape only when no other dialog is open.
                            if (!DialogContainer.Instance.IsDialogOpen)
                            {
                                quitDialog.Open();
                            }
                        }

                        FireTick(PreTick, Time.deltaTime);
                        FireTick(Tick, Time.deltaTime);
                        FireTick(AfterTick, Time.deltaTime);
                    }

                    // Keeps the machine in Running until PerformPause or PerformEnd changes the
                    // state.
                    nextState = currentState;
                    break;
                case States.Saving:
                    Fire(Save);
                    // After PerformEnd(true), nextState is Ending, so the frame after the save
                    // fires End and quits.
                    currentState = nextState;
                    break;
                case States.Ending:
                    Fire(End);
                    Application.Quit();
                    break;
                case States.Paused:
                    nextState = currentState;
                    break;
                default:
                    break;
            }

            oldState = currentState;
        }

        private static void FireTick(GameTickDelegate gte, float time)
        {
            if (gte != null)
                gte(time);
        }

        private static void Fire(GameDelegate ge)
        {
            // Save is dropped while IsSaveEnabled is false; every other event, and a Save with no
            // handlers, passes this check.
            if (ge == Save && !Instance.IsSaveEnabled)
            {
                return;
            }

            if (ge != null)
                ge();
        }

        private static void FireFrom(LoadDelegate ge)
        {
            if (ge != null)
                ge("States.Loading");
        }

        /// <summary>
        /// For a SceneInitialisationController it starts hospital initialization if it has not
        /// started, then yields frame by frame until the hospital is initialized, and only then
        /// initializes the controller.
        /// </summary>
        private IEnumerator Building()
        {
            foreach (var ii in toBuild)
            {
                if (ii is SceneInitialisationController)
                {
                    if (!HospitalController.Instance.IsInitializing)
                    {
                        HospitalController.Instance.Initialize();
                        yield return false;
                    }

                    while (!HospitalController.Instance.IsInitialized)
                    {
                        yield return false;
                    }
                }

                ii.Initialize();

                // An item that is still not initialized gets one yielded frame before the loop
                // moves on.
                if (!ii.IsInitialized)
                    yield return false;
            }
            // Waits for a fixed update before announcing the build and switching to the next
            // state.
            yield return new WaitForFixedUpdate();
            Fire(Built);
            currentState = nextState;
        }
        
        private void OnCheckGameProcesses(float deltaTime)
        {
            if (GameProcessesEmpty)
            {
                return;
            }

            // Keys are parsed back into dates and compared with UTC now; a key set to now plus 30
            // seconds becomes due on the first tick at or after that moment.
            var possibleProcesses = GameProcesses
                .Where(pair => DateTime.Parse(pair.Key) <= DateTime.UtcNow)
                .Distinct();

            if (possibleProcesses.Count() == 0)
            {
                return;
            }

            // The due entries are copied into a new dictionary first, so removing them from
            // GameProcesses does not change the collection being iterated.
            var processes = possibleProcesses.ToDictionary(x => x.Key, x => x.Value);

            foreach (var processPair in processes)
            {
                if (processPair.Value != null)
                {
                    processPair.Value();
                }

                // Each due key is removed after its callbacks run, so they fire only once.
                GameProcesses.Remove(processPair.Key);
            }
        }

        public void AddGameProcess(DateTime time, Action action)
        {
            // Callbacks with the same time string are combined into one multicast delegate; for a
            // new key GetValueOrDefault gives null, and null plus the action is the action.
            GameProcesses[time.ToString()] = GameProcesses.GetValueOrDefault(time.ToString()) + action;
        }

        /// <summary>
        /// Duration is in seconds from now, UTC; for example 30 schedules the action at now plus 30
        /// seconds.
        /// </summary>
        public void AddGameProcess(int duration, Action action)
        {
            AddGameProcess(DateTime.UtcNow.AddSeconds(duration), action);
        }

        /// <summary>
        /// Calls Decrypt on every item and reports true only when all of them are decrypted
        /// afterwards.
        /// </summary>
        private bool Decrypt()
        {
            bool done = true;
            foreach (var item in toDecrypt)
            {
                item.Decrypt();
                done &= item.IsDecrypted;
            }

            return done;
        }

        /// <summary>
        /// Same pattern as Decrypt, for validity checks.
        /// </summary>
        private bool Check()
        {
            bool done = true;
            foreach (var item in toCheck)
            {
                item.Check();
                done &= item.IsValid;
            }

            return done;
        }

        public void Initialize()
        {
            // Runs at most once successfully: it is skipped once IsInitialized is true or while
            // initialization has not been enabled.
            if (!IsInitialized && CanBeInitialized)
            {
                try
                {
                    IsInitialized = true;
                    foreach (IInitializable init in toInitialize)
                    {
                        init.Initialize();
                        // Any entry that is not initialized leaves IsInitialized false, so a later
                        // call tries again.
                        IsInitialized &= init.IsInitialized;
                    }
                    Fire(Initialized);
                }
                catch (System.Exception e)
                {
                    // On an exception the flag is reset so a later call can retry, then the error
                    // is logged and thrown again.
                    IsInitialized = false;
                    Debug.LogError(e);
                    throw e;
                }
            }
        }

        public void EnableInitialisation()
        {
            CanBeInitialized = true;
        }

        private void InitializeFirstStart()
        {
            // The save flag makes the starting resources a one-time grant for each save game.
            if (SaveHandler.Module.Get<bool>("InitializedFirstStart", false))
                return;

            //Resources
            foreach (var currency in Enum.GetValues(typeof(Currencies)))
            {
                // Skips the enum value 0 and Euro; every other currency gets the constant named
                // "Initial" plus its name, so a member X reads "InitialX".
                if ((int)currency == 0 || (Currencies)currency == Currencies.Euro)
                    continue;

                Player.Add((Currencies)currency, (int)Constants.Instance.Get("Initial" + currency));
            }

            //Medicine
            Medicines.Instance.SetInitialAmount();

            // Set only after the grants, so an exception above leaves the flag unset.
            SaveHandler.Module.Set("InitializedFirstStart", true);
        }

        private void OnApplicationQuit()
        {
            Fire(Save);
        }

        /// <summary>
        /// TuneHandler gets every pause change, but a save runs only when pausing after the game
        /// has started.
        /// </summary>
        private void OnApplicationPause(bool paused)
        {
            TuneHandler.Instance.OnApplicationPause(paused);
            if (!GameStarted)
            {
                return;
            }

            if (paused)
            {
                Fire(Save);
            }
        }

        private void OnApplicationFocus(bool focused)
        {
            // Losing focus saves, subject to IsSaveEnabled.
            if (!focused)
                Fire(Save);

            // The daily login dialog is considered only outside a tutorial and after the
            // TransferPatients tutorial has been played.
            if (focused && !Controller.Instance.IsActive &&
                Controller.Instance.HasPlayed(Tutorials.TransferPatients))
            {
                var lastDailyLogin = SaveHandler.Module.Get<string>("DailyLogin", string.Empty);

                // Opens when no login is stored or the stored value parses to a different date
                // than today.
                if (lastDailyLogin == string.Empty || DateTime.Parse(lastDailyLogin) != DateTime.Today)
                {
                    var dailyLogin = DialogContainer.Instance.Get<DailyLoginDialog>();
                    dailyLogin.Open();
                }
            }

            if (focused && currentState == States.Paused)
            {
                PerformResume();
            }
        }

        /// <summary>
        /// Ignored while a tutorial is active, a video is playing or a purchase is in progress.
        /// </summary>
        public void PerformPause(bool fromSystem = false)
        {
            if (Controller.Instance.IsActive)
            {
                return;
            }

            if (isVideoActive)
            {
                return;
            }

            if (PaymentManager.Instance.IsPurchasing)
            {
                return;
            }

            currentState = States.Paused;
            nextState = currentState;

            // Listeners hear Pause only for system pauses after the game has started.
            if (fromSystem && GameStarted)
            {
                Fire(Pause);
            }
        }

        /// <summary>
        /// Returns to Running from any state and marks the game as started, which turns on IsPaused
        /// and the application-pause saves.
        /// </summary>
        public void PerformResume()
        {
            currentState = States.Running;
            nextState = States.Running;
            GameStarted = true;
            Fire(Resume);
        }

        public void PerformSave()
        {
            Fire(Save);
        }

        /// <summary>
        /// With saving the next frames run Saving then Ending; without it the next frame goes
        /// straight to Ending and quits.
        /// </summary>
        public void PerformEnd(bool shallSave = true)
        {
            currentState = shallSave ? States.Saving : States.Ending;
            nextState = States.Ending;
        }

        public void AddBoost(int type)
        {
            // The int is cast to Boosts without a range check.
            BoosterController.Instance.Add(new Boosters.BoosterData((Boosts)type));
        }

        public List<Pin> AutoCollectables = new List<Pin>();
        private bool isAutoCollecting = false;

        /// <summary>
        /// Shows an ad one second after the call.
        /// </summary>
        public void ShowAds()
        {
            StopCoroutine(HandleAdHandler());
            StartCoroutine(HandleAdHandler());
        }

        private IEnumerator HandleAdHandler()
        {
            yield return new WaitForSeconds(1);
            AdHandler.Display();
        }

        /// <summary>
        /// Adds a pin once and starts the collection loop only when it is not already running.
        /// </summary>
        public void AddAutoCollectable(Pin autocollectable)
        {
            if (!AutoCollectables.Contains(autocollectable))
            {
                AutoCollectables.Add(autocollectable);
            }

            if (!isAutoCollecting)
            {
                StartCoroutine(AutoCollectRoutine());
            }
        }

        /// <summary>
        /// Collects one pin at the end of each frame and starts a new copy of itself while pins
        /// remain; isAutoCollecting prevents a second loop from starting in parallel.
        /// </summary>
        public IEnumerator AutoCollectRoutine()
        {
            isAutoCollecting = true;
            yield return new WaitForEndOfFrame();

            var instance = AutoCollectables.FirstOrDefault();

            if (instance != null)
            {
                PinHandler.AutoCollect(instance);
                AutoCollectables.Remove(instance);
            }

            // Cleared once the list is empty, so the next AddAutoCollectable starts a new loop.
            isAutoCollecting = !AutoCollectables.IsEmpty();

            if (!AutoCollectables.IsEmpty())
            {
                StartCoroutine(AutoCollectRoutine());
            }
        }

        public enum Modes
        {
            Balancing,
            Develop,
        }

        /// <summary>
        /// Declaration order is not the run order; Update moves from Starting through Requesting,
        /// Loading, Decrypting, Checking, Intializing and Building to Running.
        /// </summary>
        enum States
        {
            Requesting,
            Saving,
            Loading,
            Decrypting,
            Checking,
            Intializing,
            Running,
            Paused,
            Starting,
            Ending,
            Building,
        }
    }
}
