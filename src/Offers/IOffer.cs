using System;

namespace Offers
{
    /// <summary>
    /// Provides interface for offers like gems pack that is bought for real
    /// money and is time limited.
    /// </summary>
    public interface IOffer
    {
        /// <summary>
        /// Gets identifier of offer.
        /// The identifier is stored in the resources database and contains a string like
        /// greatOffer.
        /// </summary>
        string Identifier { get;}
        /// <summary>
        /// Gets the type of offer like gemspack, speedboost.
        /// </summary>
        string Type { get; }
        /// <summary>
        /// Gets the DateTime of start.
        /// </summary>
        DateTime Start { get; }
        /// <summary>
        /// Gets the DateTime of end.
        /// </summary>
        DateTime End { get; }
        /// <summary>
        /// Gets time remaining until the offer is gone.
        /// </summary>
        /// <value>The time.</value>
        float RemainingTime { get; }
        /// <summary>
        /// Gets the price of the offer.
        /// </summary>
        Price Price { get; }
        /// <summary>
        /// Gets the contents of the offer.
        /// </summary>
        IReward[] Contents { get; }

        /// <summary>
        /// Buys the currently chosen offer.
        /// It uses the price of this instance.
        /// </summary>
        void Buy();

        /// <summary>
        /// Gets the currency.
        /// </summary>
        /// <value>The currency.</value>
        Currencies Currency { get; }
    }
}
