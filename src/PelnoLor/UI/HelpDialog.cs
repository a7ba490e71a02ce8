/*
 * Builds a fold-out help list from an observation section, a separator and a special treatment
 * section whose texts are filled with game constants, and keeps at most one section open. Show
 * opens the dialog on a named section and, when tutorialEnabled is true, may first show a tutorial
 * panel. FoldIn closes all sections, while FoldOut toggles the section owning a clicked header
 * button; disabling the dialog hides the tutorial and folds everything in.
 */
using System.Collections.Generic;
using PelnoLor.Exception;
using PelnoLor.Language;
using PelnoLor.Prototype;
using UnityEngine;
using UnityEngine.UI;

namespace PelnoLor.UI
{
	public class HelpDialog : Dialog
	{
		private VerticalLayoutGroup items;

		/// <summary>
		/// These static fields are loaded once and shared by all instances.
		/// </summary>
		private static GameObject seperatorPrefab;
		private static List<string> validContent;

		
		protected override void InitializeCustom()
		{
			if (seperatorPrefab == null)
			{
				seperatorPrefab = PrefabResources.Instance.Get("Prefabs/UI/Dialogs/Help/panel_Seperator");
			}
			if (validContent == null)
			{
				validContent = new List<string>() {
					"SpecialTreatment",
					"Observation"
				};
			}

			// The list is built only while items is still unset.
			if (items == null)
			{
				SetItems();
			}

			var buttons = items.GetComponentsInChildren<Button>();
			for (int x = 0; x < buttons.Length; x++)
			{
				var btn = buttons[x];
				// btn is declared inside the loop, so each listener captures its own button.
				btn.onClick.AddListener(() =>
				{
					FoldOut(btn);
				});
			}
			gameObject.SetActive(false);
		}

		#region Item Setup


		private void OnDisable()
		{
			// Runs when the dialog is hidden, so the next opening starts with the tutorial hidden
			// and all sections folded.
			this.GetComponentInAnchestorsByName<RectTransform>("panel_Tutorial").gameObject.SetActive(false);
			FoldIn();
		}

		/// <summary>
		/// Sets the content holder for reset mechanic.
		/// </summary>
		private void SetItems()
		{
			items = this.GetComponentInAnchestor<VerticalLayoutGroup>();
			if (items == null)
			{
				throw new UIException("Unable to find VerticalList! " + this);
			}
			LoadItems();
			FoldIn();
		}

		private void LoadItems()
		{
			var prefab = PrefabResources.Instance.Get("Prefabs/UI/Dialogs/Help/panel_Observation");
			GameObject instance;
			if (prefab != null)
			{
				instance = Instantiate(prefab);
				instance.transform.SetParent(items.transform, false);
				instance.name = instance.name.Replace("(Clone)", string.Empty);
			}

			instance = Instantiate(seperatorPrefab);
			instance.transform.SetParent(items.transform, false);
			instance.name = instance.name.Replace("(Clone)", string.Empty);

			prefab = PrefabResources.Instance.Get("Prefabs/UI/Dialogs/Help/panel_SpecialTreatment");
			if (prefab != null)
			{
				instance = Instantiate(prefab);
				instance.transform.SetParent(items.transform, false);
				instance.name = instance.name.Replace("(Clone)", string.Empty);

				var txt = instance.GetComponentInAnchestorsByName<Text>("txt_SpecialTreatmentDescription");
				// Each text initially holds a translation key; it is replaced by the translated
				// format string filled with constants, e.g. a ChiefDoctorBonusReward of 0.25 is
				// shown as 25.
				txt.text = string.Format(LanguageLoader.Instance.GetTranslation(txt.text), Constants.Instance.Get("ChiefDoctorBonusReward") * 100f);

				txt = instance.GetComponentInAnchestorsByName<Text>("txt_BonusPinDescription");
				txt.text = string.Format(LanguageLoader.Instance.GetTranslation(txt.text), ((int)Constants.Instance.Get("ChiefDoctorPinImpact")).ToGameTimeExtended(), Constants.Instance.Get("ChiefDoctorPinReward"));

				txt = instance.GetComponentInAnchestorsByName<Text>("txt_BreakDescription");
				txt.text = string.Format(LanguageLoader.Instance.GetTranslation(txt.text), ((int)Constants.Instance.Get("ChiefDoctorCoolDown")).ToGameTimeExtended());
			}
		}

		#endregion

		#region View Manipulation

		private void FoldIn()
		{
			// GetComponentInChildren returns the list's own RectTransform first, and enumerating
			// it walks its direct children; entries without children are skipped.
			foreach (RectTransform item in items.GetComponentInChildren<RectTransform>())
			{
				if (item.childCount == 0)
				{
					continue;
				}
				item.GetComponentInAnchestorsByName<RectTransform>("panel_Content").gameObject.SetActive(false);
				item.GetComponentInAnchestorsByName<RectTransform>("panel_LayoutFoldOut").gameObject.SetActive(true);
				item.GetComponentInAnchestorsByName<RectTransform>("panel_LayoutFoldIn").gameObject.SetActive(false);
			}
		}

		private void FoldOut(Button trigger)
		{
			// Check was open
			var wasOpen = trigger.transform.parent.parent.GetComponentInAnchestorsByName<RectTransform>("panel_Content").gameObject.activeSelf;
			// Close
			FoldIn();
			// A section that was open stays closed after FoldIn, so clicking an open header closes
			// it; the panel_Content lookup starts two levels above the button.
			if (wasOpen)
			{
				return;
			}
			// Open
			trigger.transform.parent.parent.GetComponentInAnchestorsByName<RectTransform>("panel_Content").gameObject.SetActive(true);
			trigger.GetComponentInAnchestorsByName<RectTransform>("panel_LayoutFoldOut").gameObject.SetActive(false);
			trigger.GetComponentInAnchestorsByName<RectTransform>("panel_LayoutFoldIn").gameObject.SetActive(true);
		}

		#endregion

		// Call
		public void Show(string content, bool tutorialEnabled = true)
		{
			// Make sure it exists
			if (!validContent.Contains(content))
			{
				return;
			}

			if (tutorialEnabled)
			{
				// For Observation, the tutorial panel appears only while the player's unlock flag
				// is unset, and the flag is then set.
				if (content.Equals("Observation") && !GameController.Instance.Player.UnlockedObservation)
				{
					GameController.Instance.Player.UnlockedObservation = true;
					this.GetComponentInAnchestorsByName<RectTransform>("panel_Tutorial").gameObject.SetActive(true);
				}
				if (content.Equals("SpecialTreatment") && !SaveHandler.Module.Get("UnlockedSpecialTreatment", false))
				{
					SaveHandler.Module.Get("UnlockedSpecialTreatment", true);
					this.GetComponentInAnchestorsByName<RectTransform>("panel_Tutorial").gameObject.SetActive(true);
				}
			}

			// Sections are found by the name panel_<content>, matching the prefab names whose
			// (Clone) suffix LoadItems strips.
			var item = items.GetComponentInAnchestorsByName<RectTransform>("panel_" + content);
			if (item == null)
			{
				return;
			}
			// Open
			Open();
			FoldOut(item.GetComponentInChildren<Button>());
		}
	}
}
