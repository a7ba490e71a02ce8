/*
 * Confirms quitting: Yes saves the game and exits the application, while No just closes the
 * dialog.
 */
using UnityEngine;
using UnityEngine.UI;


namespace PelnoLor.UI
{
    public class QuitGameDialog : Dialog
    {
        protected override void InitializeCustom()
        {
            this.GetComponentInAnchestorsByName<Button>("btn_Yes").onClick.AddListener(OnQuit);
            this.GetComponentInAnchestorsByName<Button>("btn_No").onClick.AddListener(Close);
        }

        /// <summary>
        /// Saving comes before Application.Quit so progress is kept.
        /// </summary>
        private void OnQuit()
        {

            SaveHandler.Module.Save();
            Application.Quit();
        }
    }
}
