using PelnoLor;
using PelnoLor.Prototype;
using System.Collections.Generic;
using System.Linq;

namespace NonPlayerCharacter.Doctors
{
    /// <summary>
    /// The specifications offered to a doctor at a level up: at most two, picked at random among the
    /// learned ones that can still grow and, while the doctor has unknown places left, new ones for
    /// the treatment rooms unlocked at the player's level.
    /// </summary>
    public class SpecificationSelection
    {
        /// <summary>
        /// Number of specifications offered at a level up.
        /// </summary>
        public const int Size = 2;

        /// <summary>
        /// Probabilities to pick each of n options, indexed by n: every option is equally likely.
        /// </summary>
        public static readonly float[][] Heuristics =
        {
            new float[0],
            new float[] { 1f },
            new float[] { 1f / 2f, 1f / 2f },
            new float[] { 1f / 3f, 1f / 3f, 1f / 3f }
        };

        private readonly List<Specification> selected;

        private SpecificationSelection(List<Specification> selected)
        {
            this.selected = selected;
        }

        public int Count
        {
            get { return this.selected.Count; }
        }

        public Specification this[int index]
        {
            get { return this.selected[index]; }
        }

        /// <summary>
        /// Picks the offered specifications. New ones start at level 0, so applying one adds it to the
        /// doctor at level 1.
        /// </summary>
        public static SpecificationSelection Select(SpecificationsData specifications, int unknownCount)
        {
            List<Specification> candidates = specifications.Where(s => s.CanBeUpgraded).ToList();

            if (unknownCount > 0)
            {
                int playerLevel = (int)GameController.Instance.Player.Level;

                foreach (string room in Prototypes.Instance.GetRoomGroupIdentifiersForUnlockLevel(playerLevel, "treatment"))
                {
                    if (!specifications.Contains(room))
                        candidates.Add(new Specification(room));
                }
            }

            List<Specification> result = new List<Specification>();

            while (result.Count < Size && candidates.Count > 0)
            {
                Specification pick = candidates[UnityEngine.Random.Range(0, candidates.Count)];
                candidates.Remove(pick);
                result.Add(pick);
            }

            return new SpecificationSelection(result);
        }
    }
}
