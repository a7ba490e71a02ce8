/*
 * Serializable upgrade prototype for slot or inventory capacity, holding a target, unlock level,
 * tier, capacity value and price. Its type is derived from the base prototype's type text on each
 * read. Its price is built from the stored currency name and amount on first use and then reused.
 */
using System;
using UnityEngine;
using PelnoLor;
using PelnoLor.Exception;

namespace PelnoLor.Prototype
{
    [ Serializable ]
    public class Upgrade : BasePrototype
    {
        /// <summary>
        /// Cached so every ToType lookup reuses the same Type object.
        /// </summary>
        private static readonly Type    typesType    = typeof( Types );

        [ SerializeField ]
        private string       target;

        [ SerializeField ]
        private int          unlockLevel;

        [ SerializeField ]
        private int          tier;

        [ SerializeField ]
        private int          value;

        [ SerializeField ]
        private int          price;

        [ SerializeField ]
        private string       currency;

        private Price        ingamePrice;

        public Types Type
        {
            // Goes through ToType on every read, so an unrecognised type text throws from this
            // getter.
            get { return ToType( base.Type ); }
        }

        public bool HasTarget
        {
            get { return !String.IsNullOrEmpty( target ); }
        }

        public string Target
        {
            get { return target; }
        }

        public int UpgradeLevel
        {
            get { return tier; }
        }

        public int UnlockLevel
        {
            get { return unlockLevel; }
        }

        public int Capacity
        {
            get { return value; }
        }

        /// <summary>
        /// Built lazily and cached, so the currency text and amount are only read on the first
        /// access.
        /// </summary>
        public Price Price
        {
            get
            {
                if ( ingamePrice == null )
                {
                    ingamePrice = new Price( EnumExtension.FindEnumValue< Currencies >( typeof( Currencies ), currency ), price );
                }

                return ingamePrice;
            }
        }

        /// <summary>
        /// Tries a direct enum lookup first. If that throws any exception, two alternate names are
        /// matched case-insensitively: "SlotCapacity" gives Slot and "InventoryUpgrade" gives
        /// Inventory. Any other text raises PrototypesException.
        /// </summary>
        private static Types ToType( string type )
        {
            try
            {
                return EnumExtension.FindEnumValue< Types >( typesType, type );
            }
            catch ( System.Exception )
            {
                switch ( type.ToLower() )
                {
                    case "slotcapacity":
                        return Types.Slot;
                    case "inventoryupgrade":
                        return Types.Inventory;
                }

                throw new PrototypesException( "Unable to find upgrade type! " + type );
            }
        }

        public enum Types
        {
            Slot,
            Inventory
        }
    }
}
