/*
 * Holds a patient's disease, its quality and cure state, and applies medicine to the running
 * treatment. The Disease and DiseaseQuality objects are not serialized; their prototype ids are
 * written in OnBeforeSerialize and looked up again in OnAfterDeserialize, which only works once
 * Prototypes is initialized. Observation raises the quality once through SetObserved, and
 * ConsumeMedicine shortens the treatment found on the Processor, uses up one unit of medicine and
 * raises ConsumedMedicine.
 */
using System;
using System.Linq;
using PelnoLor;
using PelnoLor.Animation;
using PelnoLor.Hospital.Slots;
using PelnoLor.Medicine;
using PelnoLor.Processes;
using PelnoLor.Prototype;
using PelnoLor.UI;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

namespace NonPlayerCharacter {
    [Serializable]
    public class PatientData : NPCData, ISerializationCallbackReceiver {
        /// <summary>
        /// -1 marks the value as not yet read; the first UnknownDiseaseProbability access loads it
        /// from Constants and caches it.
        /// </summary>
        private static float unknownProbability = -1;

        private class PatientDataException : Exception {
            public PatientDataException(string message) : base(message) { }
        }
        #region Private Fields
        [SerializeField]
        private bool isCured = false;
        [NonSerialized]
        private Disease disease;
        [SerializeField]
        private String diseasePrototypeId;
        /// <summary>
        /// Quality gained by observation; it stays zero until SetObserved, and AlreadyObserved
        /// relies on that.
        /// </summary>
        [SerializeField]
        private int diseaseQualityIncrement;
        [NonSerialized]
        private DiseaseQuality diseaseQuality;
        [SerializeField]
        private String diseaseQualityPrototypeId;
        #endregion /Private Fields

        #region Public Properties
        public bool IsCured { get { return isCured; } }
        public static float UnknownDiseaseProbability { 
            get {
                if (unknownProbability == -1) {
                    unknownProbability = PelnoLor.Prototype.Constants.Instance.Get("UnknownDiseaseProbability");
                }
                return PatientData.unknownProbability;
            }
        }
        public int InitialTreatmentDuration { get { return Disease.TreatmentTime; } }
        public int InitialInvestigationDuration { get { return (int)PelnoLor.Prototype.PrototypesExtension.GetProcessDuration(Prototypes.Instance, ProcessTypes.Investigation); } }
        public int InitialObservationDuration { get { return (int)PelnoLor.Prototype.PrototypesExtension.GetProcessDuration(Prototypes.Instance, ProcessTypes.Observation); } }

        public int DiseaseQualityValue {
            get {
                return DiseaseQuality.QualityValue;
            }
        }

        /// <summary>
        /// If an observation's QualityIncrease is zero, this stays false even after SetObserved.
        /// </summary>
        public bool AlreadyObserved {
            get {		
                return !diseaseQualityIncrement.Equals(0);
            }
        }
        public Disease Disease {
            get { return disease; }
            private set { disease = value; }
        }
        /// <summary>
        /// gets the actual quality of the disease of the patient
        /// </summary>
        public DiseaseQuality DiseaseQuality {
            get { return diseaseQuality; }
            private set { diseaseQuality = value; }
        }
        public bool IsMaximumDiseaseQuality {
            get { return DiseaseQualityValue >= Prototypes.Instance.MaximumDiseaseQuality; }
        }

        /// <summary>
        /// returns an array of Experience and Money. This MUST be in the exact order due to RewardDialog.SetRewards exact number of Objects expected
        /// </summary>
        public Price[] TreatmentRewards {
            // Soft currency is the base reward scaled by the quality modifier and truncated, so 75
            // × 1.5 = 112.5 gives 112.
            get {
                return new Price[] {
                    new Price(Currencies.Experience, Disease.XPReward, true),
                    new Price(Currencies.SoftCurrency, (int)(Disease.BaseReward * DiseaseQuality.RewardModifier), true)
                };
            }
        }
        #endregion /Public Properties

        #region Constructor
        public PatientData(NPCGenders gender, NPCAge type, Disease disease)
            : base(gender, type) {
            // Only adult or child patients are allowed; other ages throw before any disease state
            // is set.
            if (NPCAge.Adult != type && NPCAge.Child != type) {
                throw new PatientDataException("Invalid NPCType for Patient! " + type);
            }
            this.disease = disease;
            // The starting quality comes from PickDiseaseQuality(-1), and the increment starts at
            // zero so AlreadyObserved begins false.
            diseaseQuality = Prototypes.Instance.PickDiseaseQuality(-1);
            diseaseQualityIncrement = 0;
            Skin = PickSkin(type, gender);
        }
        #endregion /Constructor
        
        #region Events
        public event NPCDataEvent ConsumedMedicine;
        #endregion /Events

        #region Public Methods
        public void SetCured() {
            isCured = true;
            FireChanged();
        }

        public void SetObserved() {
            // Collects the first Observation on the Processor and adds its QualityIncrease to the
            // current quality value; a value of 2 with an increase of 1 picks the quality for 3.
            Observation obs = Processor.FirstOrDefault<Observation>();
            ((ICollectable)obs).Collect();
            diseaseQualityIncrement = obs.QualityIncrease;
            diseaseQuality = Prototypes.Instance.PickDiseaseQuality(diseaseQuality.QualityValue + diseaseQualityIncrement);
            FireChanged();
        }
        
        public void ConsumeMedicine(MedicineData medicine, MedicineItem uiitem = null) {
            // With no medicine but a UI item, a one-unit copy of the item's medicine is built so a
            // single unit is removed below; with neither, it throws.
            if (medicine == null) {
                if (uiitem == null) {
                    throw new PatientDataException("Given medicine is null! " + this);
                }
                medicine = new MedicineData(uiitem.MedicineData.ProducingRoomIdentifier, uiitem.MedicineData.Prototype, uiitem.MedicineData.Quality, 1);
            }

            //Processor in which the treatment took place is busy if current is a treatment
            Treatment t = Processor.Current as Treatment;

            //Processor in which the treatment took place is finished if last element is a treatment
            if (t == null) {
                t = Processor.LastOrDefault() as Treatment;
            }
            // best medicine heals at once. Worst medicine require the full treatment time
            float healTimeModifier = medicine.Quality.BonusTimeFactor;
            // Best quality replaces the factor with the disease's whole TreatmentTime; other
            // qualities keep their BonusTimeFactor.
            if (medicine.Quality.IsBest) {
                healTimeModifier = disease.TreatmentTime;
            }
            // apply healing
            if (t != null) {
                // Without a current or last treatment no healing is applied, yet the medicine is
                // still removed and the event still fires.
                t.RecieveMedicine(healTimeModifier);
            }

            // tell UI, that an item was used
            if (uiitem != null) {
                uiitem.OnConsumed();
            }

            //remove medicine from the Hospital
            Medicines.Instance.Remove(medicine, 1);

            if (ConsumedMedicine != null) {
                ConsumedMedicine(this);
            }
        }
        #endregion /Public Methods

        #region Event Hander
        public override void OnAfterDeserialize() {
            base.OnAfterDeserialize();
            // Before prototypes are initialized the lookups are skipped, and Disease and
            // DiseaseQuality stay unset.
            if (Prototypes.Instance.IsInitialized) {
                disease = Prototypes.Instance.Get<Disease>(diseasePrototypeId);
                diseaseQuality = Prototypes.Instance.Get<DiseaseQuality>(diseaseQualityPrototypeId);
            }
        }
        public override void OnBeforeSerialize() {
            base.OnBeforeSerialize();
            // The null checks keep the previously stored ids when the objects are missing, so
            // saving before prototypes load does not lose them.
            if (Disease != null) {
                diseasePrototypeId = Disease.Id;
            }
            if (DiseaseQuality != null) {
                diseaseQualityPrototypeId = DiseaseQuality.Id;
            }
        }
        #endregion /Event Hander

        #region Private Static Methods
        /// <summary>
        /// Random.Range with ints excludes the upper bound, so adult men get Male_1 to Male_7,
        /// adult women Female_1 to Female_13, and children Female_1 to Female_7 whatever their
        /// gender.
        /// </summary>
        private static string PickSkin(NPCAge age, NPCGenders gender) {
            if (age == NPCAge.Adult) {
                if (gender == NPCGenders.Male) {
                    return "Male_" + Random.Range(1, 8);
                } else {
                    return "Female_" + Random.Range(1, 14);
                }
            } else {
                return "Female_" + Random.Range(1, 8);
            }
        }
        #endregion /Private Static Methods
    }
}
