/*
 * Runs the settings dialog. It holds music, sound and video-dialog buttons, toggles for panel
 * disabling and camera presets, legal links, a rate-us button, and labels for the player id and
 * app version. InitializeCustom sets the base URL once, wires the links and toggles, loads their
 * saved states and hides the restore button. Each time this dialog opens, the coupon button's
 * visibility is read from PlayerPrefs. Toggle changes are saved through SaveHandler and then
 * refresh every treatment, recovery and observation panel in the active hospital and on its NPCs.
 * SetButtonActive picks the sprite and off icon for each on/off button.
 */
using System;
using System.Linq;
using PelnoLor.Payment;
using PelnoLor.Prototype;
using PelnoLor.Core;
using PelnoLor.Hospital;
using UnityEngine.UI;
using UnityEngine;
using Newtonsoft.Json.Linq;
using PelnoLor.Hospital.UI;

namespace PelnoLor.UI
{
	public class SettingsDialog : Dialog
	{
		#region UI Methods
        protected override void InitializeCustom()
        {
            // url is static, so it is set only on the first initialization. The link paths are
            // appended to it.
            if (url == null)
                url = "https://studio.example";

            SetTextLinks();
            SetInteractableButtons();
            SetRestoreButton();

            transform.GetComponentInAnchestorsByName<Text>("txt_UserId").text = "UserId: " + GameController.Instance.Player.Id;
            transform.GetComponentInAnchestorsByName<Text>("txt_Version").text = "Version: " + Application.version;

            #pragma warning disable CS0067
            Dialog.Opened += OnOpened;
            #pragma warning restore CS0067
        }

        private void OnOpened(Dialog trigger)
        {
            if (trigger != this)
                return;

            SetCouponsActive();
        }

        private void SetCouponsActive()
        {
            var btn_RedeemCoupon = transform.GetComponentInAnchestorsByName<Button>("btn_RedeemCoupon");

            // The flag is stored as a string. A missing key reads as false, while a stored value
            // other than true or false makes bool.Parse throw.
            btn_RedeemCoupon.gameObject.SetActive(bool.Parse(PlayerPrefs.GetString("CouponsActive", "false")));
        }

        private void SetButtonActive(GameObject button, bool active){
			// Active shows the standard active sprite and hides the off icon; inactive does the
			// reverse.
			button.GetComponentInAnchestorsByName<Image>("img_IconOff").gameObject.SetActive(!active);
            button.GetComponent<Image>().sprite = active ? SpriteResources.Instance.Get(Sprites.BtnStandardActive) : SpriteResources.Instance.Get(Sprites.BtnStandardInactive);
        }
		
        private void SetTextLinks()
        {
            transform.GetComponentInAnchestorsByName<Button>("btn_UnityDataPrivacy").onClick.AddListener(OnClickedUnityDataPrivacy);
            transform.GetComponentInAnchestorsByName<Button>("btn_Privacy").onClick.AddListener(OnClickedPrivacy);
            transform.GetComponentInAnchestorsByName<Button>("btn_Terms").onClick.AddListener(OnClickedTerms);
            transform.GetComponentInAnchestorsByName<Button>("btn_Imprint").onClick.AddListener(OnClickedImprint);
        }
        
        private void SetInteractableButtons()
        {
            btnMusic = transform.GetComponentInAnchestorsByName<Button>("btn_Music").gameObject;
            btnMusic.GetComponent<Button>().onClick.AddListener(OnChangedMusic);
            SetButtonActive(btnMusic, SoundManager.Instance.IsMusicEnabled);

            btnSounds = transform.GetComponentInAnchestorsByName<Button>("btn_Sounds").gameObject;
            btnSounds.GetComponent<Button>().onClick.AddListener(OnChangedSounds);
            SetButtonActive(btnSounds, SoundManager.Instance.IsSoundEnabled);

            btnVideoDialog = transform.GetComponentInAnchestorsByName<Button>("btn_VideoPinDialog").gameObject;
            btnVideoDialog.GetComponent<Button>().onClick.AddListener(OnChangedVideoDialog);
            // The button shows as active when the saved string is anything other than false, that
            // is, when don't-show-again is set.
            SetButtonActive(btnVideoDialog, SaveHandler.Module.Get<string>("VideoPinDialogDontShowAgain", "false") == "false" ? false : true);

            transform.GetComponentInAnchestorsByName<Button>("btn_RateUs").onClick.AddListener(OnClickedRateUs);

            // Panel Disabling
            transform.GetComponentInAnchestorsByName<Toggle>("toogle_DisablePanels").isOn = SaveHandler.Module.Get<bool>("EnabledPanelDisabling", false);
            // isOn is assigned before the listener is added, so loading the saved state doesn't
            // trigger a save or a refresh. The camera toggle works the same way.
            transform.GetComponentInAnchestorsByName<Toggle>("toogle_DisablePanels").onValueChanged.AddListener(OnDisablePanelsChanged);

            // Refreshes the panels once so they match the loaded settings.
            RefreshButton();

            // Disable Camera Presets
            transform.GetComponentInAnchestorsByName<Toggle>("toogle_DisableCamera").isOn = SaveHandler.Module.Get<bool>("DisabledCamera", false);
            transform.GetComponentInAnchestorsByName<Toggle>("toogle_DisableCamera").onValueChanged.AddListener(OnDisableCameraChanged);
        }

        private void RefreshButton()
        {
            foreach (var room in HospitalController.Instance.Active.Rooms)
            {
                // Passing true includes inactive panels, so hidden ones are refreshed too.
                var treatmentPanels = room.GetComponentsInChildren<TreatmentPanel>(true);
                foreach (var treatmentPanel in treatmentPanels)
                    treatmentPanel.RefreshPanel();
            }

            var doctors = NonPlayerCharacter.NPCController.Instance.All.OfType<NonPlayerCharacter.Doctor>();
            foreach (var doctor in doctors)
            {
                var recoveryPanels = doctor.GetComponentsInChildren<RecoveryPanel>(true);
                foreach (var recoveryPanel in recoveryPanels)
                    recoveryPanel.RefreshPanel();
            }

            var patients = NonPlayerCharacter.NPCController.Instance.All.OfType<NonPlayerCharacter.Patient>();
            foreach (var patient in patients)
            {
                // A destroyed patient compares equal to null under Unity's equality and is
                // skipped.
                if (patient == null)
                    continue;

                var observationPanels = patient.GetComponentsInChildren<ObservationPanel>(true);
                foreach (var observationPanel in observationPanels)
                    if (observationPanel != null)
                        observationPanel.RefreshPanel();
            }
        }

        private void OnDisablePanelsChanged(bool value)
        {
            SaveHandler.Module.Set("EnabledPanelDisabling", value);
            // Saved before the refresh, and the refresh runs on every change.
            SaveHandler.Module.Save();
            RefreshButton();
        }

        private void OnDisableCameraChanged(bool value)
        {
            SaveHandler.Module.Set("DisabledCamera", value);
            SaveHandler.Module.Save();
            RefreshButton();
        }

        private void SetRestoreButton()
        {
            bool canRestore = false;
            canRestore = false;

            // While canRestore is false, the restore button stays hidden and gets no listener.
            transform.GetComponentInAnchestorsByName<Button>("btn_RestorePurchases").gameObject.SetActive(canRestore);

            if (canRestore)
                transform.GetComponentInAnchestorsByName<Button>("btn_RestorePurchases").onClick.AddListener(OnRestorePurchases);
        }
		
        private void OnChangedMusic()
		{
			// Flips the current state, redraws the button from the new value and plays the
			// settings click sound. OnChangedSounds does the same for sound.
			bool value = !SoundManager.Instance.IsMusicEnabled;
            SoundManager.Instance.IsMusicEnabled = value;
			SetButtonActive(btnMusic, value);
            SoundManager.Instance.InvokeSound(SoundManager.Sounds.SettingsButton);
        }

        private void OnChangedSounds()
        {
            bool value = !SoundManager.Instance.IsSoundEnabled;
            SoundManager.Instance.IsSoundEnabled = value;
			SetButtonActive(btnSounds, value);
            SoundManager.Instance.InvokeSound(SoundManager.Sounds.SettingsButton);
        }

        private void OnChangedVideoDialog()
        {
            // Flips between the strings true and false. A missing key reads as false, so the first
            // click stores true.
            bool value = SaveHandler.Module.Get<string>("VideoPinDialogDontShowAgain", "false") == "false" ? true : false;
            SaveHandler.Module.Set("VideoPinDialogDontShowAgain", value ? "true" : "false");
            SaveHandler.Module.Save("VideoPinDialogDontShowAgain");

            SetButtonActive(btnVideoDialog, value);
        }

        private void OnClickedUnityDataPrivacy()
        {
        }

        private void OnClickedPrivacy()
        {
            // Each link opens the base url followed by its static path, for example the terms path
            // for the terms button.
            Application.OpenURL(url + privacy);
        }

        private void OnClickedTerms()
        {
            Application.OpenURL(url + terms);
        }
		
		private void OnClickedImprint()
		{
			Application.OpenURL(url + imprint);
		}

        private void OnRestorePurchases()
        {
            PaymentManager.Instance.RestorePurchases();
            SoundManager.Instance.InvokeSound(SoundManager.Sounds.SettingsButton);
        }

        private void OnClickedRateUs()
        {
            // Closes settings before the rate dialog is fetched from DialogContainer and opened.
            Close();

            DialogContainer.Instance.Get<RateUsDialog>().Open();
        }
		#endregion
		#region Member
        private GameObject btnMusic;
        private GameObject btnSounds;
        private GameObject btnVideoDialog;

        /// <summary>
        /// Static paths appended to the base url by the link handlers.
        /// </summary>
        private static String terms = "/terms";
        private static String privacy = "/mprivacy";
        private static String imprint = "/imprint";
		private static String url;
		#endregion
	} // End of class.
} // End of namespace.
