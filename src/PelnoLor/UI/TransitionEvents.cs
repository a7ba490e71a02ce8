/*
 * Converts a string key to a transition event by exact, case-sensitive match on the enum names.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace PelnoLor.UI {
    public class TransitionEvents {
        public enum Events {
            InStart,
            InEnd,

            OutStart,
            OutEnd
        }

        public static Events getEnumValue(string key) {
            foreach (Events action in Enum.GetValues(typeof(Events))) {
                if (action.ToString() == key) {
                    return action;
                }
            }

            // Any key that does not match an enum name throws instead of returning a default.
            throw new System.Exception("No Action found " + key);
        }

    }
}
