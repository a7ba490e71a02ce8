/*
 * Builds the doctors offered in the doctor shop. A base doctor is a fresh level 1 doctor. The
 * intermediate and the special (hard currency) doctor are trained up front to a level that grows
 * with the player's level: every level above 1 applies one upgrade chosen the way a level up
 * offers them (an attribute or one of the selected specifications). A doctor offered for a room
 * has a first specification for that room. OfferController prices each doctor by the sum of its
 * attribute and specification levels.
 */
using System.Collections.Generic;
using NonPlayerCharacter;
using NonPlayerCharacter.Doctors;
using PelnoLor.Prototype;
using UnityEngine;

namespace Offers
{
    public static class DoctorOfferFactory
    {
        public static DoctorData CreateBase()
        {
            return Create(false);
        }

        /// <summary>
        /// A doctor trained to half the player's level, e.g. level 5 for a level 8 player.
        /// </summary>
        public static DoctorData CreateIntermediate(int level)
        {
            return Train(Create(false), 1 + level / 2);
        }

        /// <summary>
        /// A hard currency doctor trained to one level above the player's level.
        /// </summary>
        public static DoctorData CreateSpecialOffer(int level)
        {
            return Train(Create(true), 1 + level);
        }

        public static DoctorData CreateForRoom(string room)
        {
            DoctorData data = Create(false);
            data.ApplyUpgrade(new Specification(room));
            data.PreSetLevel(data.Level + 1);
            return data;
        }

        private static DoctorData Create(bool wasHardCurrencyOffer)
        {
            NPCGenders gender = Random.Range(0, 2) == 0 ? NPCGenders.Male : NPCGenders.Female;
            return NPCFactory.CreateDoctorData(gender, string.Empty, wasHardCurrencyOffer);
        }

        /// <summary>
        /// Applies one upgrade per level up to the given level, clamped to the doctor level table.
        /// </summary>
        private static DoctorData Train(DoctorData data, int level)
        {
            int target = Prototypes.Instance.GetDoctorLevel(level).Level;

            while (data.Level < target)
            {
                List<IDoctorProperty> options = new List<IDoctorProperty>();

                SpecificationSelection selection = data.PickSpecifications();
                for (int i = 0; i < selection.Count; i++)
                {
                    options.Add(selection[i]);
                }

                Attribute attribute = data.PickAttribute();
                if (attribute != null)
                {
                    options.Add(attribute);
                }

                data.ResetUpgrades();

                if (options.Count == 0)
                {
                    break;
                }

                data.ApplyUpgrade(options[Random.Range(0, options.Count)]);
                data.PreSetLevel(data.Level + 1);
            }

            return data;
        }
    }
}
