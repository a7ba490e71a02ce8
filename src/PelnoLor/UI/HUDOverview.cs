/*
 * HUD panel toggled by its child buttons btn_Quickview and btn_CloseOverview; each press fires the
 * Animator trigger "Enable" or "Disable" and flips IsOpen.
 */
using UnityEngine;
using UnityEngine.UI;

namespace PelnoLor.UI
{
    public class HUDOverview : HUDItem
    {
        private Button[] buttons;

        public HUDOverview()
       : base()
        { }

        public override void Initialize()
        {
            if (!IsInitialized)
            {
                // Any exception, including the ExitGUIException thrown when no child Button is
                // found, is swallowed before IsInitialized is set, so a later Initialize call
                // tries again.
                try
                {
                    this.buttons = this.GetComponentsInChildren<Button>();
                    if (this.buttons.Length == 0 || this.buttons == null) throw new ExitGUIException();

                    foreach (var botton in this.buttons)
                    {
                        switch (botton.name)
                        {
                            case "btn_CloseOverview":
                            case "btn_Quickview":
                                botton.onClick.AddListener(OpenOrClose);
                                break;
                            default: break;
                        }
                    }
                    this.IsOpen = false;

                    IsInitialized = true;
                }
                catch (System.Exception)
                {}
            }
        }

        private void OpenOrClose()
        {
            if (IsOpen)
                this.Close();
            else
                this.Open();
            // IsOpen flips after the trigger is chosen from its old value, so a closed panel fires
            // "Enable".
            this.IsOpen = !this.IsOpen;
        }

        public override void Open()
        {
            var anim = this.GetComponent<Animator>();
            anim.SetTrigger("Enable");
        }

        public override void Close()
        {
            var anim = this.GetComponent<Animator>();
            anim.SetTrigger("Disable");
        }

    }
}
