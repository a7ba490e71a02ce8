/*
 * The daily boost that DailyLoginBoostButton offers. On opening it shows the icon of the boost
 * type the button rolled for today (save key DailyLoginBoostType). btn_Collect grants that boost
 * through the BoosterController, records the time in LastDailyLoginBoostCollected and closes the
 * dialog; the button opens it only while that key does not hold today, and checks again when it closes.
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
            BoosterController.Instance.Add(new BoosterData(Boost));

            SaveHandler.Module.Set<string>("LastDailyLoginBoostCollected", DateTime.UtcNow.ToLocalTime().ToString());
            SaveHandler.Module.Save("DailyLoginBoost");

            Close();
        }
    }
}
