/*
 * Shows the daily PowerPin count as a quest entry with steps of ten, and eases the star icon back
 * to its starting scale each frame.
 */
using UnityEngine;
using UnityEngine.UI;

namespace PelnoLor.UI
{
    public class PowerPinQuestItem : QuestItem
    {

        /// <summary>
        /// Caches the star and its scale without calling base.Awake. Update eases back toward this
        /// scale.
        /// </summary>
        protected override void Awake()
        {
            star = this.GetComponentInAnchestorsByName<RectTransform>("img_Star");
            starScale = star.localScale;
        }

        private void Update()
        {
            if (star == null)
                return;

            // Moves 10% of the remaining gap per frame, so anything that rescales the star
            // animates back smoothly.
            if (star.localScale != starScale)
                star.localScale = Vector3.Lerp(star.localScale, starScale, 0.1f);
        }

        public void Setup()
        {
            var mode = QuestColors.Modes.Changed;
            SetBackground(mode);
            SetName("PowerPin");
            SetDescription("PowerPin", QuestColors.Colors[mode]);
            // The division is integer, so the ceiling has no effect. A count of 23 gives step 2
            // and progress 3 of 10.
            var step = Mathf.CeilToInt(SaveHandler.Module.Get<int>("DailyPowerPins", 0) / 10);
            SetStep(step);
            SetProgress(mode, SaveHandler.Module.Get<int>("DailyPowerPins", 0) - 10 * step, 10);
        }
    }
}
