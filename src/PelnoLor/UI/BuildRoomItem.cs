/*
 * A single entry in the build-room list. Awake looks up the named widgets once, hides every
 * sickness icon and hooks the button, which starts disabled. Setup then fills the widgets from a
 * Room and shows one of three states: maximum reached, locked by level or tutorial, or buyable
 * with price and duration. After that a type-specific setup fills the icons or the description.
 * The button stays disabled until RefreshButtonState runs, and Click either buys the room and
 * hands it to build mode or reports missing funds.
 */
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using UnityEngine.UI;

using PelnoLor.Hospital;
using PelnoLor.Hospital.Data;
using PelnoLor.Language;
using PelnoLor.Prototype;

using Tutorial;

using static UnityEngine.ComponentExtensions;

namespace PelnoLor.UI {
	public class BuildRoomItem : UIItem {
		private LanguageRefresher title;
		private LanguageRefresher releaseLevel;
		private Text price;
		private Text duration;
		private Text time;
		private Image roomIcon;
		private Image bg;

		private GameObject panelPrice;
		private GameObject panelDuration;
		private GameObject panelRelease;
		private GameObject panelMaximum;

		/// <summary>
		/// Every image named img_SicknessIcon, in the order returned. SetupTreatment and
		/// SetupPharmacy fill these slots from index 0 upward.
		/// </summary>
		private readonly List<Image> panelIcons = new List<Image>();

		private Room data;

		/// <summary>
		/// Kept from Setup so that RefreshButtonState can recompute the button state without
		/// arguments.
		/// </summary>
		private bool reachedMaximum;

		protected override void Awake() {
			base.Awake();

			title = GetComponentInAnchestorsByName<LanguageRefresher>(this, "txt_ItemTitle");
			releaseLevel = GetComponentInAnchestorsByName<LanguageRefresher>(this, "txt_ReleaseLevel");
			price = GetComponentInAnchestorsByName<Text>(this, "txt_Price");
			duration = GetComponentInAnchestorsByName<Text>(this, "txt_Duration");
			bg = GetComponentInAnchestorsByName<Image>(this, "img_Background");
			roomIcon = GetComponentInAnchestorsByName<Image>(this, "img_RoomIcon");
			foreach (Image i in GetComponentsInAnchestors<Image>(this)) {
				if(i.name.Equals("img_SicknessIcon")) {
					panelIcons.Add(i);
					// Hidden until a setup method shows it, so slots that are not filled stay
					// invisible.
					i.enabled = false;
				}
			}

			panelPrice = GetComponentInAnchestorsByName<RectTransform>(this, "panel_Price").gameObject;
			panelDuration = GetComponentInAnchestorsByName<RectTransform>(this, "panel_Duration").gameObject;
			panelRelease = GetComponentInAnchestorsByName<RectTransform>(this, "panel_Release").gameObject;
			panelMaximum = GetComponentInAnchestorsByName<RectTransform>(this, "panel_Maximum").gameObject;

			Button btn = GetComponent<Button>();
			if(btn != null) {
				// The listener is added once here and removed by Disable. The button is turned on
				// only by RefreshButtonState.
				btn.enabled = false;
				btn.onClick.AddListener(Click);
			}
		}

		public void Setup(Room entry, bool reachedMaximum) {
			data = entry;
			this.reachedMaximum = reachedMaximum;

			name = "item_BuildRoom(" + entry.Id + ")";

			// All four panels are hidden first so that only the panels of the chosen state show
			// below.
			panelMaximum.SetActive(false);
			panelRelease.SetActive(false);
			panelPrice.SetActive(false);
			panelDuration.SetActive(false);

			GetComponent<Button>().enabled = false;

			// The maximum check comes first, so a room at its maximum count shows the maximum
			// panel even when it is also locked.
			if(reachedMaximum) {
				bg.sprite = SpriteResources.Instance.GetSlotBackground(Tints.DarkBlue);
				panelMaximum.SetActive(true);
			}
			else if(data.UnlockLevel > (int)GameController.Instance.Player.Level || !TutorialChecker.UnlockedByTutorial(data)) {
				bg.sprite = SpriteResources.Instance.GetSlotBackground(Tints.Grey);
				panelRelease.SetActive(true);
			}
			else {
				panelPrice.SetActive(true);
				panelDuration.SetActive(true);
			}

			// A coin sprite for soft currency and a pill sprite for any other currency.
			GetComponentInAnchestorsByName<Image>(this, "img_Currency").sprite = SpriteResources.Instance.Get(data.Price.Currency == Currencies.SoftCurrency ? Sprites.Coin : Sprites.Pill);
			price.text = "" + data.Price.Value;
			duration.text = data.BuildDuration.ToGameTimeShortened();
			title.SetLanguageId(data.Name);
			roomIcon.sprite = SpriteResources.Instance.GetRoomIcon(data.Id);

			// The type checks run in this order, and a room that matches none of them gets no
			// type-specific setup.
			if(data.IsTreatment) SetupTreatment();
			else if(data.IsPharmacy) SetupPharmacy();
			else if(data.IsGeneral) SetupGeneral();
		}

		public void RefreshButtonState() {
			// Uses the same lock test as Setup. For example, a room that is not at its maximum,
			// has UnlockLevel 3 at player level 3 and is tutorial-unlocked gets an enabled button.
			GetComponent<Button>().enabled = !reachedMaximum && !(data.UnlockLevel > (int)GameController.Instance.Player.Level || !TutorialChecker.UnlockedByTutorial(data));
		}

		private void SetupTreatment() {
			releaseLevel.SetLanguageId("txt_released_at", data.UnlockLevel);

			// Diseases beyond the number of icon slots are skipped, because counter stops
			// advancing once every slot is used.
			int counter = 0;
			foreach(Disease dis in Prototypes.Instance.GetDiseases(data.Id)) {
				if(counter < panelIcons.Count) {
					panelIcons[counter].enabled = true;
					panelIcons[counter].sprite = SpriteResources.Instance.GetFromPath("Art/Diseases/icon_" + dis.Id);

					counter++;
				}
			}
		}

		private void SetupPharmacy() {
			releaseLevel.SetLanguageId("txt_released_at", data.UnlockLevel);

			// Deactivates every image whose parent is panel_Sicknesses. The loop below reactivates
			// the background behind each slot it fills.
			foreach(Image i in GetComponentsInChildren<Image>().Where(g => g.transform.parent.name == "panel_Sicknesses")) i.gameObject.SetActive(false);

			int counter = 0;
			// Each medicine takes the next icon slot in order and turns that slot's background
			// back on.
			foreach(Prototype.Medicine medicine in Prototypes.Instance.GetMedicinesByProductionRoom(data.Id)) {
				Image i = panelIcons[counter];

				Image bg = i.GetComponentInPredecessors<Image>();
				bg.sprite = SpriteResources.Instance.GetFromPath("Art/MedicineCabinet/bg_medicine_normal");
				bg.gameObject.SetActive(true);

				i.enabled = true;
				Sprite icon = SpriteResources.Instance.GetFromPath("Art/Medicines/icon_" + medicine.Room);
				i.sprite = icon;

				RectTransform rt = i.GetComponent<RectTransform>();
				// The icon keeps its native sprite size at 60% scale, so a 100×80 sprite covers
				// 60×48 in its parent.
				rt.localScale = Vector3.one * 0.6f;
				rt.sizeDelta = new Vector2(icon.rect.width, icon.rect.height);

				counter++;
			}
		}

		private void SetupGeneral() {
			// General rooms hide the sickness area and show a translated description keyed by
			// "buildRoom_" plus the room id.
			GetComponentInAnchestorsByName<Image>(this, "img_SicknessBackground").enabled = false;

			GetComponentInAnchestorsByName<RectTransform>(this, "panel_Sicknesses").gameObject.SetActive(false);
			GetComponentInAnchestorsByName<Text>(this, "txt_ItemDesc").text = LanguageLoader.Instance.GetTranslation("buildRoom_" + data.Id);

			// The unlock level is shown only when the tutorial allows the room. Otherwise a
			// tutorial-unlock text is shown.
			if(TutorialChecker.UnlockedByTutorial(data)) {
				releaseLevel.SetLanguageId("txt_released_at", data.UnlockLevel);
			}
			else {
				releaseLevel.SetLanguageId("txt_UnlockedByTutorial");
			}
		}

		private void Click() {
			// When the room cannot be bought, only the information dialog opens and nothing else
			// changes.
			if(!data.Price.CanBeBought) {
				DialogContainer.Instance.Get<InformationDialog>().SetNotEnough(data.Price);
				return;
			}

			// After adding the room, it is built into an empty room that is already selected, or
			// build mode is enabled with no target.
			HospitalController.Instance.Add(data);

			if(HospitalRoom.Build.AlreadySelectedAnEmptyRoom) {
				HospitalRoom.Build.EmptyRoom.BuildRoom();
			}
			else {
				HospitalRoom.Build.Enable(null);
			}

			// Tells BuildRoomsDialog.Close not to switch build mode off.
			BuildRoomsDialog.PressedItem = true;

			DialogContainer.Instance.Get<BuildRoomsDialog>().Close();
		}

		public void Disable() {
			// Called by BuildRoomsDialog.Close for each item in the list.
			Button b = GetComponent<Button>();
			if(b != null) {
				b.onClick.RemoveListener(Click);
			}
		}
	}
}
