/*
 * Describes one reward inside an offer: an amount, an identifier, a dynamic flag and an arbitrary
 * value such as DoctorData or a currency. The private fields are marked SerializeField so that
 * JsonUtility writes them when the offer container is saved.
 */
using Json;
using PelnoLor;
using System;
using UnityEngine;
using NPC = NonPlayerCharacter;

namespace Offers
{
    [Serializable]
    internal class Reward : IReward
    {
        [SerializeField]
        private int amount;
        [SerializeField]
        private string identifier;
        [SerializeField]
        private bool isDynamic;
        /// <summary>
        /// Wraps the reward value so that an object of any type can be serialized. OfferController
        /// matches offers against their rewards through this value.
        /// </summary>
        [SerializeField]
        private Jsonable obj;

        public int Amount
        {
            get
            {
                return amount;
            }
        }

        public string Identifier
        {
            get
            {
                return identifier;
            }
        }

        public bool IsDynamic
        {
            get
            {
                return isDynamic;
            }
        }

        public object Value
        {
            get
            {
                return obj.Object;
            }
        }

        public Reward(bool isDynamic, string identifier, int amount, object value)
        {
            this.isDynamic = isDynamic;
            this.identifier = identifier;
            this.amount = amount;
            this.obj = new Jsonable(value);
        }
    }
}
