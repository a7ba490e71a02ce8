/*
 * Shows one quest and its current goal as a row in a dialog. Setup picks a colour mode from the
 * goal and quest state, then fills the background, description, reward, icon, step and progress
 * bar from it. The first Setup call binds the row to its quest and subscribes Setup to the quest's
 * Refresh event, so later refreshes redraw the row. OnDestroy removes that subscription. A click
 * navigates to the quest's current goal condition and closes the enclosing Dialog. Update eases
 * the star back to the scale recorded in Awake.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using PelnoLor.Language;
using Quests;
using System;
using PelnoLor.Entries;

namespace PelnoLor.UI
{
    public class QuestItem : UIItem 
    {
        #region Fields
        /// <summary>
        /// Progress label format: 3 of 10 reads "3 / 10".
        /// </summary>
        protected const string statusPattern = "{0} / {1}";
        private QuestData data;
        protected Button button;
        protected RectTransform star;
        protected Vector3 starScale;
        #endregion

        #region Methods

        #region MonoBehavior
        protected override void Awake()
        {
            base.Awake();
            // The Button is added here at runtime, and SetButtonEnabled uses it, so Awake must run
            // before Setup.
            button = gameObject.AddComponent<Button>();
            button.onClick.AddListener(OnClick);
            star = this.GetComponentInAnchestorsByName<RectTransform>("img_Star");
            // The rest scale that Update eases the star back toward whenever its scale is changed
            // elsewhere.
            starScale = star.localScale;
        }
        #endregion

        #region Setup
        public void Setup(QuestData quest, QuestGoalData goal)
        {
            // A null quest throws ArgumentException before any element is touched.
            if (quest == null) throw new ArgumentException("Invalid argument!", nameof(quest));
            // Only the first quest passed in is stored and subscribed. A later call with another
            // quest redraws the row but leaves data and the Refresh subscription on the first one.
            if (data == null){
                data = quest;
                data.Refresh += Setup;
            }
            // A ready goal takes priority over a completed quest, and anything else counts as
            // Changed. A completed quest with a ready goal is therefore drawn as GoalCompleted.
            QuestColors.Modes mode = QuestColors.Modes.Changed;
            if(goal.IsReady)mode = QuestColors.Modes.GoalCompleted;
            else if(quest.IsCompleted)mode = QuestColors.Modes.QuestCompleted;
            SetBackground(mode);
            SetName(quest.Prototype.Id);
            SetDescription(goal.Prototype.Condition, QuestColors.Colors[mode]);  
            SetReward(goal.Prototype.RewardType, goal.Prototype.RewardAmount, QuestColors.Colors[mode]);
            SetQuestIcon(goal.Prototype.Condition);
            SetStep(quest.Step);
            SetProgress(mode, goal.Amount, goal.Prototype.RequiredAmount);
            // This must run after the setters above, because it overwrites the background,
            // description and status text and hides the reward and slider.
            if(quest.IsCompleted)SetQuestCompleted();
            // A ready goal turns off both the button and the image's raycast, so the row cannot be
            // clicked.
            SetButtonEnabled(!goal.IsReady);
        }
        public void SetStep(int step)
        {
            this.GetComponentInAnchestorsByName<Text>("txt_Step").text = step.ToString();
        }
        public void SetCurrentStep()
        {
            // Uses the bound quest, so this needs a prior Setup; before that, data is null.
            SetStep(data.Step);
        }
        private void OnDestroy()
        {
            // Unsubscribing keeps the quest's Refresh from calling Setup on a destroyed row.
            if(data != null) data.Refresh -= Setup;
        }
        #endregion

        #region Clicked
        protected void OnClick()
        {
            // Navigates by the quest's Current goal, not the goal last passed to Setup.
            QuestNavigation.NavigateTo(data.Current.Prototype.Condition);
            this.GetComponentInPredecessors<Dialog>().Close();
        }
        #endregion

        #region Methods
        private void SetButtonEnabled(bool enabled)
        {
            button.enabled = enabled;
            GetComponent<Image>().raycastTarget = enabled;
        }
        protected void SetBackground(QuestColors.Modes mode)
        {
            // Any mode other than the three listed leaves the current sprite unchanged.
            switch (mode)
            {
                default:
                break;
                case QuestColors.Modes.Changed:
                GetComponent<Image>().sprite = SpriteResources.Instance.GetSlotBackground(Tints.LightBlue);
                break;
                case QuestColors.Modes.GoalCompleted:
                GetComponent<Image>().sprite = SpriteResources.Instance.GetSlotBackground(Tints.Yellow);
                break;
                case QuestColors.Modes.QuestCompleted:
                GetComponent<Image>().sprite = SpriteResources.Instance.GetSlotBackground(Tints.Grey);
                break;
            }
        }
        protected void SetName(string name)
        {
            // Renames the GameObject itself from the quest id.
            base.name = "panel_Quest_" + name.FromUnderscoreToCamelCase();
        }
        protected void SetReward(string icon, int amount, Color color)
        {
            Text txtReward = this.GetComponentInAnchestorsByName<Text>("txt_Reward");           
            txtReward.text = amount.ToString();
            txtReward.color = color;
            // The reward type string is converted to a currency, and the currency's name selects
            // the reward sprite.
            Currencies currency = icon.ToCurrency();
            this.GetComponentInAnchestorsByName<Image>("img_Reward").sprite = SpriteResources.Instance.Get(currency.ToString());
        }
        protected void SetQuestIcon(string icon)
        {
            this.GetComponentInAnchestorsByName<Image>("img_Condition").sprite = SpriteResources.Instance.GetQuestIcon(icon);
        }
        protected void SetProgress(QuestColors.Modes mode, int current, int max)
        {
            // A float ratio for the slider: 3 of 10 gives 0.3. With max 0, float division gives
            // infinity or NaN rather than throwing.
            float value = (float) current / (float) max;
            this.GetComponentInAnchestor<Slider>().value = value;
            this.GetComponentInAnchestorsByName<Text>("txt_QuestStatus").text = string.Format(statusPattern, current, max);
            // Changed uses a green fill. Both completed modes use yellow.
            if(mode == QuestColors.Modes.Changed)this.GetComponentInAnchestorsByName<Image>("img_SliderFill").sprite = SpriteResources.Instance.GetFillBarFill(Tints.Green);
            else this.GetComponentInAnchestorsByName<Image>("img_SliderFill").sprite = SpriteResources.Instance.GetFillBarFill(Tints.Yellow);
        }
        protected void SetDescription(string languageKey, Color color)
        {
            this.GetComponentInAnchestorsByName<Text>("txt_Description").color = color;
            this.GetComponentInAnchestorsByName<Language.LanguageRefresher>("txt_Description").SetLanguageId("questGoal_" + languageKey);
        }
        protected void SetQuestCompleted()
        {
            SetBackground(QuestColors.Modes.QuestCompleted);
            this.GetComponentInAnchestorsByName<Language.LanguageRefresher>("txt_Description").SetLanguageId("quest_Completed");
            // The completed row reuses the Changed colour for its description and status text.
            this.GetComponentInAnchestorsByName<Text>("txt_Description").color = QuestColors.Colors[QuestColors.Modes.Changed];
            this.GetComponentInAnchestorsByName<Text>("txt_Reward").gameObject.SetActive(false);
            this.GetComponentInAnchestor<Slider>().gameObject.SetActive(false);
            this.GetComponentInAnchestorsByName<Image>("img_Reward").gameObject.SetActive(false);
            this.GetComponentInAnchestorsByName<Text>("txt_QuestStatus").text = LanguageLoader.Instance.GetTranslation("quest_NewAt");
            this.GetComponentInAnchestorsByName<Text>("txt_QuestStatus").color = QuestColors.Colors[QuestColors.Modes.Changed];
            // Widens the status text's right edge, because the slider beside it is hidden above.
            this.GetComponentInAnchestorsByName<RectTransform>("txt_QuestStatus").offsetMax = new Vector2(40,0);
            this.GetComponentInAnchestorsByName<Outline>("txt_QuestStatus").enabled = false;
        }
        protected static Sprite Load(string name)
        {
            return null;
        }
        #endregion
        private void Update() {
            if(star == null)return;
            // Moves 10% of the remaining distance each frame, so a scale of 2 with rest scale 1
            // goes 1.9, 1.81 and so on. It stops once Unity's approximate Vector3 comparison
            // counts the two as equal.
            if(star.localScale != starScale)star.localScale = Vector3.Lerp(star.localScale, starScale , .1f);
        }
        #endregion
    }
}
