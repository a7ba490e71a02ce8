using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace NonPlayerCharacter.Doctors
{
    /// <summary>
    /// The attributes (speed, skill, stamina) of a doctor.
    /// </summary>
    [Serializable]
    public class AttributesData : IEnumerable<Attribute>, ISerializationCallbackReceiver
    {
        [SerializeField]
        private List<Attribute> attributes;

        /// <summary>
        /// Invoked when an attribute changed its level.
        /// </summary>
        public event AttributeEvent Changed;

        public AttributesData(Attribute[] attributes)
        {
            this.attributes = new List<Attribute>(attributes);
            this.OnAfterDeserialize();
        }

        /// <returns>The attribute of the type, or null.</returns>
        public Attribute Get(Attributes type)
        {
            return this.attributes.FirstOrDefault(a => a.AttributeType == type);
        }

        /// <returns>All attributes that can still be upgraded, in their order.</returns>
        public Attribute[] GetUpgradable()
        {
            return this.attributes.Where(a => a.CanBeUpgraded).ToArray();
        }

        public IEnumerator<Attribute> GetEnumerator()
        {
            return this.attributes.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        private void FireChanged(Attribute attribute)
        {
            if (this.Changed != null)
                this.Changed(attribute);
        }

        public void OnBeforeSerialize()
        {
        }

        public void OnAfterDeserialize()
        {
            foreach (Attribute attribute in this.attributes)
            {
                attribute.HasChanged -= this.FireChanged;
                attribute.HasChanged += this.FireChanged;
            }
        }
    }
}
