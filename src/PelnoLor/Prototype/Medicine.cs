/*
 * Read-only configuration record for one kind of medicine: the rooms tied to it, its base
 * production time and its price modifier, exposed straight from Unity-serialized fields with no
 * validation or conversion.
 */
using System;
using UnityEngine;

namespace PelnoLor.Prototype
{
    /// <summary>
    /// Represents a type of medicine
    /// </summary>
    [Serializable]
    public class Medicine : BasePrototype
    {
        [SerializeField] private string room;
        [SerializeField] private string productionRoom;

        [SerializeField] private int baseProductionTime;
        [SerializeField] private int productionPriceModifier;

        public string Room { get { return room; } }
        public string ProductionRoom { get { return productionRoom; } }

        public int BaseProductionTime { get { return baseProductionTime; } }
        public int ProductionPriceModifier { get { return productionPriceModifier; } }
    }
}
