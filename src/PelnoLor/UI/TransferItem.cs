/*
 * Fills one patient row of the transfer list and handles its transfer button. Setup copies the
 * name, portrait, disease, soft-currency and experience rewards and treatment time from the
 * patient's data into named child elements. It then shows either a free-transfer icon or a
 * hard-currency price, depending on the player's transfer cooldown. Transfer follows the same
 * choice, then transfers the patient, refreshes TransferPatientsDialog and closes it.
 */
using System;
using System.Linq;

using UnityEngine;
using UnityEngine.UI;

using PelnoLor.Hospital;
using NonPlayerCharacter;

namespace PelnoLor.UI
{
    public class TransferItem : UIItem
    {
        #region attributes

        private Patient patient;
        /// <summary>
        /// Built in SetTransferCondition and used by Transfer when the cooldown is still running.
        /// </summary>
        private Price price;

        #endregion

        #region initialization

        protected override void Awake()
        {
            base.Awake();

            // Setup button.
            Button btnTransfer = this.GetComponentInAnchestorsByName<Button>("btn_Transfer");
            btnTransfer.onClick.AddListener(this.Transfer);
        }

        public void Setup(Patient patient)
        {
            this.patient = patient;

            this.SetName();
            this.SetPortrait();
            PatientData data = (this.patient.Data as PatientData);
            this.SetDisease(data.DiseaseQualityValue, data.Disease.Id);
            // Null here, so SetReward adds no skill bonus and SetTreatmenttime skips the speed
            // reduction: the row shows base values.
            DoctorData doctorData = null;
            this.SetReward(data.TreatmentRewards, doctorData);
            this.SetTreatmenttime(data.Disease.TreatmentTime, doctorData);
            this.SetTransferCondition();
        }

        #endregion

        #region attribute setter

        private void SetTransferCondition()
        {
            // Setup references.
            RectTransform imgTransfer = this.GetComponentInAnchestorsByName<RectTransform>("img_Transfer");
            RectTransform panelPrice = this.GetComponentInAnchestorsByName<RectTransform>("panel_Price");
            Text txtPrice = this.GetComponentInAnchestorsByName<Text>("txt_Price");

            // Exactly one of the two is active: the icon while the cooldown is over, the price
            // panel otherwise.
            imgTransfer.gameObject.SetActive(GameController.Instance.Player.TransferCooldownIsOver);
            panelPrice.gameObject.SetActive(!GameController.Instance.Player.TransferCooldownIsOver);

            price = new Price(Currencies.HardCurrency, Prototype.Constants.Instance.Get("PatientTransferPrice"));

            txtPrice.text = price.Value.ToString();
        }

        #endregion

        #region callbacks

        private void Transfer()
        {
            // A free transfer restarts the cooldown at now plus the ReceptionDowntime constant, in
            // seconds, in UTC.
            if (GameController.Instance.Player.TransferCooldownIsOver) {
                GameController.Instance.Player.TransferCooldown = DateTime.UtcNow.AddSeconds(Prototype.Constants.Instance.Get("ReceptionDowntime"));
            } else if (price.CanBeBought) {
                price.Buy("BoughtTransferPatient");
            } else {
                InformationDialog dialogInfo = DialogContainer.Instance.Get<InformationDialog>();
                dialogInfo.SetNotEnough(price);

                return;
            }
            // The disease is stored before patient.Transfer runs.
            NPCController.Instance.LastTransferedDisease = (patient.Data as PatientData).Disease;
            patient.Transfer();

            // The list is rebuilt before closing, so the next opening shows the current patients.
            DialogContainer.Instance.Get<TransferPatientsDialog>().SetItems(true);

            DialogContainer.Instance.Get<TransferPatientsDialog>().Close();
        }

        #endregion

        private void SetName()
        {
            // Setup reference.
            Text txtName = this.GetComponentInAnchestorsByName<Text>("txt_Name");

            txtName.text = this.patient.Data.Name;
        }
        private void SetPortrait()
        {
            // Setup reference.
            Image imgPortrait = this.GetComponentInAnchestorsByName<Image>("img_Portrait");

            imgPortrait.sprite = SpriteResources.Instance.GetAvatar(this.patient.Data);
        }

        private void SetDisease(int quality, string name)
        {
            // Setup reference.
            Image imgBackground = this.GetComponentInAnchestorsByName<Image>("img_DiseaseQuality");
            Image imgIcon = this.GetComponentInAnchestorsByName<Image>("img_Disease");

            imgBackground.sprite = SpriteResources.Instance.GetDiseaseBackground(quality);
            imgIcon.sprite = SpriteResources.Instance.GetDisease(name);
        }


        private void SetReward(Price[] prices, DoctorData d)
        {
            // Setup reference.
            Text txtHC = this.GetComponentInAnchestorsByName<Text>("txt_HC");
            Text txtXP = this.GetComponentInAnchestorsByName<Text>("txt_XP");

            // The reward text uses the first soft-currency price and the first experience price
            // from the patient's treatment rewards.
            int val = (int)prices.Where((Price r) => r.Currency == Currencies.SoftCurrency).FirstOrDefault().Value;
            float doctorBonus = 0;
            if (d != null) {
                // The skill value minus 1 is the bonus fraction. For example, skill 1.2 with base
                // 100 gives a bonus of 20 and shows "+120".
                doctorBonus = d.GetAttributeValue(NonPlayerCharacter.Doctors.Attributes.Skill) - 1; //only get the bonus part
            }
            int bonus = (int)(val * doctorBonus);
            int totalVal = val + bonus;
            
            txtHC.text = string.Format("+{0}", totalVal.ToString());

            txtXP.text = string.Format("+{0}", prices.Where((Price r) => r.Currency == Currencies.Experience).FirstOrDefault().Value.ToString());
        }

        private void SetTreatmenttime(int duration, DoctorData doctorData)
        {
            if (doctorData != null) {
                var speedAttribute = doctorData.Attributes.Get(NonPlayerCharacter.Doctors.Attributes.Speed);
                if (speedAttribute == null) {
                    throw new NullReferenceException("unable to find attribute for type! " + NonPlayerCharacter.Doctors.Attributes.Speed);
                }
                float doctorSpeedLevel = speedAttribute.Level; //save speedlevel
                Prototype.DoctorAttribute speedPrototype = Prototype.Prototypes.Instance.Get<Prototype.DoctorAttribute>("speed"); //get speed attribute from config
                float speedFactor = speedPrototype.BonusValue; //get speed attribute bonus

                // The duration is cut by level times factor. For example, 600 at speed level 2
                // with factor 0.1 becomes 600 - 120 = 480.
                duration -= (int)(duration * (doctorSpeedLevel * speedFactor));
            }

            // Setup reference.
            Text txtTreatmentTime = this.GetComponentInAnchestorsByName<Text>("txt_TreatmentTime");
            txtTreatmentTime.text = duration.ToGameTimeShortened();
        }
    }
}
