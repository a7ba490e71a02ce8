/*
 * Two arrow buttons, found by "Left" or "Right" in their names, write the selected room
 * prototype's id to that side of a level generated from the active hospital data. They then clear
 * the selection and return the hospital to default mode.
 */
using UnityEngine;
using UnityEngine.UI;

using PelnoLor.Hospital;
using PelnoLor.Hospital.Data;
using PelnoLor.Prototype;

namespace PelnoLor.UI {
	public class BuildRoomPanel : UIItem {
		protected override void Awake() {
			base.Awake();

			foreach(Button b in GetComponentsInChildren<Button>()) {
				// A button whose name contains both words gets both listeners.
				if(b.name.Contains("Left")) b.onClick.AddListener(Left);
				if(b.name.Contains("Right")) b.onClick.AddListener(Right);
			}
		}

		private Hospital.Data.HospitalDataLevel GenerateLevel() {
			return HospitalController.Instance.Active.Data.GenerateLevel();
		}

		public void Left() {
			GenerateLevel().SetLeft(Prototypes.Instance.GetSelectedRoom().Id);
			Prototypes.Instance.SelectRoom(null);

			HospitalController.Instance.ActivateDefaultMode();
		}

		public void Right() {
			GenerateLevel().SetRight(Prototypes.Instance.GetSelectedRoom().Id);
			Prototypes.Instance.SelectRoom(null);

			HospitalController.Instance.ActivateDefaultMode();
		}
	}
}
