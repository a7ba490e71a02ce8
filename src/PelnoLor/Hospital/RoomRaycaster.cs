/*
 * Tells single taps from double taps on hospital room colliders. OnClick raycasts for interactable
 * IDoubleClick components; a first hit gets OnClick and opens a 0.5 second window. OnTick counts
 * down that window. A second tap inside it triggers OnDoubleClick if the same object is hit again,
 * and OnDoubleClickInterrupted otherwise.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using PelnoLor.Core;
using PelnoLor.Events;

namespace PelnoLor.Hospital {
	public class RoomRaycaster : Raycaster<IDoubleClick>, IClick {
		
		private bool clickedOnce;
		private IDoubleClick clickedOnFirstTime;
		private float timer;

		const float doubleClickThreshold = 0.5f;

		public override IDoubleClick[] RaycastAll(Vector3 screenPosition) {

			if (Interactable == false) {
				// Null, unlike an empty array, tells OnClick to ignore the tap entirely.
				return null;
			}

			List<IDoubleClick> outObjects = new List<IDoubleClick>();
			
			Ray ray = Camera.main.ScreenPointToRay(screenPosition);
			RaycastHit[] hits = Physics.RaycastAll(ray, Depth, 512);

			foreach (RaycastHit rayHit in hits) {
				// Every component on each hit collider is checked, so one collider can yield
				// several targets.
				Component[] components = rayHit.collider.GetComponents<Component>();
				foreach (Component com in components) {
					if (com is IDoubleClick && (com as IDoubleClick).Interactable) {
						outObjects.Add(com as IDoubleClick);
					}
				}
			}

			if (outObjects.Count == 0) {
				HospitalRoom.HitNothing();
			}

			return outObjects.ToArray();
		}

		public void OnTick(float deltaTime) {
			if (clickedOnce) {
				timer += deltaTime;
				// Once the window runs out, the next tap is treated as a new first click.
				if (timer >= doubleClickThreshold) {
					clickedOnce = false;
					timer = 0;
				}
			}
		}

		public void OnClick(Vector3 pos) {
			IDoubleClick[] objects = RaycastAll(pos);

			if (objects == null) {
				return;
			}

			// A tap on empty space during the window cancels the pending double click.
			if (objects.Length == 0 && clickedOnce) {
				clickedOnFirstTime.OnDoubleClickInterrupted(pos);
				clickedOnce = false;
				clickedOnFirstTime = null;
				timer = 0;
				return;
			} else if (objects.Length > 0) {
				if (clickedOnce) {
					// Check whether received click at second time (within the threshold) was on the same object
					// and then finally call to said object

					if (objects.Contains(clickedOnFirstTime)) {
						clickedOnFirstTime.OnDoubleClick(pos);
					} else {
						clickedOnFirstTime.OnDoubleClickInterrupted(pos);
					}

					clickedOnce = false;
					clickedOnFirstTime = null;
					timer = 0;
				} else {
					// Only the first target found gets the click and is remembered for the
					// double-click match.
					clickedOnFirstTime = objects.FirstOrDefault();
					clickedOnce = true;
					timer = 0;
					clickedOnFirstTime.OnClick(pos);
				}
			} else {
				HospitalRoom.HitNothing();
			}
		}
	}
}
