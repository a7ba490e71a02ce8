/*
 * Creates pins: the prefab of the pin kind ("Prefabs/IngameUI/Pins/panel_<Type>Pin", loaded as the
 * pin component of that kind) is instantiated under the given parent and named after its kind, and
 * Created is raised for the observers (the tutorial).
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace PelnoLor.Hospital.UI
{
    public static class PinFactory
    {
        public delegate void PinFactoryEvent();

        private const string path = "Prefabs/IngameUI/Pins/";

        private static readonly Dictionary<PinTypes, Type> types = new Dictionary<PinTypes, Type>
        {
            { PinTypes.Activity, typeof(ActivityPin) },
            { PinTypes.Power, typeof(PowerPin) },
            { PinTypes.Video, typeof(VideoPin) },
            { PinTypes.Bonus, typeof(BonusPin) },
            { PinTypes.Break, typeof(BreakPin) },
            { PinTypes.Disease, typeof(DiseasePin) },
            { PinTypes.Enclosed, typeof(EnclosedPin) },
            { PinTypes.Cabinet, typeof(CabinetPin) }
        };

        /// <summary>
        /// Raised after a pin was created.
        /// </summary>
        public static event PinFactoryEvent Created;

        /// <summary>
        /// Creates a pin of the given kind under the parent.
        /// </summary>
        public static Pin Create(PinTypes type, Transform parent)
        {
            Type pinType;
            if (!types.TryGetValue(type, out pinType))
            {
                throw new ArgumentException("Unknown pin type! " + type, "type");
            }

            string name = "panel_" + type + "Pin";
            Pin prefab = Resources.Load(path + name, pinType) as Pin;
            if (prefab == null)
            {
                throw new NullReferenceException("Unable to load the pin prefab " + path + name + "!");
            }

            Pin pin = UnityEngine.Object.Instantiate(prefab, parent, false);
            pin.name = name;
            pin.Type = type;

            if (Created != null)
            {
                Created();
            }

            return pin;
        }
    }
}
