/*
 * UI tile for one booster. After Setup gives it a booster and either a remaining count or an end
 * time, it refreshes every frame a label showing time left or count left, and two images whose
 * fill is the share left of the stacked total. Its widgets are found by name in Awake. A click
 * opens the shared information dialog with the impact and duration values from Constants for the
 * booster kind named after the GameObject.
 */
using System;
using PelnoLor.Boosters;
using PelnoLor.Prototype;
using UnityEngine;
using UnityEngine.UI;

namespace PelnoLor.UI
{
    public class BoosterItem : UIItem
    {
        private BoosterData.BoostType type;
        private int number;

        private int duration;
        private DateTime endTime;

        private Text textpanel;
        private Image overlay;
        private Image icon;

        public BoosterItem()
        {
        }

        public BoosterData Data { get; private set; }

        /// <summary>
        /// Timed tiles show the seconds left until endTime in game-time format; count tiles show
        /// the number.
        /// </summary>
        private string lifetime
        {
            get
            {
                //if boost type by time.
                if (type == BoosterData.BoostType.byTime)
                    return (endTime - DateTime.UtcNow).TotalSeconds.ToGameTimeShortest();

                return number.ToString();
            }
        }

        /// <summary>
        /// The share left of the stacked total. With 600 seconds per unit, a stack of 2 and 300
        /// seconds left, it is 300/1200 = 0.25. The count case divides by a float, so it is not
        /// integer division.
        /// </summary>
        private float usage
        {
            get
            {
                if (type == BoosterData.BoostType.byTime)
                    return (float) (endTime - DateTime.UtcNow).TotalSeconds / (Data.ConstDuration * Data.Stack);
                return number / (Data.ConstDuration * Data.Stack);
            }
        }

        protected override void Awake()
        {
            base.Awake();

            // Instantiated copies carry "(Clone)" in their name. Removing it lets
            // "item_Money(Clone)" map to "Money" in OnClicked.
            name = name.Replace("(Clone)", string.Empty);

            // Widgets that are already assigned are kept; the others are looked up by name.
            if (textpanel == null)
                textpanel = this.GetComponentInAnchestorsByName<Text>("txt_Lifetime");
            if (overlay == null)
                overlay = this.GetComponentInAnchestorsByName<Image>("img_ActiveOverlay");

            if (icon == null)
                icon = this.GetComponentInAnchestorsByName<Image>("img_ActiveIcon");

            GetComponent<Button>().onClick.AddListener(OnClicked);
        }

        public void Setup(BoosterData data, int number)
        {
            Data = data;
            // The mode comes from which overload is called, not from data.Type. This overload uses
            // the number and leaves endTime unset.
            type = BoosterData.BoostType.byValue;
            duration = data.Duration;

            this.number = number;
        }

        public void Setup(BoosterData data, DateTime endTime)
        {
            Data = data;
            // Timed overload: uses endTime; number stays as it was.
            type = BoosterData.BoostType.byTime;
            duration = data.Duration;

            this.endTime = endTime;
        }

        /// <summary>
        /// Needs Setup to have run and all three widgets to be found, since Data and the widgets
        /// are used without checks.
        /// </summary>
        private void Update()
        {
            textpanel.text = lifetime;
            overlay.fillAmount = usage;
            icon.fillAmount = usage;
        }

        private void OnClicked()
        {
            // The GameObject name without "item_" picks the message key and its arguments. The
            // Time impact is shown as the percent above 1, so 1.5 shows 50; the other impacts are
            // multiplied by 100.
            var boostName = name.Replace("item_", string.Empty);
            var boosterInformationDialog = DialogContainer.Instance.Get<InformationDialog>();
            switch (boostName)
            {
                case "Time":
                    boosterInformationDialog.SetMessage("timeboost01",
                        100 * (Constants.Instance.Get("TimeBoostImpact") - 1f),
                        Constants.Instance.Get("TimeBoostDuration").ToGameTimeShortened());
                    break;
                case "Money":
                    boosterInformationDialog.SetMessage("moneyboost01",
                        100 * Constants.Instance.Get("MoneyBoostImpact"), Constants.Instance.Get("MoneyBoostDuration"));
                    break;
                case "PowerPin":
                    boosterInformationDialog.SetMessage("powerpinboost01",
                        100 * Constants.Instance.Get("PowerPinBoostImpact"),
                        Constants.Instance.Get("PowerPinBoostDuration").ToGameTimeShortened());
                    break;
                case "AutoPin":
                    boosterInformationDialog.SetMessage("autopinboost01",
                        Constants.Instance.Get("AutoPinBoostNumber"));
                    break;
            }

            // The dialog's action only closes it.
            boosterInformationDialog.SetAction(boosterInformationDialog.Close);
            boosterInformationDialog.Open();
        }
    }
}
