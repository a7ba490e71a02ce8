/*
 * Shows one statistic row: a career icon looked up by the statistic id, a localized header under
 * the key "statistic_" plus the id, and the amount as plain text.
 */
using UnityEngine;
using UnityEngine.UI;
using PelnoLor.Entries;
using PelnoLor.Language;
using PelnoLor.Prototype;

namespace PelnoLor.UI
{
    public class StatisticItem : UIItem
    {
        #region Fields

        private StatisticEntry data;
        #endregion

        #region Methods
        public void Setup(Statistic statistic, float amount)
        {
            SetIcon(statistic.Id);
            SetHeader("statistic_" + statistic.Id);
            SetAmount(amount);
        }
        #region Setup
        private void SetHeader(string languageId)
        {
            this.GetComponentInAnchestorsByName<LanguageRefresher>("txt_Description").SetLanguageId(languageId);
        }
        private void SetAmount(float current)
        {
            this.GetComponentInAnchestorsByName<Text>("txt_Progress").text = current.ToString();
        }
        #endregion
        #region GetRequirements
        private void SetIcon(string condition)
        {
            Sprite sprite = SpriteResources.Instance.GetCareerIcon(condition);
            // Without a matching sprite, the icon keeps its previous sprite and size. Otherwise it
            // is resized to the sprite's native pixel size.
            if (sprite == null) return;
            this.GetComponentInAnchestorsByName<Image>("img_Icon").sprite = sprite;
            this.GetComponentInAnchestorsByName<RectTransform>("img_Icon").sizeDelta = new Vector2(sprite.rect.width, sprite.rect.height);
        }
        #endregion
        #endregion
    }

}
