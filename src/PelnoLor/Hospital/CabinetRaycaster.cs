/*
 * Casts a ray from the main camera through the tap, collects the interactable IClick components on
 * every collider hit within Depth, and clicks each one.
 */
using System.Collections.Generic;
using UnityEngine;
using PelnoLor.Core;
using PelnoLor.Events;

namespace PelnoLor.Hospital {
	/// <summary>
	/// Finds the medicine cabinets (layer 10) under a tap and clicks them.
	/// </summary>
	public class CabinetRaycaster : Raycaster<IClick>, IClick {

		public override IClick[] RaycastAll(Vector3 screenPosition) {
			if (Interactable == false) {
				return null;
			}

			List<IClick> outObjects = new List<IClick>();

			Ray ray = Camera.main.ScreenPointToRay(screenPosition);
			// The mask 1024 is bit 10, so only colliders on layer 10 are hit.
			RaycastHit[] hits = Physics.RaycastAll(ray, Depth, 1024);

			foreach (RaycastHit rayHit in hits) {
				foreach (Component com in rayHit.collider.GetComponents<Component>()) {
					if (com is IClick && (com as IClick).Interactable) {
						outObjects.Add(com as IClick);
					}
				}
			}

			return outObjects.ToArray();
		}

		public void OnClick(Vector3 pos) {
			IClick[] objects = RaycastAll(pos);

			// Null means this raycaster is not interactable, while an empty array simply clicks
			// nothing.
			if (objects == null) {
				return;
			}

			foreach (IClick click in objects) {
				click.OnClick(pos);
			}
		}
	}
}
