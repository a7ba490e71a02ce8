/*
 * An activity pin that comes up now and then instead of the plain one and takes the whole remaining
 * time off the treatment. Every power pin collected counts towards the daily power pin quest.
 */
namespace PelnoLor.Hospital.UI
{
    public class PowerPin : ActivityPin
    {
        /// <summary>
        /// Counts the collected power pin for the day ("DailyPowerPins").
        /// </summary>
        public void OnClicked()
        {
            SaveHandler.Module.Set("DailyPowerPins", SaveHandler.Module.Get<int>("DailyPowerPins", 0) + 1);
        }
    }
}
