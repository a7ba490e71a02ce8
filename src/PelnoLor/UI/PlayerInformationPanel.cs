/*
 * Keeps every PlayerInformationFillBar in step with the player. Start collects the bars and pushes
 * the current player into each, and every later Player.Changed event is forwarded to each bar's
 * Reset. The icon properties find their RectTransforms by name on first use and cache them.
 */
using System.Collections.Generic;

using UnityEngine;
using PelnoLor.Core;

namespace PelnoLor.UI
{
    public class PlayerInformationPanel : UIItem
    {
        RectTransform expirience, softCurrency, hardCurrency, generalAnimation, books;
        List<PlayerInformationFillBar> fillbars = new List<PlayerInformationFillBar>();

        public RectTransform Expirience { get { if (expirience == null) expirience = GetComponentInAnchestorsByName<RectTransform>("img_XpIcon"); return expirience; } }
        public RectTransform SoftCurrency { get { if (softCurrency == null) softCurrency = GetComponentInAnchestorsByName<RectTransform>("img_CoinsIcon"); return softCurrency; } }
        public RectTransform HardCurrency { get { if (hardCurrency == null) hardCurrency = GetComponentInAnchestorsByName<RectTransform>("img_PremIcon"); return hardCurrency; } }
        public RectTransform GeneralAnimation { get { if (generalAnimation == null) generalAnimation = GetComponentInAnchestorsByName<RectTransform>("panel_GeneralAnimationpoint"); return generalAnimation; } }
        public RectTransform Books { get { if (books == null) books = GetComponentInAnchestorsByName<RectTransform>("img_TypeIcon"); return books; } }
        
        protected override void Awake()
        {
            base.Awake();

            // Subscribed here and removed in OnDestroy. A change raised before Start reaches an
            // empty list and updates no bar.
            GameController.Instance.Player.Changed += Reset;
        }
        void Start()
        {
            fillbars.AddRange(GetComponentsInAnchestors<PlayerInformationFillBar>());
            Reset(GameController.Instance.Player);
        }
        void OnDestroy()
        {
            GameController.Instance.Player.Changed -= Reset;
        }
        void Reset(Player player)
        {
            fillbars.ForEach(f => f.Reset(player));
        }
    }
}
