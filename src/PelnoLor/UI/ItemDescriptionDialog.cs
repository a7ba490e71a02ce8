/*
 * Shows a medicine item's translated name and its bonus time factor as a percent, and remembers
 * which item was clicked until ResetItem clears it and hides the dialog.
 */
using PelnoLor.Medicine;
using UnityEngine;
using UnityEngine.UI;

namespace PelnoLor.UI
{
	public class ItemDescriptionDialog : Dialog
	{
		private Text title, time;

		public MedicineItem ClickedItem { get; private set; }

		protected override void InitializeCustom()
		{
			title = this.GetComponentInAnchestorsByName<Text>("txt_ItemTitle");
			time = this.GetComponentInAnchestorsByName<Text>("txt_ItemTime");
			// Text references are cached once, and the dialog stays hidden until Setup shows it.
			gameObject.SetActive(false);
		}

		public void Setup(MedicineData data, MedicineItem clickedItem)
		{
			title.text = Language.LanguageLoader.Instance.GetTranslation(data.Prototype.Name);
			time.text = data.Quality.BonusTimeFactor.ToPercent();
			ClickedItem = clickedItem;
			gameObject.SetActive(true);
		}

		public void ResetItem()
		{
			ClickedItem = null;
			gameObject.SetActive(false);
		}
	}
}
