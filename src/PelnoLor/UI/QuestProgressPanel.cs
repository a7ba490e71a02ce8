/*
 * Shows a sliding panel for quest progress events, one at a time. Events from the static QuestData
 * events are queued by EnqueueCall, which drops older pending progress updates for the same goal.
 * Update takes the next entry only when current equals the default CallEntry, sets up the panel
 * and drives MoveInAndOut. Once the panel has arrived, Update pays out any reward once, waits
 * displayDuration seconds, slides out and resets current so the next entry can start. In that same
 * idle phase the progress slider is eased towards its target.
 */
using System.Collections.Generic;
using System.Linq;
using PelnoLor.Language;
using UnityEngine;
using UnityEngine.UI;
using Progress = Quests;

namespace PelnoLor.UI
{
    public class QuestProgressPanel : UIItem
    {
        /// <summary>
        /// Events waiting to be shown; current is the one on screen and is default when none is.
        /// </summary>
        private Queue<CallEntry> queue = new Queue<CallEntry>();
        private CallEntry current;

        private struct CallEntry
        {
            public CallEntry(Progress.QuestData quest, Progress.QuestGoalData goal, QuestColors.Modes mode)
            {
                this.Quest = quest;
                this.Goal = goal;
                this.Mode = mode;
            }

            public QuestColors.Modes Mode { get; private set; }

            public Progress.QuestData Quest { get; private set; }

            public Progress.QuestGoalData Goal { get; private set; }

            /// <summary>
            /// Equal when mode, quest and goal match, so two default entries are equal; Update uses
            /// this to tell that nothing is on screen.
            /// </summary>
            public override bool Equals(object obj)
            {
                if (obj != null && obj is CallEntry)
                {
                    var other = (CallEntry)obj;
                    return other.Mode == Mode && other.Quest == Quest && other.Goal == Goal;
                }

                return base.Equals(obj);
            }
        }

        private const string statusPattern = "{0} / {1}";
        private float timer;
        private const float displayDuration = 3f;
        private bool wasDisplayed;
        private bool rotate;
        /// <summary>
        /// Set for completion events; Update collects the reward once after the panel has finished
        /// moving in.
        /// </summary>
        private bool generateRewards;
        /// <summary>
        /// Per goal, the progress steps already reported by ProgressHasBeenDisplayed.
        /// </summary>
        private Dictionary<Progress.QuestGoalData, List<float>> displays = new Dictionary<Progress.QuestGoalData, List<float>>();
        private static readonly List<float> steps = new List<float>() { 0.0f, 0.25f, 0.5f, 0.75f, 1.0f };
        private RectTransform shine;
        private MoveInAndOut move;
        private static readonly Vector3 rotationSpeed = new Vector3(0f, 0f, 2f);
        private Slider slider;
        /// <summary>
        /// Slider target; minSliderValue is the distance under which the per-frame approach snaps
        /// to it.
        /// </summary>
        private float desiredSliderValue;
        private float minSliderValue;
        private GameObject sliderEffect;

        protected override void Awake()
        {
            base.Awake();

            this.move = new MoveInAndOut();
            Progress.QuestData.Changed += this.OnQuestChanged;

            Progress.QuestData.GoalCompleted += this.OnGoalCompleted;

            Progress.QuestData.QuestCompleted += this.OnQuestCompleted;

            this.Position = this.move.Current;
            // Update stays off until EnqueueCall receives the first event; the panel already sits
            // at its moved-out position.
            this.enabled = false;
        }

        private void OnDestroy()
        {
            Progress.QuestData.Changed -= this.OnQuestChanged;
            Progress.QuestData.GoalCompleted -= this.OnGoalCompleted;
            Progress.QuestData.QuestCompleted -= this.OnQuestCompleted;
        }

        private void OnQuestChanged(Progress.QuestData quest, Progress.QuestGoalData goal)
        {
            this.EnqueueCall(new CallEntry(quest, goal, QuestColors.Modes.Changed));
        }

        private void OnGoalCompleted(Progress.QuestData quest, Progress.QuestGoalData goal)
        {
            this.EnqueueCall(new CallEntry(quest, goal, QuestColors.Modes.GoalCompleted));
        }

        private void OnQuestCompleted(Progress.QuestData quest, Progress.QuestGoalData goal)
        {
            this.EnqueueCall(new CallEntry(quest, goal, QuestColors.Modes.QuestCompleted));
        }

        private void EnqueueCall(CallEntry entry)
        {
            // Rebuilds the queue in order, dropping pending Changed entries for the same quest and
            // goal while other entries keep their place, then appends the new one. Example:
            // [Changed A/g1, GoalCompleted A/g1, Changed B/g2] plus a new Changed A/g1 gives
            // [GoalCompleted A/g1, Changed B/g2, Changed A/g1].
            Queue<CallEntry> copy = new Queue<CallEntry>(this.queue);
            this.queue.Clear();

            while (copy.Count > 0)
            {
                CallEntry e = copy.Dequeue();

                if (!e.Quest.Equals(entry.Quest))
                {
                    this.queue.Enqueue(e);
                    continue;
                }

                if (e.Goal.Equals(entry.Goal) && e.Mode == QuestColors.Modes.Changed)
                {
                    continue;
                }

                this.queue.Enqueue(e);
            }

            this.queue.Enqueue(entry);
            this.enabled = true;
        }

        private void SetupForQuestEvent(Progress.QuestData quest, Progress.QuestGoalData goal, QuestColors.Modes mode)
        {
            this.SetBackground(mode);
            this.SetCheckMark(mode != QuestColors.Modes.Changed);
            this.SetDescription(mode, goal.Prototype.Condition, QuestColors.Colors[mode]);
            this.SetQuestIcon(goal.Prototype.Condition);
            this.SetProgress(mode, goal.Amount, goal.Prototype.RequiredAmount);
            this.ShowReward(mode == QuestColors.Modes.QuestCompleted, quest.Prototype.RewardType);
            // Only completion events pay out; Changed just updates text and progress.
            this.generateRewards = mode == QuestColors.Modes.GoalCompleted || mode == QuestColors.Modes.QuestCompleted;
            this.EnableMoveIn();
        }

        /// <summary>
        /// Reports whether the progress step the goal has reached was already recorded for it,
        /// recording it if not. The goal's list is created on first use.
        /// </summary>
        private bool ProgressHasBeenDisplayed(Progress.QuestGoalData goal)
        {
            List<float> list;

            if (!this.displays.TryGetValue(goal, out list))
            {
                list = new List<float>();
                this.displays.Add(goal, list);
            }

            float progress = (float)goal.Amount / (float)goal.Prototype.RequiredAmount;
            float passed = 1.0f;

            // Example: 3 of 10 gives 0.3, which lies in [0.25, 0.5), so 0.25 is used. 10 of 10, or
            // any amount above the requirement, matches no half-open range and keeps the default
            // 1.0.
            for (int i = 0; i < steps.Count - 1; i++)
            {
                if (steps[i] <= progress && progress < steps[i + 1])
                {
                    passed = steps[i];
                    break;
                }
            }

            if (list.Contains(passed))
            {
                return true;
            }

            list.Add(passed);
            return false;
        }

        private void EnableMoveIn()
        {
            this.timer = 0f;
            this.wasDisplayed = false;
            this.move.ILikeToMoveItIn();
        }

        private void Update()
        {
            // Slider and shine are looked up here, before an entry is set up, because SetProgress
            // writes to this.slider in the same frame.
            if (this.slider == null)
            {
                this.slider = this.GetComponentInAnchestorsByName<Slider>("slider_Statusbar");
            }

            if (this.shine == null)
            {
                this.shine = this.GetComponentInAnchestorsByName<RectTransform>("img_Shine");
            }

            if (this.queue.Count != 0)
            {
                CallEntry entry;
                entry = new CallEntry();

                // A fresh CallEntry is the default value, so this is true only while nothing is
                // displayed.
                if (entry.Equals(this.current))
                {
                    this.current = this.queue.Dequeue();
                    this.SetupForQuestEvent(this.current.Quest, this.current.Goal, this.current.Mode);
                }
            }

            if (this.rotate)
            {
                this.shine.Rotate(rotationSpeed);
            }

            if (this.move.IsMoving)
            {
                this.move.Tick(Time.deltaTime);
                this.Position = this.move.Current;
            }
            else
            {
                // Reached only while the panel is not moving, which right after setup is the end
                // of its slide-in. The reward is therefore collected once and shown as an effect
                // from the panel. QuestCompleted entries take the else branch, which also marks
                // quest state as unsaved.
                if (this.generateRewards)
                {
                    if (this.current.Mode == QuestColors.Modes.GoalCompleted)
                    {
                        this.current.Goal.Reward.Collect(1.0f);
                        EffectLayer.Instance.Generate(this.current.Goal.Prototype.RewardAmount, this.current.Goal.Prototype.RewardType, this.Transform);
                    }
                    else
                    {
                        this.current.Quest.Reward.Collect(1.0f);
                        Progress.QuestController.Instance.IsSaved = false;
                        EffectLayer.Instance.Generate(this.current.Quest.Prototype.RewardAmount, this.current.Quest.Prototype.RewardType, this.Transform);
                    }

                    this.generateRewards = false;
                }

                this.timer += Time.deltaTime;

                // The 3 seconds count only while the panel is still. Resetting current lets the
                // next queued entry start on the following frame. Its EnableMoveIn cancels the
                // slide-out and restarts from the moved-out position.
                if (this.timer >= displayDuration && !this.wasDisplayed)
                {
                    this.timer = 0f;
                    this.wasDisplayed = true;
                    this.move.ILikeToMoveItOut();
                    this.current = default(CallEntry);
                }

                if (this.slider.isActiveAndEnabled == true)
                {
                    if (this.slider.value != this.desiredSliderValue)
                    {
                        // Moves 5% of the remaining distance per frame and snaps once within
                        // minSliderValue, a tenth of the initial gap.
                        float value = Mathf.LerpUnclamped(this.slider.value, this.desiredSliderValue, 0.05f);

                        if (Mathf.Abs(value - this.desiredSliderValue) < this.minSliderValue)
                        {
                            value = this.desiredSliderValue;
                        }

                        this.slider.handleRect = null;
                        this.slider.value = value;
                    }
                    else if (this.sliderEffect != null)
                    {
                        // Once the target is reached, the progress effect created in SetProgress
                        // is removed.
                        Destroy(this.sliderEffect);
                    }
                }
            }
        }

        private void SetBackground(QuestColors.Modes mode)
        {
            switch (mode)
            {
                case QuestColors.Modes.Changed:
                    this.GetComponentInAnchestorsByName<Image>("img_Background").sprite = SpriteResources.Instance.GetSlotBackground(Tints.LightBlue);
                    break;

                case QuestColors.Modes.GoalCompleted:
                case QuestColors.Modes.QuestCompleted:
                    this.GetComponentInAnchestorsByName<Image>("img_Background").sprite = SpriteResources.Instance.GetSlotBackground(Tints.Yellow);
                    break;

                default:
                    break;
            }
        }

        private void SetQuestIcon(string icon)
        {
            this.GetComponentInAnchestorsByName<Image>("img_Condition").sprite = SpriteResources.Instance.GetQuestIcon(icon);
        }

        private void SetDescription(QuestColors.Modes mode, string languageKey, Color color)
        {
            this.GetComponentInAnchestorsByName<Text>("txt_Description").color = color;

            if (mode == QuestColors.Modes.QuestCompleted)
            {
                this.GetComponentInAnchestorsByName<LanguageRefresher>("txt_Description").SetLanguageId("quest_Completed");
            }
            else
            {
                this.GetComponentInAnchestorsByName<LanguageRefresher>("txt_Description").SetLanguageId("questGoal_" + languageKey);
            }
        }

        private void SetProgress(QuestColors.Modes mode, int current, int max)
        {
            // Whole-quest completion hides the bar and skips the rest of this method.
            this.slider.gameObject.SetActive(mode != QuestColors.Modes.QuestCompleted);

            if (mode == QuestColors.Modes.QuestCompleted)
            {
                return;
            }

            if (this.slider.isActiveAndEnabled == true)
            {
                // The bar starts one unit behind the new amount and grows to it. Example: 3 of 10
                // sets the slider to 0.2, the target to 0.3 and the snap distance to 0.01.
                float value = Mathf.Clamp01((float)Mathf.Max(0, current - 1) / (float)max);
                this.slider.handleRect = null;
                this.slider.value = value;
                this.desiredSliderValue = Mathf.Clamp01((float)current / (float)max);
                this.minSliderValue = Mathf.Abs(this.desiredSliderValue - this.slider.value) / 10f;

                if (this.sliderEffect == null)
                {
                    this.sliderEffect = EffectFactory.Create(EffectFactory.Types.Progressbar, this.slider.GetComponent<RectTransform>());
                }
            }

            // Green fill for plain progress, yellow for a completed goal.
            if (mode == QuestColors.Modes.Changed)
            {
                this.GetComponentInAnchestorsByName<Image>("img_SliderFill").sprite = SpriteResources.Instance.GetFillBarFill(Tints.Green);
            }
            else
            {
                this.GetComponentInAnchestorsByName<Image>("img_SliderFill").sprite = SpriteResources.Instance.GetFillBarFill(Tints.Yellow);
            }

            var text = this.GetComponentInAnchestorsByName<Text>("txt_Progress");
            text.GetComponent<Outline>().effectColor = QuestColors.Colors[mode];
            text.text = string.Format(statusPattern, current, max);
        }

        private void SetCheckMark(bool enabled)
        {
            this.GetComponentInAnchestorsByName<RectTransform>("img_CheckMark").gameObject.SetActive(enabled);
        }

        /// <summary>
        /// Slides the panel between y 80 and y -80 over 0.5 seconds with cubic easing, playing a
        /// sound at each start. Starting either direction resets the timer and cancels the other,
        /// so only one runs at a time.
        /// </summary>
        private class MoveInAndOut
        {
            private static readonly Vector2 movedInPosition = new Vector2(0f, 80f);
            private static readonly Vector2 movedOutPosition = new Vector2(0f, -80f);
            private bool moveIn;
            private bool moveOut;
            private float timer;

            private const float duration = 0.5f;

            public MoveInAndOut()
            {
                this.Current = movedOutPosition;
            }

            public Vector2 Current { get; private set; }

            public bool IsMoving
            {
                get
                {
                    return this.moveIn || this.moveOut;
                }
            }

            public void ILikeToMoveItIn()
            {
                this.timer = 0f;
                this.moveOut = false;
                this.moveIn = true;
                SoundManager.Instance.InvokeSound(SoundManager.Sounds.QuestPanelIn, 0f, false);
            }

            public void ILikeToMoveItOut()
            {
                this.timer = 0f;
                this.moveOut = true;
                this.moveIn = false;
                SoundManager.Instance.InvokeSound(SoundManager.Sounds.QuestPanelOut, 0f, false);
            }

            public void Tick(float deltaTime)
            {
                if (!this.moveIn && !this.moveOut)
                {
                    return;
                }

                if (this.moveIn)
                {
                    // The position is computed before the timer advances, so the first tick still
                    // shows the start position.
                    var x = Vector2.LerpUnclamped(movedOutPosition, movedInPosition, Easings.EaseIn(this.timer / duration, EasingTypes.Cubic, 1.70158f, 0.3f));
                    this.Current = x;
                }
                else
                {
                    this.Current = Vector2.LerpUnclamped(movedInPosition, movedOutPosition, Easings.EaseOut(this.timer / duration, EasingTypes.Cubic, 1.70158f, 0.3f));
                }

                this.timer += deltaTime;

                // At the end the position snaps exactly to the target, and both flags clear so
                // IsMoving turns false.
                if (this.timer >= duration)
                {
                    if (this.moveIn)
                    {
                        this.Current = movedInPosition;
                    }
                    else
                    {
                        this.Current = movedOutPosition;
                    }

                    this.moveIn = false;
                    this.moveOut = false;
                }
            }
        }

        private void ShowReward(bool enabled, string icon)
        {
            this.GetComponentInAnchestorsByName<RectTransform>("panel_Reward").gameObject.SetActive(enabled);

            if (!enabled)
            {
                return;
            }

            // The reward type string is converted with ToCurrency, and the result's name is used
            // as the sprite key.
            this.GetComponentInAnchestorsByName<Image>("img_Reward").sprite = SpriteResources.Instance.Get(icon.ToCurrency().ToString());
        }
    }
}
