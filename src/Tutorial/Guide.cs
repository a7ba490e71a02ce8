/*
 * Drives the on-screen tutorial guide character. When the Controller raises GuideMoveIn, the guide
 * slides in from the nearer side edge to the step's relative position. It plays the step's Spine
 * animation and shows the step's localized text in a speech bubble. GuideMoveOut reverses the same
 * slide. When a slide ends, MovedIn or MovedOut is raised, and the Controller uses MovedIn to
 * allow step checks. Position comes from a PositionInterpolation advanced on both GameController
 * tick events. During steps that require process interactions, a countdown panel follows the
 * running ActivityProcess.
 */
using System;
using System.Linq;
using PelnoLor;
using PelnoLor.Language;
using PelnoLor.Processes;
using PelnoLor.UI;
using NonPlayerCharacter;
using Spine;
using Spine.Unity;
using UnityEngine;
using UnityEngine.UI;

namespace Tutorial
{
    public class Guide : UIItem
    {
        // Size of the guide as designed in the editor
        private static readonly Vector2 editorSize = new Vector2(295, 412);
        // Designer needs guide to be as height
        private static readonly Vector3 scale = Vector3.one * (475 / editorSize.y) * 0.75f;
        // Non-padding space of UI in the screen (width too)
        private static readonly Vector2 padding = new Vector2(32, 12);

        /// <summary>
        /// Moves linearly from source to destination, covering the whole distance in one unit of
        /// accumulated time. It stops once the distance to the destination stops shrinking.
        /// </summary>
        private class PositionInterpolation
        {
            public delegate void PositionEvent();
            public PositionEvent Started;
            public PositionEvent Finished;

            public Vector2 Current { get; private set; }

            private bool run;
            private Vector2 source, destination;
            private float timer;
            private float oldSqrMagnitude;

            public PositionInterpolation() { }
            public void Start(Vector2 src, Vector2 dst)
            {
                this.source = src;
                this.Current = src;
                this.destination = dst;
                this.timer = 0;
                this.run = true;
                // Starting from the largest float guarantees the first tick never counts as
                // overshooting.
                this.oldSqrMagnitude = float.MaxValue;

                if (this.Started != null)
                {
                    this.Started();
                }
            }
            /// <summary>
            /// Swaps the previous endpoints, so the guide slides back to where it entered from.
            /// </summary>
            public void StartReversed()
            {
                this.Start(this.destination, this.source);
            }
            public void Tick(float deltaTime)
            {
                if (!run)
                {
                    return;
                }

                this.timer += deltaTime;
                // For example, from (0,0) to (10,0) with ticks of 0.4, x becomes 4, 8, 12 and then
                // 16. At 12 the squared distance 4 still equals the previous 4, so the motion
                // continues. At 16 it reaches 36, so the position snaps to 10 and Finished fires.
                this.Current = this.source + (this.destination - this.source) * this.timer;

                var newSqrMagnitude = (this.Current - this.destination).sqrMagnitude;
                run = newSqrMagnitude <= oldSqrMagnitude;
                if (!run)
                {
                    this.Current = this.destination;
                    if (this.Finished != null)
                    {
                        this.Finished();
                    }
                }

                this.oldSqrMagnitude = newSqrMagnitude;
            }
        }

        public delegate void GuideEvent();
        public event GuideEvent MovedIn;
        public event GuideEvent MovedOut;

        /// <summary>
        /// Static, so all Guide instances share the last whole second that played the tick sound.
        /// </summary>
        private static int currentTime = 0;
        /// <summary>
        /// Interactions that mark a step as process-related, which enables the countdown panel in
        /// OnProcessEvent.
        /// </summary>
        private static readonly Interactions[] processInteractions = new[] { Interactions.CanCollectActivity, 
            Interactions.CanUseMedicine, Interactions.StartProcess, Interactions.EndProcess, Interactions.CollectActivity, 
            Interactions.CollectProcess };

        [SerializeField]
        private Step currentStep;

        #region Private members
        private PositionInterpolation _interpolator;
        private PositionInterpolation interpolater
        {
            get
            {
                if (this._interpolator == null)
                {
                    this._interpolator = new PositionInterpolation();
                }
                return this._interpolator;
            }
        }
        private RectTransform _container;
        private RectTransform container
        {
            get
            {
                if (this._container == null)
                {
                    this._container = this.transform.parent as RectTransform;
                }

                return this._container;
            }
        }
        private SkeletonGraphic _skeleton;
        /// <summary>
        /// Found lazily among the children. On creation it also subscribes to AnimationState.Start
        /// so every newly started animation begins from the setup pose.
        /// </summary>
        private SkeletonGraphic skeleton
        {
            get
            {
                if (this._skeleton == null)
                {
                    this._skeleton = this.GetComponentInChildren<SkeletonGraphic>();
                    this._skeleton.AnimationState.Start += (track) =>
                    {
                        this.skeleton.Skeleton.SetToSetupPose();
                    };
                }

                return this._skeleton;
            }
        }
        private bool movedIn;
        private ActivityProcess refreshedProcess;
        private Vector2 _size;
        #endregion

        /// <summary>
        /// Computed on first access, and that access also applies the scale to the first child.
        /// Width 295 and height 412 are scaled by 475/412*0.75, giving about 255.1 by 356.25.
        /// </summary>
        public Vector2 Size
        {
            get
            {
                if (this._size == default(Vector2))
                {
                    this.transform.GetChild(0).localScale = scale;
                    this._size = editorSize;
                    this._size.x *= scale.x;
                    this._size.y *= scale.y;
                }

                return this._size;
            }
        }
        public bool IsMoving { get; private set; }

        #region Animation Controller
        private Animator speechBubbleAnimator;
        private LanguageRefresher text;
        #endregion

        /// <summary>
        /// The interpolator events are wired here, and Tick runs on both GameController.Tick and
        /// GameController.TutorialTick.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            Controller.Instance.GuideMoveIn += OnGuideMoveIn;
            Controller.Instance.GuideMoveOut += OnGuideMoveOut;
            Controller.Instance.StepRefreshed += OnRefresh;
            ProcessMediator.RegisterdEvent += this.OnProcessEvent;

            this.speechBubbleAnimator = this.GetComponentInChildren<Animator>(true);
            this.text = this.GetComponentInChildren<LanguageRefresher>(true);

            this.interpolater.Started += this.OnInterpolatorStarted;
            this.interpolater.Finished += this.OnInterpolatorFinished;
            GameController.Tick += this.Tick;
            GameController.TutorialTick += this.Tick;
        }
        /// <summary>
        /// Removes every subscription made in Awake, plus the refresh handler of the last tracked
        /// process.
        /// </summary>
        private void OnDestroy()
        {
            Controller.Instance.GuideMoveIn -= OnGuideMoveIn;
            Controller.Instance.GuideMoveOut -= OnGuideMoveOut;
            Controller.Instance.StepRefreshed -= OnRefresh;
            ProcessMediator.RegisterdEvent -= this.OnProcessEvent;
            if (this.refreshedProcess != null)
            {
                this.refreshedProcess.Refreshed -= this.OnProcessRefreshed;
            }

            this.interpolater.Started -= this.OnInterpolatorStarted;
            this.interpolater.Finished -= this.OnInterpolatorFinished;
            GameController.Tick -= this.Tick;
            GameController.TutorialTick -= this.Tick;
        }
        private void Start()
        {
            if (this.currentStep != null)
            {
                SetText(this.currentStep);
            }
        }

        #region OnEvent
        /// <summary>
        /// A start while the guide is in means a move out, so the bubble closes first. The Spine
        /// animation is frozen during any move.
        /// </summary>
        private void OnInterpolatorStarted()
        {
            if (this.movedIn)
            {
                this.speechBubbleAnimator.Play("Close");
            }
            
            this.skeleton.timeScale = 0;
            this.IsMoving = true;
        }
        private void OnInterpolatorFinished()
        {
            if (!this.movedIn)
            {
                this.speechBubbleAnimator.Play("Open");
                SoundManager.Instance.InvokeSound(SoundManager.Sounds.SpeachIn);
            }
           
            this.skeleton.timeScale = 1;
            this.IsMoving = false;
            // movedIn only flips when a move finishes. MoveInTo sets it false first, so a finished
            // move in always ends true.
            this.movedIn = !this.movedIn;

            if (this.movedIn && this.MovedIn != null)
            {
                this.MovedIn();
            }
            else if(!this.movedIn && this.MovedOut != null)
            {
                this.MovedOut();
            }
        }
        #endregion

        #region OnMoveIn/Out and extention function-alization
        private void OnGuideMoveIn(Step trigger)
        {
            // A new step forces a fresh entry even if the guide is already shown. Repeating the
            // same step while in does nothing.
            if (this.currentStep != trigger)
            {
                this.movedIn = false;
            }

            if (this.movedIn)
            {
                return;
            }

            this.currentStep = trigger;
            this.MoveInTo(trigger.HorizontalPosition, trigger.VerticalPosition);

            // Lower case because of animation asset names
            this.SetAnimation(trigger.Animation.ToLower());
            this.SetText(trigger);

            SoundManager.Instance.InvokeSound(SoundManager.Sounds.GuideIn);
        }
        /// <summary>
        /// Ignored while the guide is away or still sliding, so a move out never interrupts a move
        /// in.
        /// </summary>
        private void OnGuideMoveOut(Step trigger)
        {
            if (!this.movedIn || this.IsMoving)
            {
                return;
            }

            this.interpolater.StartReversed();
            SoundManager.Instance.InvokeSound(SoundManager.Sounds.GuideOut);
        }

        /// <summary>
        /// Only ActivityProcess senders are handled. An "endprocess" command always drops the
        /// refresh handler, and the timer panel is switched only when the current step requires a
        /// process interaction.
        /// </summary>
        private void OnProcessEvent(object sender, string command)
        {
            if (!(sender is ActivityProcess))
            {
                return;
            }

            if (command.ToLower().Equals("endprocess"))
            {
                (sender as ActivityProcess).Refreshed -= this.OnProcessRefreshed;
            }

            if (this.currentStep == null)
            {
                return;
            }

            if (this.currentStep.Requirements.Select(r => processInteractions.Contains(r.Interaction)).Contains(true))
            {
                var process = sender as ActivityProcess;
                if (command.ToLower().Equals("startprocess"))
                {
                    this.GetComponentInAnchestorsByName<RectTransform>("panel_Timer").gameObject.SetActive(true);
                    process.Refreshed += this.OnProcessRefreshed;
                    // Stored so OnDestroy can remove the handler from this process.
                    this.refreshedProcess = process;
                }
                else if (command.ToLower().Equals("endprocess"))
                {
                    this.GetComponentInAnchestorsByName<RectTransform>("panel_Timer").gameObject.SetActive(false);
                    process.Refreshed -= this.OnProcessRefreshed;
                }
            }
        }
        private void OnProcessRefreshed(Alvario.Modules.Processes.Process process)
        {
            if (process is ActivityProcess)
            {
                if (currentStep.Requirements.Select(r => r.Interaction).Contains(Interactions.CanCollectActivity))
                {
                    // Reads the cooldown of the first Patient in the NPC list, not of the
                    // refreshed process.
                    this.SetTimer(NonPlayerCharacter.NPCController.Instance.All.Where(npc => npc is Patient).FirstOrDefault().RemainingActivityCooldown);
                }
                else if (process is Treatment && currentStep.Requirements.Select(r => r.Interaction).Contains(Interactions.CanUseMedicine))
                {
                    this.SetTimer((process as Treatment).Cooldown);
                }
                else
                {
                    // A time of zero hides the countdown panel in SetTimer.
                    this.SetTimer(0);
                }
            }
        }

        /// <summary>
        /// Steps with fewer than two text items keep their bubble unchanged on refresh.
        /// </summary>
        private void OnRefresh(Step trigger)
        {
            if (trigger.TextItems < 2)
            {
                return;
            }

            this.speechBubbleAnimator.Play("Close");
            this.speechBubbleAnimator.SetTrigger("Refresh");
            SetText(trigger);
        }

        /// <summary>
        /// Language id is "tut_" + Name + "_" + TabIndex, e.g. "tut_OpenTransferDialog_1". A
        /// sickness placeholder in the text is then replaced.
        /// </summary>
        private void SetText(Step trigger)
        {
            if (this.text != null && trigger != null)
            {
                this.text.SetLanguageId("tut_" + trigger.Name + "_" + trigger.TabIndex);
                this.text.Replace("<sickness/>", "barfritis");
            }
        }

        /// <summary>
        /// The panel is visible only for non-zero time. The tick sound plays each time the
        /// rounded-up second changes: 4.7 stores 5, then 3.9 gives 4, which differs, so the sound
        /// plays and 4 is stored.
        /// </summary>
        private void SetTimer(float remainingTime)
        {
            this.GetComponentInAnchestorsByName<RectTransform>("panel_Timer").gameObject.SetActive(remainingTime != 0);

            this.GetComponentInAnchestorsByName<Text>("txt_Timer").text = remainingTime.ToGameTime();
            
            // Every second a sound
            if (remainingTime != 0)
            {
                if (currentTime == 0)
                {
                    currentTime = (int) Mathf.Ceil(remainingTime);
                }

                if (currentTime != (int) Mathf.Ceil(remainingTime))
                {
                    currentTime = (int) Mathf.Ceil(remainingTime);
                    SoundManager.Instance.StopSound(SoundManager.Sounds.Second);
                    SoundManager.Instance.InvokeSound(SoundManager.Sounds.Second);
                }
            }
        }

        /// <summary>
        /// Positions are relative to the parent's centre. With width 1000 and horizontal 0.75,
        /// relative is 0.25. The target x is (1000-255.1-32)*0.25, about 178.2. The start x is
        /// +(500+255.1+32), about 787.1, just beyond the right edge. Both points share the same y,
        /// so the guide slides horizontally.
        /// </summary>
        public void MoveInTo(float horizontal, float vertical)
        {
            this.movedIn = false;
            this.IsMoving = true;

            // Forces layout first so container.rect reflects the current canvas size.
            Canvas.ForceUpdateCanvases();

            horizontal = Mathf.Clamp01(horizontal);
            vertical = Mathf.Clamp01(vertical);
            var relativeHorizontal = horizontal - 0.5f;
            var relativeVertical = vertical - 0.5f;
            var x = (container.rect.width - this.Size.x - padding.x) * relativeHorizontal;
            var y = (container.rect.height - this.Size.y - padding.y) * relativeVertical;

            Vector2 baseRectPos = new Vector2();
            baseRectPos.x = ((relativeHorizontal <= 0) ? -1 : 1) * (container.rect.width * 0.5f + this.Size.x + padding.x);
            baseRectPos.y = y;

            this.interpolater.Start(baseRectPos, new Vector2(x, y));
        }
        /// <summary>
        /// Replaces any animation on track 0 with a looping one and applies it to the skeleton
        /// immediately.
        /// </summary>
        public void SetAnimation(string animation)
        {
            this.skeleton.AnimationState.ClearTrack(0);
            this.skeleton.AnimationState.SetAnimation(0, animation, true);
            this.skeleton.AnimationState.Apply(this.skeleton.Skeleton);
        }

        private void Tick(float deltaTime)
        {
            // Triples the elapsed time, so a full slide takes about a third of a time unit.
            this.interpolater.Tick(deltaTime * 3);
            this.Position = this.interpolater.Current;
        }
        #endregion
    }
}
