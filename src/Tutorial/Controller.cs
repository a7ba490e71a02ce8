/*
 * Keeps one tutorial configuration at a time, moves through its ordered steps, and records which
 * tutorials are finished. LoadTutorial parses the JSON config. One of the SetTo* methods then
 * picks a step and puts it in waitingToBeActivated, and SetStep activates it. When a step reports
 * Disabled, OnDeactivate queues the next step and hooks OnPreTick to GameController.TutorialTick.
 * OnPreTick waits a short delay and then activates that step. After the last step, FinishTutorial
 * records the name, clears the config and saves. Player interactions reach the current step only
 * while mayPerformCheck is true. The Guide's MovedIn event sets that flag through
 * EnableStepPerform. Load must run before Save can write anything.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PelnoLor;
using PelnoLor.Core;
using PelnoLor.Hospital;
using PelnoLor.Language;
using PelnoLor.UI;
using NonPlayerCharacter;
using UnityEngine;

namespace Tutorial
{
    [Serializable]
    public class Controller : ISaveable, ILoadable
    {
        #region Sorrounding current top class
        private static Controller unique;
        /// <summary>
        /// Lazily created singleton; the constructor is private, so every caller shares this one
        /// instance and its played list.
        /// </summary>
        public static Controller Instance
        {
            get
            {
                if (unique == null)
                {
                    unique = new Controller();
                }

                return unique;
            }
        }
        #endregion
        
        /// <summary>
        /// Delay before the next step is activated after the previous one ends, chosen in OnPreTick
        /// by whether the waiting step shows the guide.
        /// </summary>
        private const float delayTimeWWithGuide = 0.5f;
        private const float delayTimeWWithoutGuide = 0.25f;

        private static bool isInitialized = false;
        /// <summary>
        /// If a guided step requires any of these interactions, OnDeactivate leaves mayPerformCheck
        /// false until the guide has finished moving in.
        /// </summary>
        private static readonly Interactions[] userInteractionsToWait = new[]
        {
            Interactions.Click,
            Interactions.Button,
            Interactions.PinClick,
            Interactions.RoomClick
        };

        #region Public members
        
        /// <summary>
        /// A tutorial counts as active exactly while a config is held; FinishTutorial clears it.
        /// </summary>
        public bool IsActive
        {
            get
            {
                return this.config != null;
            }
        }
        public bool IsLoaded { get; private set; }
        public bool IsSaved { get; private set; }
        public bool IsInMainTutorial
        {
            get
            {
                return this.Current.Equals(Tutorials.Main);
            }
        }
        /// <summary>
        /// Strips "Tutorial" from the config name and converts the rest with ToEnum, so
        /// "BoosterTutorial" yields Tutorials.Booster. Without a config it falls back to Main, so
        /// IsInMainTutorial is also true when no tutorial is loaded.
        /// </summary>
        public Tutorials Current
        {
            get
            {
                if (this.config != null)
                {
                    return this.config.Name.Replace("Tutorial", string.Empty).ToEnum<Tutorials>();
                }

                return Tutorials.Main;
            }
        }
        public Configuration Config
        {
            get
            {
                return this.config;
            }
        }
        /// <summary>
        /// Config names including the "Tutorial" suffix. This is why HasPlayed(Tutorials) and
        /// SetPlayed append "Tutorial" to the enum value.
        /// </summary>
        [SerializeField]
        private List<string> playedTutorials = new List<string>();
        
        #endregion

        #region Event members
        public event TutorialEvent Started;
        public event TutorialEvent Ended;
        
        public event TutorialStepEvent StepActivated;
        public event TutorialStepEvent StepRefreshed;
        public event TutorialStepEvent StepDeactivated;

        public delegate void TutorialEvent();
        #endregion

        #region Exceptions
        public class ControllerException : Exception
        {
            public ControllerException(string message) : base(message)
            {
            }
        }
        #endregion
        
        #region Private members
        /// <summary>
        /// Seconds elapsed since the last step was deactivated; OnPreTick compares it with the
        /// delay constants.
        /// </summary>
        [SerializeField]
        private float delayTimer;
        [SerializeField]
        private bool respectDelayTimer;

        [SerializeField]
        private Configuration config;
        private Guide guide;

        [SerializeField]
        private Step current;
        
        /// <summary>
        /// True from the moment a step is chosen until SetStep activates it. OnPreTick does nothing
        /// while it is false.
        /// </summary>
        [SerializeField]
        private bool isStepActivitionEnabled;
        [SerializeField]
        private Step waitingToBeActivated;

        public event TutorialStepEvent GuideMoveIn;
        public event TutorialStepEvent GuideMoveOut;
        #endregion
        /// <summary>
        /// Gates forwarding of interactions in OnPerform and the enabling of step triggers in
        /// SetStep.
        /// </summary>
        private bool mayPerformCheck;

        /// <summary>
        /// OnStarted is wired here, so every Started raise opens the guide panel and looks up the
        /// Guide.
        /// </summary>
        private Controller()
        {
            TutorialEventMediator.IsLoggingEnabled = true;

            this.Started += this.OnStarted;
        }

        /// <summary>
        /// Unparsable JSON, an already played tutorial, or the same name as the loaded one are all
        /// ignored silently. Loading a different tutorial while another with a non-empty name is
        /// held throws instead.
        /// </summary>
        public void LoadTutorial(string json)
        {
            Configuration config = JsonUtility.FromJson<Configuration>(json);
            if (config == null)
            {
                return;
            }

            if (this.HasPlayed(config.Name))
            {
                return;
            }

            if (this.config != null)
            {
                if (config.Name == this.config.Name)
                {
                    return;
                }

                if (config.Name != this.config.Name && this.config.Name != string.Empty)
                {
                    throw new TutorialException("Unable to load '" + config.Name + "'! Loaded already another tutorial! " + this.config.Name);
                }
            }

            this.config = JsonUtility.FromJson<Configuration>(json);

            Debug.Log("Loaded tutorial: " + this.config.Name);
        }
        public bool HasPlayed(Tutorials tutorial)
        {
            return playedTutorials.Contains(tutorial + "Tutorial");
        }
        public bool HasPlayed(string name)
        {
            return playedTutorials.Contains(name);
        }

        #region Start and set configs to specific steps
        /// <summary>
        /// If the loaded config was already played, it is dropped before throwing, so a later
        /// LoadTutorial can accept another tutorial.
        /// </summary>
        public void SetToStart()
        {
            if (this.config != null && this.HasPlayed(this.config.Name))
            {
                var e = new TutorialException("Already played the '" + this.config.Name + "' tutorial!");
                this.config = null;
                throw e;
            }

            if (this.config == null)
            {
                throw new TutorialException("No config loaded!");
            }

            if (this.config.Steps.Length == 0)
            {
                throw new TutorialException("Config contains no steps! " + this.config.Name);
            }

            if (!SaveHandler.Module.Get<bool>("Added" + this.config.Name + "Values", false))
            {
                SaveHandler.Module.Set<bool>("Added" + this.config.Name + "Values", true);
            }

            Step toSetToActive = this.config.Steps.FirstOrDefault();
            this.waitingToBeActivated = toSetToActive;

            this.isStepActivitionEnabled = true;
            this.respectDelayTimer = false;
            this.delayTimer = 0;
            // Started is raised before activation, so OnStarted has shown the guide panel and
            // located the Guide before the first step's GuideMoveIn fires.
            this.Started?.Invoke();
            this.SetStep(toSetToActive);
        }
        /// <summary>
        /// Jumps to the step whose Name matches the identifier. An unknown identifier throws, and
        /// asking for the current step again does nothing.
        /// </summary>
        public void SetToStep(string identifier)
        {
            if (this.config == null)
            {
                throw new TutorialException("No config loaded!");
            }

            if (this.config.Steps.Length == 0)
            {
                throw new TutorialException("Config contains no steps! " + this.config.Name);
            }

            Step toSetToActive = this.config.Steps.Where(s => s.Name == identifier).FirstOrDefault();
            if (toSetToActive == null)
            {
                throw new TutorialException("Config contains no steps! " + this.config.Name);
            }

            if (this.current != null && this.current.Equals(toSetToActive))
            {
                return;
            }

            // Only BuildRooms explicitly deactivates the running step before the jump. Other
            // tutorials just replace it.
            if (Current == Tutorials.BuildRooms && this.current != null)
            {
                this.current.Deactivate();
            }
            
            this.waitingToBeActivated = toSetToActive;

            this.isStepActivitionEnabled = true;
            this.respectDelayTimer = false;
            this.delayTimer = 0;
            this.SetStep(toSetToActive);
        }
        /// <summary>
        /// Requires a loaded config and a current step.
        /// </summary>
        public void SetToNextStep(bool respectDelayTimer = false, float delayTimer = 0)
        {
            if (this.config == null)
            {
                throw new TutorialException("No config loaded!");
            }

            if (this.config.Steps.Length == 0)
            {
                throw new TutorialException("Config contains no steps! "+ this.config.Name);
            }

            if (this.current == null)
            {
                throw new TutorialException("No current step found!");
            }

            // The next step is the one after the current step's position in the config. With 3
            // steps and the current one at index 2, 2+1 >= 3 throws.
            int currentIndex = Array.IndexOf(this.config.Steps, this.current);
            if (currentIndex+1 >= this.config.Steps.Count())
            {
                throw new TutorialException("No more steps found!");
            }

            Step found = this.config.Steps[currentIndex + 1];

            this.current.Deactivate();

            this.waitingToBeActivated = found;

            this.isStepActivitionEnabled = true;
            // With respectDelayTimer true, SetStep below returns without activating, and the step
            // stays queued for OnPreTick.
            this.respectDelayTimer = respectDelayTimer;
            this.delayTimer = delayTimer;
            this.SetStep(found);
        }
        /// <summary>
        /// Requires a loaded config and a current step.
        /// </summary>
        public void SetToEnd()
        {
            if (this.config != null && this.HasPlayed(this.config.Name))
            {
                var e = new TutorialException("Already played the '" + this.config.Name + "' tutorial!");
                this.config = null;
                throw e;
            }

            if (this.config == null)
            {
                throw new TutorialException("No config loaded!");
            }

            if (this.config.Steps.Length == 0)
            {
                throw new TutorialException("Config contains no steps! " + this.config.Name);
            }

            if (!SaveHandler.Module.Get<bool>("Added" + this.config.Name + "Values", false))
            {
                SaveHandler.Module.Set<bool>("Added" + this.config.Name + "Values", true);
            }

            // Picks the final step directly, so finishing it leads straight to FinishTutorial
            // through OnDeactivate.
            Step found = this.config.Steps.LastOrDefault();
            this.waitingToBeActivated = found;

            this.isStepActivitionEnabled = true;
            this.respectDelayTimer = false;
            this.delayTimer = 0;
            this.SetStep(found);
        }
        #endregion

        #region Set step
        /// <summary>
        /// Activates s only if it is the queued step. A null s or an empty queue does nothing.
        /// While the delay is pending, a request for the queued step is postponed and a request for
        /// any other step throws.
        /// </summary>
        private void SetStep(Step s)
        {
            if (s == null)
            {
                return;
            }

            if (this.waitingToBeActivated == null)
            {
                return;
            }

            if (this.respectDelayTimer)
            {
                if (this.waitingToBeActivated != s)
                {
                    throw new ControllerException("Another step is already waiting to be activated! Waiting = " + this.waitingToBeActivated + ", Parameter = " + s);
                }
                else
                {
                    return;
                }
            }

            // Order matters here. current is set first so the activation callback and trigger
            // enabling see the new step, and clearing the queue afterwards stops OnPreTick from
            // activating it twice.
            if (s == this.waitingToBeActivated)
            {
                this.current = s;
                Actions.Invoke(this.config.Name, Actions.CallType.Activation, this.current.Name);
                this.waitingToBeActivated.Activate();

                // When guide interaction must finish first, the triggers are enabled later by
                // EnableStepPerform instead.
                if (this.mayPerformCheck)
                {
                    Listener.Instance.EnableRequiredTriggers(this.current);
                }

                this.waitingToBeActivated = null;
                this.isStepActivitionEnabled = false;
            }
            else
            {
                throw new ControllerException("Another step then the step currently waiting for activition shall be activated! Waiting = " + this.waitingToBeActivated + ", Parameter = " + s);
            }
        }
        #endregion

        #region Controller installation (events etc.)
        /// <summary>
        /// Throws if no TutorialOverlay exists in the scene, because its Guide is dereferenced
        /// straight away.
        /// </summary>
        private void OnStarted()
        {
            var panel = GameObject.FindObjectOfType<TutorialOverlay>().Guide.gameObject;
            panel.SetActive(true);
            this.FindGuide();
        }
        private static bool IsCriticalUserInteraction(Interactions interaction)
        {
            return userInteractionsToWait.Contains(interaction);
        }
        /// <summary>
        /// Subscribes to listener interactions and to the static Step events. The Ended handler
        /// undoes every subscription made here, so this method must run again before the next
        /// tutorial is followed.
        /// </summary>
        public void InitializeEventListening()
        {
            Listener.Instance.Interaction += this.OnPerform;
            this.Ended += () =>
            {
                Listener.Instance.InitializeEventListening(false);
                Listener.Instance.Interaction -= this.OnPerform;

                Step.Refreshed -= this.OnRefresh;
                Step.Enabled -= this.OnEnabled;
                Step.Disabled -= this.OnDisabled;
            };
            
            Step.Refreshed += this.OnRefresh;
            Step.Enabled += this.OnEnabled;
            Step.Disabled += this.OnDisabled;

            Controller.isInitialized = true;
        }

        #region On triggered/activated or deactivated
        private void OnEnabled(Step trigger)
        {
            if (this.StepActivated != null)
            {
                this.StepActivated(trigger);
            }

            if (this.GuideMoveIn != null && trigger.HasGuide)
            {
                this.GuideMoveIn(trigger);
            }
        }
        /// <summary>
        /// The guide is told to leave before StepDeactivated fires. OnDeactivate then either queues
        /// the next step or finishes the tutorial.
        /// </summary>
        private void OnDisabled(Step trigger)
        {
            if (this.GuideMoveOut != null && trigger.HasGuide)
            {
                this.GuideMoveOut(trigger);
            }

            if (this.StepDeactivated != null)
            {
                this.StepDeactivated(trigger);
            }
            
            this.OnDeactivate(trigger);

            // Ended fires only when OnDeactivate just finished the tutorial and cleared the
            // config.
            if (this.config == null && this.Ended != null)
            {
                this.Ended();
            }
        }
        #endregion

        /// <summary>
        /// Forwards a player interaction to the current step only when checks are allowed, a
        /// tutorial is active and the step expects that interaction. The interaction is passed as
        /// its name string with an amount of 1.
        /// </summary>
        private void OnPerform(object sender, Listener.ListenerEventArgs args)
        {
            if (!this.mayPerformCheck)
            {
                return;
            }

            if (!this.IsActive || this.current == null)
            {
                return;
            }
        
            if (this.current.ExpectsInteraction(args.Interaction))
            {
                this.current.PerformAction(string.Empty + args.Interaction, args.Path, 1);
            }
        }
        #endregion

        #region Private main tick interface
        // Setup tick changer
        private void OnPreTick(float deltaTime)
        {
            if (this.config == null)
            {
                // If null, tutorial probably finished
                Debug.Log("No valid config loaded!");
                return;
            }

            // Nothing is queued after SetStep has activated a step, so later ticks return here.
            if (!this.isStepActivitionEnabled)
            {
                return;
            }

            // Lookup is cached after the first success, but it throws each tick while
            // "panel_Guide" is missing.
            this.FindGuide();

            // Do once configs and scene finished loading
            if (respectDelayTimer)
            {
                // For example, with a guided next step and 0.2 s ticks, the timer reads 0.2, 0.4,
                // then 0.6. At 0.6 it is no longer below 0.5, so the step activates on that third
                // tick. A step without a guide needs only 0.25 s.
                this.delayTimer += deltaTime;
                if (this.waitingToBeActivated.HasGuide)
                {
                    this.respectDelayTimer = this.delayTimer < delayTimeWWithGuide;
                }
                else
                {
                    this.respectDelayTimer = this.delayTimer < delayTimeWWithoutGuide;
                }
            }

            if (!respectDelayTimer)
            {
                this.SetStep(this.waitingToBeActivated);
                // Unsubscribes once the step is active; OnDeactivate subscribes again for the
                // following step.
                GameController.TutorialTick -= this.OnPreTick;
            }
        }
        /// <summary>
        /// Passes refreshes on only for the step currently running, so the Guide updates text for
        /// that step alone.
        /// </summary>
        private void OnRefresh(Step s)
        {
            if (s == null || this.current == null)
            {
                return;
            }

            if (s == this.current)
            {
                if (this.StepRefreshed != null)
                {
                    this.StepRefreshed(s);
                }
            }
        }
        /// <summary>
        /// Handles the end of the current step. A different step throws. Otherwise it fires the
        /// deactivation action, clears current and queues the next step behind the delay, or
        /// finishes the tutorial when there is none.
        /// </summary>
        private void OnDeactivate(Step s)
        {
            if (s == null || this.current == null)
            {
                return;
            }

            if(s != this.current)
            {
                throw new ControllerException("Given step and current step doesn't match! Current = " + this.current + ", Parameter = " + s);
            }

            Actions.Invoke(this.config.Name, Actions.CallType.Deactivation, this.current.Name);
            this.current = null;

            // Start timer to check further steps
            this.respectDelayTimer = true;
            this.delayTimer = 0;
            this.isStepActivitionEnabled = true;

            // Locates the ended step by Equals. A step absent from the config throws.
            int index = -1;
            for (int i = 0; i < this.config.Steps.Length; i++)
            {
                var step = this.config.Steps[i];
                if (step.Equals(s))
                {
                    index = i;
                    break;
                }
            }

            if (index == -1)
            {
                throw new TutorialException("Unable to find given step '" + s.Name +"' in current config '"+ this.config.Name + "'!");
            }

            // With steps [A, B, C], ending C gives index 2, and 2+1 >= 3 finishes the tutorial.
            // Ending A queues B.
            if (index + 1 >= this.config.Steps.Length)
            {
                this.FinishTutorial(this.config);
                return;
            }

            this.waitingToBeActivated = this.config.Steps[index + 1];

            // Checks are allowed at once unless the next step has a guide and requires one of the
            // critical interactions. In that case the player must wait until the guide has moved
            // in.
            bool hasNoGuide = !this.waitingToBeActivated.HasGuide;
            bool hasGuideButRequirementsRelatedToInteractionWithGuide = this.waitingToBeActivated.HasGuide && !this.waitingToBeActivated.Requirements.Select(r => IsCriticalUserInteraction(r.Interaction)).Contains(true);
            this.mayPerformCheck = hasNoGuide || hasGuideButRequirementsRelatedToInteractionWithGuide;

            // OnPreTick performs the actual activation once the delay has passed.
            GameController.TutorialTick += this.OnPreTick;
        }
        #endregion

        /// <summary>
        /// Accepts only the config currently held. A name already recorded returns early and leaves
        /// the config in place.
        /// </summary>
        private void FinishTutorial(Configuration config)
        {
            if (this.config != config)
            {
                throw new TutorialException("Tutorials are not matching!");
            }

            if (this.playedTutorials.Contains(config.Name))
            {
                return;
            }

            this.playedTutorials.Add(config.Name);
            if (Current.Equals(Tutorials.Booster))
            {
                // Completing the Booster tutorial stores an unlock time one day after the current
                // game time, as a string.
                SaveHandler.Module.Set<string>("DailyBoostUnlockTime", GameController.Instance.GlobalTime.AddDays(1).ToString());
            }
            
            if (Current.Equals(Tutorials.Training))
            {
                TuneHandler.Instance.Track(TuneHandler.Events.Tutorial_Complete, config.Name);
            }

            // Clearing the config makes IsActive false, and lets OnDisabled raise Ended.
            this.config = null;

            // Clearing IsSaved forces Save to write, because Save skips when nothing has changed.
            this.IsSaved = false;
            this.Save();
        }
        /// <summary>
        /// Marks a tutorial as played without running it. It does not save, so the change persists
        /// only when Save is next called.
        /// </summary>
        public void SetPlayed(Tutorials tutorial)
        {
            if (this.playedTutorials.Contains(tutorial + "Tutorial"))
            {
                return;
            }

            this.playedTutorials.Add(tutorial + "Tutorial");
            this.IsSaved = false;
        }

        /// <summary>
        /// Finds the guide panel by name and caches its Guide, so MovedIn is subscribed only once
        /// per cached instance.
        /// </summary>
        private void FindGuide()
        {
            if (this.guide != null)
            {
                return;
            }

            var guidePanel = GameObject.Find("panel_Guide");
            if (guidePanel == null)
            {
                throw new TutorialException("Unable to find panel_Guide for tutorial guide!");
            }
            
            this.guide = guidePanel.GetComponent<Guide>();
            if (this.guide == null)
            {
                throw new TutorialException("Unable to find Guide on "+ guidePanel);
            }

            this.guide.MovedIn += this.EnableStepPerform;
        }
        /// <summary>
        /// Runs whenever the guide finishes moving in. It allows interaction checks and enables the
        /// current step's triggers. For specific Training and TransferPatients steps it also
        /// focuses the roof or the transfer button the step refers to.
        /// </summary>
        private void EnableStepPerform()
        {
            this.mayPerformCheck = true;
            Listener.Instance.EnableRequiredTriggers(this.current);

            if (Controller.Instance.Current == Tutorials.Training)
            {
                if (this.current == null)
                {
                    return;
                }

                if (this.current.Name.Equals("IntroduceTraining") || this.current.Name.Equals("ReopenDoctorsDialog"))
                {
                    if (!HospitalController.Instance.Active.Roof.HasFocus)
                    {
                        HospitalController.Instance.Active.Roof.Focus();
                    }
                }
            }
            else if (Tutorial.Controller.Instance.Current == Tutorials.TransferPatients)
            {
                if (this.current != null && this.current.Name.Equals("OpenTransferDialog"))
                {
                    var hospital = HospitalController.Instance.Active;
                    var button = hospital.gameObject.GetComponentInAnchestorsByName<TransferButton>("btn_Transfer(Clone)");
                    button.Focus();
                }
            }
        }

        /// <summary>
        /// Needs a loaded config with an "AddNewDoctor" step. If some doctor needs recovery, one
        /// requirement of that step is removed, and the step is refreshed with the rest.
        /// </summary>
        public void CleanUpRequierements()
        {
            var doctor = NPCController.Instance.All.OfType<Doctor>().Where(d => (d.Data as DoctorData).NeedsRecovery).FirstOrDefault();
            if (doctor != null)
            {
                Requirement recovering = null;
                // The side is the opposite of the doctor's room: a doctor in a left room gives
                // "right".
                string side = doctor.CurrentRoom.Data.IsLeft ? "right" : "left";

                var requirements = this.Config.Steps.ToList();
                var targetStep = requirements.Where(s => s.Name == "AddNewDoctor").FirstOrDefault();
                // If several triggers contain the side, the last match is removed. Only one
                // requirement is ever taken out.
                foreach (var req in targetStep.Requirements)
                {
                    if (req.Trigger.Contains(side))
                    {
                        recovering = req;
                    }
                }
                
                if (recovering != null)
                {
                    List<Requirement> curRequirements = new List<Requirement>();
                    curRequirements = targetStep.Requirements.ToList();
                    curRequirements.Remove(recovering);

                    targetStep.RefreshRequirements(curRequirements.ToArray());
                }
            }
        }

        #region Save & Load
        /// <summary>
        /// Writes only after Load has run and only when something changed since the last write.
        /// </summary>
        public void Save()
        {
            if (!this.IsLoaded || this.IsSaved)
            {
                return;
            }

            // Stored as one string joined by '|', e.g. "MainTutorial|BoosterTutorial".
            SaveHandler.Module.Set<string>("PlayedTutorials", string.Join("|", this.playedTutorials.ToArray()));
            this.IsSaved = true;
        }
        /// <summary>
        /// Runs once. Later calls are ignored, so the list read here is not reloaded from the save
        /// module.
        /// </summary>
        public void Load()
        {
            if (this.IsLoaded)
            {
                return;
            }

            this.playedTutorials.Clear();
            string b = SaveHandler.Module.Get<string>("PlayedTutorials", string.Empty);
            if (!string.IsNullOrEmpty(b))
            {
                // Skipping the split on an empty string keeps the list empty instead of holding
                // one empty name.
                this.playedTutorials.AddRange(b.Split('|'));
            }
            
            this.IsLoaded = true;
        }
        #endregion
    }
}
