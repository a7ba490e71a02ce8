/*
 * Keeps one lazily created registry of all room fit overlays and reacts to NPC assignment events.
 * When an assignment starts, every registered overlay is opened and told whether the NPC fits its
 * room and how well. When it ends, every overlay is disabled. UnmarkAll clears the marked state on
 * all of them.
 */
using System;
using System.Collections.Generic;
using NonPlayerCharacter;

namespace PelnoLor.Hospital.UI
{
    public class RoomNPCFitter
    {
        private readonly List<RoomNPCFit> items = new List<RoomNPCFit>();
        private static RoomNPCFitter unique;

        /// <summary>
        /// The private constructor hooks the NPC assignment events, so nothing reacts until
        /// Instance is first read, which RoomNPCFit.Awake does.
        /// </summary>
        private RoomNPCFitter()
        {
            NPC.AssignStart += OnAssignEnabled;
            NPC.AssignEnd += OnAssignDisabled;
        }

        public static RoomNPCFitter Instance
        {
            get
            {
                if (unique == null)
                {
                    unique = new RoomNPCFitter();
                }

                return unique;
            }
        }

        /// <summary>
        /// Duplicates are ignored, so each overlay is updated once per assignment.
        /// </summary>
        public void Register(RoomNPCFit fit)
        {
            if (!items.Contains(fit))
            {
                items.Add(fit);
            }
        }

        public void Unregister(RoomNPCFit fit)
        {
            if (items.Contains(fit))
            {
                items.Remove(fit);
            }
        }

        private void OnAssignEnabled(NPC npc)
        {
            // closeability collects the overlays whose rooms fit the NPC, and fitsCount tallies
            // them per quality. Every enum value is seeded with zero, so the increments never miss
            // a key.
            List<RoomNPCFit> closeability = new List<RoomNPCFit>();
            Dictionary<RoomNPCFit.FitQuality, int> fitsCount = new Dictionary<RoomNPCFit.FitQuality, int>();

            foreach (RoomNPCFit.FitQuality quality in Enum.GetValues(typeof(RoomNPCFit.FitQuality)))
            {
                fitsCount[quality] = 0;
            }

            foreach (RoomNPCFit item in items)
            {
                item.Open();

                // An overlay without a parent Room counts as not fitting.
                var room = item.GetComponentInParent<Room>();
                bool fits = false;

                if (room != null)
                {
                    fits = npc.FitsTo(room.Parent);
                }

                if (fits)
                {
                    item.RefreshFitQuality(npc);
                    // Counts the quality that RefreshFitQuality has just set.
                    fitsCount[item.Quality]++;
                    closeability.Add(item);
                }
                else
                {
                    item.SetCanBeReleasedOver(fits, RoomNPCFit.FitQuality.enabled);
                }
            }

            // If no fitting room was rated good or best, every fitting room is raised to best. For
            // example, three rooms all rated enabled all become best, so preferred targets still
            // show.
            if (fitsCount[RoomNPCFit.FitQuality.best] + fitsCount[RoomNPCFit.FitQuality.good] == 0)
            {
                closeability.ForEach((i) =>
                {
                    i.SetCanBeReleasedOver(true, RoomNPCFit.FitQuality.best);
                });
            }
        }

        private void OnAssignDisabled(NPC npc)
        {
            items.ForEach((i) => { i.Disable(npc); });
        }

        public void UnmarkAll()
        {
            items.ForEach((i) => { i.SetMarked(false); });
        }
    }
}
