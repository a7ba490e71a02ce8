/*
 * The career dialog of the main menu (btn_Career -> dialog_Career). On opening it lists the
 * currently active achievement tier of every condition (AchievementItem, collected there) and the
 * player statistics of the Conditions table (StatisticItem), each with its GameLogger count.
 */
using PelnoLor.Core;
using PelnoLor.Prototype;
using UnityEngine;

namespace PelnoLor.UI
{
    /// <summary>
    /// Fills its two lists anew on each opening, from GameLogger and the prototype tables.
    /// </summary>
    public class CareerDialog : Dialog
    {
        /// <summary>
        /// The static prefabs are shared by all instances and loaded only when still null.
        /// </summary>
        private static GameObject achievementPrefab;

        private static GameObject statisticPrefab;

        private VerticalList achievements;

        private VerticalList statistics;

        protected override void InitializeCustom()
        {
            if (achievementPrefab == null)
            {
                achievementPrefab = PrefabResources.Instance.Get("Prefabs/UI/Dialogs/Career/panel_AchievementItem");
            }

            if (statisticPrefab == null)
            {
                statisticPrefab = PrefabResources.Instance.Get("Prefabs/UI/Dialogs/Career/panel_StatisticItem");
            }

            achievements = this.GetComponentInAnchestorsByName<VerticalList>("panel_Achievements");
            statistics = this.GetComponentInAnchestorsByName<VerticalList>("panel_Statistics");

            // Opened passes the dialog that opened. Setup ignores any dialog other than this one.
            Opened += Setup;
        }

        private void Setup(Dialog trigger)
        {
            if (trigger != this) return;

            // Both lists are cleared before refilling, so reopening does not duplicate entries.
            achievements.Clear();
            foreach (Achievement achievement in GameLogger.GetCurrentlyActiveAchievements())
            {
                AchievementItem item = Instantiate(achievementPrefab).GetComponent<AchievementItem>();
                // An achievement's count is looked up by its Condition, while a statistic's count
                // is looked up by its Id.
                item.Setup(achievement, GameLogger.Get(achievement.Condition));
                achievements.Add(item);
            }

            statistics.Clear();
            foreach (Statistic statistic in Prototypes.Instance.GetPlayerStatistics())
            {
                StatisticItem item = Instantiate(statisticPrefab).GetComponent<StatisticItem>();
                item.Setup(statistic, GameLogger.Get(statistic.Id));
                statistics.Add(item);
            }
        }
    }
}
