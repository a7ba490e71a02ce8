/*
 * Shows a preview of what assigning the selected patient to one room would yield: the disease's
 * quality and icon, the soft-currency and experience reward, and the treatment time. The panel
 * starts hidden and follows the static HospitalRoom.Assign events. On Enabled it checks the
 * selection and the room, fills its sprites and texts through Setup, and shows itself. On Disabled
 * or Aborted it hides again. While it is visible it hides a sibling RoomDetails and restores it
 * later, tracked by one flag. AttachToRoom must run before assign mode starts, because every check
 * and the doctor lookup read the stored room.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using PelnoLor.Prototype;
using PelnoLor.UI;

namespace PelnoLor.Hospital.UI
{
    public class AssignPanel : UIItem
    {
        /// <summary>
        /// The room this panel previews. Only AttachToRoom sets it, and that method ignores null,
        /// so an earlier room stays in place.
        /// </summary>
        private HospitalRoom room;
        private bool flipped;
        /// <summary>
        /// True only while this panel has hidden an active RoomDetails, so OnAssignDisabled shows
        /// again exactly what was hidden and nothing else.
        /// </summary>
        private bool reactivateDetails;

        protected override void Awake()
        {
            base.Awake();
            // Starts hidden and appears only once an assign begins with a patient that fits this
            // room.
            gameObject.SetActive(false);

            HospitalRoom.Assign.Enabled += OnAssignEnabled;
            HospitalRoom.Assign.Disabled += OnAssignDisabled;
            // Aborted shares the Disabled handler, so a cancelled assign also hides the panel and
            // restores the room details.
            HospitalRoom.Assign.Aborted += OnAssignDisabled;
        }

        private void OnDestroy()
        {
            HospitalRoom.Assign.Enabled -= OnAssignEnabled;
            HospitalRoom.Assign.Disabled -= OnAssignDisabled;
            HospitalRoom.Assign.Aborted -= OnAssignDisabled;
        }

        public void AttachToRoom(HospitalRoom room)
        {
            if (room == null)
            {
                return;
            }

            this.room = room;
        }

        private void OnAssignEnabled()
        {
            // The type test binds before the comparison, so any selection that is not PatientData,
            // including null, hides the panel.
            if (HospitalRoom.Assign.Selected is NonPlayerCharacter.PatientData == false)
            {
                gameObject.SetActive(false);
                return;
            }

            // A resting room is skipped only when resting is enabled for that room at all.
            if (room.Data.IsRestEnabled && room.Data.IsResting)
            {
                gameObject.SetActive(false);
                return;
            }

            if (!HospitalRoom.Assign.Selected.Parent.FitsTo(room))
            {
                gameObject.SetActive(false);
                return;
            }

            this.Setup(HospitalRoom.Assign.Selected as NonPlayerCharacter.PatientData);

            // The search under the parent includes inactive objects, but a details view is hidden
            // and remembered only if it is active.
            var roomDetail = transform.parent.GetComponentInChildren<RoomDetails>(true);
            if (roomDetail != null && roomDetail.isActiveAndEnabled)
            {
                roomDetail.gameObject.SetActive(false);
                reactivateDetails = true;
            }

            gameObject.SetActive(true);
        }

        private void OnAssignDisabled()
        {
            if (reactivateDetails)
            {
                transform.parent.GetComponentInChildren<RoomDetails>(true).gameObject.SetActive(true);
                reactivateDetails = false;
            }

            gameObject.SetActive(false);
        }

        public void Setup(NonPlayerCharacter.PatientData data)
        {
            SetDisease(data.DiseaseQualityValue, data.Disease.Id);

            // Takes the first doctor in the room's slots. With no doctor the value is null, and
            // neither the reward nor the time gets a doctor bonus.
            var doctorData = room.Holder.Slots.OfType<NonPlayerCharacter.DoctorData>().FirstOrDefault();

            SetReward(data.TreatmentRewards, doctorData);
            SetTreatmenttime(data.Disease.TreatmentTime, doctorData);
        }

        private void SetFlipped()
        {
            const int flippedY = -180;

            if (flipped)
            {
                return;
            }

            var flippedRotation = Quaternion.Euler(0, flippedY, 0);
            var notFlippedRotation = Quaternion.Euler(0, 0, 0);

            // Flip disease icon
            var icon = this.GetComponentInAnchestorsByName<Image>("img_DiseaseIcon");
            icon.transform.localRotation = flippedRotation;

            // Flip Background
            var background = this.GetComponentInAnchestorsByName<RectTransform>("img_Background");
            for (var i = 0; i < background.childCount; ++i)
            {
                var child = background.GetChild(i);
                if (child.GetComponent<Image>() != null)
                {
                    child.localRotation = notFlippedRotation;
                }
                else
                {
                    child.localRotation = flippedRotation;
                }
            }

            this.flipped = true;
        }

        private void SetDisease(int quality, string name)
        {
            var qualityIcon = this.GetComponentInAnchestorsByName<Image>("img_QualityIcon");
            qualityIcon.sprite = SpriteResources.Instance.GetDiseaseBackground(quality);

            var diseaseIcon = this.GetComponentInAnchestorsByName<Image>("img_DiseaseIcon");
            diseaseIcon.sprite = SpriteResources.Instance.GetDisease(name);
        }

        private void SetReward(Price[] prices, NonPlayerCharacter.DoctorData d)
        {
            // Soft calculation
            int rewardValueSoft = (int)prices.Where(r => r.Currency == Currencies.SoftCurrency).FirstOrDefault().Value;
            // Special-treatment rooms add the ChiefDoctorBonusReward constant as a fraction of the
            // base soft reward, truncated to int.
            if (room.Data.IsSpecialTreatment)
            {
                rewardValueSoft += (int)(rewardValueSoft * Constants.Instance.Get("ChiefDoctorBonusReward"));
            }

            float skillBonus = 0f;
            if (d != null)
            {
                // The skill attribute acts as a multiplier, so subtracting 1 leaves only the extra
                // share. For example, skill 1.2 on a base of 100 gives valueBonus 20 and
                // totalReward 120.
                skillBonus = d.GetAttributeValue(NonPlayerCharacter.Doctors.Attributes.Skill) - 1;
            }

            int valueBonus = (int)((float)rewardValueSoft * skillBonus);
            int totalReward = rewardValueSoft + valueBonus;


            var panel = this.GetComponentInAnchestorsByName<RectTransform>("panel_Reward");
            // Hides the whole reward panel when the computed soft reward is zero, though the texts
            // below are still written.
            panel.gameObject.SetActive(totalReward != 0);

            var reward = this.GetComponentInAnchestorsByName<Text>("txt_Bonus");
            reward.text = "+" + totalReward.ToString();

            var rewardxp = this.GetComponentInAnchestorsByName<Text>("txt_XPBonus");
            // Experience is shown as listed in the rewards, without the room or doctor bonuses
            // that apply to soft currency.
            rewardxp.text = "+" + prices.Where(r => r.Currency == Currencies.Experience).FirstOrDefault().Value.ToString();
        }

        private void SetTreatmenttime(int duration, NonPlayerCharacter.DoctorData doctorData)
        {
            if (doctorData != null)
            {
                NonPlayerCharacter.Doctors.Attribute attribute = doctorData.Attributes.Get(NonPlayerCharacter.Doctors.Attributes.Speed);

                if (attribute == null)
                {
                    // A doctor without a Speed attribute stops the preview with an exception
                    // instead of showing an unmodified time.
                    throw new System.NullReferenceException("unable to find attribute for type! " + NonPlayerCharacter.Doctors.Attributes.Speed);
                }

                float level = attribute.Level;
                DoctorAttribute doctorAttribute = Prototypes.Instance.Get<DoctorAttribute>("speed");
                // The time is cut by duration × level × bonus, truncated. For example, 600 with
                // level 2 and bonus 0.1 loses 120 and shows 480.
                float bonusValue = doctorAttribute.BonusValue;

                // Change time for efficient doctor
                duration = duration - (int)((float)duration * (level * bonusValue));
            }

            var treatmenttime = this.GetComponentInAnchestorsByName<Text>("txt_Treatmenttime");
            treatmenttime.text = duration.ToGameTimeShortened();
        }
    }
}
