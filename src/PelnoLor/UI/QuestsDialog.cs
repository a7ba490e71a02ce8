/*
 * Shows the current quests in a scrolling panel, a live countdown to the next quest reset, and
 * animated entries for goals and quests completed since the panel was last built. Completion
 * events from QuestData are queued in a static dictionary keyed by quest, and SetItems turns that
 * queue into animations and then empties it, so each queued completion animates once. Opening the
 * dialog subscribes the tick handler and builds the list. Disabling destroys the rows and
 * unsubscribes, so the next open starts from an empty panel. While the dialog is open, each new
 * completion destroys the rows and rebuilds them.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using Quests;


namespace PelnoLor.UI
{
    public class QuestsDialog : Dialog
    {
        /// <summary>
        /// Static, so completions raised while the dialog is closed are kept for the next build.
        /// SetItems removes entries as it turns them into animations.
        /// </summary>
        static Dictionary<QuestData, List<QuestGoalData>> stackedQuestAnimations = new Dictionary<QuestData, List<QuestGoalData>>();

        /// <summary>
        /// Seconds left until the countdown text is refreshed again. OnTick lowers it by the
        /// elapsed tick time and adds one second per refresh, so the label updates about once per
        /// second.
        /// </summary>
        float refreshTimer = 0;

        /// <summary>
        /// These subscriptions are undone only in OnDestroy, so completions are queued even while
        /// the dialog is hidden. Dialog.Opened fires for every dialog, which is why OnOpen checks
        /// the sender.
        /// </summary>
        protected override void InitializeCustom()
        {
            gameObject.SetActive(false);

            QuestData.GoalCompleted += StackQuest;
            QuestData.QuestCompleted += StackQuest;
            Dialog.Opened += OnOpen;
        }

        /// <summary>
        /// SetItems only appends rows, so they are removed here to make the next open start empty.
        /// Destroy takes effect at frame end, so iterating childCount while destroying still visits
        /// every child. The tick handlers added in OnOpen are dropped too.
        /// </summary>
        void OnDisable()
        {
            RectTransform scroll = this.GetComponentInAnchestorsByName<RectTransform>("panel_QuestParts");

            for (int i = 0; i < scroll.childCount; i += 1)
            {
                Destroy(scroll.GetChild(i).gameObject);
            }

            GameController.AfterTick -= OnTick;
            GameController.TutorialAfterTick -= OnTick;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            QuestData.GoalCompleted -= StackQuest;
            QuestData.QuestCompleted -= StackQuest;
            Dialog.Opened -= OnOpen;
        }

        /// <summary>
        /// Fills the quests into the dialog
        /// </summary>
        /// <param name="quests">The array of quests to fill.</param>
        void SetItems(QuestData[] quests)
        {
            if (quests.Length == 0)
            {
                Debug.LogException(new System.Exception("Error during quests form controller..."));
            }

            // Rows are appended to whatever the panel already holds, so callers clear it first
            // (OnDisable, StackQuest).
            RectTransform scroll = this.GetComponentInAnchestorsByName<RectTransform>("panel_QuestParts");

            int subIndex = 0;
            QuestItem item = null;
            for (int i = 0; i < quests.Length; i++)
            {
                item = Instantiate(PrefabResources.Instance.Get("Prefabs/UI/Dialogs/Quests/panel_QuestPart")).GetComponent<QuestItem>();
                item.transform.SetParent(scroll, false);
                item.Setup(quests[i], quests[i].Current);

                // Each queued animation for this quest becomes a child of the quest's row.
                // subIndex numbers them 0, 1, 2 … and is reset to zero for the next quest.
                if (stackedQuestAnimations.ContainsKey(quests[i]))
                {
                    foreach (var goal in stackedQuestAnimations[quests[i]])
                    {
                        GameObject questAnimationItem = Instantiate(PrefabResources.Instance.Get("Prefabs/UI/Dialogs/Quests/panel_AnimatedQuestPart"));
                        questAnimationItem.transform.SetParent(item.transform, false);
                        questAnimationItem.GetComponent<AnimatedQuestItem>().Setup(quests[i], goal, subIndex);
                        subIndex += 1;
                        // With a pending animation, the row is shown one step below the quest's
                        // current Step.
                        item.SetStep(quests[i].Step - 1);
                    }
                    stackedQuestAnimations.Remove(quests[i]);
                    subIndex = 0;
                }
            }

            // If there are more stacked quest animation than quests than create more gameObjects, which the last displayed quest should have
            if (stackedQuestAnimations.Count > 0)
            {
                // subIndex is zero here and keeps counting across every leftover quest, so all
                // their animations form one sequence under the last row built.
                foreach (var item_ in stackedQuestAnimations)
                {
                    foreach (var questGoal in item_.Value)
                    {
                        GameObject questAnimationItem = Instantiate(PrefabResources.Instance.Get("Prefabs/UI/Dialogs/Quests/panel_AnimatedQuestPart"));
                        questAnimationItem.transform.SetParent(item.transform, false);
                        questAnimationItem.GetComponent<AnimatedQuestItem>().Setup(item_.Key, questGoal, subIndex);
                        subIndex += 1;
                    }
                }

                // Clearing here leaves the queue empty after the build.
                stackedQuestAnimations.Clear();
            }

            // The power pin row is appended after the quest rows, so it sits at the end of the
            // list.
            PowerPinQuestItem pinItem = Instantiate(PrefabResources.Instance.Get("Prefabs/UI/Dialogs/Quests/panel_PowerPinQuest")).GetComponent<PowerPinQuestItem>();
            pinItem.transform.SetParent(scroll, false);
            pinItem.Setup();
        }

        /// <summary>
        /// Fills the remaining time for the quests into the dialog
        /// </summary>
        /// <param name="seconds">The seconds to fill.</param>
        void SetRemainingTime(int seconds)
        {
            this.GetComponentInAnchestorsByName<Text>("txt_RotationTime").text =  NumberExtension.ToGameTime(seconds);
        }

        void OnOpen(Dialog d)
        {
            if (d != this)
            {
                return;
            }

            GameController.AfterTick += OnTick;
            GameController.TutorialAfterTick += OnTick;
            // Seconds until reset are NextReset minus the local current time, rounded; 90.6
            // seconds shows as 91.
            SetRemainingTime((int)System.Math.Round((QuestController.Instance.NextReset - DateTime.UtcNow.ToLocalTime()).TotalSeconds));
            SetItems(QuestController.Instance.GetQuests());
        }

        /// <summary>
        /// timer is the elapsed time of this tick. For example, refreshTimer 0.3 with a 0.5 tick
        /// becomes -0.2, triggers a refresh, and rises to 0.8, so the next refresh comes 0.8
        /// seconds later.
        /// </summary>
        void OnTick(float timer)
        {
            refreshTimer -= timer;
            if (refreshTimer <= 0f)
            {
                SetRemainingTime((int)System.Math.Round((QuestController.Instance.NextReset - DateTime.UtcNow.ToLocalTime()).TotalSeconds));
                refreshTimer += 1f;
            }
        }

        /// <summary>
        /// Handles both goal and quest completion, which share this signature. Repeated goals are
        /// appended again. If the dialog is open, the list is rebuilt at once so the animation
        /// shows without reopening.
        /// </summary>
        void StackQuest(QuestData quest, QuestGoalData goal)
        {
            if (stackedQuestAnimations.ContainsKey(quest))
            {
                stackedQuestAnimations[quest].Add(goal);
            }
            else
            {
                stackedQuestAnimations.Add(quest, new List<QuestGoalData> { goal});
            }

            if (!IsOpen)
            {
                return;
            }

            RectTransform scroll = this.GetComponentInAnchestorsByName<RectTransform>("panel_QuestParts");
            for (int i = 0; i < scroll.childCount; i += 1)
            {
                Destroy(scroll.GetChild(i).gameObject);
            }

            SetItems(QuestController.Instance.GetQuests());
        }
    }
}
