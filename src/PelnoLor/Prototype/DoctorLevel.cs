/*
 * Holds the serialized figures for one doctor qualification level and exposes them as a level
 * number, a training duration and three Price objects. Each Price is built from its serialized
 * integer on first read and cached, so later reads return the same instance.
 */
using System;
using UnityEngine;
using PelnoLor.Core;

namespace PelnoLor.Prototype
{
    /// <summary>
    /// Definition of doctor's professional qualification.
    /// </summary>
    [Serializable]
    public class DoctorLevel : BasePrototype
    {
        [SerializeField] private int level;
        [SerializeField] private int trainingPrice;
        [SerializeField] private int retrainingPriceHC;
        [SerializeField] private int retrainingPriceBooks;
        [SerializeField] private float trainingDuration;

        /// <summary>
        /// These caches stay null until the matching getter first runs and are never rebuilt
        /// afterwards, so edits to the integer fields after first access do not show in the
        /// returned Price.
        /// </summary>
        private Price training;
        private Price retrainBooks;
        private Price retrainHardCurrency;

        /// <summary>
        /// Level of education.
        /// </summary>
        public int Level
        {
            get
            {
                return level;
            }
        }

        /// <summary>
        /// Required expense to get/improve this complex of education + experience.
        /// </summary>
        public Price Required
        {
            get
            {
                if(training == null)
                {
                    // The training cost is charged in Books, with trainingPrice as the amount.
                    training = new Price(Currencies.Books, trainingPrice);
                }
                return training;
            }
        }

        public Price Books
        {
            get
            {
                if (retrainBooks == null)
                {
                    retrainBooks = new Price(Currencies.Books, retrainingPriceBooks);
                }
                return retrainBooks;
            }
        }

        public Price HardCurrency
        {
            get
            {
                if (retrainHardCurrency == null)
                {
                    // Retraining has two prices, this hard-currency one and the Books one above,
                    // each built from its own serialized field.
                    retrainHardCurrency = new Price(Currencies.HardCurrency, retrainingPriceHC);
                }
                return retrainHardCurrency;
            }
        }

        /// <summary>
        /// Time it will take to achieve this level.
        /// </summary>
        public float Duration
        {
            get
            {
                return trainingDuration;
            }
        }
    }
}
