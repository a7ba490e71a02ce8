/*
 * Shows the first-go package button from level 6 until the package is bought, and opens its dialog
 * on click. Check subscribes once to level-ups, dialog closes and successful payments, and each of
 * these re-runs Check; after a dialog closes it also opens the package dialog by itself the first
 * time the button is showing.
 */
using PelnoLor.Core;
using Alvario.Modules.Core;
using Alvario.Modules.Payment;
using Alvario.Modules.SaveLoad;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;

namespace PelnoLor.UI
{
    [RequireComponent(typeof(Image))]
    [RequireComponent(typeof(Button))]
    public class FirstGoButton : UIItem
    {
        private bool isListening;

        public FirstGoButton()
        {
        }

        /// <summary>
        /// Returns whether the button is shown; the first call also hooks the three events, and
        /// isListening keeps them from being added twice.
        /// </summary>
        public bool Check()
        {
            if (!this.isListening)
            {
                GameController.Instance.Player.LeveledUp += new Player.PlayerEvent(this.OnLevelUp);
                Dialog.Closed += new Dialog.DialogEvent(this.OnDialogClosed);
                ModuleManager.GetModule<IPaymentModule>().OnPaymentSuccessfully += new PaymentPurchaseCallback(this.OnPaymentSucessfully);
                this.isListening = true;
            }
            bool level = GameController.Instance.Player.Level >= 6;
            // A bought package hides the button for good, whatever the level.
            level = level & !SaveHandler.Module.Get<bool>("BoughtFirstGoPackage", false);
            base.gameObject.SetActive(level);
            return level;
        }

        private void OnClick()
        {
            if (DialogContainer.Instance.GetOpenedDialog())
            {
                return;
            }
            DialogContainer.Instance.Get<FirstGoPackageDialog>().Open();
        }

        private void OnDialogClosed(Dialog d)
        {
            // DisplayedFirstGoPackage is saved before opening, so the automatic open happens only
            // once per save.
            if (this.Check() && !SaveHandler.Module.Get<bool>("DisplayedFirstGoPackage", false))
            {
                SaveHandler.Module.Set<bool>("DisplayedFirstGoPackage", true);
                this.OnClick();
            }
        }

        private void OnLevelUp(Player player)
        {
            this.Check();
        }

        private void OnPaymentSucessfully(Product p)
        {
            this.Check();
        }

        protected override void Awake()
        {
            base.Awake();
            base.GetComponent<Button>().onClick.AddListener(new UnityEngine.Events.UnityAction(this.OnClick));
            this.Check();
        }
    }
}
