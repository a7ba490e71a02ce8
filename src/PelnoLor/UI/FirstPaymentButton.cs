/*
 * Shows the first-payment button from level 6 until a first payment is recorded, and opens its
 * dialog on click when no other dialog is open. Check hooks level-ups, dialog closes and
 * successful payments once and re-evaluates visibility on each of them.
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
    public class FirstPaymentButton : UIItem
    {
        private bool isListening;

        public FirstPaymentButton()
        {
        }

        /// <summary>
        /// Returns the visibility it applied; isListening keeps the event hooks from being added
        /// twice.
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
            // The saved BoughtFirstPayment flag hides the button regardless of level.
            level = level & !SaveHandler.Module.Get<bool>("BoughtFirstPayment", false);
            base.gameObject.SetActive(level);
            return level;
        }

        private void OnClick()
        {
            // A click while any dialog is open is ignored.
            if (DialogContainer.Instance.GetOpenedDialog())
            {
                return;
            }
            DialogContainer.Instance.Get<FirstPaymentDialog>().Open();
        }

        private void OnDialogClosed(Dialog d)
        {
            this.Check();
        }

        private void OnLevelUp(Player player)
        {
            this.Check();
        }

        protected override void Awake()
        {
            base.Awake();
            base.GetComponent<Button>().onClick.AddListener(new UnityEngine.Events.UnityAction(this.OnClick));
            this.Check();
        }

        private void OnPaymentSucessfully(Product p)
        {
            this.Check();
        }
    }
}
