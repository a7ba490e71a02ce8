/*
 * Lets the player place the currently selected room prototype on the left or right of the active
 * hospital's level. Awake wires each child button whose name contains Left or Right, and a name
 * holding both gets both handlers. Each handler then returns the hospital to its default mode.
 */
using PelnoLor.Hospital.Data;
using PelnoLor.Prototype;
using UnityEngine;
using UnityEngine.UI;

namespace PelnoLor.Hospital.UI {
	public class RoomSelection : PelnoLor.UI.UIItem
    {
        protected override void Awake() {
            base.Awake();

            foreach (Button button in GetComponentsInChildren<Button>()) {
                if (button.name.Contains("Left")) {
                    button.onClick.AddListener(Left);
                }
                if (button.name.Contains("Right")) {
                    button.onClick.AddListener(Right);
                }
            }
        }

        public void Left() {
            // The placed id is that of the room prototype currently selected in Prototypes.
            HospitalController.Instance.Active.Data.GenerateLevel().SetLeft (Prototypes.Instance.GetSelectedRoom().Id);
            HospitalController.Instance.ActivateDefaultMode();
        }

        public void Right() {
            HospitalController.Instance.Active.Data.GenerateLevel().SetRight(Prototypes.Instance.GetSelectedRoom().Id);
            HospitalController.Instance.ActivateDefaultMode();
        }
    }
}
