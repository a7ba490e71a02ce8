/*
 * Promotes a sale and sends the player to the shop. Each time this dialog opens, its Opened
 * handler plays the Open animation on the speech bubble. The shop button closes this dialog, opens
 * the shop dialog and then switches it to the tab given by SaleController.
 */
using UnityEngine;
using PelnoLor.Core;
using PelnoLor.Payment;

namespace PelnoLor.UI
{
    using UnityEngine.UI;

	public class SalesDialog : Dialog
	{
		#region Constructor
		
		public SalesDialog() : base() { }
		
		#endregion
		#region UI Methods

        protected override void InitializeCustom()
        {
            transform.GetComponentInAnchestorsByName<Button>("btn_Shop").onClick.AddListener(OnClicked);

            #pragma warning disable CS0067
            Dialog.Opened += (Dialog trigger) =>
            {
                // Opened fires for every dialog, so only this dialog's opening plays the bubble
                // animation.
                if (trigger != this)
                    return;

                var speechBubbleAnimator = transform.GetComponentInAnchestorsByName<Animator>("panel_SpeechBubble");

                speechBubbleAnimator.Play("Open");
            };
            #pragma warning restore CS0067
        }
		
		#endregion
		#region Methods

        private void OnClicked()
        {
            Close();

            var shopDialog = DialogContainer.Instance.Get<ShopDialog>();

            shopDialog.Open();

            // The tab is set after Open, on the already opened shop dialog.
            shopDialog.SetTab(SaleController.Instance.ShopTabType);
        }
		
		#endregion
	} // End of class.
	
} // End of namespace.
