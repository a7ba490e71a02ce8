using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace NonPlayerCharacter.Doctors
{
    /// <summary>
    /// The specifications a doctor has learned. A doctor can learn up to <see cref="MaximumCount"/>
    /// of them; the places not yet taken are the unknown ones.
    /// </summary>
    [Serializable]
    public class SpecificationsData : IEnumerable<Specification>, ISerializationCallbackReceiver
    {
        /// <summary>
        /// Number of specifications a doctor can learn; below it a doctor is never fully trained.
        /// </summary>
        public const int MaximumCount = 3;

        [SerializeField]
        private List<Specification> specifications;

        /// <summary>
        /// Invoked when a specification was added or changed its level.
        /// </summary>
        public event SpecificationEvent Changed;

        public SpecificationsData(Specification[] specifications)
        {
            this.specifications = new List<Specification>();

            foreach (Specification specification in specifications)
                this.Add(specification);
        }

        public int Count
        {
            get { return this.specifications.Count; }
        }

        /// <summary>
        /// Number of specifications the doctor can still learn.
        /// </summary>
        public int UnknownCount
        {
            get { return Math.Max(0, MaximumCount - this.specifications.Count); }
        }

        /// <summary>
        /// Adds a specification for a room the doctor has none for yet.
        /// </summary>
        public void Add(Specification specification)
        {
            if (specification == null || this.Contains(specification.Type))
                return;

            this.specifications.Add(specification);
            specification.HasChanged += this.FireChanged;
            this.FireChanged(specification);
        }

        public bool Contains(string type)
        {
            return this.Get(type) != null;
        }

        /// <returns>The specification for the room id (ignoring case), or null.</returns>
        public Specification Get(string type)
        {
            return this.specifications.FirstOrDefault(s => string.Equals(s.Type, type, StringComparison.OrdinalIgnoreCase));
        }

        public IEnumerator<Specification> GetEnumerator()
        {
            return this.specifications.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        private void FireChanged(Specification specification)
        {
            if (this.Changed != null)
                this.Changed(specification);
        }

        public void OnBeforeSerialize()
        {
        }

        public void OnAfterDeserialize()
        {
            foreach (Specification specification in this.specifications)
            {
                specification.HasChanged -= this.FireChanged;
                specification.HasChanged += this.FireChanged;
            }
        }
    }
}
