/*
 * Shows a button only while a sale runs, with a countdown, and opens the shop dialog on the sale's
 * tab when clicked and no other dialog is open.
 */
using PelnoLor.Core;
using UnityEngine;
using UnityEngine.UI;

namespace PelnoLor.UI
{
    public class SaleButton : UIItem
    {
        private bool isListening;

        private Text timer;

        public SaleButton()
        {
        }

        public void Check()
        {
            base.gameObject.SetActive(SaleController.Instance.IsActive);
        }

        private void OnClick()
        {
            if (DialogContainer.Instance.GetOpenedDialog())
            {
                return;
            }
            ShopDialog shopDialog = DialogContainer.Instance.Get<ShopDialog>();
            shopDialog.Open();
            shopDialog.SetTab(SaleController.Instance.ShopTabType);
        }

        protected override void Awake()
        {
            base.Awake();
            base.GetComponent<Button>().onClick.AddListener(this.OnClick);
            if (this.timer == null)
            {
                this.timer = this.GetComponentInAnchestorsByName<Text>("panel_Timer");
            }
            this.Check();
            // Reacts to sale changes; Unity stops calling Update on an inactive object, so a
            // hidden button is shown again through this event.
            SaleController.Instance.HasChanged += this.Check;
        }

        private void Update()
        {
            this.Check();
            // The timer is written only while the button is active, since the Check just before
            // may have hidden it.
            if (base.isActiveAndEnabled)
            {
                this.timer.text = NumberExtension.ToGameTimeShortest(SaleController.Instance.Remaining);
            }
        }
    }
}
