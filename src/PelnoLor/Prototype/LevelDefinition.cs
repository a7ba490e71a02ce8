/*
 * Describes the rewards tied to one player level and turns their raw serialized form into typed
 * reward objects. Unity fills parallel arrays of currency names and item strings with their
 * amounts. OnAfterDeserialize checks the array lengths, drops entries spelled "null", builds
 * CurrencyReward and ItemReward objects, then releases the raw arrays. The internal constructor
 * builds the empty level-1 entry that Prototypes appends after loading.
 */
using System;
using UnityEngine;
using System.Linq;
using PelnoLor.Exception;

namespace PelnoLor.Prototype
{
    /// <summary>
    /// Defines what a player gets when he reachs the specific level
    /// Use the 'PreContract' as source
    /// </summary>
    [Serializable]
    public class LevelDefinition : BasePrototype, ISerializationCallbackReceiver
    {
        [SerializeField] private int level;
        [SerializeField] private int xPtotal;

        /// <summary>
        /// Parallel to currencyAmount: entry i pairs with amount i, and an entry equal to "null" in
        /// any letter case marks an unused slot.
        /// </summary>
        [SerializeField] private string[] currency;
        [SerializeField] private int[] currencyAmount;

        /// <summary>
        /// Parallel to itemAmount; each used entry has the form id:quality, which ItemReward
        /// parses.
        /// </summary>
        [SerializeField] private string[] items;
        [SerializeField] private int[] itemAmount;

        /// <summary>
        /// Only level 1 may be built in code; it starts with zero XP and empty, non-null reward
        /// arrays.
        /// </summary>
        internal LevelDefinition(int level)
        {
            if (level != 1)
            {
                throw new ArgumentException("Only level 1 is allowed!");
            }
            this.level = level;
            xPtotal = 0;
            Currencies = new CurrencyReward[0];
            Items = new ItemReward[0];
        }

        public int Level { get { return level; } }
        public int Xp { get { return xPtotal; } }
        public ItemReward[] Items { get; private set; }
        public CurrencyReward[] Currencies { get; private set; }

        /// <summary>
        /// A length mismatch between a name array and its amount array fails before any reward is
        /// built.
        /// </summary>
        public void OnAfterDeserialize()
        {
            if (currency.Length != currencyAmount.Length)
            {
                throw new PrototypesException("Invalid item currency count! Level = " + level);
            }
            if (items.Length != itemAmount.Length)
            {
                throw new PrototypesException("Invalid item reward count! Level = " + level);
            }
            try
            {
                // Example: currency [SC, null, HC] with amounts [100, 0, 5] counts 2, and the loop
                // below, writing through j while reading through i, yields SC(100) and HC(5) with
                // amounts still aligned.
                var currencyCount = currency.Count(s => !s.ToLower().Equals("null"));

                Currencies = new CurrencyReward[currencyCount];
                for (int i = 0, j = 0; i < currency.Length; i++)
                {
                    if (currency[i].ToLower().Equals("null")) continue;
                    Currencies[j++] = new CurrencyReward(currency[i], currencyAmount[i]);
                }

                var itemCount = items.Count(s => !s.ToLower().Equals("null"));

                Items = new ItemReward[itemCount];
                for (int i = 0, j = 0; i < items.Length; i++)
                {
                    if (items[i].ToLower().Equals("null")) continue;
                    Items[j++] = new ItemReward(items[i], itemAmount[i]);
                }

                // From here on only Items and Currencies hold the rewards.
                items = null;
                itemAmount = null;
                currency = null;
                currencyAmount = null;
            }
            catch (System.Exception e)
            {
                // Any failure while parsing, such as an item string without a quality part or a
                // null entry, is rethrown with the level number and the original exception text.
                throw new PrototypesException("Error by Level " + level + "! Source:\n" + e);
            }
        }

        public void OnBeforeSerialize() { }

        public class ItemReward
        {
            private static readonly char[] qualitySplitter = new[] { ':' };

            /// <summary>
            /// Splits on ':' and drops empty pieces, so "herb:2" and "herb::2" both give Id herb
            /// and Quality 2; a string with no second piece throws IndexOutOfRangeException, and a
            /// non-numeric quality throws PrototypesException.
            /// </summary>
            internal ItemReward(string somethingFromTheConfig, int amount)
            {
                var parts =
                    somethingFromTheConfig.Split(qualitySplitter, StringSplitOptions.RemoveEmptyEntries);
                Id = parts[0];
                int quality;
                if (!int.TryParse(parts[1], out quality))
                {
                    throw new PrototypesException("Unable to parse quality in " + somethingFromTheConfig);
                }
                Quality = quality;
                Amount = amount;
            }

            public string Id { get; private set; }
            public int Amount { get; private set; }
            public int Quality { get; private set; }

            public override string ToString()
            {
                return "Item(Id = " + Id + ", Quality = " + Quality + ", Amount = " + Amount + ")";
            }
        }

        public class CurrencyReward
        {
            private static readonly Type type = typeof(Currencies);

            public CurrencyReward(string currency, int amount)
            {
                Currency = currency.ToCurrency();
                Value = amount;
            }

            public Currencies Currency { get; private set; }

            public int Value { get; private set; }

            public override string ToString()
            {
                return Currency + "(" + Value + ")";
            }
        }
    }
}
