/*
 * Shows a recovery process's remaining time and progress for a room and opens the doctors dialog
 * when clicked. Awake caches the timer text and slider and hooks the click mask. Setup subscribes
 * to the room's focus events once and applies the visibility setting. Process handlers act only
 * when the process is a Recovery, and the panel destroys itself when that recovery ends.
 */
using PelnoLor.Hospital.UI;
using PelnoLor.Processes;
using PelnoLor.UI;
using Alvario.Modules.Processes;
using UnityEngine.UI;

namespace PelnoLor.Hospital.UI {
	public class RecoveryPanel : ProcessListenerUserInterface {
        private Text processTimer;
		private Slider slider;
		private bool countdown;
        private HospitalRoom room;
        private bool isListening;
        private int bonusCooldown = 120;

        protected override void Awake() {
			base.Awake();

            processTimer = this.GetComponentInAnchestorsByName<Text>("txt_RecoveryTime");
            slider = this.GetComponentInAnchestorsByName<Slider>("slider_RecoveryState");
            this.GetComponentInAnchestorsByName<Button>("panel_ClickMask").onClick.AddListener(OnClicked);
        }

		/// <summary>
		/// Subscribes or unsubscribes the same four handlers, so each listen call is undone by a
		/// matching call with listen false.
		/// </summary>
		protected override void ListenTo(Process process, bool listen) {
			if (listen) {
				process.Started += OnProcessStarted;
				process.Refreshed += OnProcessRefreshed;
				process.TimeReduced += OnProcessTimeReduced;
				process.Ended += OnProcessEnd;
			} else {
				process.Started -= OnProcessStarted;
				process.Refreshed -= OnProcessRefreshed;
				process.TimeReduced -= OnProcessTimeReduced;
				process.Ended -= OnProcessEnd;
			}
		}

		public void Setup(HospitalRoom room) {
            this.room = room;
            // isListening guards against duplicate focus handlers when Setup is called again;
            // OnDestroy removes them.
            if (!isListening) {
                this.room.Focused += Focused;
                this.room.LostFocus += LostFocus;
                isListening = true;
            }
            RefreshPanel();
        }

        private void Focused(HospitalRoom trigger) {
            // Failures are logged instead of rethrown, with a message naming the trigger room when
            // there is one.
            try {
                if (trigger != room)
                    return;
                if (gameObject != null)
                    gameObject.SetActive(true);
            } catch (System.Exception e) {
                UnityEngine.Debug.LogError($"[{nameof(RecoveryPanel)}.{nameof(Focused)}(Failed for {trigger} by room({room}))]");
                if (trigger != null)
                    UnityEngine.Debug.LogError($"[{nameof(RecoveryPanel)}.{nameof(Focused)}({e.Message}) on Room({trigger.name})]");
                else if (this == null)
                    UnityEngine.Debug.LogError($"[{nameof(RecoveryPanel)}.{nameof(Focused)}({e.Message}) on this(null)]");
                else UnityEngine.Debug.LogError($"[{nameof(RecoveryPanel)}.{nameof(Focused)}({e.Message}) on this({room}) for trigger({trigger.name})]");
            }
        }

        private void LostFocus(HospitalRoom trigger) {
            if (this == null)
                return;
            if (trigger != room)
                return;
            // Hides only when EnabledPanelDisabling is saved as true, default false; otherwise the
            // panel stays visible after focus moves to another room.
            if (SaveHandler.Module.Get<bool>("EnabledPanelDisabling", false) && gameObject != null)
                gameObject.SetActive(false);
        }

        public void RefreshPanel() {
            if (gameObject != null)
                gameObject.SetActive(!SaveHandler.Module.Get<bool>("EnabledPanelDisabling", false));
        }

        private void OnProcessStarted(Process process) {
			if (process is Recovery) {
				// The slider shows the elapsed share, one minus remaining over duration.
				slider.value = 1 - (process.Remaining / process.Duration);
				processTimer.text = process.Remaining.ToGameTimeShortened();
			}
		}

		private void OnProcessRefreshed(Process process) {
			if (process is Recovery) {
				slider.value = 1 - (process.Remaining / process.Duration);
				processTimer.text = process.Remaining.ToGameTimeShortened();
			}
		}

		/// <summary>
		/// Ended events from other process types leave the panel in place.
		/// </summary>
		private void OnProcessEnd(Process process) {
			if (process is Recovery) {
				DetachFrom(process);
				Destroy(gameObject);
			}
		}

		public void OnProcessTimeReduced(Process process, float bonusTime) { }

		public void OnClicked() {
			// Looks for a Doctor component above this panel; without one the click does nothing,
			// otherwise the Break tab opens for that doctor's identifier.
			var doctor = this.GetComponentInPredecessors<NonPlayerCharacter.Doctor>();
			if (doctor == null) return;
			var dialog = DialogContainer.Instance.Get("dialog_Doctors") as DoctorsDialog;
			dialog.SetActiveTab(DoctorTabTypes.Break, string.Empty, doctor.Data.Identifier);
			dialog.Open();
		}

        protected override void OnDestroy() {
            base.OnDestroy();
            room.Focused -= Focused;
            room.LostFocus -= LostFocus;
        }
    }
}
