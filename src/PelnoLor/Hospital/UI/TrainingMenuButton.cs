/*
 * Button that opens or closes the doctors dialog on its training tab and shows how many doctors
 * are on the roof. It shows only once doctor features are unlocked, which it reads from the save
 * module or learns from the player's unlock event. Refresh also hides it while the hospital facade
 * is visible. Setup must run to subscribe to hospital and NPC events, and OnDestroy releases them.
 * The normal panel is hidden while the roof walk indicator is faded in.
 */
using PelnoLor.Hospital.Data;
using PelnoLor.UI;
using NonPlayerCharacter;
using UnityEngine;
using UnityEngine.UI;
using Doctor = NonPlayerCharacter.Doctor;

namespace PelnoLor.Hospital.UI
{
	public class TrainingMenuButton : UIItem, IDoctorFeature
	{
		private Text doctorCount;
		private Hospital hospital;

		public bool IsUnlocked { get; private set; }
		public bool IsListeningToPlayer { get; private set; }

		protected override void Awake()
		{
			base.Awake();
			doctorCount = this.GetComponentInAnchestorsByName<Text>("txt_DoctorsInTraining");
			GetComponent<Button>().onClick.AddListener(OnClick);
			IsListeningToPlayer = false;
			// Runs in Awake, so a locked button is deactivated from the start and waits for the
			// player's unlock event.
			CheckUnlockedDoctorFeatures();

			this.GetComponentInAnchestorsByName<RoofTimeIndicator>("panel_DoctorWalkIndicator").FadedIn += HideRegularPanel;
			this.GetComponentInAnchestorsByName<RoofTimeIndicator>("panel_DoctorWalkIndicator").FadedOut += ShowRegularPanel;
		}

		public void Setup(Hospital hospital, int doctorCount)
		{
			this.hospital = hospital;
			hospital.FaccadeChanged += OnFaccadeChanged;
			hospital.Data.Changed += OnHospitalChanged;
			NPC.Attached += OnNPCEvent;
			NPC.Removed += OnNPCEvent;

			// The first count comes from the caller; later Refresh calls show the roof count from
			// NPCController.
			this.doctorCount.text = doctorCount.ToString();
		}

		private void HideRegularPanel()
		{
			this.GetComponentInAnchestorsByName<RectTransform>("panel_Normal").gameObject.SetActive(false);
		}

		private void ShowRegularPanel()
		{
			this.GetComponentInAnchestorsByName<RectTransform>("panel_Normal").gameObject.SetActive(true);
		}

		private void OnClick()
		{
			DoctorsDialog dialog = DialogContainer.Instance.Get<DoctorsDialog>();

			if(dialog == null)
			{
				return;
			}

			if(dialog.IsOpen)
			{
				dialog.Close();
			}
			else
			{
				dialog.Open();
				dialog.SetActiveTab(DoctorTabTypes.Training, string.Empty, 0);
			}
		}

		private void OnFaccadeChanged()
		{
			Refresh();
		}

		private void OnNPCEvent(NPC trigger)
		{
			// Only attach and remove events for doctors change the roof count.
			if(!(trigger is Doctor))
			{
				return;
			}

			Refresh();
		}

		private void OnHospitalChanged()
		{
			Refresh();
		}

		private void Refresh()
		{
			gameObject.SetActive(!HospitalController.Instance.Active.IsFaccedeVisible && IsUnlocked);
			// Unity object test: false when no text was found or it has been destroyed.
			if(doctorCount)
			{
				doctorCount.text = NPCController.Instance.CountDoctorsOnRoof().ToString();
			}
		}

		private void OnDestroy()
		{
			// Unsubscribes only while the unlock listener is still attached.
			if(IsListeningToPlayer)
			{
				GameController.Instance.Player.UnlockedDoctorFeatures -= OnPlayerUnlockedDoctorFeatures;
			}

			if(hospital != null)
			{
				hospital.FaccadeChanged -= OnFaccadeChanged;
				hospital.Data.Changed -= OnHospitalChanged;
			}

			NPC.Attached -= OnNPCEvent;
			NPC.Removed -= OnNPCEvent;
		}

		public void CheckUnlockedDoctorFeatures()
		{
			IsUnlocked = SaveHandler.Module.Get("UnlockedDoctorFeatures", false);
			if(!IsUnlocked && !IsListeningToPlayer)
			{
				ListenToPlayer();
			}
			gameObject.SetActive(IsUnlocked);
		}

		public void OnPlayerUnlockedDoctorFeatures(Core.Player player)
		{
			// One-shot: detaches itself, then shows the button.
			GameController.Instance.Player.UnlockedDoctorFeatures -= OnPlayerUnlockedDoctorFeatures;
			IsListeningToPlayer = false;
			IsUnlocked = true;
			gameObject.SetActive(IsUnlocked);
		}

		public void ListenToPlayer()
		{
			if(IsListeningToPlayer)
			{
				return;
			}

			GameController.Instance.Player.UnlockedDoctorFeatures += OnPlayerUnlockedDoctorFeatures;
			IsListeningToPlayer = true;
		}
	}
}
