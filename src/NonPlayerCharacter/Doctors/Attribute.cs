using PelnoLor.Prototype;
using System;
using UnityEngine;

namespace NonPlayerCharacter.Doctors
{
    [Serializable]
    public class Attribute : IDoctorProperty
    {
        [SerializeField]
        private string prototypeId;

        [SerializeField]
        private int level;

        [SerializeField]
        private string type;

        [SerializeField]
        private Attributes attributeType;

        [NonSerialized]
        private DoctorAttribute prototype;

        public event AttributeEvent HasChanged;

        public Attribute(DoctorAttribute prototype)
        {
            Prototype = prototype;
            this.type = (string.Empty + this.Prototype.Id[0]).ToUpper() + string.Empty + this.Prototype.Id.Substring(1);
            this.attributeType = FindAttribute(this.type, false);
            Level = 0;
        }

        /// <summary>
        /// This is the current level of the attribute.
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
        /// This is the maximum level the attribute can have.
        /// </summary>
        public int MaxLevel
        {
            get { return this.Prototype.MaxUpgrades; }
        }

        /// <summary>
        /// This is the value indicating, how far this attribute has currently progressed.<br />
        /// Value is the current level as is: <see cref="Level"/>, divided by the maximum possible level: <see cref="MaxLevel"/>
        /// </summary>
        public float NormalizedLevel
        {
            get { return (float)this.level / (float)this.MaxLevel; }
        }

        /// <returns>True, if the level of the attribute can be increased.</returns>
        public bool CanBeUpgraded
        {
            get { return 0 <= this.level && this.level < this.MaxLevel; }
        }

        /// <summary>
        /// This is the type identifier of the attribute
        /// </summary>
        public string Type
        {
            get { return this.type; }
            private set { this.type = value; }
        }

        /// <summary>
        /// This is the <see cref="Attributes"/> type.
        /// </summary>
        public Attributes AttributeType
        {
            get { return this.attributeType; }
            private set { this.attributeType = value; }
        }

        /// <summary>
        /// This is the connecting prototype for this attribute.
        /// </summary>
        public DoctorAttribute Prototype
        {
            get
            {
                if (this.prototype == null)
                    this.prototype = Prototypes.Instance.Get<DoctorAttribute>(this.prototypeId);
                return this.prototype;
            }
            private set
            {
                this.prototype = value;
                this.prototypeId = this.prototype.Id;
            }
        }

        /// <summary>
        /// This will increase the level of the attribute, if <see cref="CanBeUpgraded"/> yields true.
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

        private static Attributes FindAttribute(string name, bool caseSensitive = true)
        {
            //First make name lower case if case is insensitive.
            if (!caseSensitive)
                name = name.ToLower();

            //Loop through enum values
            foreach (Attributes a in Enum.GetValues(typeof(Attributes)))
            {
                //Compare against this enum value.
                if (caseSensitive)
                {
                    if (a.ToString().Equals(name))
                        return a;
                }
                else
                {
                    if (a.ToString().ToLower().Equals(name))
                        return a;
                }
            }

            throw new AttributeException("Unable to find a attribute named: " + name);
        }
    }
}
