/*
 * Keeps the shop's offers in one container and saves it under the "storedOffers" key. It builds
 * offers from prototypes or as hireable doctors, and removes them when they expire or when their
 * reward is taken. GameController events drive saving and loading. Load fills the container in
 * place, and Save writes nothing until Load has run. Doctor offers sit in the slots "doctor_0" to
 * "doctor_2", or in per-room ids. They are created on first request, and RefreshDoctorOffers
 * clears the slots so the next request builds new ones. Soft-currency doctor prices rise with the
 * number of doctors already hired.
 */
using PelnoLor;
using PelnoLor.Core;
using NonPlayerCharacter;
using NonPlayerCharacter.Doctors;
using PelnoLor.Prototype;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using NPC = NonPlayerCharacter;

namespace Offers
{
    public class OfferController : ILoadable, ISaveable
    {
        /// <summary>
        /// Sixteen hours in seconds: 16 × 60 × 60 = 57600.
        /// </summary>
        private const float doctorOfferDuration = 16 * 60 * 60;

        /// <summary>
        /// Every live offer, looked up by identifier. Save serializes this whole object and Load
        /// overwrites it in place, so the reference never changes.
        /// </summary>
        private OfferContainer offers;

        public bool IsSaved { get; private set; }
        public bool IsLoaded { get; private set; }

        /// <summary>
        /// The pattern is not anchored, so IsMatch is true for any identifier that contains
        /// "doctor_" followed by 0, 1 or 2.
        /// </summary>
        private static readonly Regex doctorShop = new Regex("doctor_[012]");

        private static OfferController unique;
        /// <summary>
        /// Built lazily on first access. The constructor subscribes Load to
        /// GameController.Initialized, so the instance must exist before that event fires;
        /// otherwise IsLoaded stays false and Save never writes.
        /// </summary>
        public static OfferController Instance
        {
            get
            {
                if (unique == null)
                {
                    unique = new OfferController();
                }

                return unique;
            }
        }

        private OfferController()
        {
            offers = new OfferContainer();

            GameController.Save += Save;
            GameController.Initialized += Load;
        }

        /// <summary>
        /// Drops every offer whose rewards include the given value, using Contains, which compares
        /// each reward's Value with Equals.
        /// </summary>
        public void Remove(object reward)
        {
            foreach (var item in offers.All.Where(o => o.Contents.Select(c => c.Value).Contains(reward)))
            {
                offers.Remove(item);
            }
        }

        /// <summary>
        /// If an offer with the prototype's id is already stored, that offer is returned and
        /// nothing is built. Otherwise the method builds a new Offer and returns it without adding
        /// it to the container; GetOffers does the adding.
        /// </summary>
        public IOffer Create(PelnoLor.Prototype.Offer offer)
        {
            if (offers.Contains(offer.Id))
            {
                return offers.Get(offer.Id);
            }

            List<Reward> rewards = new List<Reward>();
            foreach (OfferReward reward in offer.Rewards)
            {
                // Null slots in the prototype's reward list are skipped, so the offer holds only
                // real rewards.
                if (reward == null)
                {
                    continue;
                }

                rewards.Add(new Reward(reward.IsDynamic, reward.Id, reward.Amount, reward.Currency));
            }

            Offer temp;
            if (offer.IsDynamic)
            {
                // A dynamic offer runs from StartDateTime for Duration seconds. For example, a
                // Duration of 3600 ends the offer one hour after its start.
                DateTime startTime = offer.StartDateTime;
                DateTime endTime = startTime.AddSeconds(offer.Duration);

                temp = new Offer(offer.Id, offer.Type, offer.Currency.ToString(), offer.Price, startTime, endTime, rewards.ToArray());
            }
            else
            {
                temp = new Offer(offer.Id, offer.Type, offer.Currency.ToString(), offer.Price, rewards.ToArray());
            }

            Save();

            return temp;
        }

        /// <summary>
        /// Expired offers are collected into a separate list first and removed afterwards, so the
        /// container is not changed while it is being enumerated.
        /// </summary>
        public void CheckEndDates()
        {
            List<Offer> outOfTimeOffers = new List<Offer>();

            foreach (var item in offers.All)
            {
                // A RemainingTime of -1 marks an offer with no end, which is never expired here. A
                // RemainingTime of 0 means the end time has been reached.
                if (item.RemainingTime == -1)
                {
                    continue;
                }

                if (item.RemainingTime == 0)
                {
                    outOfTimeOffers.Add(item);
                }
            }

            outOfTimeOffers.ForEach(o => offers.Remove(o));
        }

        /// <summary>
        /// Removes the three doctor slots, so the next GetCurrentDoctorOffers call creates new
        /// doctors for them.
        /// </summary>
        public void RefreshDoctorOffers(int playerLevel)
        {
            if (offers.Contains("doctor_0"))
            {
                offers.Remove(offers.Get("doctor_0"));
            }

            if (offers.Contains("doctor_1"))
            {
                offers.Remove(offers.Get("doctor_1"));
            }

            if (offers.Contains("doctor_2"))
            {
                offers.Remove(offers.Get("doctor_2"));
            }
        }

        public IEnumerable<IOffer> GetOfferForReward(object value)
        {
            return offers.All.Where(o => o.Contents.Select(r => r.Value).Contains(value)).OfType<IOffer>();
        }

        /// <summary>
        /// Fills any empty doctor slot: slot 0 is a base doctor and slot 1 an intermediate one,
        /// both for soft currency; slot 2 is a special doctor for hard currency. It then returns
        /// every stored offer whose id matches the doctor pattern. The "BoughtDoctors" count feeds
        /// GameUtility.GetCurrencyForDoctors.
        /// </summary>
        public IOffer[] GetCurrentDoctorOffers(int playerLevel)
        {
            int currency = GameUtility.GetCurrencyForDoctors(SaveHandler.Module.Get<int>("BoughtDoctors", 0));

            if (!offers.Contains("doctor_0"))
            {
                CreateDoctorOffer("doctor_0", Currencies.SoftCurrency, currency, DoctorOfferFactory.CreateBase());
            }
            if (!offers.Contains("doctor_1"))
            {
                CreateDoctorOffer("doctor_1", Currencies.SoftCurrency, currency + 5, DoctorOfferFactory.CreateIntermediate(playerLevel));
            }
            if (!offers.Contains("doctor_2"))
            {
                CreateDoctorOffer("doctor_2", Currencies.HardCurrency, (int)Constants.Instance.Get("NewDocsPerHC"), DoctorOfferFactory.CreateSpecialOffer(playerLevel));
            }

            return offers.All.Where(o => doctorShop.IsMatch(o.Identifier)).ToArray();
        }

        public IOffer GetCurrentDoctorOffer(string room)
        {
            // Each room gets its own id, built from the room name converted by
            // FromUnderscoreToCamelCase. That offer is created once and then reused until it is
            // removed.
            string id = "doctor_" + room.FromUnderscoreToCamelCase();

            if (!offers.Contains(id))
            {
                int currency = GameUtility.GetCurrencyForDoctors(SaveHandler.Module.Get<int>("BoughtDoctors", 0));

                CreateDoctorOffer(id, Currencies.SoftCurrency, currency, DoctorOfferFactory.CreateForRoom(room));
            }

            return offers.Get(id);
        }

        /// <summary>
        /// For hard currency the price is basePrice + priceModifier × levelModifier, where
        /// levelModifier is the sum of all attribute and specification levels. With base 100,
        /// modifier 10 and total level 5, that gives 150.
        /// </summary>
        private int CalculateDoctorOfferPrice(Currencies currency, DoctorData data)
        {
            float basePrice = Constants.Instance.Get(string.Format("DoctorOfferBasePrice{0}", currency.Equals(Currencies.HardCurrency) ? "HC" : "SC"));
            float priceModifier = Constants.Instance.Get(string.Format("DoctorOfferPriceModifier{0}", currency.Equals(Currencies.HardCurrency) ? "HC" : "SC"));

            int levelModifier = 0;
            foreach (NPC.Doctors.Attribute attribute in data.Attributes)
            {
                levelModifier += attribute.Level;
            }
            foreach (Specification specification in data.Specifications)
            {
                levelModifier += specification.Level;
            }

            if (currency.Equals(Currencies.HardCurrency))
            {
                return (int)(basePrice + (priceModifier * levelModifier));
            }
            else
            {
                // Soft currency adds a term that grows with the square of the number of
                // soft-currency doctors. With base 100, modifier 10, level 5, rise 0.1 and 2
                // doctors: 150 + 100 × 0.1 × 2 × 1.1 × 2 = 194. The cast to int drops any
                // fraction.
                float priceRising = Constants.Instance.Get("DoctorPriceRise");
                int doctorCount = NPCController.Instance.CountDoctorsByCurrency(false);
                return (int)(basePrice + (priceModifier * levelModifier) + (basePrice * priceRising * doctorCount * (priceRising + 1) * doctorCount));
            }
        }

        /// <summary>
        /// Builds a doctor offer only when no "doctor" prototype exists. The reward holds the
        /// DoctorData itself, and the price comes from CalculateDoctorOfferPrice using the doctor's
        /// levels.
        /// </summary>
        private void CreateDoctorOffer(string name, Currencies currency, int price, DoctorData doctor)
        {
            PelnoLor.Prototype.Offer prototype = Prototypes.Instance.Get<PelnoLor.Prototype.Offer>("doctor");
            if (prototype == null)
            {
                List<Reward> rewards = new List<Reward>();
                rewards.Add(new Reward(true, "doctor", 1, doctor));

                Price p = new Price(currency, CalculateDoctorOfferPrice(currency, doctor));

                Offer offer = new Offer(name, "doctor", currency.ToString(), p, rewards.ToArray());
                offers.Add(offer);

                Debug.Log("Created dummy offer!\n" + offer);
            }
        }

        /// <summary>
        /// Returns one offer for each prototype in the given shop, in prototype order. Stored
        /// offers are reused by id; missing ones are built with Create and added to the container,
        /// so later calls return the same instances.
        /// </summary>
        public IOffer[] GetOffers(PelnoLor.Prototype.Offer.Types shop)
        {
            var dynamicOffers = Prototypes.Instance.All.OfType<PelnoLor.Prototype.Offer>().Where(o => o.Shop == shop);

            List<IOffer> returnOffers = new List<IOffer>();

            foreach (var offer in dynamicOffers)
            {
                if (offers.Contains(offer.Id))
                {
                    returnOffers.Add(offers.Get(offer.Id));
                }
                else
                {
                    IOffer content = Create(offer);
                    offers.Add(content as Offer);
                    returnOffers.Add(content);
                }
            }

            return returnOffers.ToArray();
        }

        /// <summary>
        /// Returns early before Load has run, so the empty constructor-made container never
        /// overwrites the stored offers. IsSaved is set once a write has happened.
        /// </summary>
        public void Save()
        {
            if (!IsLoaded)
            {
                return;
            }

            SaveHandler.Module.Set("storedOffers", JsonUtility.ToJson(offers));

            IsSaved = true;
        }

        /// <summary>
        /// Runs only once. FromJsonOverwrite fills the existing container from the stored JSON
        /// instead of replacing it.
        /// </summary>
        public void Load()
        {
            if (IsLoaded)
            {
                return;
            }

            JsonUtility.FromJsonOverwrite(SaveHandler.Module.Get<string>("storedOffers"), offers);

            IsLoaded = true;
        }
    }
}
