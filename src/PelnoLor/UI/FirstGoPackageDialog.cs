/*
 * Shows the localized store price of the starter pack product each time this dialog opens, and
 * starts its purchase through the payment manager when the buy button is clicked.
 */
using PelnoLor.Language;
using PelnoLor.Payment;
using UnityEngine;
using UnityEngine.UI;

namespace PelnoLor.UI
{
	public class FirstGoPackageDialog : Dialog
	{
		protected override void InitializeCustom()
		{
			this.GetComponentInAnchestorsByName<Button>("btn_Buy").onClick.AddListener(OnClickedBuy);

			Opened += OnOpened;
		}

		private void OnOpened(Dialog trigger)
		{
			// The handler receives the dialog that opened, so events raised for other dialogs are
			// ignored here.
			if (trigger != this)
			{
				return;
			}
			SetText();
		}

		private void SetText()
		{
			var product = PaymentManager.Instance.GetProduct("khmstarterpack");
			if (product != null)
			{
				this.GetComponentInAnchestorsByName<Text>("txt_Price").text = product.metadata.localizedPriceString;
			}
			else
			{
				this.GetComponentInAnchestorsByName<Text>("txt_Price").text = "n/A";
			}
		}

		private void OnClickedBuy()
		{
			PaymentManager.Instance.Purchase("khmstarterpack");
		}
	}
}
