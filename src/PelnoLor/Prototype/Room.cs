/*
 * Room configuration: unlock level, a lazily built and cached price, build duration, patient ages
 * and animation names, plus flags that classify the room by comparing its inherited Type string
 * against the fixed Types list.
 */
using System;
using UnityEngine;

namespace PelnoLor.Prototype
{
    /// <summary>
    /// Holds prototype data for a room.
    /// Compare with <see cref="Game.Room"/>
    /// </summary>
    [Serializable]
    public class Room : BasePrototype, IPrice, IUnlockLevel
    {
        [SerializeField] private int unlockLevel;
        [SerializeField] private int price;
        [SerializeField] private string currency;
        private Price ingamePrice;
        [SerializeField] private int buildDuration;
        [SerializeField] private string[] patientAge;
        [SerializeField] private string patientAnimation;
        [SerializeField] private string doctorAnimation;

        public int UnlockLevel { get { return unlockLevel; } }

        public Price Price
        {
            get
            {
                if (ingamePrice == null)
                {
                    // ToEnum is applied to the currency string only on the first read; the Price
                    // is reused afterwards.
                    ingamePrice = new Price(currency.ToEnum<Currencies>(), price);
                }
                return ingamePrice;
            }
        }

        public int BuildDuration { get { return buildDuration; } }

        public string[] PatientAge { get { return patientAge; } }

        public string PatientAnimation { get { return patientAnimation; } }

        public string DoctorAnimation { get { return doctorAnimation; } }

        /// <summary>
        /// Order matters: the flag properties below read these entries by index 0 to 3.
        /// </summary>
        public static readonly string[] Types =
        {
            "treatment",
            "pharmacy",
            "general",
            "cantbebuild"
        };

        /// <summary>
        /// Exact, case-sensitive comparison; Type "pharmacy" makes only IsPharmacy true, and a Type
        /// outside the list makes all four flags false.
        /// </summary>
        public bool IsTreatment { get { return Type.Equals(Types[0]); } }

        public bool IsPharmacy { get { return Type.Equals(Types[1]); } }

        public bool IsGeneral { get { return Type.Equals(Types[2]); } }

        public bool CantBeBuild { get { return Type.Equals(Types[3]); } }
    }
}
