/*
 * Level-up dialog in which the player picks one upgrade for a doctor. It opens itself whenever
 * DoctorData.ShallLevelUp fires. Setup then shows the doctor, fills the options panel with picked
 * attributes and specifications, and prices a reroll in hard currency from the next level's
 * prototype. DoctorOption's static Selected and Deselected events keep the current choice in
 * selectedProperty. Apply hands that choice to the doctor, collects training, moves the doctor to
 * the lobby, saves, and closes after a short effect.
 */
using System.Collections;
using System.Collections.Generic;
using NonPlayerCharacter;
using PelnoLor.Language;
using PelnoLor.Hospital;
using NonPlayerCharacter.Doctors;
using PelnoLor.Prototype;
using UnityEngine;
using UnityEngine.UI;
using PelnoLor.Processes;

namespace PelnoLor.UI
{
	public class DoctorLevelUpDialog : Dialog
	{
		private GameObject optionsPanel;
		DoctorData doctor;
		DoctorLevel level;
		IDoctorProperty selectedProperty;
		ShineRotation shine;

		protected override void InitializeCustom()
		{
			optionsPanel = this.GetComponentInAnchestorsByName<RectTransform>("panel_SkillOptions").gameObject;

			this.GetComponentInAnchestorsByName<Button>("btn_RefreshHC").onClick.AddListener(() => RefreshSelection(Currencies.HardCurrency));

			// Clears any listeners already on the button, so pressing Apply runs only OnApply.
			this.GetComponentInAnchestorsByName<Button>("btn_Apply").onClick.RemoveAllListeners();
			this.GetComponentInAnchestorsByName<Button>("btn_Apply").onClick.AddListener(OnApply);

			this.GetComponentInAnchestorsByName<Button>("btn_Info").onClick.AddListener(OnOpenInfo);

			shine = new ShineRotation(this.GetComponentInAnchestorsByName<RectTransform>("img_Shine"));

			DoctorData.ShallLevelUp += OnDoctorImproved;
			DoctorOption.Selected += OnOptionSelected;
			DoctorOption.Deselected += OnOptionDeselected;
		}

		public void Setup(DoctorData data)
		{
			doctor = data;

			this.GetComponentInAnchestor<DoctorDetailPanel>().Setup(doctor);
			this.GetComponentInAnchestor<DoctorSkillOptionsPanel>().Setup(doctor.PickAttribute(), doctor.PickSpecifications());

			level = Prototypes.Instance.GetDoctorLevel(doctor.Level + 1);

			SetName(data.Name);
			SetLevel(level.Level);

			SetHardCurrency(level.HardCurrency);

			// Re-enabled for each doctor, since OnApply disables it.
			this.GetComponentInAnchestorsByName<Button>("btn_Apply").interactable = true;
		}

		void SetHardCurrency(Price price)
		{
			this.GetComponentInAnchestorsByName<Text>("txt_RefreshPriceHC").text = price.Value.ToCurrency();
		}

		void SetName(string name)
		{
			this.GetComponentInAnchestorsByName<Text>("txt_DoctorName").text = string.Format("Dr. {0}", name);
		}

		void SetLevel(int level)
		{
			this.GetComponentInAnchestorsByName<Text>("txt_DoctorLevel").text = level.ToString();
		}

		void Update()
		{
			shine.Rotate();
		}

		/// <summary>
		/// Only Books and HardCurrency map to a price; any other currency does nothing. If the
		/// price can't be paid, the not-enough dialog opens. Otherwise the pending picks are reset,
		/// the options panel is cleared and refilled with new picks, and only then is the price
		/// paid.
		/// </summary>
		void RefreshSelection(Currencies currency)
		{
			Price price = null;

			if (currency == Currencies.Books)
				price = level.Books;
			if (currency == Currencies.HardCurrency)
				price = level.HardCurrency;

			if (price == null)
				return;

			if(!price.CanBeBought){
				InformationDialog information = DialogContainer.Instance.Get<InformationDialog>();
				information.SetNotEnough(price);
				information.Open();
				return;
			}

			doctor.ResetUpgrades();

			this.GetComponentInAnchestor<DoctorSkillOptionsPanel>().Clear();
			this.GetComponentInAnchestor<DoctorSkillOptionsPanel>().Setup(doctor.PickAttribute(), doctor.PickSpecifications());

			price.Buy("BoughtRefreshDoctorUpgradeSelection");
		}

		void OnDoctorImproved(DoctorData doctor)
		{
			this.Open();
			// Shows the dialog, then fills it for the doctor that raised the event.
			Setup(doctor);
		}

		void OnOptionSelected(IDoctorProperty selection)
		{
			selectedProperty = selection;
		}

		void OnOptionDeselected(IDoctorProperty selection)
		{
			// Any deselect clears the choice, whichever option sent it.
			selectedProperty = null;
		}

		void OnApply()
		{

			// Disabled at once so a second tap during the quarter-second wait can't apply twice.
			this.GetComponentInAnchestorsByName<Button>("btn_Apply").interactable = false;
			StartCoroutine(InvokeApply());
		}

		IEnumerator InvokeApply()
		{

			doctor.ApplyUpgrade(selectedProperty);
			doctor.ResetUpgrades();
			// Collects the doctor's first Training process.
			doctor.Processor.FirstOrDefault<Training>().Collect();
			if(!doctor.Parent.CurrentRoom.Data.IsLobby) {
				doctor.Parent.AttachToRoom(HospitalController.Instance.Active.Lobby);
			}

			SaveHandler.Module.Save ("Applied doctor levelup");

			// Resets every option and raises Deselected, which clears selectedProperty here.
			DoctorOption.Deselect();
			EffectFactory.Create(EffectFactory.Types.Star, this.GetComponentInAnchestorsByName<Button>("btn_Apply").transform as RectTransform, Vector3.one * .7f, Vector3.zero);

			// Waits 0.25 s so the star effect is seen before the dialog closes.
			yield return new WaitForSeconds(.25f);
			Close ();
		}

		void OnOpenInfo()
		{
			var dialog = DialogContainer.Instance.Get<DoctorSkillInformationDialog>();

			if (dialog == null)
				return;

			if (dialog.IsOpen)
				dialog.Close();
			else
				dialog.Open();
		}

		/// <summary>
		/// Turns a transform -0.4 degrees around z per Rotate call. It is called from Update, so
		/// the speed is per frame.
		/// </summary>
		class ShineRotation
		{
			private Transform toRotate;
			private const float speed = -.4f;

			public ShineRotation(Transform toRotate)
			{
				this.toRotate = toRotate;
			}

			public void Rotate()
			{
				toRotate.Rotate(0, 0, speed);
			}
		}
	}
}
