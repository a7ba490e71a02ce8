/*
 * Shows a room's doctor badge: the assigned doctor's stamina as a radial fill split into segments
 * plus the doctor's level, or an add-doctor panel when the room has none. Setup binds the room,
 * and holder changes, assign-mode toggles and the player unlocking doctor features all lead to
 * RefreshPanel, which removes the old segment separators and rebuilds them. A click either starts
 * assigning a doctor to this room through the doctors dialog or opens the doctor info dialog.
 * While the medicine cabinet or swap mode is open, the badge stops blocking raycasts so clicks
 * pass through it.
 */
using PelnoLor.Core;
using PelnoLor.UI;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

// Required File Dependencies:
using NonPlayerCharacter;
using NonPlayerCharacter.Doctors;

namespace PelnoLor.Hospital.UI
{
    public class RoomDoctor : UIItem, IDoctorFeature
    {
        // Private variables
        private HospitalRoom room;
        private DoctorData data;
        private Image stamina;
        private Text level;
        private GameObject panelLevel;
        private GameObject panelAdd;
        /// <summary>
        /// Set by the global assign mode; the badge is hidden while it is true.
        /// </summary>
        private bool isInAssignMode;
        private bool isFlipped;

        // Public properties
        public bool IsUnlocked { get; private set; }
        /// <summary>
        /// Tracks the subscription to the player's unlock event, so CheckUnlockedDoctorFeatures
        /// adds it at most once and OnDestroy removes it only when present.
        /// </summary>
        public bool IsListeningToPlayer { get; private set; }

        protected sealed override void Awake()
        {
            base.Awake();

            // Looked up once here and reused by every refresh.
            stamina = this.GetComponentInAnchestorsByName<Image>("img_StaminaFull");
            level = this.GetComponentInAnchestorsByName<Text>("txt_DoctorLevel");
            panelLevel = this.GetComponentInAnchestorsByName<RectTransform>("panel_DoctorLevel").gameObject;
            panelAdd = this.GetComponentInAnchestorsByName<RectTransform>("panel_AddDoctor").gameObject;

            GetComponent<Button>().onClick.AddListener(OnClick);

            this.IsListeningToPlayer = false;
            // Runs after the flag is cleared, so a locked save state subscribes to the player's
            // unlock event.
            CheckUnlockedDoctorFeatures();

            HospitalRoom.Assign.Enabled += OnAssignEnabled;
            HospitalRoom.Assign.Disabled += OnAssignDisabled;
            HospitalRoom.Assign.Aborted += OnAssignDisabled;
            // Cabinet events call the overloads that take a CabinetMedicines, swap events call the
            // parameterless ones; all of them only toggle blocksRaycasts.
            CabinetMedicines.Opened += Deactivate;
            CabinetMedicines.Closed += Activate;
            HospitalRoom.Swap.Enabled += Deactivate;
            HospitalRoom.Swap.Disabled += Activate;
        }

        public void Activate()
        {
            GetComponent<CanvasGroup>().blocksRaycasts = true;
        }

        public void Deactivate()
        {
            GetComponent<CanvasGroup>().blocksRaycasts = false;
        }

        public void Activate(CabinetMedicines trigger)
        {
            GetComponent<CanvasGroup>().blocksRaycasts = true;
        }

        public void Deactivate(CabinetMedicines trigger)
        {
            GetComponent<CanvasGroup>().blocksRaycasts = false;
        }

        private void OnDestroy()
        {
            CabinetMedicines.Opened -= Deactivate;
            CabinetMedicines.Closed -= Activate;
            HospitalRoom.Swap.Enabled -= Deactivate;
            HospitalRoom.Swap.Disabled -= Activate;
            HospitalRoom.Assign.Enabled -= OnAssignEnabled;
            HospitalRoom.Assign.Disabled -= OnAssignDisabled;
            HospitalRoom.Assign.Aborted -= OnAssignDisabled;

            if (this.IsListeningToPlayer)
            {
                GameController.Instance.Player.UnlockedDoctorFeatures -= this.OnPlayerUnlockedDoctorFeatures;
            }

            // room stays null, and the holder handler was never added, if Setup never ran.
            if (room == null)
            {
                return;
            }

            if (room.Holder == null)
            {
                return;
            }

            room.Holder.HasChanged -= this.RefreshPanel;
        }

        private void OnAssignEnabled()
        {
            isInAssignMode = true;

            RefreshPanel();
        }

        private void OnAssignDisabled()
        {
            isInAssignMode = false;

            RefreshPanel();
        }

        public void Setup(HospitalRoom room)
        {
            this.room = room;
            // Subscribed before the first RefreshPanel below, so later holder changes rebuild the
            // badge too.
            this.room.Holder.HasChanged += RefreshPanel;
            this.room.Swapped += OnSwapped;

            if (this.room.Data.IsLeft)
            {
                // A 180 turn about Y mirrors the badge for a left-side room; OnSwapped undoes or
                // reapplies it when the side changes.
                transform.Rotate(new Vector3(0, 180));
                isFlipped = true;
            }

            RefreshPanel();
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

        private void SetupDoctor(DoctorData doctor)
        {
            // Doctors not held by this room are ignored.
            if (!room.Holder.Contains(doctor)) return;

            this.data = doctor;
            this.RefreshStamina(doctor);
            level.text = "" + doctor.Level;

            // Setup panel
            Attribute _stamina = doctor.Attributes.Get(Attributes.Stamina);

            // The ring gets one segment per stamina point, using the larger of the upgrade cap and
            // the doctor's max. With 5, _rest is 72 and separators land at 0, 72, 144, 216 and
            // 288; the bound 360 - 36 stops before 360, where a separator would overlap the one at
            // 0, and absorbs float drift.
            int _maxStamina = Mathf.Max(_stamina.Prototype.MaxUpgrades, data.MaxStamina);
            float _rest = (360f / _maxStamina);

            for (float _degree = 0; _degree < 360 - _rest / 2; _degree += _rest)
            {
                GameObject _go = Instantiate(PrefabResources.Instance.Get("Prefabs/IngameUI/Room/img_StaminaSeperator"));
                _go.transform.SetParent(transform, false);
                _go.transform.Rotate(new Vector3(0, 0, _degree));
            }

            // Rearranged to overlay Texts
            panelLevel.transform.SetAsLastSibling();
            panelAdd.transform.SetAsLastSibling();
        }

        private void RefreshStamina(NPCData npc)
        {
            DoctorData doctor = npc as DoctorData;
            Attribute _stamina = doctor.Attributes.Get(Attributes.Stamina);

            int _maxStamina = Mathf.Max(_stamina.Prototype.MaxUpgrades, doctor.MaxStamina);

            // Both values are cast to float so the ratio isn't cut to 0 by integer division; 3 of
            // 5 gives a fill of 0.6.
            stamina.fillAmount = ((float)(doctor.CurrentStamina) / (float)_maxStamina);
        }

        private void RefreshPanel()
        {
            // Unity's overloaded == makes a destroyed component equal null, so events arriving
            // after destruction return here.
            if (this == null)
            {
                return;
            }

            stamina.fillAmount = 0;

            Image[] _images = GetComponentsInChildren<Image>();
            // Unity names instantiated copies with a "(Clone)" suffix, so this finds only
            // separators added by SetupDoctor, which are removed before it adds new ones.
            var _filtered = _images.Where(i => i.name == "img_StaminaSeperator(Clone)");

            foreach (Image tmp in _filtered)
                Destroy(tmp.gameObject);

            bool _hasDoctor = room.Data.Holder.Slots.Contains<DoctorData>();

            if (_hasDoctor)
            {
                // Only the first DoctorData in the slots is shown.
                SetupDoctor( room.Data.Holder.Slots.Where(data => data is DoctorData).FirstOrDefault() as DoctorData);

                panelLevel.SetActive(true);
                panelAdd.SetActive(false);
                //On hovering empty Chief Doctor - Buttons were still clickable 
                gameObject.SetActive(IsUnlocked && !isInAssignMode);
            }
            else
            {
                panelLevel.SetActive(false);
                panelAdd.SetActive(!_hasDoctor);
                // An empty room shows the add panel whenever the room is unlocked, even while
                // doctor features are locked.
                gameObject.SetActive(room.Data.Unlocked && !isInAssignMode);
            }
        }

        private void OnClick()
        {
            // Empty room: selects this room for assign mode, then opens the doctors dialog on its
            // Assign tab for this room; the sound plays only if the dialog exists, and an already
            // open dialog keeps its tab.
            if (!room.Data.Holder.Slots.Contains<DoctorData>())
            {
                // Enter Assign Mode
                HospitalRoom.Assign.SelectRoom(room);

                DoctorsDialog _dialog = DialogContainer.Instance.Get<DoctorsDialog>();
                if (_dialog == null) return;

                SoundManager.Instance.InvokeSound(SoundManager.Sounds.AddDoctorButton);

                if (_dialog.IsOpen == false)
                {
                    _dialog.Open();
                    _dialog.SetActiveTab(DoctorTabTypes.Assign, room.Data.RoomId);
                }


            }
            else
            {
                // Show info
                DoctorInfoDialog _dialog = DialogContainer.Instance.Get<DoctorInfoDialog>();
                // Occupied room: the info dialog is set up for this room before it opens.
                if (_dialog == null) return;

                _dialog.Setup(this.room);
                _dialog.Open();
            }
        }

        public void CheckUnlockedDoctorFeatures()
        {
            // The unlock flag is read from the save and counts as false when the key is absent.
            this.IsUnlocked = SaveHandler.Module.Get<bool>("UnlockedDoctorFeatures", fallback: false);

            if (!this.IsUnlocked && !this.IsListeningToPlayer)
            {
                this.ListenToPlayer();
            }
        }

        public void OnPlayerUnlockedDoctorFeatures(Player player)
        {
            // Stop listening
            GameController.Instance.Player.UnlockedDoctorFeatures -= this.OnPlayerUnlockedDoctorFeatures;

            // The handler removes itself before refreshing, so it runs once per subscription.
            this.IsListeningToPlayer = false;

            this.IsUnlocked = true;
            this.RefreshPanel();
        }

        public void ListenToPlayer()
        {
            // Start listening
            GameController.Instance.Player.UnlockedDoctorFeatures += this.OnPlayerUnlockedDoctorFeatures;

            this.IsListeningToPlayer = true;
        }
    }
}
