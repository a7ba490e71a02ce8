using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Offers
{
    [Serializable] internal class OfferContainer
    {
        [SerializeField] List<Offer> offers;

        public OfferContainer()
        {
        }

        /// <summary>
        /// Gets all.
        /// </summary>
        /// <value>All.</value>
        public IEnumerable<Offer> All
        {
            get
            {
                if (offers == null)
                    offers = new List<Offer>();

                return offers;
            }
        }

        /// <summary>
        /// Add the specified offer.
        /// </summary>
        /// <param name="offer">Offer.</param>
        public void Add(Offer offer)
        {
            if (Contains(offer))
                return;

            offers = All.ToList();
            offers.Add(offer);
        }

        /// <summary>
        /// Remove the specified offer.
        /// </summary>
        /// <param name="offer">Offer.</param>
        public void Remove(Offer offer)
        {
            if (!Contains(offer))
                return;

            offers = All.ToList();
            offers.Remove(offer);
        }

        /// <summary>
        /// Get the specified identifier.
        /// </summary>
        /// <param name="identifier">Identifier.</param>
        public Offer Get(string identifier)
        {
            var result = All.Where(o => o.Identifier.Equals(identifier)).FirstOrDefault();

            if (result == null)
                throw new ArgumentException("Unable to find an offer with identifier == " + identifier);

            return result;
        }

        /// <summary>
        /// Determines whether this instance contains the specified offer.
        /// </summary>
        /// <returns><c>true</c> if this instance contains the specified offer; otherwise, <c>false</c>.</returns>
        public bool Contains(Offer offer)
        {
            return All.Contains(offer);
        }

        /// <summary>
        /// Contains the specified identifier.
        /// </summary>
        /// <param name="identifier">Identifier.</param>
        public bool Contains(string identifier)
        {
            return All.Select(o => o.Identifier).Contains(identifier);
        }
    }
}
