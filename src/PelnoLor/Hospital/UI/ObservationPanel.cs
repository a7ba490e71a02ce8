/*
 * Shows a patient's observation progress in a room slot and lets the player buy a time skip for
 * it. Awake wires the click to Skip and hides the panel. Setup places and orients it under the
 * patient's slot and subscribes to the room's focus and swap events, and ListenTo connects the
 * process events that update the timer and slider. Visibility follows the EnabledPanelDisabling
 * setting, and the panel destroys itself when its process ends.
 */
using PelnoLor.Hospital.UI;
using PelnoLor.Processes;
using PelnoLor.UI;
using System.Linq;
using Alvario.Modules.Processes;
using UnityEngine;
using UnityEngine.UI;

namespace PelnoLor.Hospital.UI {
    public class ObservationPanel : ProcessListenerUserInterface {
        public Observation process;
        private bool isListening;
        private bool flipped;
        private bool parented;
        private bool isListeningToDialog;
        private bool isListeningToFocus;
        private HospitalRoom room;

        protected override void Awake() {
            base.Awake();

            // Dialog.Closed is static and fires for every dialog, so OnClosed filters by
            // isListeningToDialog and dialog type; OnDestroy removes the handler.
            Dialog.Closed += OnClosed;

            GetComponent<Button>().onClick.AddListener(Skip);
            gameObject.SetActive(false);
        }

        public void Setup(NonPlayerCharacter.PatientData data, HospitalRoom room) {
            this.room = room;

            SetDisease(data.Disease.Id, data.DiseaseQualityValue);

            // The parented, flipped and isListeningToFocus flags let Setup run more than once
            // without reparenting, rotating again or adding duplicate handlers.
            if (!parented) {
                // Finds the LayoutElement named after the patient's slot number, for example
                // panel_Slot2 for slot 2, under the enclosing Room, and keeps the local transform
                // when reparenting.
                var panel = this.GetComponentInPredecessors<Room>()
                    .GetComponentInAnchestorsByName<LayoutElement>($"panel_Slot{data.Slot.ToString()}")
                    .gameObject;
                if (!panel) return;
                transform.SetParent(panel.transform, false);
                parented = true;
            }

            // A -180 degree turn about Y mirrors the panel for left-side rooms; OnSwapped undoes
            // it with +180.
            if (room.Data.IsLeft && !flipped) {
                Vector3 v = new Vector3(0, -180, 0);
                transform.Rotate(v);
                flipped = true;
            }

            if (!isListeningToFocus) {
                this.room.Focused += Focused;
                this.room.LostFocus += LostFocus;
                this.room.Swapped += OnSwapped;
                isListeningToFocus = true;
            }
        }

        private void Focused(HospitalRoom trigger) {
            if (trigger != room) return;
            gameObject.SetActive(true);
        }

        private void LostFocus(HospitalRoom trigger) {
            // Unity's overloaded equality makes a destroyed panel compare equal to null, so a
            // handler still attached after destruction returns early.
            if (this == null) return;
            if (trigger != room) return;
            // Hides only when EnabledPanelDisabling is saved as true, default false; otherwise the
            // panel stays visible after focus moves elsewhere.
            if (SaveHandler.Module.Get<bool>("EnabledPanelDisabling", false) && gameObject != null)
                gameObject.SetActive(false);
        }

        public void RefreshPanel() {
            if (gameObject != null)
                gameObject.SetActive(!SaveHandler.Module.Get<bool>("EnabledPanelDisabling", false));
        }

        /// <summary>
        /// Subscribes to BoughtTimeSkip on the shared time-skip dialog and marks the subscription
        /// so OnClosed can remove it; the price comes from the remaining time and the observation
        /// skip modifier.
        /// </summary>
        private void Skip() {
            TimeSkipDialog dialog = DialogContainer.Instance.Get("dialog_TimeSkip") as TimeSkipDialog;
            dialog.BoughtTimeSkip += OnSkipped;
            dialog.Setup(TimeSkipDialog.Types.Observation,
                GameUtility.GetPriceForRemainingTime(process.Remaining, GameUtility.SkipTimeModifier.SkipTimeObservation));
            isListeningToDialog = true;
        }

        private void OnSkipped() {
            process.Skip(process.Remaining);
        }

        private void OnClosed(Dialog trigger) {
            if (!isListeningToDialog) return;
            if (!(trigger is TimeSkipDialog)) return;
            TimeSkipDialog dialog = DialogContainer.Instance.Get("dialog_TimeSkip") as TimeSkipDialog;
            dialog.BoughtTimeSkip -= OnSkipped;
            isListeningToDialog = false;
        }

        private void SetDisease(string identifier, int quality) {
            this.GetComponentInAnchestorsByName<Image>("panel_Disease").sprite = SpriteResources.Instance.GetDiseaseBackground(quality);
            this.GetComponentInAnchestorsByName<Image>("img_DiseaseIcon").sprite = SpriteResources.Instance.GetDisease(identifier);
        }

        private void SetObserved() {
            this.GetComponentInAnchestorsByName<Image>("panel_Observed").gameObject.SetActive(true);
            this.GetComponentInAnchestorsByName<Image>("panel_Disease").gameObject.SetActive(false);
            this.GetComponentInAnchestorsByName<Text>("txt_Time").gameObject.SetActive(false);
            this.GetComponentInAnchestorsByName<Image>("img_Filled").gameObject.SetActive(true);
        }

        protected override void ListenTo(Process process, bool listen) {
            // Stores the process as an Observation for Skip and OnSkipped; the as-cast leaves the
            // field null for any other process type.
            this.process = process as Observation;
            if (listen) {
                process.Started += OnProcessStarted;
                process.Refreshed += OnProcessRefresh;
                process.Ended += OnProcessEnd;
                process.TimeReduced += OnProcessTimeReduced;
                if (process is ICollectable) (process as ICollectable).Collected += OnCollectableProcessCollected;
            } else {
                process.Started -= OnProcessStarted;
                process.Refreshed -= OnProcessRefresh;
                process.Ended -= OnProcessEnd;
                process.TimeReduced -= OnProcessTimeReduced;
                if (process is ICollectable) (process as ICollectable).Collected -= OnCollectableProcessCollected;
            }
        }

        private void OnProcessStarted(Process process) {
            RefreshPanel();
            this.GetComponentInAnchestorsByName<Text>("txt_Time").text = process.Remaining.ToGameTimeShortened();
            // The fill is one minus the share of the duration still remaining, so the slider grows
            // as the observation advances.
            this.GetComponentInAnchestorsByName<Slider>("Slider").value = 1 - (process.Remaining / process.Duration);
        }

        private void OnProcessRefresh(Process process) {
            this.GetComponentInAnchestorsByName<Text>("txt_Time").text = process.Remaining.ToGameTimeShortened();
            this.GetComponentInAnchestorsByName<Slider>("Slider").value = 1 - (process.Remaining / process.Duration);
        }

        private void OnProcessEnd(Process process) {
            // Detaching before Destroy removes this panel's handlers from the process.
            DetachFrom(process);
            Destroy(gameObject);
        }

        private void OnProcessTimeReduced(Process process, float bonusTime) { }

        private void OnCollectableProcessCollected(ICollectable collectable) {
            gameObject.SetActive(false);
        }

        protected override void OnDestroy() {
            base.OnDestroy();
            Dialog.Closed -= OnClosed;
            room.Focused -= Focused;
            room.LostFocus -= LostFocus;
            room.Swapped -= OnSwapped;
        }

        /// <summary>
        /// Decides from its own room's side rather than the trigger, and the flipped flag keeps
        /// rotations from stacking, so repeated swaps toggle the mirror at most once each way.
        /// </summary>
        private void OnSwapped(HospitalRoom trigger) {
            if (room.Data.IsLeft) {
                if (!flipped) {
                    Vector3 v = new Vector3(0, -180, 0);
                    transform.Rotate(v);
                    flipped = true;
                }
            } else {
                if (flipped) {
                    Vector3 v = new Vector3(0, 180, 0);
                    transform.Rotate(v);
                    flipped = false;
                }
            }
        }
    }
}
