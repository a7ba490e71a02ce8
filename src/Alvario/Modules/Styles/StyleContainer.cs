/*
 * Root of the style data, filled from JSON by Unity's JsonUtility; Get returns the first entry
 * with a matching identifier, or null when there is none.
 */
using System;
using System.Linq;
using UnityEngine;

namespace Alvario.Modules.Styles
{
    [Serializable]
    public class StyleContainer
    {
        [SerializeField]
        internal StyleEntry[] Entries;

        private StyleContainer()
        {
            Entries = new StyleEntry[0];
        }

        internal StyleEntry Get(string name)
        {
            return Entries.Where(e => e.Identifier == name).FirstOrDefault();
        }

        public static StyleContainer Load(string json)
        {
            return JsonUtility.FromJson<StyleContainer>(json);
        }
    }
}
