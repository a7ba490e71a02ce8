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
				if(b.name.Contains("Left")) b.onClick.AddListener(Left);
				if(b.name.Contains("Right")) b.onClick.AddListener(Right);
			}
		}

		private Hospital.Data.HospitalDataLevel GetCurrentLevel() {
			HospitalData data = HospitalController.Instance.Active.Data;
			Hospital.Data.HospitalDataLevel level = data.GenerateLevel();

			return level;
		}

		public void Left() {
			GetCurrentLevel().SetLeft(Prototypes.Instance.GetSelectedRoom().Id);
			Prototypes.Instance.SelectRoom(null);

			HospitalController.Instance.ActivateDefaultMode();
		}

		public void Right() {
			GetCurrentLevel().SetRight(Prototypes.Instance.GetSelectedRoom().Id);
			Prototypes.Instance.SelectRoom(null);

			HospitalController.Instance.ActivateDefaultMode();
		}
	}
}
