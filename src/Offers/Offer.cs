/*
 * Serializable offer record with identifier, type, currency string, price, rewards and optional
 * start and end times. Times are stored as strings for Unity serialization and turned back into
 * DateTime lazily on first read. Instances loaded from saved data therefore regain their dates
 * without a setup call. Buying delegates to the price object.
 */
using System;
using UnityEngine;

namespace Offers
{
    [Serializable] internal class Offer : IOffer {
        [SerializeField] string identifier;
        [SerializeField] string type;
        [SerializeField] string currency;
        [SerializeField] Price price;
        [SerializeField] Reward[] rewards;

        /// <summary>
        /// The string fields are what Unity saves; the DateTime fields beside them are caches
        /// rebuilt from these strings.
        /// </summary>
        [SerializeField] string startTimeStamp;
        [NonSerialized] DateTime start;

        [SerializeField] string endTimeStamp;
        [NonSerialized] DateTime end = default(DateTime);

        /// <summary>Initializes a new instance of the <see cref="Offer"/> class.</summary>
        /// <param name="identifier">Identifier.</param>
        /// <param name="currency">Currency.</param>
        /// <param name="price">Price.</param>
        public Offer(string identifier, string type, string currency, Price price, Reward[] rewards)
        {
            // Without times, Start and End stay at default and RemainingTime reports -1.
            this.identifier = identifier;
            this.type = type;
            this.currency = currency;
            this.price = price;
            this.rewards = rewards;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Offers.Offer"/> class.
        /// </summary>
        /// <param name="identifier">Identifier.</param>
        /// <param name="type">Type.</param>
        /// <param name="currency">Currency.</param>
        /// <param name="price">Price.</param>
        /// <param name="start">Start.</param>
        /// <param name="end">End.</param>
        /// <param name="rewards">Rewards.</param>
        public Offer(string identifier, string type, string currency, Price price, DateTime start, DateTime end, Reward[] rewards)
        {
            this.identifier = identifier;
            this.type = type;
            this.currency = currency;
            this.price = price;
            this.rewards = rewards;
            this.start = start;
            // Timestamps are written with ToString and read back with DateTime.Parse. Both are
            // culture-sensitive, so a round trip relies on the same culture.
            this.startTimeStamp = this.start.ToString();
            this.end = end;
            this.endTimeStamp = this.end.ToString();
        }

        /// <summary>Gets the contents.</summary>
        /// <value>The contents.</value>
        public IReward[] Contents
        {
            get
            {
                return rewards;
            }
        }

        public DateTime Start
        {
            get
            {
                // default(DateTime) doubles as "not parsed yet"; an empty timestamp leaves it at
                // default.
                if (start == default(DateTime) && !string.IsNullOrEmpty(startTimeStamp))
                    start = DateTime.Parse(startTimeStamp);

                return start;
            }
        }

        public DateTime End
        {
            get
            {
                if (end == default(DateTime) && !string.IsNullOrEmpty(endTimeStamp))
                    end = DateTime.Parse(endTimeStamp);

                return end;
            }
        }

        /// <summary>Gets the identifier.</summary>
        /// <value>The identifier.</value>
        public string Identifier
        {
            get
            {
                return identifier;
            }
        }

        public string Type
        {
            get { return type; }
        }

        /// <summary>Gets the price.</summary>
        /// <value>The price.</value>
        public Price Price
        {
            get
            {
                return price;
            }
        }

        public float RemainingTime
        {
            get
            {
                // Returns -1 when either time is missing. Otherwise it returns the span from Start
                // to End in seconds, not from now: 10:00 to 12:00 gives 7200, and an End before
                // Start gives 0.
                if (End == default(DateTime) || Start == default(DateTime))
                    return -1f;
                else
                    if (DateTime.Compare(Start, End) <= 0)
                    return (float)(End - Start).TotalSeconds;
                else
                    return 0f;
            }
        }

        /// <summary>Buy this instance.</summary>
        public void Buy()
        {
            // Price.Buy receives the fixed tag "BoughtDoctor" for every offer.
            Price.Buy("BoughtDoctor");
            Debug.Log("Bought: " + this);
        }

        public Currencies Currency
        {
            get
            {
                // The stored currency string is converted through ToCurrency on each read.
                return currency.ToCurrency();
            }
        }

        /// <summary>Returns a <see cref="System.String"/> that represents the current <see cref="Offers.Offer"/>.</summary>
        /// <returns>A <see cref="System.String"/> that represents the current <see cref="Offers.Offer"/>.</returns>
        public override string ToString()
        {
            // Including RemainingTime here triggers the lazy timestamp parsing.
            return string.Format("[{0}] Identifier = {1}, Price = {2}, Currency = {3}, RemainingTime = {4}", GetType(), Identifier, Price, Currency, RemainingTime);
        }
    }
}
