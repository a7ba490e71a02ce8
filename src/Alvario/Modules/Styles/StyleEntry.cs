/*
 * Groups the style components of one named style; Add rejects a second component of the same type,
 * and GetComponent returns the first component with that type name, or null.
 */
using System;
using System.Linq;
using UnityEngine;

namespace Alvario.Modules.Styles
{
    [Serializable]
    internal class StyleEntry
    {
        [SerializeField]
        public string Identifier;
        [SerializeField]
        public StyleComponent[] Components;

        public StyleEntry (string identifier)
        {
            Identifier = identifier;
            Components = new StyleComponent[0];
        }

        /// <summary>
        /// The list round trip keeps the serialized field an array; StyleComponent equality
        /// compares only Type, so duplicates are detected by type name.
        /// </summary>
        public void Add(StyleComponent component)
        {
            var list = Components.ToList();
            if (!list.Contains(component))
            {
                list.Add(component);
                Components = list.ToArray();
            }
            else { throw new StyleException("Entry has already a '" + component.Type + "' component!"); }
        }

        public StyleComponent GetComponent(string type)
        {
            return Components.Where(c => c.Type == type).FirstOrDefault();
        }

        public override string ToString()
        {
            return "{ \"Identifier\":\"" + Identifier + "\",\n[" + string.Join(",", Components.Select(s => s.ToString()).ToArray()) + "] }";
        }
    }
}
