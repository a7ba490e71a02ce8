/*
 * Configuration for one purchasable product's reward: an amount plus either a fixed currency or a
 * dynamic flag.
 */
using System;
using UnityEngine;

namespace PelnoLor.Prototype
{
    /// <summary>
    /// Holds the reward data for each possible buyable product
    /// </summary>
    [Serializable]
    public class OfferReward : BasePrototype
    {
        [SerializeField] private bool isDynamic;
        [SerializeField] private int amount;
        [SerializeField] private string currency;

        public bool IsDynamic { get { return isDynamic; } }
        public int Amount { get { return amount; } }
        public Currencies Currency
        {
            get
            {
                // Dynamic rewards throw here; the rest resolve the currency string to the enum on
                // every read, with no caching.
                if (IsDynamic)
                {
                    throw new OfferRewardException("Dynamic rewards don't have a attached currency! " + Id);
                }
                return EnumExtension.FindEnumValue<Currencies>(typeof(Currencies), currency);
            }
        }

        private class OfferRewardException : System.Exception
        {
            public OfferRewardException(string message) : base(message) { }
        }
    }
}
