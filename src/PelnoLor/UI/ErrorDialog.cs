using PelnoLor.Language;
using UnityEngine;
using UnityEngine.UI;

namespace PelnoLor.UI
{
	/// <summary>
	/// Class <c>ErrorDialog</c> models the error handling dialog.
	/// </summary>
	class ErrorDialog : MonoBehaviour
	{
		/// <summary>
		/// Method <c>Start</c> is called after instantiation of the object and adds the button onclick events.
		/// </summary>
		private void Start()
		{
			this.GetComponentInAnchestorsByName<Button>("btn_Ok").onClick.AddListener(OnClickedOk);
			if (Application.systemLanguage != SystemLanguage.German)
			{
				this.GetComponentInAnchestorsByName<Text>("txt_Message").text = "Oh no... an error occurred!\r\n\r\nPlease contact our support team.";
				this.GetComponentInAnchestorsByName<Text>("txt_Ok").text = "to support";
			}
		}
		/// <summary>
		/// Method <c>Open</c> displays the error as well as the playerId in the UI.
		/// </summary>
		public void Open(int errorcode)
		{
			this.GetComponentInAnchestorsByName<Text>("txt_UserId").text = "UserId : " + GameController.Instance.Player.UserId.ToString();
			this.GetComponentInAnchestorsByName<Text>("txt_Errorcode").text = (Application.systemLanguage == SystemLanguage.German ? "Fehlercode : " : "Errorcode : ") + errorcode.ToString();
		}
		/// <summary>
		/// Method <c>OnClickedOk</c> opens the support tool page in the user browser.
		/// </summary>
		private void OnClickedOk()
		{
			// Open browser page
			string culture;
			switch (Application.systemLanguage)
			{
				case SystemLanguage.Dutch:
					culture = "nl";
					break;
				case SystemLanguage.French:
					culture = "fr";
					break;
				case SystemLanguage.German:
					culture = "de";
					break;
				case SystemLanguage.Hungarian:
					culture = "hu";
					break;
				case SystemLanguage.Italian:
					culture = "it";
					break;
				case SystemLanguage.Polish:
					culture = "pl";
					break;
				case SystemLanguage.Romanian:
					culture = "ro";
					break;
				case SystemLanguage.Spanish:
					culture = "es";
					break;
				default:
					culture = "en";
					break;
			}
			Application.OpenURL($"https://support.example/{culture}/reports/113?isApp=1");
		}
	}
}
