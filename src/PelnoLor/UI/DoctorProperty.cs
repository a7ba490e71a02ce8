/*
 * Widget for one doctor attribute or specification: type-based icon and background, a fill bar and
 * a level label. A factory picks the matching prefab, instantiates it, names it and runs Setup. In
 * upgrade mode the widget shows a full bar and "+1" instead of the current level.
 */
using UnityEngine;
using UnityEngine.UI;
using NonPlayerCharacter.Doctors;

namespace PelnoLor.UI
{
	public class DoctorProperty : UIItem
	{
		Image icon;
		Image background;
		Image fill;
		Text level;

		protected override void Awake()
		{
			base.Awake();
			background = this.GetComponentInAnchestorsByName<Image>("img_Background");
			icon = this.GetComponentInAnchestorsByName<Image>("img_Icon");
			fill = this.GetComponentInAnchestorsByName<Image>("img_Fill");
			level = this.GetComponentInAnchestorsByName<Text>("txt_Level");
		}

		public void Setup(IDoctorProperty property, bool isUpgrade = false)
		{
			icon.sprite = SpriteResources.Instance.GetDoctorPropertyIcon(property.Type);
			background.sprite = SpriteResources.Instance.GetDoctorPropertyBackground(property.Type);

			fill.sprite = SpriteResources.Instance.GetDoctorPropertyFill(property.Type);
			// Outside upgrade mode the bar shows NormalizedLevel, e.g. 0.4.
			fill.fillAmount = isUpgrade ? 1f : property.NormalizedLevel + (isUpgrade ? (1f / property.MaxLevel) : 0f);
			level.text = isUpgrade ? "+1" : property.Level.ToString();
		}
	}

	public  static class DoctorPropertyFactory
	{
		const string path = "Prefabs/UI/Dialogs/Doctor/Properties/";

		public static DoctorProperty Create(IDoctorProperty property, bool isUpgrade = false)
		{
			GameObject go = null;

			// Attribute objects use the attribute prefab; every other property uses the
			// specification prefab.
			if(property is Attribute)
				go = PrefabResources.Instance.Get(path + "panel_Attribute");
			else
				go = PrefabResources.Instance.Get(path + "panel_Specification");

			GameObject attributePanel = UnityEngine.Object.Instantiate(go);
			attributePanel.name = GetName(property);
			DoctorProperty doctorProperty = attributePanel.GetComponent<DoctorProperty>();
			doctorProperty.Setup(property, isUpgrade);
			return doctorProperty;
		}

		public static string GetName(IDoctorProperty property)
		{
			// Joins "panel_", the property's runtime class name and its Type passed through
			// FromUnderscoreToCamelCase.
			return "panel_" + property.GetType().Name + string.Empty + property.Type.FromUnderscoreToCamelCase();
		}
	}
}
