/*
 * Shop offer configuration made of raw serialized fields plus views derived from them on demand.
 * Currency codes go through a local table before falling back to an enum lookup, and the offer's
 * Type string is mapped to a shop kind. Reward ids are resolved into OfferReward prototypes
 * through the Prototypes singleton on first read. The start field is read as an event name or as a
 * date, depending on IsDynamic.
 */
using System;
using System.Collections.Generic;
using PelnoLor.Core;
using UnityEngine;

namespace PelnoLor.Prototype
{
    /// <summary>
    /// Prototype data for shop offers
    /// This holds all single data properties and lazy load the rewards
    /// </summary>
    [Serializable]
    public class Offer : BasePrototype
    {
        /// <summary>
        /// Cached result of the first Price read.
        /// </summary>
        private Price ingamePrice;

        [SerializeField] private bool isDynamic;
        /// <summary>
        /// Holds "null" (any case) for no start, an event name for dynamic offers, or a date string
        /// otherwise.
        /// </summary>
        [SerializeField] private string start;
        [SerializeField] private float duration;

        [SerializeField] private float price;
        [SerializeField] private string currency;
        [SerializeField] private string[] rewards;
        /// <summary>
        /// Excluded from serialization, so it is null after loading and is filled by the first
        /// Rewards read.
        /// </summary>
        [NonSerialized] private OfferReward[] loadedRewards;

        [SerializeField] private float sale;

        public bool IsDynamic { get { return isDynamic; } }

        public float Duration { get { return duration; } }

        /// Determines if this offer instanciates the timer from the date of interaction
        public bool HasStartEvent { get { return IsDynamic && !start.ToLower().Equals("null"); } }

        /// Gets the event name of the date of interaction
        public string StartEvent
        {
            get
            {
                if (!HasStartEvent)
                {
                    throw new OfferException("Offer has no start event! " + Id);
                }
                return start;
            }
        }

        /// <summary>
        /// Determines if this offer has a pre defined date where aviability starts.
        /// </summary>
        public DateTime StartDateTime
        {
            get
            {
                // A start event means the timer begins now, so the current UTC time is returned;
                // "null" gives default(DateTime), and any other text goes to DateTime.Parse, which
                // throws if it is not a date.
                if (HasStartEvent)
                {
                    return DateTime.UtcNow;
                }
                if (start.ToLower().Equals("null"))
                {
                    return default(DateTime);
                }
                return DateTime.Parse(start);
            }
        }

        public Price Price
        {
            get
            {
                // currencyMapping is checked first, so HC, SC, books and Books resolve without the
                // enum search.
                if (ingamePrice == null)
                {
                    Currencies c;
                    if (!currencyMapping.TryGetValue(currency, out c))
                    {
                        c = EnumExtension.FindEnumValue<Currencies>(typeof(Currencies), currency);
                    }
                    ingamePrice = new Price(c, price);
                }
                return ingamePrice;
            }
        }

        public Currencies Currency
        {
            get
            {
                Currencies value;
                if (!currencyMapping.TryGetValue(currency, out value))
                    value = EnumExtension.FindEnumValue<Currencies>(typeof(Currencies), currency);
                return value;
            }
        }

        public float Sale { get { return sale; } }

        public OfferReward[] Rewards
        {
            get
            {
                // Each id is lowercased before lookup; an id with no matching OfferReward leaves a
                // null slot, and the array is kept even if the Prototypes content changes later.
                if (loadedRewards == null)
                {
                    loadedRewards = new OfferReward[rewards.Length];
                    for (int i = 0; i < loadedRewards.Length; i++)
                    {
                        loadedRewards[i] = Prototypes.Instance.Get<OfferReward>(rewards[i].ToLower());
                    }
                }
                return loadedRewards;
            }
        }

        public Types Shop
        {
            get
            {
                Types value;
                // Lookup uses the exact, case-sensitive Type string; an unmapped Type throws
                // instead of falling back to a default shop.
                if (!typeMapping.TryGetValue(Type, out value))
                {
                    throw new System.Exception("No enum found for Type " + Type + " in Offer.Types");
                }
                return value;
            }
        }

        private static readonly Dictionary<string, Types> typeMapping = new Dictionary<string, Types>
        {
            { "SC_Shop", Types.SoftCurrencyShop },
            { "HC_Shop", Types.HardCurrencyShop },
            { "Book_Shop", Types.BookShop },
            { "MedShop", Types.MedicineShop },
            { "paymentitem", Types.Paymentitem },
            { "starterpack", Types.Starterpacket },
            { "event_desc", Types.Event },
            { "booster", Types.Booster }
        };

        /// <summary>
        /// Keys are matched case-sensitively, so books and Books need separate entries.
        /// </summary>
        private static readonly Dictionary<string, Currencies> currencyMapping = new Dictionary<string, Currencies>
        {
            { "HC", Currencies.HardCurrency },
            { "SC", Currencies.SoftCurrency },
            { "books", Currencies.Books },
            { "Books", Currencies.Books },
        };

        private class OfferException : System.Exception
        {
            public OfferException(string message) : base(message) { }
        }

        public enum Types
        {
            SoftCurrencyShop,
            HardCurrencyShop,
            BookShop,
            MedicineShop,
            Paymentitem,
            Starterpacket,
            Event,
            Booster
        }
    }
}
