/*
 * Shows the countdown overlay for a special treatment room's doctor break: hidden until the room
 * data raises RestStarted, kept current by RestChanged and each frame, and hidden again on
 * RestEnded. A click offers a paid time skip through the TimeSkipDialog, whose purchase ends the
 * break through SkipCurrentBreak. A static Dialog.Closed handler removes the purchase handler once
 * that dialog closes. The overlay mirrors for left-side rooms and stops blocking raycasts during
 * swap mode or while a medicine cabinet outside this room is open.
 */
using PelnoLor.Hospital.Data;
using PelnoLor.UI;
using UnityEngine;
using UnityEngine.UI;

namespace PelnoLor.Hospital.UI
{
    public class RoomDoctorBreak : UIItem
    {
        // Private variables
        private SpecialTreatmentRoom room;

        private Text time;
        private Slider slider;

        /// <summary>
        /// Price computed on the last click, from the break time left at that moment.
        /// </summary>
        private Price currentPrice = null;
        /// <summary>
        /// True from subscribing to BoughtTimeSkip until the skip dialog closes, so OnClosed
        /// unsubscribes only when a subscription exists.
        /// </summary>
        private bool isListeningToDialog = false;
        private bool isFlipped;

        // Public properties
        public Text Time { get { return time; } }

        protected override void Awake()
        {
            base.Awake();

            // Find Time?
            if (slider == null)
                slider = this.GetComponentInAnchestorsByName<Slider>("Slider");

            if (time == null)
                time = this.GetComponentInAnchestorsByName<Text>("txt_Time");

            // Listen for Dialog closing to checkout Speedup
            Dialog.Closed += OnClosed;
        }

        public void Activate(CabinetMedicines trigger)
        {
            GetComponent<CanvasGroup>().blocksRaycasts = true;
        }

        public void Deactivate(CabinetMedicines trigger)
        {
            // A cabinet opened inside this room leaves the overlay clickable; any other cabinet
            // disables it.
            if (trigger.transform.IsChildOf(room.transform))
                return;

            GetComponent<CanvasGroup>().blocksRaycasts = false;
        }

        public void Deactivate()
        {
            GetComponent<CanvasGroup>().blocksRaycasts = false;
        }

        public void Activate()
        {
            GetComponent<CanvasGroup>().blocksRaycasts = true;
        }

        private void ListenToCabinet()
        {
            CabinetMedicines.Opened += Deactivate;
            CabinetMedicines.Closed += Activate;
        }

        public void SetRoom(SpecialTreatmentRoom parent)
        {
            this.GetComponentInChildren<Button>().onClick.AddListener(Click);

            if (parent.Data.IsLeft)
            {
                transform.Rotate(new Vector3(0, 180, 0));
                isFlipped = true;
            }

            room = parent;
            room.Swapped += OnSwapped;

            // Stays hidden until the room data reports a started break.
            this.gameObject.SetActive(false);
            room.Data.RestStarted += OnStarted;
            room.Data.RestChanged += OnChanged;
            room.Data.RestEnded += OnEnded;

            ListenToCabinet();
            HospitalRoom.Swap.Enabled += Deactivate;
            HospitalRoom.Swap.Disabled += Activate;
        }

        private void OnStarted(HospitalDataRoom data)
        {
            this.gameObject.SetActive(true);
        }

        private void OnChanged(HospitalDataRoom data)
        {
            // The slider shows the fraction of the break left, remaining time over total duration.
            this.SetTime(data.RestRemainingTime.ToGameTimeShortened(), data.RestRemainingTime / data.RestDuration);
        }

        private void OnEnded(HospitalDataRoom data)
        {
            this.gameObject.SetActive(false);
        }

        public void SetTime(string formattedTime, float formattedValue)
        {
            time.text = formattedTime;
            slider.value = formattedValue;
        }

        private void Click()
        {
            // During assign mode a click only cancels assign mode instead of offering a skip.
            if (HospitalRoom.Assign.Expected) {
                HospitalRoom.Assign.Disable( false );
                return;
            }

            // Clicks are ignored while any dialog is open.
            if (DialogContainer.Instance.GetOpenedDialog())
            {
                return;
            }

            // The chief doctor modifier is applied; if the price can't be paid, the information
            // dialog shows what is missing and no skip is offered.
            currentPrice = GameUtility.GetPriceForRemainingTime(room.Data.RestRemainingTime, GameUtility.SkipTimeModifier.SkipTimeChiefDoctor);

            if (currentPrice.CanBeBought == false)
            {
                DialogContainer.Instance.Get<InformationDialog>().SetNotEnough(currentPrice);

                return;
            }

            TimeSkipDialog _dialog = DialogContainer.Instance.Get("dialog_TimeSkip") as TimeSkipDialog;

            // The purchase handler is added before Setup, and the flag marks it for removal in
            // OnClosed.
            _dialog.BoughtTimeSkip += OnSkipped;
            _dialog.Setup(TimeSkipDialog.Types.Room, currentPrice);

            this.isListeningToDialog = true;
        }

        private void OnSkipped()
        {
            room.SkipCurrentBreak();
        }

        private void Update()
        {
            if (this.isActiveAndEnabled)
            {
                // When the time left reaches 0 while shown, the break ends through the same path
                // as a bought skip; otherwise the display refreshes each frame.
                if (room.Data.RestRemainingTime == 0)
                {
                    OnSkipped();
                    return;
                }

                this.SetTime(room.Data.RestRemainingTime.ToGameTimeShortened(), room.Data.RestRemainingTime / room.Data.RestDuration);
            }
        }

        private void OnSwapped(HospitalRoom trigger)
        {
            if (room != trigger) return;

            if (room.Data.IsLeft && isFlipped == false)
            {
                transform.Rotate(new Vector3(0, 180));
                isFlipped = true;
            }
            else if (room.Data.IsLeft == false && isFlipped == true)
            {
                transform.Rotate(new Vector3(0, -180));
                isFlipped = false;
            }
        }

        private void OnClosed(Dialog trigger)
        {
            if (!this.isListeningToDialog)
            {
                return;
            }

            // Only the closing of a TimeSkipDialog matters; the dialog is fetched again from the
            // container to remove the handler.
            if (!(trigger is TimeSkipDialog))
            {
                return;
            }

            var timeSkipDialog = DialogContainer.Instance.Get("dialog_TimeSkip") as TimeSkipDialog;

            timeSkipDialog.BoughtTimeSkip -= OnSkipped;

            this.isListeningToDialog = false;
        }

        private void OnDestroy()
        {
            Dialog.Closed -= OnClosed;
            CabinetMedicines.Opened -= Deactivate;
            CabinetMedicines.Closed -= Activate;
            room.Swapped -= OnSwapped;
            HospitalRoom.Swap.Enabled -= Deactivate;
            HospitalRoom.Swap.Disabled -= Activate;
        }
    }
}
