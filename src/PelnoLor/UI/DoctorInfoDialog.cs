/*
 * Dialog for a doctor assigned to a hospital room. It shows the doctor's name, level, stamina
 * ring, room icon and book progress toward the next level, and offers training, moving the doctor
 * to the lobby or a break room, and reloading. InitializeCustom looks up the widgets and wires the
 * buttons. The handlers read the doctor, data, level and room fields that Setup stores, so Setup
 * has to run before any button is used. Setup takes the doctor from the first DoctorData slot of
 * the room's holder.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using NonPlayerCharacter;
using System.Linq;
using PelnoLor.Prototype;
using PelnoLor.Hospital;
using Tutorial;
using NonPlayerCharacter.Doctors;

namespace PelnoLor.UI
{
	public class DoctorInfoDialog : Dialog
	{
		Doctor doctor;
		DoctorData data;
		DoctorLevel level;

		Button trainButton;
		Button attachToLobby;
		Slider statusBar;
		Text booksAmount;
		Image roomIcon;
		Button reload;
		HospitalRoom room;
		List<GameObject> staminaSeparators = new List<GameObject>();

		protected override void InitializeCustom()
		{
			trainButton = this.GetComponentInAnchestorsByName<Button>("btn_DoctorTrain");
			statusBar = this.GetComponentInAnchestorsByName<Slider>("slider_Statusbar");
			booksAmount = this.GetComponentInAnchestorsByName<Text>("txt_BookValue");
			roomIcon = this.GetComponentInAnchestorsByName<Image>("img_CurrentRoomIcon");
			this.GetComponentInAnchestorsByName<Button>("btn_Info").onClick.AddListener(OnOpenInfo);
			reload = this.GetComponentInAnchestorsByName<Button>("btn_Reload");
			reload.onClick.AddListener(OnReload);

			attachToLobby = this.GetComponentInAnchestorsByName<Button>("btn_AttachToLobby");
			attachToLobby.onClick.AddListener(OnAttachToLobby);

			// If the next level's required price can't be paid, the not-enough dialog is filled
			// and nothing else happens. Otherwise the doctor moves to the active hospital's roof,
			// starts training, the price is bought and the dialog closes.
			trainButton.onClick.AddListener(() =>
				{
					if(!level.Required.CanBeBought){
						DialogContainer.Instance.Get<InformationDialog>().SetNotEnough(level.Required);
						return;
					}

					(data.Parent as Doctor).AttachToRoom(HospitalController.Instance.Active.Roof);
					data.Train();
                    level.Required.Buy("Undefined");
					this.Close();
				}
			);
		}

		public void Setup(HospitalRoom room)
		{
			this.room = room;
			// The room's holder must contain a DoctorData slot; its Parent is expected to be a
			// Doctor.
			doctor = this.room.Holder.Slots.OfType<DoctorData>().FirstOrDefault().Parent as Doctor;
			data = doctor.Data as DoctorData;
			SetStamina(data.Attributes.Where(a => a.AttributeType == Attributes.Stamina).FirstOrDefault());
			roomIcon.sprite = SpriteResources.Instance.GetRoomIcon(data.Parent.CurrentRoom.Data.RoomId);

			int bookAmount = GameController.Instance.Player.Get(Currencies.Books);
			// Prices come from the prototype for the level the doctor would reach, e.g. a level 3
			// doctor reads the level 4 entry.
			level = Prototypes.Instance.GetDoctorLevel(data.Level + 1);

			SetName(data.Name);
			SetLevel(data.Level);
			SetPrice(level.Books);
			// Progress compares the player's current books with the next level's required value.
			SetProgress(bookAmount, level.Required.Value);

			this.GetComponentInAnchestor<DoctorDetailPanel>().Setup(data);
			SetCanBeAttached();
			SetCanBeReloaded();
		}

		void SetName(string name)
		{
			this.GetComponentInAnchestorsByName<Text>("txt_DoctorName").text = string.Format("Dr. {0}", name);
		}

		void SetStamina(Attribute attr)
		{
			if (attr.AttributeType != Attributes.Stamina)
				return;

			// Fill fraction is current stamina over max, e.g. 3 of 5 gives 0.6.
			this.GetComponentInAnchestorsByName<Image>("img_StaminaFull").fillAmount = ((float)data.CurrentStamina / (float)attr.MaxLevel);
			var separator = this.GetComponentInAnchestorsByName<Image>("img_StaminaSeperator").gameObject;
			// Clones from an earlier Setup are destroyed first so repeated calls don't stack
			// separators.
			foreach (var oldStep in staminaSeparators)
				Destroy(oldStep);
			staminaSeparators.Clear();
			// The ring is split into MaxLevel equal arcs, with the template separator at 0°. For
			// MaxLevel 4 the segmentation is 90, so clones get 90, 180 and 270. The loop stops
			// below 360 - 45 so no clone lands on the template at 360.
			float segmentation = 360f / attr.MaxLevel;
			float rotation = segmentation;

			while(rotation < 360f - segmentation / 2f) {
				var singleStep = Instantiate(separator);
				staminaSeparators.Add(singleStep);
				// With worldPositionStays false the clone keeps the template's local placement, so
				// it pivots where the template does.
				singleStep.transform.SetParent(separator.transform.parent, false);
				singleStep.name = singleStep.name.Replace("(Clone)", string.Empty);
				singleStep.transform.Rotate(new Vector3(0f, 0f, rotation));
				rotation += segmentation;
			}

			// Made last sibling so the portrait draws over the newly added separators.
			this.GetComponentInAnchestorsByName<Image>("panel_DoctorImage").transform.SetAsLastSibling();
		}

		void SetProgress(float current, float required)
		{
			booksAmount.text = current.ToCurrency() + "/" + required.ToCurrency();
			// With 400 of 400 books required the value is 1, so the full overlay is shown.
			statusBar.value = current / required;

			bool finished = statusBar.value >= 1f;
			statusBar.GetComponentInAnchestorsByName<Image>("slider_Full").gameObject.SetActive(finished);
		}

		void SetBlackWhite(Button btn, bool blackAndWhite)
		{
			// A null material returns the images to the default UI material.
			var sharedShader = blackAndWhite ? SpriteResources.Instance.GetBlackAndWhiteShader() : null;

			btn.GetComponent<Image>().material = sharedShader;
			// The icon is the first child Image that is not on the button's own object.
			var icon = btn.GetComponentsInChildren<Image>().FirstOrDefault(i => i.gameObject != btn.gameObject);
			if (icon != null)
				icon.material = sharedShader;
		}

		void SetPrice(Price price)
		{
			this.GetComponentInAnchestorsByName<Image>("img_ActionIcon").sprite = SpriteResources.Instance.Get(price.Currency.ToString());
			this.GetComponentInAnchestorsByName<Text>("txt_TrainingCosts").text = level.Required.Value.ToString();

			// Training is offered only when the books price can be paid, the doctor's holder has
			// no patient, and the training tutorial has been played.
			bool canBeBought = price.CanBeBought && !data.Holder.Slots.Contains<PatientData>();
			if(!Controller.Instance.HasPlayed(Tutorials.Training)){
				canBeBought = false;
			}

			trainButton.interactable = canBeBought;
			SetBlackWhite(trainButton, !canBeBought);
		}

		void SetLevel(int level)
		{
			this.GetComponentInAnchestorsByName<Text>("txt_DoctorLevel").text = level.ToString();
		}

		void SetCanBeAttached()
		{
			bool canBeAttached = true;
			// The lobby button is disabled while the doctor needs recovery or is in treatment.
			if(data.NeedsRecovery)
				canBeAttached = false;
			
			if(data.IsInTreatment)
				canBeAttached = false;

			attachToLobby.interactable = canBeAttached;
			SetBlackWhite(attachToLobby, !canBeAttached);
		}

		void SetCanBeReloaded()
		{
			bool interactible = true;

			reload.interactable = interactible;
			SetBlackWhite(reload, !interactible);
		}

		void OnReload()
		{
			// Reloads the doctor, then the room's first patient if there is one, and closes.
			NPCController.Instance.ReloadDoctor(doctor);

			var patientData = room.Holder.Slots.OfType<PatientData>().FirstOrDefault();
			if(patientData != null)
				NPCController.Instance.ReloadPatient(patientData.Parent);

			this.Close();
		}

		void OnOpenInfo()
		{
			var dialog = DialogContainer.Instance.Get<DoctorSkillInformationDialog>();

			if (dialog == null)
				return;

			// Each press toggles the skill information dialog open or closed.
			if (dialog.IsOpen)
				dialog.Close();
			else
				dialog.Open();
		}

		void OnAttachToLobby()
		{
			// A doctor needing recovery goes to a break room and starts recovering. If no break
			// room is found, the dialog closes and a message is shown instead.
			if (data.NeedsRecovery)
			{
				var room = HospitalController.Instance.GetBreakRoomForDoctor (data.Parent);
				if (room != null) {
					data.Parent.AttachToRoom (room);
					data.Recover ();
					Close ();
				} else {
					Close ();
					DialogContainer.Instance.Get<InformationDialog>().ShowMessage("message_doctorNoBreakRoom");
				}
			}
			else if (data.IsInTreatment)
			{
				
			}
			else
			{
				// Any other doctor goes to the active hospital's lobby, followed by a save.
				data.Parent.AttachToRoom (HospitalController.Instance.Active.Lobby);
				SaveHandler.Module.Save ("Doctor attached to Lobby");
				this.Close ();
			}
		}
	}
}
