/*
 * Shows one achievement row. Setup stores the achievement, reads whether it was already collected
 * and whether currentAmount reaches its Amount, then fills the icon, tier, localized texts, reward
 * panels and progress. When the achievement is completed but not collected, the collect button
 * replaces the progress bar and gets a sparkle effect and a wiggle coroutine. OnClick records the
 * collection, plays reward and star effects, enlarges the level star, stops the wiggle and calls
 * Refresh, which rebuilds the row from the active achievement with the same condition. Update then
 * eases the star back to its saved scale.
 */
#region

using System.Linq;
using PelnoLor.Core;
using PelnoLor.Language;
using PelnoLor.Prototype;
using UnityEngine;
using UnityEngine.UI;

#endregion

namespace PelnoLor.UI
{
    public class AchievementItem : UIItem
    {
        private bool hasBeenCollected;
        private bool isCompleted;
        private Achievement prototype;
        private GameObject effect;
        private Coroutine wiggleRoutine;
        private RectTransform star;
        private Vector3 starScale;
        

        /// <summary>
        /// True only for a completed achievement that has not been collected; it decides whether
        /// the button or the progress bar is shown.
        /// </summary>
        private bool canBeCollected
        {
            get { return !hasBeenCollected && isCompleted; }
        }


        protected override void Awake()
        {
            base.Awake();
            // The star's scale is captured once here so that Update knows the resting size to
            // return to after OnClick enlarges it.
            star = GetComponentInAnchestorsByName<RectTransform>("panel_Level");
            starScale = star.localScale;
            GetComponentInAnchestorsByName<Button>("btn_Collect").onClick.AddListener(OnClick);
        }


        public void Setup(Achievement achievement, float currentAmount)
        {
            prototype = achievement;
            hasBeenCollected = GameLogger.CollectedAchievement(achievement);
            isCompleted = achievement.Amount <= currentAmount;

            SetIcon(achievement.Condition);
            SetTier(achievement.Tier);
            SetHeader("achievementName_" + achievement.Condition);
            SetDescription("achievementDescription_" + achievement.Condition);
            SetRewards(achievement.Reward);
            SetProgress(currentAmount, achievement.Amount);
        }


        private void Refresh()
        {
            string condition = prototype.Condition;
            // Looks the achievement up again by condition after collecting, so the row shows
            // whichever active achievement now holds that condition; Setup then re-reads its
            // collected state and its current amount.
            prototype = GameLogger.GetCurrentlyActiveAchievements().Where(a => a.Condition == condition).FirstOrDefault();
            Setup(prototype, GameLogger.Get(prototype.Condition));
        }

        private void Update()
        {
            if(star == null)
            {
                return;
            }

            if(star.localScale != starScale)
            {
                // Moves a tenth of the remaining gap each frame; with a resting scale of 1, a
                // scale of 2.5 becomes 2.35 after one frame.
                star.localScale = Vector3.Lerp(star.localScale, starScale, 0.1f);
            }
        }

        private void OnClick()
        {
            // Ignores clicks made before completion or after the reward was already collected.
            if (!canBeCollected)
            {
                return;
            }
            GameLogger.CollectAchievement(prototype);

            EffectLayer.Instance.Generate((int)prototype.Reward.Value, prototype.Reward.Currency.ToString(),
                GetComponentInAnchestorsByName<RectTransform>("btn_Collect"), null);

            EffectFactory.Create(EffectFactory.Types.Star, GetComponentInAnchestorsByName<RectTransform>("txt_Level"));

            star.localScale = Vector3.one * 2.5f;

            if (effect != null)
            {
                Destroy(effect);
            }

            if (wiggleRoutine != null)
            {
                StopCoroutine(wiggleRoutine);
                wiggleRoutine = null;
            }

            // Resets any tilt left behind by the stopped wiggle coroutine.
            GetComponentInAnchestorsByName<RectTransform>("btn_Collect").localRotation =
                Quaternion.Euler(0f, 0f, 0f);

            Refresh();
        }


        private void SetIcon(string condition)
        {
            Sprite sprite = SpriteResources.Instance.GetCareerIcon(condition);
            GetComponentInAnchestorsByName<Image>("img_AchievementIcon").sprite = sprite;
            GetComponentInAnchestorsByName<RectTransform>("img_AchievementIcon").sizeDelta = new Vector2(sprite.rect.width, sprite.rect.height);
        }


        private void SetTier(int tier)
        {
            GetComponentInAnchestorsByName<Text>("txt_Level").text = tier.ToString();
        }


        private void SetHeader(string languageId)
        {
            GetComponentInAnchestorsByName<LanguageRefresher>("txt_Header").SetLanguageId(languageId);
        }


        private void SetDescription(string languageId)
        {
            GetComponentInAnchestorsByName<LanguageRefresher>("txt_Description").SetLanguageId(languageId);
        }


        private void SetRewards(params Price[] rewards)
        {
            // Only two reward panels exist; Setup passes a single reward, so panel_Reward1 is
            // filled and panel_Reward2 is hidden.
            for (int i = 0; i < 2; i++)
            {
                if (i < rewards.Length)
                {
                    GetComponentInAnchestorsByName<RectTransform>("panel_Reward" + (i + 1)).gameObject.SetActive(true);
                    GetComponentInAnchestorsByName<Text>("txt_Reward" + (i + 1) + "Amount").text = rewards[i].Value.ToCurrency();
                    GetComponentInAnchestorsByName<Image>("img_Reward" + (i + 1) + "Icon").sprite = SpriteResources.Instance.Get(rewards[i].Currency.ToString());
                }
                else
                {
                    GetComponentInAnchestorsByName<RectTransform>("panel_Reward" + (i + 1)).gameObject.SetActive(false);
                }
            }
        }


        private void SetProgress(float current, float required)
        {
            Text textProgress = GetComponentInAnchestorsByName<Text>("txt_Level");

            // canBeCollected already implies isCompleted, so tint 0 is used for every completed
            // achievement and tint 2 for every other one.
            Sprite background = SpriteResources.Instance.GetSlotBackground((Tints) ((canBeCollected || isCompleted) ? 0 : 2));
            GetComponentInAnchestorsByName<Image>("img_Background").sprite = background;

            GetComponentInAnchestorsByName<Button>("btn_Collect").gameObject.SetActive(canBeCollected);
            GetComponentInAnchestorsByName<Slider>("slider_Progressbar").gameObject.SetActive(!canBeCollected);

            if (!canBeCollected)
            {
                // With 3 of 10 done, the bar sits at 0.3 and the text reads 3/10.
                GetComponentInAnchestorsByName<Slider>("slider_Progressbar").value = current / required;
                GetComponentInAnchestorsByName<Text>("txt_Progess").text = string.Format("{0}/{1}", current, required);
            }
            else
            {
                effect = EffectFactory.Create(EffectFactory.Types.Sparkle, Transform);
                // Keeps a single wiggle running when Setup is called again while the achievement
                // is still collectable.
                if (wiggleRoutine != null) return;
                wiggleRoutine = StartCoroutine(EffectFactory.WiggleWiggleWiggle(
                    GetComponentInAnchestorsByName<RectTransform>("btn_Collect"), () => true));
            }
        }
    }
}
