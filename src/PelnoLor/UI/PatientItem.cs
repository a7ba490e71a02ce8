/*
 * Shows one patient as a row in the assign-patient dialog. The row gives the patient's name,
 * portrait, disease, expected reward and treatment time for the room passed to Setup. The reward
 * and time use the first doctor found in that room's holder slots, if there is one. The Assign
 * button is wired once in Awake and re-enabled by every Setup. Pressing it hands the patient to
 * the room's assign mode, triggers the room's click and closes the dialog.
 */
using System;
using System.Linq;
using PelnoLor.Hospital;
using PelnoLor.Prototype;
using NonPlayerCharacter;
using Doctors = NonPlayerCharacter.Doctors;
using UnityEngine;
using UnityEngine.UI;

namespace PelnoLor.UI
{
    public class PatientItem : UIItem
    {
        private Patient patient;
        private HospitalRoom room;

        protected override void Awake()
        {
            base.Awake();
            this.GetComponentInAnchestorsByName<Button>("btn_Assign").onClick.AddListener(Assign);
        }

        public void Setup(HospitalRoom room, Patient patient)
        {
            this.room = room;
            this.patient = patient;

            SetName();
            SetPortrait();

            // Setup treats patient.Data as PatientData throughout.
            SetDisease((patient.Data as PatientData).DiseaseQualityValue, (patient.Data as PatientData).Disease.Id);

            var doctorData = this.room.Holder.Slots.OfType<DoctorData>().FirstOrDefault();
            SetReward((patient.Data as PatientData).TreatmentRewards, doctorData);
            SetTreatmenttime((patient.Data as PatientData).Disease.TreatmentTime, doctorData);

            var bothAssignButton = this.GetComponentInAnchestorsByName<Button>("btn_Assign");
            bothAssignButton.interactable = true;
        }

        /// <summary>
        /// The button is disabled before assigning and is only re-enabled by the next Setup.
        /// </summary>
        private void Assign()
        {
            var bothAssignButton = this.GetComponentInAnchestorsByName<Button>("btn_Assign");
            bothAssignButton.interactable = false;
            HospitalRoom.Assign.Enable(patient.Data);
            room.OnClick(room.transform.position);
            DialogContainer.Instance.Get<AssignPatientDialog>().Close();
        }

        private void SetName()
        {
            var nameText = this.GetComponentInAnchestorsByName<Text>("txt_Name");
            nameText.text = patient.Data.Name;
        }

        private void SetPortrait()
        {
            var image = this.GetComponentInAnchestorsByName<Image>("img_Portrait");
            image.sprite = SpriteResources.Instance.GetAvatar(patient.Data);
        }

        private void SetDisease(int quality, string name)
        {
            var image = this.GetComponentInAnchestorsByName<Image>("img_DiseaseQuality");
            image.sprite = SpriteResources.Instance.GetDiseaseBackground(quality);

            var disease = this.GetComponentInAnchestorsByName<Image>("img_Disease");
            disease.sprite = SpriteResources.Instance.GetDisease(name);
        }

        /// <summary>
        /// Expects soft-currency and experience entries in the reward prices. Special treatment
        /// rooms add the ChiefDoctorBonusReward fraction, and the doctor's Skill above 1 adds its
        /// own fraction. With 100 soft currency, a constant of 0.5 and Skill 1.2: 100 + 50 = 150,
        /// then 150 + 30 = 180. Each int cast truncates.
        /// </summary>
        private void SetReward(Price[] prices, DoctorData d)
        {
            int softCurrency = (int)prices.Where(r => r.Currency == Currencies.SoftCurrency).FirstOrDefault().Value;
            if (room.Data.IsSpecialTreatment)
            {
                softCurrency += (int)(softCurrency * Constants.Instance.Get("ChiefDoctorBonusReward"));
            }

            var bonus = 0f;
            if (d != null)
            {
                bonus = d.GetAttributeValue(Doctors.Attributes.Skill) - 1f;
            }

            int bonusValue = (int)(softCurrency * bonus);
            int value = softCurrency + bonusValue;
            var textHC = this.GetComponentInAnchestorsByName<Text>("txt_HC");
            textHC.text = string.Format("+{0}", value.ToString());

            var xpText = this.GetComponentInAnchestorsByName<Text>("txt_XP");
            xpText.text = string.Format("+{0}", prices.Where(r => r.Currency == Currencies.Experience).FirstOrDefault().Value.ToString());
        }

        /// <summary>
        /// Shortens the treatment time by the doctor's Speed level times the speed prototype's
        /// bonus value. With 600, level 2 and bonus 0.1: 600 - 120 = 480. The method throws when a
        /// present doctor has no Speed attribute.
        /// </summary>
        private void SetTreatmenttime(int duration, DoctorData doctorData)
        {
            if (doctorData != null)
            {
                var attr = doctorData.Attributes.Get(Doctors.Attributes.Speed);
                if (attr == null)
                    throw new NullReferenceException("unable to find attribute for type! " + Doctors.Attributes.Speed);
                float level = attr.Level;
                var attribute = Prototypes.Instance.Get<DoctorAttribute>("speed");
                float bonusValue = attribute.BonusValue;
                duration -= (int)(duration * (level * bonusValue));
            }

            var durationText = this.GetComponentInAnchestorsByName<Text>("txt_TreatmentTime");
            durationText.text = duration.ToGameTimeShortened();
        }
    }
}
