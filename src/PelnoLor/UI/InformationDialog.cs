/*
 * Shows a message with a single button whose label, price or currency icon is set by callers, and
 * runs a stored action after the button closes the dialog. SetMessage always hides the currency
 * panel, so SetNotEnough sets the message before showing the currency. The command key picks the
 * opening sound, and the currency image is disabled after each close animation until SetPrice
 * enables it again.
 */
using System;
using PelnoLor.Language;
using UnityEngine;
using UnityEngine.UI;

namespace PelnoLor.UI
{
	public class InformationDialog : Dialog
	{
		/// <summary>
		/// Only compared with btn_Shop to pick the opening sound; cleared on each click.
		/// </summary>
		private string currentCommand = string.Empty;
		private Action action;

		protected override void InitializeCustom()
		{
			this.GetComponentInAnchestorsByName<Button>("btn_Action").onClick.AddListener(OnClick);
			this.GetComponentInAnchestorsByName<Button>("btn_Buy").onClick.AddListener(OnClick);
			Opened += (pDialog) =>
			{
				if (this == pDialog)
				{
					SoundManager.Instance.InvokeSound(currentCommand == "btn_Shop" ? SoundManager.Sounds.NotEnoughPopup : SoundManager.Sounds.InformationIn);
				}
			};
			Closed += (pDialog) =>
			{
				if (this == pDialog)
				{
					SoundManager.Instance.InvokeSound(SoundManager.Sounds.InformationOut);
				}
			};
		}

		public void SetMessage(string languageKey, params object[] values)
		{
			this.GetComponentInAnchestorsByName<LanguageRefresher>("txt_Message").SetLanguageId(languageKey, values);

			SetCurrency(false);
		}

		public void SetPrice(Price price)
		{
			// Switching to a price swaps the action button for the buy button; SetCommand swaps
			// them back.
			this.GetComponentInAnchestorsByName<Button>("btn_Buy").gameObject.SetActive(true);
			this.GetComponentInAnchestorsByName<Button>("btn_Action").gameObject.SetActive(false);

			this.GetComponentInAnchestorsByName<Image>("img_Currency").enabled = true;
			this.GetComponentInAnchestorsByName<Image>("img_Currency").sprite = SpriteResources.Instance.Get(price.Currency.ToString());
			// A price of zero shows the translated btn_Free text instead of 0.
			if (price.Value != 0f)
			{
				this.GetComponentInAnchestorsByName<Text>("txt_Price").text = price.Value.ToString();
			}
			else
			{
				this.GetComponentInAnchestorsByName<Text>("txt_Price").text = LanguageLoader.Instance.GetTranslation("btn_Free");
			}
		}

		public void SetIcon(Sprite sprite)
		{
			RectTransform tempCurrencyPanel = this.GetComponentInAnchestorsByName<RectTransform>("panel_Currency");
			// A null sprite hides the whole currency panel.
			tempCurrencyPanel.gameObject.SetActive(sprite != null);

			tempCurrencyPanel.GetComponentInAnchestorsByName<Image>("img_Currency").sprite = sprite;
		}

		public void SetAction(Action action)
		{
			this.action = action;
		}

		public void SetCommand(string languageKey)
		{
			currentCommand = languageKey;
			this.GetComponentInAnchestorsByName<Button>("btn_Buy").gameObject.SetActive(false);
			this.GetComponentInAnchestorsByName<Button>("btn_Action").gameObject.SetActive(true);
			this.GetComponentInAnchestorsByName<LanguageRefresher>("txt_ButtonCommand").SetLanguageId(languageKey);
		}

		private void SetCurrency(bool active, Price price = null)
		{
			this.GetComponentInAnchestorsByName<RectTransform>("panel_Currency").gameObject.SetActive(active);

			// Without a price only the panel visibility changes.
			if (price == null)
			{
				return;
			}
			SetIcon(SpriteResources.Instance.Get(price.Currency.ToString()));
			this.GetComponentInAnchestorsByName<Text>("txt_Currency").text = price.Value.ToCurrency();
		}

		public void DisableCurrency()
		{
			this.GetComponentInAnchestorsByName<Image>("img_Currency").enabled = false;
		}


		private void OnClick()
		{
			// Close happens before the action, so an action such as the shop one in SetNotEnough
			// runs with this dialog already closing.
			currentCommand = string.Empty;
			Close();

			if (action != null)
			{
				action();
			}
			else
			{
				Debug.LogWarning("No action performed!");
			}
		}

		// Has not enough

		public void SetNotEnough(Price price)
		{
			SetMessage("message_notEnoughCurrency", LanguageLoader.Instance.GetTranslation("currency_" + price.Currency.ToString()));
			SetCurrency(true, price);
			SetCommand("btn_Shop");
			// The shop action closes the opened dialog, opens the shop and selects the tab for the
			// missing currency.
			SetAction(delegate
			{
				DialogContainer.Instance.CloseOpenedDialog();
				ShopDialog dialog = DialogContainer.Instance.Get<ShopDialog>();
				dialog.Open();
				dialog.SetTab(price.Currency);
			});
			Open();
		}

		public void ShowMessage(string message)
		{
			// Calls made while the dialog is open are ignored, so a shown message is not replaced.
			if (IsOpen)
			{
				return;
			}

			SetMessage(message);
			SetCommand("btn_OK");
			SetAction(null);
			Open();
		}

		public void ShowMessage(string message, params object[] values)
		{
			if (IsOpen)
			{
				return;
			}

			SetMessage(message, values);
			SetCommand("btn_OK");
			SetAction(null);
			Open();
		}

		protected override void OnFinishedCloseAnimation()
		{
			base.OnFinishedCloseAnimation();

			// SetPrice enables the image again for the next priced use.
			DisableCurrency();
		}
	}
}
