/*
 * A toggle that greys out its own content and shows an overlay panel while switched on; each click
 * flips the state and restyles the button.
 */
using System.Linq;
using PelnoLor.Language;
using UnityEngine;
using UnityEngine.UI;

namespace PelnoLor.UI
{
    [RequireComponent(typeof(Button))]
    [RequireComponent(typeof(Image))]
    public class FirstGoSwitch : UIItem
    {
        private bool switchedOn;

        private static readonly Color switchActive;

        public FirstGoSwitch()
        {
        }

        private void OnClick()
        {
            this.switchedOn = !this.switchedOn;
            // On: tinted with switchActive, content at half opacity, shadows off and panel_Overlay
            // shown; off restores white, full opacity and shadows.
            base.GetComponent<Image>().color = (this.switchedOn ? FirstGoSwitch.switchActive : Color.white);
            base.GetComponentInChildren<CanvasGroup>(true).alpha = this.switchedOn ? 0.5f : 1f;
            foreach (Shadow shadow in base.GetComponentsInChildren<Shadow>().ToList<Shadow>())
            {
                shadow.enabled = !this.switchedOn;
            }
            this.GetComponentInAnchestorsByName<LanguageRefresher>("panel_Overlay").gameObject.SetActive(this.switchedOn);
        }

        static FirstGoSwitch()
        {
            // Blends the parsed colour a quarter of the way toward white.
            FirstGoSwitch.switchActive = Color.Lerp(StringExtension.ParseColor("#FFFFFF00"), Color.white, 0.25f);
        }

        protected override void Awake()
        {
            base.Awake();
            base.GetComponent<Button>().onClick.AddListener(this.OnClick);
        }
    }
}
