/*
 * The daily boost that DailyLoginBoostButton offers. On opening it shows the icon of the boost
 * type the button rolled for today (save key DailyLoginBoostType). btn_Collect grants that boost
 * once per day through the BoosterController, records the time in LastDailyLoginBoostCollected
 * (the key the button checks) and closes the dialog.
 */
using System;
using PelnoLor.Boosters;
using UnityEngine.UI;

namespace PelnoLor.UI
{
    public class DailyLoginBoostDialog : Dialog
    {
        private static Boosts Boost
        {
            get { return SaveHandler.Module.Get<string>("DailyLoginBoostType").ToEnum<Boosts>(); }
        }

        private static bool CollectedToday
        {
            get
            {
                DateTime value = DateTime.Parse(SaveHandler.Module.Get<string>("LastDailyLoginBoostCollected", new DateTime().ToString()));

                return DateTime.Today.CompareTo(value.Date) == 0;
            }
        }

        protected override void InitializeCustom()
        {
            this.GetComponentInAnchestorsByName<Button>("btn_Collect").onClick.AddListener(OnCollect);

            Opened += (trigger) =>
            {
                if (this == trigger)
                {
                    this.GetComponentInAnchestorsByName<Image>("img_BoostIcon").sprite = SpriteResources.Instance.GetBoostIcon(Boost);
                }
            };
        }

        private void OnCollect()
        {
            if (!CollectedToday)
            {
                BoosterController.Instance.Add(new BoosterData(Boost));

                SaveHandler.Module.Set<string>("LastDailyLoginBoostCollected", DateTime.UtcNow.ToLocalTime().ToString());
                SaveHandler.Module.Save("DailyLoginBoost");
            }

            Close();
        }
    }
}
