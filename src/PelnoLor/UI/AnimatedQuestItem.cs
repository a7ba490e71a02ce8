/*
 * Short-lived quest row that fills its fields from a quest and goal, with colors chosen by whether
 * the quest is completed, spawns a sparkle, then destroys itself after a frame-counted lifetime.
 * When it is destroyed it spawns a star on the parent's img_Star, enlarges that star and tells the
 * parent QuestItem to set its current step.
 */
#region

using PelnoLor.Prototype;
using UnityEngine;

#endregion

namespace PelnoLor.UI
{
    public class AnimatedQuestItem : QuestItem
    {
        private const int lifetimeMax = 60;
        private bool animationStarted;
        private bool fadeOut;
        private int lifetime;
        private int lifetimeMultiplier = 1;


        public void Setup(Quests.QuestData quest, Quests.QuestGoalData goal, int multiplier)
        {
            // Adds to the starting value of 1, so a multiplier of 2 gives a lifetime of 60 × 3 =
            // 180 frames.
            lifetimeMultiplier += multiplier;

            QuestColors.Modes mode = quest.IsCompleted ? QuestColors.Modes.Completed : QuestColors.Modes.Active;

            SetName(quest.Prototype.Id);
            SetDescription(goal.Prototype.Condition, QuestColors.Colors[mode]);
            SetReward(goal.Prototype.RewardType, goal.Prototype.RewardAmount, QuestColors.Colors[mode]);
            SetQuestIcon(goal.Prototype.Condition);
            SetStep(quest.Step);

            EffectFactory.Create(EffectFactory.Types.Sparkle, Transform);
        }


        private void OnDestroy()
        {
            EffectFactory.Create(EffectFactory.Types.Star, base.transform.parent.GetComponentInAnchestorsByName<RectTransform>("img_Star"));
            base.transform.parent.GetComponentInAnchestorsByName<RectTransform>("img_Star").localScale = Vector3.one * 2.5f;

            base.transform.parent.GetComponent<QuestItem>().SetCurrentStep();
        }


        private void Update()
        {
            // Counts frames, not seconds.
            lifetime++;
            if (lifetime >= lifetimeMax * lifetimeMultiplier)
            {
                Destroy(gameObject);
            }
        }
    }
}
