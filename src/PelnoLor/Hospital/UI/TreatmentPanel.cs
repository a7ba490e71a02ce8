/*
 * Displays a patient's treatment in a room: disease art, remaining time and a brief label for time
 * taken off. Awake caches the images and texts and hides the panel. Setup hides the room's details
 * view, fills in the sprites, mirrors the art for left rooms and subscribes to the room's focus
 * and swap events. ListenTo wires the process events, including medicine deliveries. Both time
 * reductions and medicine show the bonus label, which a coroutine hides after bonusDisplayDuration
 * seconds.
 */
using PelnoLor.Processes;
using PelnoLor.UI;
using System.Collections;
using Alvario.Modules.Processes;
using UnityEngine;
using UnityEngine.UI;

namespace PelnoLor.Hospital.UI {
    public class TreatmentPanel : ProcessListenerUserInterface {
        Treatment process;
        HospitalRoom room;
        private bool isListening;

        private Image bgSprite;
        private Image iconSprite;
        private Text treatmentTimer;
        private Text bonusTimer;

        private bool countdown;
        private bool flipped;

        /// <summary>
        /// Seconds the bonus label stays up; WaitForSeconds counts scaled game time.
        /// </summary>
        static float bonusDisplayDuration = 2;

        /// <summary>
        /// True while a HideBonusDuration coroutine is pending, so only one runs at a time.
        /// </summary>
        private bool showBonusDuration;

        protected override void Awake() {
            base.Awake();

            bgSprite = this.GetComponentInAnchestorsByName<Image>("img_DiseaseBackground");
            iconSprite = this.GetComponentInAnchestorsByName<Image>("img_DiseaseIcon");
            treatmentTimer = this.GetComponentInAnchestorsByName<Text>("txt_TreatmentTime");
            bonusTimer = this.GetComponentInAnchestorsByName<Text>("txt_BonusTime");
            gameObject.SetActive(false);
        }

        public void Setup(NonPlayerCharacter.PatientData data, HospitalRoom room) {
            try {
                this.room = room;
                // Searches the parent's children, inactive ones included, for RoomDetails and
                // hides it while the treatment panel occupies the room.
                transform.parent.GetComponentInChildren<RoomDetails>(true).gameObject.SetActive(false);
                bgSprite.sprite = SpriteResources.Instance.GetDiseaseBackground(data.DiseaseQualityValue);
                iconSprite.sprite = SpriteResources.Instance.GetDisease(data.Disease.Id);
                // Only the background and the two timers are turned, not the whole panel, so the
                // icon keeps its orientation.
                if (this.room.Data.IsLeft && !flipped) {
                    bgSprite.transform.Rotate(new Vector3(0, -180, 0));
                    treatmentTimer.transform.Rotate(new Vector3(0, -180, 0));
                    bonusTimer.transform.Rotate(new Vector3(0, -180, 0));
                    flipped = true;
                }
                this.room.Focused += Focused;
                this.room.LostFocus += LostFocus;
                this.room.Swapped += OnSwapped;
            } catch (System.Exception e) {
                // A null data argument is reported with its own message; any other exception is
                // logged with its message.
                if (data == null) {
                    UnityEngine.Debug.LogError($"[{nameof(TreatmentPanel)}.{nameof(Setup)}(PatientData is null)!]");
                    return;
                }
                UnityEngine.Debug.LogError($"[{nameof(TreatmentPanel)}.{nameof(Setup)}({e.Message})!]");
            }
        }

        private void Focused(HospitalRoom trigger) {
            if (this == null)
                return;
            if (trigger != room)
                return;
            if (gameObject != null)
                gameObject.SetActive(true);
        }

        private void LostFocus(HospitalRoom trigger) {
            if (this == null)
                return;
            if (trigger != room)
                return;
            if (SaveHandler.Module.Get<bool>("EnabledPanelDisabling", false) && gameObject != null)
                gameObject.SetActive(false);
        }

        private void OnSwapped(HospitalRoom trigger) {
            if (this == null)
                return;
            // Ignores swaps of other rooms, then flips the three elements to match its room's
            // current side; the flipped flag keeps repeated calls from rotating further.
            if (trigger != room)
                return;
            if (room.Data.IsLeft) {
                if (!flipped) {
                    bgSprite.transform.Rotate(new Vector3(0, -180, 0));
                    treatmentTimer.transform.Rotate(new Vector3(0, -180, 0));
                    bonusTimer.transform.Rotate(new Vector3(0, -180, 0));
                    flipped = true;
                }
            } else {
                if (flipped) {
                    bgSprite.transform.Rotate(new Vector3(0, 180, 0));
                    treatmentTimer.transform.Rotate(new Vector3(0, 180, 0));
                    bonusTimer.transform.Rotate(new Vector3(0, 180, 0));
                    flipped = false;
                }
            }
        }

        public void RefreshPanel() {
            if (gameObject != null)
                gameObject.SetActive(!SaveHandler.Module.Get<bool>("EnabledPanelDisabling", false));
        }

        protected override void ListenTo(Process process, bool listen) {
            if (listen) {
                process.Started += OnProcessStarted;
                process.Refreshed += OnProcessRefresh;
                process.Ended += OnProcessEnd;
                // Requires the process to be a Treatment, since the medicine event is subscribed
                // through an as-cast.
                process.TimeReduced += OnProcessTimeReduced;
                (process as Treatment).RecievedMedicine += OnRecievedMedicine;
            } else {
                process.Started -= OnProcessStarted;
                process.Refreshed -= OnProcessRefresh;
                process.Ended -= OnProcessEnd;
                process.TimeReduced -= OnProcessTimeReduced;
                (process as Treatment).RecievedMedicine -= OnRecievedMedicine;
            }
        }

        private void OnProcessStarted(Process process) {
            RefreshPanel();
            SoundManager.Instance.InvokeSound(SoundManager.Sounds.ClockBar);
            
                // Plays the opening animation only when an Animator is attached.
                Animator animator = GetComponent<Animator>();
                if (animator != null) animator.Play("TreatmentPanelOpen");
            treatmentTimer.text = process.Remaining.ToGameTimeShortened();
        }

        private void OnProcessRefresh(Process process) {
            treatmentTimer.text = process.Remaining.ToGameTimeShortened();
        }

        private void OnProcessEnd(Process process) {
            DetachFrom(process);
            Destroy(gameObject);
        }

        private void ShowBonusDuration(float bonusTime) {
            countdown = true;
            bonusTimer.gameObject.SetActive(true);
            bonusTimer.text = $"- {bonusTime.ToGameTimeShortened()}";

            // A coroutine needs an active component, and a second bonus within the display window
            // only replaces the text: with bonuses at 0 and 1.5 seconds, the label still hides at
            // 2 seconds.
            if (!showBonusDuration && isActiveAndEnabled) StartCoroutine(HideBonusDuration());
        }

        private IEnumerator HideBonusDuration() {    
            showBonusDuration = true;
                       
            yield return new WaitForSeconds(bonusDisplayDuration);
            countdown = false;
            bonusTimer.gameObject.SetActive(false);

            showBonusDuration = false;
        }

        private void OnProcessTimeReduced(Process process, float bonusTime) {
            if (process is Treatment) ShowBonusDuration(bonusTime);
        }

        private void OnRecievedMedicine(Process process) {
            // Medicine shows the treatment's SkipTime as the amount taken off.
            if (process is Treatment) ShowBonusDuration((process as Treatment).SkipTime);
        }

        /// <summary>
        /// Removes one set of the room handlers added in Setup.
        /// </summary>
        protected override void OnDestroy() {
            base.OnDestroy();
            room.Focused -= Focused;
            room.LostFocus -= LostFocus;
            room.Swapped -= OnSwapped;
        }
    }
}
