/*
 * Shows how much XP is needed for the next level, or the raw XP at level 170. It refreshes on
 * every player change and plays a sound when it opens and when it closes.
 */
using PelnoLor.Core;

using PelnoLor.Language;

using UnityEngine.UI;

namespace PelnoLor.UI
{

    public class XpInfoDialog: Dialog

    {

        private LanguageRefresher language;

        protected override void InitializeCustom()

        {

            language = GetComponentInAnchestor<LanguageRefresher>();

            gameObject.SetActive(false);

            // The text is updated on each player change, not only when the dialog opens.
            GameController.Instance.Player.Changed += SetInformation;

            Opened += (trigger) => { if (this == trigger) SoundManager.Instance.InvokeSound(SoundManager.Sounds.XPInfoIn); };

            Closed += (trigger) => { if (this == trigger) SoundManager.Instance.InvokeSound(SoundManager.Sounds.XPInfoOut); };
        }

        public void SetInformation(Player player)

        {

            if (player.Level == PlayerLevel.Level170)

            {

                this.GetComponentInAnchestorsByName<Text>("txt_XpInfo").text = player.Xp + " XP";
            }

            else

            {

                // The hint gets the missing XP and the next level number; e.g. RequiredXp 500, Xp
                // 320.7 and level 12 give 180 and 13.
                language.SetLanguageId("txt_NextLevelHint", player.RequiredXp - (int)player.Xp, ((int)player.Level) + 1);
            }
        }
    }
}
