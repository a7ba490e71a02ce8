/*
 * Maps each quest display mode to one colour; all five Modes values have an entry, so Colors[mode]
 * finds a colour for any of them.
 */
using System.Collections.Generic;
using UnityEngine;

namespace PelnoLor.UI
{
    /// <summary>
    /// Text and outline colours of quest entries per display mode.
    /// </summary>
    public static class QuestColors
    {
        public enum Modes
        {
            Active,
            Changed,
            Completed,
            GoalCompleted,
            QuestCompleted
        }

        /// <summary>
        /// Readonly fixes only the reference: entries can still be replaced at run time, and every
        /// caller then sees the new colour.
        /// </summary>
        public static readonly Dictionary<Modes, Color> Colors = new Dictionary<Modes, Color>
        {
            { Modes.Active,         new Color(0.16f, 0.25f, 0.45f) },
            { Modes.Changed,        new Color(0.10f, 0.30f, 0.55f) },
            { Modes.Completed,      new Color(0.40f, 0.40f, 0.40f) },
            { Modes.GoalCompleted,  new Color(0.55f, 0.35f, 0.05f) },
            { Modes.QuestCompleted, new Color(0.30f, 0.30f, 0.30f) }
        };
    }
}
