/*
 * Asks whether to watch a video for a time bonus and remembers the "don't show again" choice. The
 * show and close buttons raise Accepted or Denied and then close. The toggle's state is saved on
 * every close of this dialog, whichever button was used.
 */
using PelnoLor.Prototype;

using UnityEngine.UI;

namespace PelnoLor.UI
{

    public class VideoPinDialog : Dialog
    {

        public delegate void VideoPinDialogEvent();

        /// <summary>
        /// Listeners are called before the dialog closes.
        /// </summary>
        public event VideoPinDialogEvent Denied, Accepted;

        protected override void InitializeCustom()

        {

            this.GetComponentInAnchestorsByName<Button>("btn_Show").onClick.AddListener(OnClickedShow);

            // Other listeners are removed first, so the close button only raises Denied and
            // closes.
            this.GetComponentInAnchestorsByName<Button>("btn_Close").onClick.RemoveAllListeners();

            this.GetComponentInAnchestorsByName<Button>("btn_Close").onClick.AddListener(OnClickedClose);

            // The translated description gets the VideoPinValue constant filled in as shortened
            // game time.
            this.GetComponentInAnchestorsByName<Text>("txt_Description").text = string.Format(Language.LanguageLoader.Instance.GetTranslation("desc_VideoPin"), Constants.Instance.Get("VideoPinValue").ToGameTimeShortened());

            Closed += OnClosed;
        }

        private void OnClosed(Dialog trigger)

        {

            if (trigger != this) return;

            // Stores the toggle as the lowercase text "true" or "false" and saves that key right
            // away.
            SaveHandler.Module.Set("VideoPinDialogDontShowAgain", this.GetComponentInAnchestorsByName<Toggle>("panel_DontShowAgain").isOn.ToString().ToLower());

            SaveHandler.Module.Save("VideoPinDialogDontShowAgain");
        }

        private void OnClickedShow()

        {

            if (Accepted != null)

            {

                Accepted();
            }

            Close();
        }

        private void OnClickedClose()

        {

            if (Denied != null)

            {

                Denied();
            }

            Close();
        }
    }
}
