/*
 * Shows one player value, chosen in the inspector by type, as text and, for experience, also as a
 * fill bar. Setup copies the player's current values without animation. After that, Reset only
 * moves the goal values, and Update eases the shown number and fill toward them a step each frame.
 * Clicking a currency bar opens the shop on the matching tab, and clicking the experience bar
 * toggles the experience info dialog.
 */
using System;
using System.Linq;
using PelnoLor.Core;
using UnityEngine;
using UnityEngine.UI;

namespace PelnoLor.UI
{
    public class PlayerInformationFillBar : UIItem
    {
        public enum Types
        {
            SoftCurrency,
            HardCurrency,
            Experience,
            Books
        }
        [SerializeField]
        Types type;

        Image fill, level;
        Text value;
        int goalAmount, currentAmount;
        float normalizedGoal, normalizedCurrent;
        
        protected override void Awake()
        {
            // Experience uses a separate img_Fill image. The other types take the Image on this
            // object, which Update never changes for them because both of their normalized values
            // stay at zero.
            if (type == Types.Experience)
                fill = GetComponentInAnchestorsByName<Image>("img_Fill");
            else
                fill = GetComponent<Image>();

            value = GetComponentsInAnchestors<Text>().FirstOrDefault();
            // A missing Text aborts Awake here, before the click listener is added and Setup runs.
            if (value == null)
                throw new ArgumentException();

            Button button = GetComponent<Button>();
            if (button)
                button.onClick.AddListener(OnClick);

            Setup();
        }
        void Update()
        {
            if(currentAmount != goalAmount)
            {
                // Moves 5 percent of the remaining gap and rounds up. Example: from 0 toward 1000
                // the shown value goes 50, then 98. Near the end, 990 steps to 991, a change under
                // 2, so it snaps to 1000. Going down, 30 toward 0 gives 29 and also snaps to 0, so
                // the count always ends exactly on the goal.
                int next = (int)Mathf.Ceil(Mathf.Lerp(currentAmount, goalAmount, 0.05f));

                if(Mathf.Abs(next - currentAmount) < 2)
                    next = goalAmount;

                currentAmount = next;
                value.text = currentAmount.ToString();
            }

            // Only a rising bar snaps once it is within 0.05 of the goal. A falling bar keeps
            // easing by 5 percent of the gap each frame.
            if(normalizedGoal > normalizedCurrent)
            {
                if(normalizedGoal - normalizedCurrent < 0.05f)
                    normalizedCurrent = normalizedGoal;
            }

            if(normalizedCurrent != normalizedGoal)
            {
                normalizedCurrent = Mathf.Lerp(normalizedCurrent, normalizedGoal, 0.05f);
                fill.fillAmount = normalizedCurrent;
            }
        }

        void OnClick()
        {
            switch (type)
            {
                case Types.SoftCurrency:
                case Types.HardCurrency:
                    #region Open shop

                    Dialog dialog = DialogContainer.Instance.Get<ShopDialog>();
                    // Any other open dialog is closed first so the shop replaces it. If the shop
                    // itself is already open, it stays open and only its tab changes.
                    if (DialogContainer.Instance.GetOpenedDialog() && !dialog.IsOpen)
                        DialogContainer.Instance.CloseOpenedDialog();

                    ShopDialog.TabTypes tab = (type == Types.SoftCurrency) ? ShopDialog.TabTypes.SoftCurrency : ShopDialog.TabTypes.HardCurrency;
                    if (!dialog.IsOpen)
                        dialog.Open();

                    (dialog as ShopDialog).SetTab(tab);
                    break;
                #endregion
                case Types.Experience:
                    #region Open xp dialog

                    dialog = DialogContainer.Instance.Get<XpInfoDialog>();
                    // A second click on the experience bar closes the dialog it opened.
                    if (dialog.IsOpen)
                        dialog.Close();
                    else
                    {
                        dialog.Open();
                        (dialog as XpInfoDialog).SetInformation(GameController.Instance.Player);
                    }
                    #endregion
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Called once from Awake. It shows the current values with no easing by setting the
        /// current values equal to the goals.
        /// </summary>
        void Setup()
        {
            Player player = GameController.Instance.Player;
            switch (type)
            {
                case Types.SoftCurrency:
                    goalAmount = player.Get(Currencies.SoftCurrency);
                    currentAmount = goalAmount;

                    value.text = currentAmount.ToString();
                    break;
                case Types.HardCurrency:
                    goalAmount = player.Get(Currencies.HardCurrency);
                    currentAmount = goalAmount;

                    value.text = currentAmount.ToString();
                    break;
                case Types.Experience:
                    value.text = player.Level.ToString();
                    normalizedGoal = player.Progress;
                    normalizedCurrent = normalizedGoal;
                    fill.fillAmount = normalizedCurrent;
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// Called through PlayerInformationPanel on each player change. Currency types only set
        /// goalAmount, and Update animates the text toward it. Experience sets the level text at
        /// once and eases the fill toward the new progress. Returns early if Awake has not yet
        /// found its Text and Image.
        /// </summary>
        public void Reset(Player player)
        {
            if (value == null || fill == null)
                return;

            switch (type)
            {
                case Types.SoftCurrency:
                    goalAmount = player.Get(Currencies.SoftCurrency);
                    break;
                case Types.HardCurrency:
                    goalAmount = player.Get(Currencies.HardCurrency);

                    break;
                case Types.Experience:
                    value.text = player.Level.ToString();
                    normalizedGoal = player.Progress;
                    break;
                default:
                    break;
            }
        }
    }
}
