/*
 * Serializable sale definition filled from prototype data. It holds how long the sale lasts, the
 * payment offers used normally and during the sale, what triggers it, a numeric value and whether
 * it may repeat. Every field is private and exposed only through read-only properties.
 */
using System;
using UnityEngine;
using PelnoLor;
using PelnoLor.Exception;

namespace PelnoLor.Prototype
{
    [ Serializable ]
    public class Sale: BasePrototype
    {
        [ SerializeField ]
        private float        duration;

        [ SerializeField ]
        private string[] paymentOffersBase;

        [ SerializeField ]
        private string[] paymentOffersSale;

        [ SerializeField ]
        private string       trigger;

        [ SerializeField ]
        private float        values;

        [ SerializeField ]
        private bool         repeatable;

        public float Duration
        {
            get { return duration; }
        }

        public string[] OfferBase
        {
            get { return paymentOffersBase;  }
        }

        public string[] OfferSale
        {
            get { return paymentOffersSale;  }
        }

        public Triggers Trigger
        {
            // The trigger is stored as text and converted to Triggers on every read, with no
            // cached result.
            get { return trigger.ToEnum< Triggers >(); }
        }

        public float Value
        {
            get { return values;        }
        }
				
		public bool IsRepeatable
		{
			get { return repeatable; }
		}

        public enum Triggers
        {
            LevelUp,
            XP,
            Rooms,
            Treatments,
            Pins,
            Logins
        }
    }
}
