/*
 * Holds the configuration for one medicine quality tier as read-only values from Unity-serialized
 * fields; the tier's numeric rank is taken from its Id.
 */
using System;
using UnityEngine;

namespace PelnoLor.Prototype
{
    /// <summary>
    /// The quality level of generated medicine
    /// </summary>
    [Serializable]
    public class MedicineQuality : BasePrototype
    {
        [SerializeField] private float bonusTimeFactor;
        [SerializeField] private float productionTimeModifier;
        [SerializeField] private int baseProductionPrice;
        [SerializeField] private string productionPriceCurrency;
        [SerializeField] private bool producible;

        public float BonusTimeFactor { get { return bonusTimeFactor; } }
        public float ProductionTimeModifier { get { return productionTimeModifier; } }
        public int BaseProductionPrice { get { return baseProductionPrice; } }
        public string ProductionPriceCurrency { get { return productionPriceCurrency; } }

        public bool Producible { get { return producible; } }

        public int Value
        {
            // Parses the inherited Id on every read, so an Id that is not an integer throws
            // FormatException.
            get { return int.Parse(Id); }
        }

        public bool IsBest
        {
            // Example: Id "3" or higher counts as best; Id "2" does not.
            get { return Value >= 3; }
        }
    }
}
