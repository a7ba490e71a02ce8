/*
 * Shows a slide-in panel reporting two collectibles: collected medicine against the capacity of
 * the player's current inventory upgrade, and the player's Books total. Event handlers wrap a
 * CollectibleData in a CallEntry, queue it and start a slide-in. Update takes one entry when none
 * is current, fills the icon, slider and text, and drives MoveInAndOut. After three seconds at
 * rest the panel slides out and clears current so the next entry can follow. An event matching a
 * still-shown entry updates that entry in place instead of queueing a new one.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using PelnoLor.Prototype;
using PelnoLor.Medicine;
using Quests;

namespace PelnoLor.UI
{
    public class CollectibleUpdatePanel : UIItem
    {
        /// <summary>
        /// Tweens between movedOutPosition and movedInPosition over 0.5 seconds; the owner starts a
        /// move, calls Tick each frame and reads Current.
        /// </summary>
        private class MoveInAndOut
        {
            private bool moveIn;
            private bool moveOut;

            private float timer;
            private const float duration = 0.5f;

            private static readonly Vector2 movedInPosition = new Vector2(-165f, -140f);
            private static readonly Vector2 movedOutPosition = new Vector2(165f, -140f);

            public Vector2 Current { get; private set; }
            public bool IsMoving { get { return moveIn || moveOut; } }

            public MoveInAndOut()
            {
                Current = movedOutPosition;
            }

            public void ILikeToMoveItIn()
            {
                timer = 0f;
                moveOut = false;
                moveIn = true;

                SoundManager.Instance.InvokeSound(SoundManager.Sounds.CollectiblePanelIn);
            }

            public void ILikeToMoveItOut()
            {
                timer = 0f;
                moveOut = true;
                moveIn = false;

                SoundManager.Instance.InvokeSound(SoundManager.Sounds.CollectiblePanelOut);
            }

            /// <summary>
            /// Samples the curve before adding deltaTime. With 0.2-second frames it samples at 0,
            /// 0.2 and 0.4 seconds; then timer reaches 0.6, passes 0.5, Current snaps to the end
            /// point and the move ends.
            /// </summary>
            public void Tick(float deltaTime)
            {
                if (!moveIn && !moveOut)
                    return;

                float t;

                if (moveIn)
                {
                    t = Easings.EaseIn(timer / duration, EasingTypes.Cubic, 1.70158f, 0.3f);
                    // LerpUnclamped lets an eased value outside 0..1 carry past the end points.
                    Current = Vector2.LerpUnclamped(movedOutPosition, movedInPosition, t);
                }
                else
                {
                    t = Easings.EaseOut(timer / duration, EasingTypes.Cubic, 1.70158f, 0.3f);
                    Current = Vector2.LerpUnclamped(movedInPosition, movedOutPosition, t);
                }

                timer += deltaTime;

                if (timer >= duration)
                {
                    if (moveIn)
                        Current = movedInPosition;
                    else
                        Current = movedOutPosition;

                    moveIn = false;
                    moveOut = false;
                }
            }
        }

        private class CollectibleData
        {
            public float Value;
            public float MinValue;
            public float MaxValue;
            public string Type;

            public CollectibleData(float value, float minValue, float maxValue, string type)
            {
                this.Value = value;
                this.MinValue = minValue;
                this.MaxValue = maxValue;
                this.Type = type;
            }

            /// <summary>
            /// 12 of a capacity of 20 gives 0.6. Books entries use MaxValue 1, so any total of 1 or
            /// more shows a full bar.
            /// </summary>
            public float Progress { get { return Mathf.Clamp01(Value / MaxValue); } }
        }

        /// <summary>
        /// The default value has null Data and means nothing is shown; Equals compares Data by
        /// reference, so two default entries are equal.
        /// </summary>
        private struct CallEntry
        {
            public CallEntry(CollectibleData data)
            {
                Data = data;
            }

            public CollectibleData Data { get; private set; }

            public override bool Equals(object obj)
            {
                if (obj is CallEntry)
                {
                    return ((CallEntry)obj).Data == Data;
                }

                return base.Equals(obj);
            }
        }

        private CallEntry current;

        private static readonly List<float> steps = new List<float>()
        {
            0f, .25f, .5f, .75f, 1f,
        };

        private const string statusPattern = "{0} / {1}";
        private float timer;
        private const float displayDuration = 3f;

        private static readonly Vector3 rotationSpeed = new Vector3(0, 0, 2f);

        private RectTransform shine;

        private MoveInAndOut move;

        private Queue<CallEntry> queue = new Queue<CallEntry>();
        private Dictionary<CollectibleData, List<float>> displays = new Dictionary<CollectibleData, List<float>>();

        /// <summary>
        /// Set when the display timed out and the slide-out began, and cleared by EnableMoveIn;
        /// handlers only update the shown entry in place while it is false.
        /// </summary>
        private bool wasDisplayed = false;

        protected override void Awake()
        {
            base.Awake();

            move = new MoveInAndOut();

            Medicines.Instance.Collect += OnCollectMedicine;
            Medicines.Instance.Added += OnCollectMedicine;
            QuestData.GoalCompleted += OnGoalCompleted;
            QuestData.QuestCompleted += OnQuestCompleted;
            ShopItem.Bought += OnOfferBought;

            Position = move.Current;
            // Update stays off until EnqueueCall enables the component.
            enabled = false;
        }

        /// <summary>
        /// Keeps the existing order and appends the new entry at the back.
        /// </summary>
        private void EnqueueCall(CallEntry entry)
        {
            var copy = new Queue<CallEntry>(queue);
            queue.Clear();

            while (copy.Count > 0)
            {
                var e = copy.Dequeue();
                queue.Enqueue(e);
            }

            queue.Enqueue(entry);
            enabled = true;
        }

        private void EnableMoveIn()
        {
            timer = 0f;
            wasDisplayed = false;
            move.ILikeToMoveItIn();
        }

        /// <summary>
        /// With no inventory upgrade for the player's InventoryLevel, nothing is shown. A shown,
        /// not yet timed-out Inventory entry gets the new CollectedCount in place; otherwise an
        /// entry from 0 to the upgrade's Capacity is queued and the slide-in starts at once.
        /// </summary>
        public void OnCollectMedicine(MedicineData data)
        {
            var level = (int)GameController.Instance.Player.InventoryLevel;
            var upgrade = Prototypes.Instance.GetInventoryUpgradeForLevel(level);

            if (upgrade == null)
                return;

            if (current.Data != null)
            {
                Setup(current.Data);
                
                if (current.Data.Type == "Inventory" && !wasDisplayed)
                {
                    Refresh(Medicines.Instance.CollectedCount);
                    return;
                }
            }

            EnqueueCall(new CallEntry(new CollectibleData(Medicines.Instance.CollectedCount, 0f, upgrade.Capacity, "Inventory")));
            EnableMoveIn();
        }

        private void OnGoalCompleted(QuestData quest, QuestGoalData goal)
        {
            OnCollectedReward(goal.Reward);
        }

        private void OnQuestCompleted(QuestData quest, QuestGoalData goal)
        {
            OnCollectedReward(quest.Reward);
        }

        /// <summary>
        /// Booster rewards are dropped; other rewards become a Price, of which OnCollectedReward
        /// keeps only Books.
        /// </summary>
        private void OnOfferBought(OfferReward reward)
        {
            if (reward.Type != "booster")
                OnCollectedReward(new Price(StringExtension.ToCurrency(reward.Type), reward.Amount));
        }

        private void OnCollectedReward(Price price)
        {
            if (price.Currency != Currencies.Books)
                return;

            if (current.Data != null)
            {
                Setup(current.Data);

                if (current.Data.Type == price.Currency.ToString() && !wasDisplayed)
                {
                    Refresh(GameController.Instance.Player.Get(Currencies.Books));
                    return;
                }
            }

            // Equal MinValue and MaxValue make Setup and Refresh print the total alone, such as
            // "37", rather than a fraction.
            EnqueueCall(new CallEntry(new CollectibleData(GameController.Instance.Player.Get(Currencies.Books), 1f, 1f, Currencies.Books.ToString())));
            EnableMoveIn();
        }

        private void Setup(CollectibleData data)
        {
            SetTypeIcon(SpriteResources.Instance.Get(data.Type));
            SetProgress(data.Progress);
            if (data.MaxValue == data.MinValue)
                SetProgressText(data.Value);
            else
                SetProgressText(data.Value, data.MaxValue);
        }

        /// <summary>
        /// Resetting timer restarts the three seconds: a refresh 2.5 seconds into the display moves
        /// the slide-out to 5.5 seconds after the panel came to rest.
        /// </summary>
        private void Refresh(float value)
        {
            current.Data.Value = value;
            if (current.Data.MaxValue == current.Data.MinValue)
                SetProgressText(current.Data.Value);
            else
                SetProgressText(current.Data.Value, current.Data.MaxValue);
            SetProgress(current.Data.Progress);
            
            timer = 0f;
        }

        private void Update()
        {
            if (queue.Count != 0)
            {
                var none = new CallEntry();

                // During a slide-out wasDisplayed and IsMoving are both true, so a waiting entry
                // is only taken once the panel is fully out.
                if (none.Equals(current) && !(wasDisplayed && move.IsMoving))
                {
                    current = queue.Dequeue();
                    Setup(current.Data);

                    // Handlers already start a slide-in when they queue, so this only runs for an
                    // entry that waited behind one that has since timed out.
                    if (wasDisplayed)
                        EnableMoveIn();
                }
            }

            // Set before Tick, so the panel shows the previous frame's tween value.
            Position = move.Current;

            if (move.IsMoving)
            {
                move.Tick(Time.deltaTime);
            }
            else
            {
                timer += Time.deltaTime;

                if (timer >= displayDuration && !wasDisplayed)
                {
                    timer = 0f;
                    wasDisplayed = true;
                    move.ILikeToMoveItOut();
                    current = new CallEntry();
                }
            }
        }

        /// <summary>
        /// Each setter looks its element up by name on every call.
        /// </summary>
        private void SetTypeIcon(Sprite icon)
        {
            var img = this.GetComponentInAnchestorsByName<Image>("img_TypeIcon");
            img.sprite = icon;
        }

        private void SetProgress(float progress)
        {
            var statusBar = this.GetComponentInAnchestorsByName<Slider>("slider_Statusbar");
            statusBar.value = progress;
        }

        private void SetProgressText(float currentValue, float maxValue)
        {
            var txt = this.GetComponentInAnchestorsByName<Text>("txt_Progress");
            // Prints, for example, "12/20".
            txt.text = string.Format("{0}/{1}", currentValue, maxValue);
        }

        private void SetProgressText(float currentValue)
        {
            var txt = this.GetComponentInAnchestorsByName<Text>("txt_Progress");
            txt.text = $"{currentValue}";
        }
    }
}
