/*
 * Shows a message with a title, a mood image and an OK button that closes the dialog. SetMood
 * shows only the image matching the mood; SetText and SetTitle write to the first text element
 * with the matching name.
 */
using System.Linq;

using UnityEngine;

using UnityEngine.UI;

namespace PelnoLor.UI
{

    public class Tooltip : Dialog
    {

        public enum Moods
        {

            Good,

            Normal,

            Bad,
        }

        protected override void InitializeCustom()

        {

            (from b in GetComponentsInAnchestors<Button>()

             where b.name == "btn_OK"

             select b).FirstOrDefault().onClick.AddListener(Close);
        }

        public void SetMood(Moods mood)

        {

            // Inactive images are included so a hidden mood can be shown again.
            foreach (Image child in from g in GetComponentsInChildren<Image>(true)

                                    where g.transform.parent.name == "panel_Moods"

                                    select g)

            {

                // The image named after the mood stays active, e.g. Moods.Bad keeps only
                // img_MoodBad; every other mood image is hidden.
                child.gameObject.SetActive(child.name.Equals("img_Mood" + mood));
            }
        }

        public void SetText(string text)

        {

            (from txt in GetComponentsInChildren<Text>()
             where txt.name == "txt_Message"
             select txt).FirstOrDefault().text = text;
        }

        public void SetTitle(string text)

        {

            (from txt in GetComponentsInChildren<Text>()
             where txt.name == "txt_Title"
             select txt).FirstOrDefault().text = text;
        }
    }
}
