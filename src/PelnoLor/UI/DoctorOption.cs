/*
 * A selectable upgrade choice in a group where one option is selected at a time. Every live
 * instance is kept in a static list. Select clears all flags, sets its own, and raises the static
 * Selected event. Each instance listens to both Selected and Deselected and redraws its sprite and
 * hint from its own flag.
 */
using UnityEngine;
using UnityEngine.UI;
using PelnoLor.Hospital;
using NonPlayerCharacter.Doctors;
using System.Collections.Generic;

namespace PelnoLor.UI
{
	public class DoctorOption : UIItem
	{
		bool isSelected;
		IDoctorProperty property;

		public delegate void SelectionDelegate(IDoctorProperty property);
		public static event SelectionDelegate Selected;
		public static event SelectionDelegate Deselected;

		public bool IsSelected
		{
			get
			{
				return isSelected;
			}

			set
			{
				isSelected = value;
			}
		}

		protected override void Awake()
		{
			base.Awake();
			Button button = GetComponentInChildren<Button>();
			button.onClick.AddListener(this.Select);
			button.transition = Selectable.Transition.SpriteSwap;
			Selected += this.OnChanged;
			Deselected += this.OnChanged;
			// Registered here and removed in OnDestroy, so the list holds only live options.
			options.Add(this);
		}

		void OnDestroy()
		{
			options.Remove(this);
			Selected -= this.OnChanged;
			Deselected -= this.OnChanged;
		}

		public void Setup(IDoctorProperty param)
		{
			property = param;
			string key = "txt_UpgradeHintSpecification";

			// Attributes get a key built from their type, e.g. a Type printing as Stamina gives
			// txt_UpgradeHintStamina. Specifications share one key.
			if(property is Attribute)
				key = "txt_UpgradeHint" + property.Type;

			this.GetComponentInAnchestorsByName<Language.LanguageRefresher>("txt_Hint").SetLanguageId(key);
		}

		void OnChanged(IDoctorProperty property)
		{
			ApplySprite(isSelected);
			this.GetComponentInAnchestorsByName<RectTransform>("panel_Hint").gameObject.SetActive(isSelected);
		}

		public void Select()
		{
			// Selecting an option that is already selected raises no event.
			if (IsSelected)
				return;

			options.ForEach(o => o.IsSelected = false);
			IsSelected = true;

			if (Selected != null)
				Selected(property);
		}

		public static void Deselect()
		{
			options.ForEach(o => o.IsSelected = false);

			// Every option is first set to the yellow sprite. The Deselected event then runs
			// OnChanged on each option, which redraws it from its now false flag, so all end green
			// with hints hidden.
			options.ForEach(o => o.ApplySprite(true));

			if (Deselected != null)
				Deselected(null);
		}

		/// <summary>
		/// Yellow sprite when selected, green otherwise.
		/// </summary>
		void ApplySprite(bool selected)
		{
			Sprite sprite = null; 

			if (selected)
				sprite = SpriteResources.Instance.GetFromPath("Art/Buttons/btn_SquareMediumYellowDefault");
			else
				sprite = SpriteResources.Instance.GetFromPath("Art/Buttons/btn_SquareMediumGreenDefault");

			this.GetComponentInAnchestorsByName<Image>("btn_DoctorOption").sprite = sprite;
		}

		static List<DoctorOption> options = new List<DoctorOption>();
	}
}
