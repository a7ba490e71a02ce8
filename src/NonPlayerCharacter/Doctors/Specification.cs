using PelnoLor.Prototype;
using System;
using UnityEngine;

namespace NonPlayerCharacter.Doctors
{
    /// <summary>
    /// A doctor's specialisation for one treatment room, identified by the room id.
    /// Its level adds to the doctor's speed and skill while the doctor works in that room.
    /// </summary>
    [Serializable]
    public class Specification : IDoctorProperty
    {
        [SerializeField]
        private string type;

        [SerializeField]
        private int level;

        public event SpecificationEvent HasChanged;

        /// <summary>
        /// Creates a not yet learned specification (level 0) for the room id.
        /// </summary>
        public Specification(string type)
        {
            this.type = type;
            this.level = 0;
        }

        /// <summary>
        /// This is the current level of the specification.
        /// </summary>
        public int Level
        {
            get { return this.level; }
            set
            {
                if (this.level == value || 0 > value || value > this.MaxLevel)
                    return;

                this.level = value;
                this.FireChanged();
            }
        }

        /// <summary>
        /// A doctor learns one upgrade per doctor level, so a specification reaches at most the highest
        /// doctor level of the <see cref="DoctorLevel"/> table.
        /// </summary>
        public int MaxLevel
        {
            get { return Prototypes.Instance.GetDoctorLevel(int.MaxValue).Level; }
        }

        /// <summary>
        /// Value is the current level as is: <see cref="Level"/>, divided by the maximum possible level: <see cref="MaxLevel"/>
        /// </summary>
        public float NormalizedLevel
        {
            get { return (float)this.level / (float)this.MaxLevel; }
        }

        /// <returns>True, if the level of the specification can be increased.</returns>
        public bool CanBeUpgraded
        {
            get { return 0 <= this.level && this.level < this.MaxLevel; }
        }

        /// <summary>
        /// This is the room id the specification is for.
        /// </summary>
        public string Type
        {
            get { return this.type; }
        }

        /// <summary>
        /// This will increase the level of the specification, if <see cref="CanBeUpgraded"/> yields true.
        /// </summary>
        public void Upgrade()
        {
            if (this.CanBeUpgraded)
                this.Level++;
        }

        private void FireChanged()
        {
            if (this.HasChanged != null)
                this.HasChanged(this);
        }
    }
}
