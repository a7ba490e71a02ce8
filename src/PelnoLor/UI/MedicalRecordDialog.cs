/*
 * Fills a patient's medical record dialog and hands the patient over to room assignment. Setup has
 * to run before the assign button is clicked, because it stores the patient that OnPatientAssign
 * later reads. It also writes the name, disease icon and quality background, rewards and room icon
 * into named child elements. Clicking assign closes the open dialog, enables HospitalRoom.Assign
 * for the stored patient and fires its parent's assign start.
 */
namespace PelnoLor.UI
{
    using Hospital;
    using UnityEngine;
    using UnityEngine.UI;

    /// <summary>
    /// Represents the medical record dialog.
    /// </summary>
    public class MedicalRecordDialog : Dialog
    {
        /// <summary>
        /// Represents the patient.
        /// </summary>
        private NonPlayerCharacter.PatientData patient;

        /// <summary>
        /// Override the initialization for this dialog.
        /// </summary>
        protected override void InitializeCustom()
        {
            // Setup looks up this button by the same name again, so both lookups must change
            // together if the element is renamed.
            var btnAssignPatient = this.GetComponentInAnchestorsByName<Button>("btn_AssignPatient");
            btnAssignPatient.onClick.AddListener(OnPatientAssign);
            this.gameObject.SetActive(false);
        }

        /// <summary>
        /// Refreshes the dialog from the given data. Texts for reward kinds missing from the data
        /// keep their previous values, because SetReward only overwrites matching entries.
        /// </summary>
        public void Setup(NonPlayerCharacter.PatientData data)
        {
            this.patient = data;
            this.SetName(this.patient.Name);
            this.SetDisease(this.patient.Disease, this.patient.DiseaseQualityValue);
            this.SetReward(this.patient.TreatmentRewards);
            this.SetRoom(this.patient.Disease.Room);

            var btnAssignPatient = this.GetComponentInAnchestorsByName<Button>("btn_AssignPatient");
            // Assigning is blocked while the holder's parent is in treatment. This is recomputed
            // on every Setup, so reusing the dialog for another patient updates the button.
            btnAssignPatient.interactable = !data.Holder.Parent.IsTreatment;
        }

        /// <summary>
        /// Called when the player assigns this patient.
        /// </summary>
        private void OnPatientAssign()
        {
            if (this.patient == null)
            {
                return;
            }

            // Reads the registered dialog instance and not this one; if it is missing or not open,
            // the click does nothing.
            var medicalRecordDialog = DialogContainer.Instance.Get<MedicalRecordDialog>();

            if (medicalRecordDialog == null || !medicalRecordDialog.IsOpen)
            {
                return;
            }

            // Closing comes before Assign.Enable, so the record is already off screen when
            // assignment begins.
            medicalRecordDialog.Close();

            HospitalRoom.Assign.Enable(this.patient);
            this.patient.Parent.FireAssignStart();
        }

        /// <summary>
        /// Sets the patient's name.
        /// </summary>
        /// <param name="name">The patient's name.</param>
        private void SetName(string name)
        {
            this.GetComponentInAnchestorsByName<Text>("txt_Header").text = name;
        }

        /// <summary>
        /// Sets the rewards.
        /// </summary>
        /// <param name="rewards">The rewards.</param>
        private void SetReward(params Price[] rewards)
        {
            var rewardPanel = this.GetComponentInAnchestorsByName<RectTransform>("panel_Rewards");
            foreach (var reward in rewards)
            {
                // XP has its own text and skips the gold branch below.
                if (reward.Currency == Currencies.ExperiencePoints)
                {
                    rewardPanel.GetComponentInAnchestorsByName<Text>("txt_RewardXP").text = reward.Value.ToCurrency();
                    continue;
                }

                // Soft and hard currency share one text and icon, so the later entry wins. For
                // example, [soft 100, hard 5] shows 5 with the hard icon. Other currencies are
                // ignored.
                if (reward.Currency == Currencies.SoftCurrency || reward.Currency == Currencies.HardCurrency)
                {
                    rewardPanel.GetComponentInAnchestorsByName<Text>("txt_RewardGold").text = reward.Value.ToCurrency();
                    rewardPanel.GetComponentInAnchestorsByName<Image>("img_RewardGold").sprite = SpriteResources.Instance.Get(reward.Currency.ToString());
                }
            }
        }

        /// <summary>
        /// Sets the disease and the quality.
        /// </summary>
        /// <param name="disease">The disease.</param>
        /// <param name="quality">The quality.</param>
        private void SetDisease(Prototype.Disease disease, int quality)
        {
            this.GetComponentInAnchestorsByName<Image>("img_DiseaseIcon").sprite = SpriteResources.Instance.GetDisease(disease.Id);
            // The background is chosen by the quality value, while the icon is chosen by disease
            // id.
            this.GetComponentInAnchestorsByName<Image>("img_DiseaseBg").sprite = SpriteResources.Instance.GetDiseaseBackground(quality);
        }

        /// <summary>
        /// Sets the room.
        /// </summary>
        /// <param name="room">The room.</param>
        private void SetRoom(string room)
        {
            this.GetComponentInAnchestorsByName<Image>("img_RoomIcon").sprite = SpriteResources.Instance.GetRoomIcon(room);
        }
    }
}
