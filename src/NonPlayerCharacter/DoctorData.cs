namespace NonPlayerCharacter
{
    using System;
    using System.Linq;
    using PelnoLor;
    using PelnoLor.Hospital.UI;
    using PelnoLor.Prototype;
    using UnityEngine;
    using Alvario.Modules.Processes;
    using NonPlayerCharacter.Doctors;
    using PelnoLor.Processes;
    using Tutorial;
    using Attribute = NonPlayerCharacter.Doctors.Attribute;

    /// <summary>
    /// A <see cref="NPCData"/> typed for doctor npc's. Contains all data required
    /// to work with doctor npcs.
    /// </summary>
    [Serializable]
    public class DoctorData : NPCData
    {
        /// <summary>
        /// Triggerable event for changes on doctors.
        /// </summary>
        /// <param name="trigger"></param>
        public delegate void DoctorEvent(DoctorData trigger);

        /// <summary>
        /// Invoked when the doctor is invoked to train.
        /// </summary>
        public static event DoctorEvent TrainingInvoked;

        /// <summary>
        /// Invoked when the doctors training has ended.
        /// </summary>
        public static event DoctorEvent TrainingEnded;

        /// <summary>
        /// Invoked when the <see cref="DoctorData"/> shal level up.
        /// </summary>
        public static event DoctorEvent ShallLevelUp;

        /// <summary>
        /// Invoked when the doctor shall recover.
        /// </summary>
        public event DoctorEvent RecoveryInvoked;

        /// <summary>
        /// Invoked when the doctor has recovered.
        /// </summary>
        public event DoctorEvent Recovered;

        /// <summary>
        /// Invoked when the doctor is exhausted.
        /// </summary>
        public event DoctorEvent Exhausted;

        /// <summary>
        /// Invoked when the stamina of the doctor has changed.
        /// </summary>
        public event DoctorEvent Treated;

        /// <summary>
        /// Default male wearing .
        /// </summary>
        public const string DefaultMaleSkin = "MaleDoc_1";

        /// <summary>
        /// Default female wearing.
        /// </summary>
        public const string DefaultFemaleSkin = "FemaleDoc_12";

        /// <summary>
        /// Specific skin for initial usage for the first doctor the user will get.
        /// </summary>
        public const string FirstGoSkin = "OfficeLady_1";

        /// <summary>
        /// A static reference you may use for any access to <see cref="DoctorAttribute"/> prototypes that have the name <c>skill</c>.
        /// </summary>
        private static DoctorAttribute skillAttribute;

        /// <summary>
        /// A static reference you may use for any access to <see cref="DoctorAttribute"/> prototypes that have the name <c>speed</c>.
        /// </summary>
        private static DoctorAttribute speedAttribute;

        /// <summary>
        /// The last treatment spot this doctor used.
        /// </summary>
        [SerializeField]
        private int oldTreatmentHolderIdentifier;

        /// <summary>
        /// The current level (1, 2, 3 or so ...)
        /// </summary>
        [SerializeField]
        private int level = 1;

        /// <summary>
        /// The number of books this person may havd after training.
        /// </summary>
        [SerializeField]
        private int books;

        /// <summary>
        /// The current stamina of the doctor.
        /// </summary>
        [SerializeField]
        private int currentStamina;

        /// <summary>
        /// The maximum stamina this doctor may get.
        /// </summary>
        [SerializeField]
        private int maxStamina;

        /// <summary>
        /// A collection of all attributes this doctor may have.
        /// </summary>
        [SerializeField]
        private AttributesData attributes;

        /// <summary>
        /// The attribute which is used for Level upgrades.
        /// </summary>
        private Attribute selectedAttribute;

        /// <summary>
        /// A collection of all specifications this doctor may have.
        /// </summary>
        [SerializeField]
        private SpecificationsData specifications;

        /// <summary>
        /// The selection of specifications which are usided for Level upgrades.
        /// </summary>
        private SpecificationSelection selectedSpecifications;

        /// <summary>
        /// Whether this doctor was bought with hard currency with hardcurrency offer
        /// </summary>
        [SerializeField]
        private bool wasHardCurrencyOffer;

        /// <summary>
        /// Creates a new <see cref="DoctorData"/>.
        /// </summary>
        /// <param name="gender">The gender to set for the doctor.</param>
        /// <param name="attributes">The doctor <see cref="AttributesData"/> to use.</param>
        /// <param name="specifications">The <see cref="SpecificationsData"/> to use.</param>
        /// <param name="skin">The skin to use.</param>
        public DoctorData(NPCGenders gender, AttributesData attributes, SpecificationsData specifications, string skin = "", bool wasHardCurrencyOffer = false)
            : base (gender, NPCAge.Adult)
        {
            this.attributes = attributes;
            this.specifications = specifications;
            this.CurrentStamina = (int)this.GetAttributeValue(Doctors.Attributes.Stamina);

            if (string.IsNullOrEmpty(skin))
            {
                this.Skin = DoctorData.PickSkin(gender);
            }
            else
            {
                this.Skin = skin;
            }

            this.wasHardCurrencyOffer = wasHardCurrencyOffer;
            this.OnAfterDeserialize();
        }

        /// <summary>
        /// A static reference you may use for any access to <see cref="DoctorAttribute"/> prototypes that have the name <c>skill</c>.
        /// </summary>
        public static DoctorAttribute SkillPrototype
        {
            get
            {
                if (DoctorData.skillAttribute == null)
                {
                    DoctorData.skillAttribute = Prototypes.Instance.Get<DoctorAttribute>("skill");
                }

                return DoctorData.skillAttribute;
            }
        }

        /// <summary>
        /// A static reference you may use for any access to <see cref="DoctorAttribute"/> prototypes that have the name <c>speed</c>.
        /// </summary>
        public static DoctorAttribute SpeedPrototype
        {
            get
            {
                if (DoctorData.speedAttribute == null)
                {
                    DoctorData.speedAttribute = Prototypes.Instance.Get<DoctorAttribute>("speed");
                }

                return DoctorData.speedAttribute;
            }
        }

        /// <summary>
        /// Gets whether the doctor could be assigned to any action
        /// that declines working for the hospital.
        /// </summary>
        public bool IsAssignable
        {
            get
            {
                return !(this.IsInTreatment || this.IsInRecovery || this.NeedsRecovery || this.IsInTraining);
            }
        }

        /// <summary>
        /// Gets the last treatment room identifier.
        /// </summary>
        public int OldTreatmentRoom
        {
            get
            {
                return this.oldTreatmentHolderIdentifier;
            }
        }

        #region Doctor Attributes

        /// <summary>
        /// Gets the current level of this doctor.
        /// </summary>
        public int Level
        {
            get
            {
                return this.level;
            }

            private set
            {
                this.level = value;
            }
        }

        /// <summary>
        /// Gets the score this doctors holds.
        /// </summary>
        public int Books
        {
            get
            {
                return this.books;
            }
        }

        /// <summary>
        /// Gets or sets the current stamina of this doctor.
        /// </summary>
        public int CurrentStamina
        {
            get
            {
                return this.currentStamina;
            }

            private set
            {
                if (value == this.currentStamina)
                {
                    return;
                }

                this.currentStamina = value;

                if (this.Treated != null)
                {
                    this.Treated(this);
                }
            }
        }

        /// <summary>
        /// Gets the maximum stamina this doctor may have.
        /// </summary>
        public int MaxStamina
        {
            get
            {
                return this.maxStamina;
            }
        }

        #endregion
        #region Upgradable

        /// <summary>
        /// Gets all the attributes of this doctor in an auto property accessing.
        /// </summary>
        /// <value>The attributes.</value>
        public AttributesData Attributes
        {
            get
            {
                return this.attributes;
            }
        }

        /// <summary>
        /// Gets all the <see cref="Specification"/>s of this doctor.
        /// </summary>
        public SpecificationsData Specifications
        {
            get
            {
                return this.specifications;
            }
        }

        /// <summary>
        /// Returns whether this doctor is fully trained - which is when all 
        /// stuff on it cannot be upgraded any more, meaning level has
        /// to be increased.
        /// </summary>
        public bool IsFullyTrained
        {
            get
            {
                var tempResult = false;

                if (this.Attributes.FirstOrDefault(a => a.CanBeUpgraded) != null)
                {
                    tempResult = true;
                }

                if (this.Specifications.Count < SpecificationsData.MaximumCount)
                {
                    tempResult = true;
                }
                else if (this.Specifications.FirstOrDefault(a => a.CanBeUpgraded) != null)
                {
                    tempResult = true;
                }

                return !tempResult;
            }
        }

        #endregion
        #region Recoverment Attributes

        /// <summary>
        /// Returns whether this doctor is in the process of regeneration.
        /// </summary>
        public bool IsInRecovery
        {
            get
            {
                if (this.Processor.Current == null)
                {
                    return false;
                }

                return this.Processor.Current is Recovery && this.Processor.Current.HasStarted == true;
            }
        }

        /// <summary>
        /// Returns whether the <seealso cref="DoctorData" /> has been recovered.
        /// </summary>
        public bool IsRecovered
        {
            get
            {
                return this.CurrentStamina > 0;
            }
        }

        /// <summary>
        /// Returns whether this doctor is in need of recovery.
        /// </summary>
        public bool NeedsRecovery
        {
            get
            {
                if (this.Parent.CurrentRoom == null)
                {
                    return this.CurrentStamina <= 0;
                }

                return this.CurrentStamina <= 0 && this.Parent.CurrentRoom.Data.IsBreak == false;
            }
        }

        #endregion
        #region Treatment Attributes

        /// <summary>
        /// Returns whether this doctor is in treatment.
        /// </summary>
        public bool IsInTreatment
        {
            get
            {
                if (this.Parent.CurrentRoom == null)
                {
                    return false;
                }

                if (this.Parent.CurrentRoom.Data.IsTreatment == false)
                {
                    return false;
                }

                if (this.Parent.CurrentRoom.Holder.Slots.Contains<PatientData>() == false)
                {
                    return false;
                }

                var patient = this.Parent.CurrentRoom.Holder.Slots.OfType<PatientData>().FirstOrDefault();

                if (patient.Processor.Current == null)
                {
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Returns whether this doctor has ended all treatments.
        /// </summary>
        public bool IsTreated
        {
            get
            {
                if (this.Processor.Current == null)
                {
                    return false;
                }

                return this.Processor.Current is Treatment && this.Processor.Current.HasEnded == true;
            }
        }

        #endregion
        #region Training Attributes

        /// <summary>
        /// Returns whether this doctor is in the process of training.
        /// </summary>
        public bool IsInTraining
        {
            get
            {
                if (this.Processor.Current == null)
                {
                    return false;
                }

                return this.Processor.Current is Training && this.Processor.Current.IsRunning == true;
            }
        }

        /// <summary>
        /// Returns whether this doctor is trained (ended).
        /// </summary>
        public bool IsTrained
        {
            get
            {
                if (this.Processor.Current == null)
                {
                    return false;
                }

                return this.Processor.Current is Training && this.Processor.Current.HasEnded == true;
            }
        }
        #endregion
        #region Offer Attributes

        /// <summary>
        /// Gets whether this doctor was bought with hard currency
        /// </summary>
        public bool WasHardCurrencyOffer
        {
            get
            {
                return this.wasHardCurrencyOffer;
            }
        }
        #endregion

        /// <summary>
        /// Gets whether this doctor is on the maximum level.
        /// </summary>
        public bool IsAtMaximumLevel
        {
            get
            {
                return Prototypes.Instance.IsMaximumDoctorLevel(this.level);
            }
        }

        /// <summary>
        /// Fires training started for this doctor exclusively.
        /// </summary>
        public void Train()
        {
            this.FireTrainingStarted();
            this.FireChanged();
        }

        /// <summary>
        /// Resets the treatment for this doctor.
        /// </summary>
        public void ResetTreatment()
        {
            this.FireChanged();
        }

        /// <summary>
        /// Resets training for this doctor.
        /// </summary>
        public void ResetTraining()
        {
            this.FireChanged();
        }

        /// <summary>
        /// Pre sets the level no more required, but ok
        /// </summary>
        /// <param name="level"></param>
        public void PreSetLevel(int level)
        {
            this.Level = level;
            this.FireChanged();
        }

        /// <summary>
        /// Levels this doctor up.
        /// </summary>
        public void SetTrained()
        {
            this.Level++;
            this.CurrentStamina = (int)this.GetAttributeValue(Doctors.Attributes.Stamina);
            this.Processor.RemoveProcess(this.Processor.FirstOrDefault<Training>());
            this.FireTrainingEnded();
            this.FireChanged();
        }

        /// <summary>
        /// Fires the level up event.
        /// </summary>
        public void FireLevelUp()
        {
            if (this.selectedSpecifications == null)
            {
                this.selectedSpecifications = SpecificationSelection.Select(this.specifications, this.Specifications.UnknownCount);
            }

            if (DoctorData.ShallLevelUp != null)
            {
                DoctorData.ShallLevelUp(this);
            }
        }

        /// <summary>
        /// Recovers stamina for this doctor.
        /// </summary>
        public void Recover()
        {
            var tempIsBreak = false;

            if (this.Parent.CurrentRoom != null)
            {
                tempIsBreak = this.Parent.CurrentRoom.Data.IsBreak;
            }
            else
            {
                tempIsBreak = this.IsInRecovery;
            }

            if (tempIsBreak || this.NeedsRecovery == false)
            {
                return;
            }

            if (this.RecoveryInvoked != null)
            {
                this.RecoveryInvoked(this);
            }
        }

        /// <summary>
        /// Sets this doctor recovered. Meaning resetting the lifes.
        /// </summary>
        public void SetRecovered()
        {
            this.Processor.RemoveProcess(this.Processor.FirstOrDefault<Recovery>());
            this.CurrentStamina = (int)this.GetAttributeValue(Doctors.Attributes.Stamina);

            if (this.Recovered != null)
            {
                this.Recovered(this);
            }
        }

        /// <summary>
        /// Treats the current treatment for this doctor > which results in no health.
        /// </summary>
        public void Treat()
        {
            this.FireChanged();
        }

        /// <summary>
        /// Validates the treatment for this doctor and removes one of the lifes.
        /// </summary>
        public void SetTreated()
        {
            this.CurrentStamina--;
            this.FireChanged();

            if (this.CurrentStamina <= 0)
            {
                this.SetExhausted();
            }
        }

        /// <summary>
        /// Sets this doctor exhausted, which opens new opportunities to use this doctor for.
        /// </summary>
        public void SetExhausted()
        {
            this.CurrentStamina = 0;

            if (this.Exhausted != null)
            {
                this.Exhausted(this);
            }
        }

        #region Attribute

        /// <summary>
        /// Gets the <see cref="Single"/> value of a <see cref="Attribute"/> 
        /// by providing a <see cref="Attributes"/> type.
        /// </summary>
        /// <param name="attributeType">The <see cref="Attributes"/> type to search for.</param>
        /// <returns>The value required.</returns>
        public float GetAttributeValue(Doctors.Attributes attributeType)
        {
            // Try to fetch the attribute
            var tempAttribute = this.attributes.Get(attributeType);

            if (tempAttribute == null)
            {
                throw new NullReferenceException("unable to find attribute for type! " + attributeType);
            }

            float tempBaseValue = tempAttribute.Level;

            switch (attributeType)
            {
                case Doctors.Attributes.Speed:
                    return Math.Max(0f, 1f - ((tempBaseValue + this.GetCurrentSpecificationLevel()) * DoctorData.SpeedPrototype.BonusValue));
                case Doctors.Attributes.Skill:
                    return 1f + ((tempBaseValue + this.GetCurrentSpecificationLevel()) * DoctorData.SkillPrototype.BonusValue);
                case Doctors.Attributes.Stamina:
                    // Set permanent basic stamina for doctor
                    if (GameController.Instance.Mode == GameController.Modes.Balancing)
                    {
                        tempBaseValue = Constants.Instance.Get("DoctorBaseStamina") + tempAttribute.Level;
                    }
                    else
                    {
                        tempBaseValue = 1f;
                    }

                    break;
            }

            return tempBaseValue;
        }

        /// <summary>
        /// Gets the current specification level.
        /// </summary>
        /// <returns>The current specification level.</returns>
        private int GetCurrentSpecificationLevel()
        {
            var tempSpecification = this.Specifications.Get(this.Holder.Parent.RoomId);
            var tempBonus = 0;

            if (tempSpecification != null)
            {
                tempBonus = tempSpecification.Level;
            }

            return tempBonus;
        }
        #endregion

        /// <summary>
        /// Fires when the training to this doctor has been invoked.
        /// </summary>
        private void FireTrainingStarted()
        {
            if (DoctorData.TrainingInvoked != null)
            {
                DoctorData.TrainingInvoked(this);
            }
        }

        /// <summary>
        /// Fires when the training of this doctor has ended.
        /// </summary>
        private void FireTrainingEnded()
        {
            if (DoctorData.TrainingEnded != null)
            {
                DoctorData.TrainingEnded(this);
            }
        }

        #region IUpgradable

        public void ApplyUpgrade(IDoctorProperty property)
        {
            try
            {
                if (property is Specification)
                {
                    if (this.Specifications.Contains(property.Type))
                    {
                        // we need to get the right for update specification
                        var tempSpecification = (from s in this.Specifications where s.Type.ToLower() == property.Type.ToLower() select s)
                        .FirstOrDefault();

                        if (tempSpecification != null)
                        {
                            tempSpecification.Upgrade();
                        }
                    }
                    else
                    {
                        property.Upgrade();
                        this.Specifications.Add(property as Specification);
                    }
                }
                else
                {
                    property.Upgrade();
                }

                this.FireChanged();
            }
            catch (Exception e)
            {
                Debug.LogError("[DoctorData.ApplyUpgrade : Failed with Message(" + e.Message + ")]");
            }
        }

        public void ResetUpgrades()
        {
            this.selectedAttribute = null;
            this.selectedSpecifications = null;
        }

        public SpecificationSelection PickSpecifications()
        {
            if (this.selectedSpecifications == null)
            {
                this.selectedSpecifications = SpecificationSelection.Select(this.Specifications, this.Specifications.UnknownCount);
            }

            return this.selectedSpecifications;
        }

        public Attribute PickAttribute()
        {
            if (this.selectedAttribute != null)
            {
                return this.selectedAttribute;
            }

            var tempAllowed = this.Attributes.GetUpgradable();

            if (tempAllowed.Length == 0)
            {
                return null;
            }

            var tempStrength = DoctorData.PickStrength(SpecificationSelection.Heuristics[tempAllowed.Length]);

            this.selectedAttribute = tempAllowed[tempStrength];
            return this.selectedAttribute;
        }

        private static int PickStrength(float[] heuristic)
        {
            float roll = UnityEngine.Random.Range(0f, 1f);

            for (int i = 0; i < heuristic.Length; i++)
            {
                // Remove from heuristic
                roll -= heuristic[i];

                if (roll <= 0)
                {
                    return i;
                }
            }

            return -1;
        }

        #endregion

        /// <summary>
        /// Handles, and pre-processes <see cref="DoctorData" /> before serialization.
        /// </summary>
        public override void OnBeforeSerialize()
        {
        }

        /// <summary>
        /// Handles, and pre-processes <see cref="DoctorData" /> after deserialization.
        /// </summary>
        public override void OnAfterDeserialize()
        {
            base.OnAfterDeserialize();
            
            this.Specifications.Changed += this.OnSpecificationChanged;
            this.Attributes.Changed += this.OnAttributeChanged;

            // We assign a new value after attaching to the holder.
            // We have to do it because otherwise current stamina is always
            // bigger than MaxStamina. Result is a permanent stamina.
            this.AttachedToHolder += OnAttachedToHolder;
        }

        private void OnAttachedToHolder(NPCData data)
        {
            if (data.Holder.Parent.IsTreatment == true)
            {
                maxStamina = (int) (this.GetAttributeValue(Doctors.Attributes.Stamina) + this.GetCurrentSpecificationLevel());

                if (oldTreatmentHolderIdentifier != data.Holder.Identifier)
                {
                    CurrentStamina = Math.Min(maxStamina, CurrentStamina + this.GetCurrentSpecificationLevel());
                }

                oldTreatmentHolderIdentifier = data.Holder.Identifier;
            }
        }

        private void OnSpecificationChanged(Specification s)
        {
            this.FireChanged();
        }

        private void OnAttributeChanged(Attribute a)
        {
            this.FireChanged();
        }

        #region Doctor to rest

        /// <summary>
        /// Force the doctor to go to rest room.
        /// </summary>
        public void SetToRest()
        {
            this.currentStamina = 0;
            this.Parent.GetPinHandler<DoctorPinHandler>().SpawnPin(PinTypes.Break);
            FireChanged();
            SaveHandler.Module.Save("SetToRest");
            TutorialChecker.InvokeTutorial();
        }
        #endregion

        /// <summary>
        /// Picks a new skin for doctor that is a reference to one of the available <see cref="Skin"/> values.
        /// </summary>
        /// <param name="gender">The gender to select a random skin for.</param>
        /// <returns>The <see cref="DoctorData.Skin"/>.</returns>
        private static string PickSkin(NPCGenders gender)
        {
            if (gender == NPCGenders.Female)
            {
                return "FemaleDoc_" + UnityEngine.Random.Range(1, 28);
            }
            else
            {
                return "MaleDoc_" + UnityEngine.Random.Range(1, 8);
            }
        }

        /// <summary>
        /// Compares to doctorData to eachother.
        /// </summary>
        /// <param name="other">The other.</param>
        /// <returns>If ret istz -1 this >  other is first, if ret = 0 they are equal, if ret = 1 other is first.</returns>
        public int CompareTo(DoctorData other, string specificationType)
        {
            Specification tempSpecFirst = this.Specifications.Get(specificationType);
            Specification tempSpecSecond = other.Specifications.Get(specificationType);

            if (tempSpecFirst == null)
            {
                if (tempSpecSecond == null)
                {
                    return 0;
                }
                else
                {
                    return 1;
                }
            }
            else
            {
                if (tempSpecSecond == null)
                {
                    return -1;
                }
            }

            if (tempSpecFirst.Level == tempSpecSecond.Level)
            {
                return 0;
            }
            else if (tempSpecFirst.Level > tempSpecSecond.Level)
            {
                return -1;
            }

            return 1;
        }
    }
}
