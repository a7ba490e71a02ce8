/*
 * Shows one doctor's portrait and a widget for each of its attributes and specifications. Setup
 * sets the portrait, then builds or refreshes one DoctorProperty per attribute and per
 * specification. The widgets are cached by property object, so a repeat Setup while the panel
 * stays enabled only runs Setup again on existing widgets. OnDisable destroys them all and empties
 * the cache.
 */
using System.Collections.Generic;
using System.Linq;
using NonPlayerCharacter.Doctors;
using UnityEngine;
using UnityEngine.UI;

namespace PelnoLor.UI
{
	public class DoctorDetailPanel : UIItem
	{
		/// <summary>
		/// Keyed by the attribute or specification object itself, so reuse depends on that type's
		/// equality. A key not seen before gets a new widget.
		/// </summary>
		Dictionary<object, DoctorProperty> properties = new Dictionary<object, DoctorProperty>();

		protected override void Awake()
		{
			base.Awake();
		}

		void OnDisable()
		{
			foreach (DoctorProperty prop in properties.Values){
				Destroy(prop.gameObject);
			}

			// Emptied together with the destroys so the next Setup creates fresh widgets instead
			// of finding destroyed ones.
			properties.Clear();
		}

		public void Setup(NonPlayerCharacter.DoctorData doctor)
		{
			SetIcon(doctor);
			SetAttributes(doctor.Attributes.ToArray());
			SetSpecifications(doctor.Specifications.ToArray());
		}

		void SetIcon(NonPlayerCharacter.DoctorData doctor)
		{
			Image iconImage = this.GetComponentInAnchestorsByName<Image>("img_DoctorPortrait");
			iconImage.enabled = true;
			iconImage.raycastTarget = false;
			iconImage.sprite = SpriteResources.Instance.GetAvatar(doctor);
		}

		void SetAttributes(params Attribute[] atts)
		{
			DoctorProperty prop;
			foreach(var att in atts) {
				// Widgets for properties absent from this call are left in place.
				if(!properties.TryGetValue(att, out prop)) {
					prop = DoctorPropertyFactory.Create(att);
					prop.transform.SetParent(this.GetComponentInAnchestorsByName<RectTransform>("panel_Attributes"));
					prop.transform.localScale = Vector3.one;
					properties.Add(att, prop);
				}
				else {
					prop.Setup(att);
				}
			}
		}

		void SetSpecifications(params Specification[] specs)
		{
			// The "no specifications" text shows only when the array is empty.
			this.GetComponentInAnchestorsByName<Text>("txt_NoSpecifications").gameObject.SetActive(specs.Length == 0);

			DoctorProperty prop;
			foreach(var spec in specs) {
				if(!properties.TryGetValue(spec, out prop)) {
					prop = DoctorPropertyFactory.Create(spec);
					prop.transform.SetParent(this.GetComponentInAnchestorsByName<RectTransform>("panel_Specifications"));
					prop.transform.localScale = Vector3.one;
					properties.Add(spec, prop);
				}
				else {
					prop.Setup(spec);
				}
			}
		}
	}
}
