/*
 * The daily login reward. GameController opens it when the save key DailyLogin does not hold
 * today's date. On opening it shows the reward of the next day of the DailyLoginRewards table
 * (save key DailyLoginDay holds the last paid day; after the table's last day it starts again at
 * day 1). btn_Collect pays the reward, records today in DailyLogin and the paid day,
 * and closes the dialog.
 */
using System;
using PelnoLor.Prototype;
using UnityEngine.UI;

namespace PelnoLor.UI
{
    public class DailyLoginDialog : Dialog
    {
        private DailyLoginReward reward;

        protected override void InitializeCustom()
        {
            this.GetComponentInAnchestorsByName<Button>("btn_Collect").onClick.AddListener(OnCollect);

            Opened += (trigger) =>
            {
                if (this == trigger)
                {
                    Setup();
                }
            };
        }

        private void Setup()
        {
            int day = SaveHandler.Module.Get<int>("DailyLoginDay", 0) + 1;

            reward = Prototypes.Instance.GetDailyLoginRewardForDay(day) ?? Prototypes.Instance.GetDailyLoginRewardForDay(1);

            this.GetComponentInAnchestorsByName<Text>("txt_Day").text = reward.Day.ToString();
            this.GetComponentInAnchestorsByName<Image>("img_Reward").sprite = SpriteResources.Instance.Get(reward.Currency.ToString());
            this.GetComponentInAnchestorsByName<Text>("txt_Reward").text = reward.Value.ToCurrency();
        }

        private void OnCollect()
        {
            new Price(reward.Currency, reward.Value, true).Collect();

            SaveHandler.Module.Set<string>("DailyLogin", DateTime.Today.ToString());
            SaveHandler.Module.Set<int>("DailyLoginDay", reward.Day);
            SaveHandler.Module.Save("DailyLogin");

            Close();
        }
    }
}
