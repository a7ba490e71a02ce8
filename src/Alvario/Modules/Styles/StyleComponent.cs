/*
 * Holds the style values for one component type in a Unity-serializable form; equality by type
 * name lets a style entry refuse two components of the same type.
 */
using System;
using System.Linq;

namespace Alvario.Modules.Styles
{
    [Serializable]
    internal class StyleComponent
    {
        [UnityEngine.SerializeField]
        public string Type;

        [UnityEngine.SerializeField]
        public StyleValue[] Values;

        public StyleComponent(string type)
        {
            Type = type;
            Values = new StyleValue[0];
        }

        /// <summary>
        /// Rebuilds the array through a list; a value whose Name already exists throws
        /// StyleException instead of replacing it, because StyleValue equality compares names.
        /// </summary>
        public void Add(StyleValue value)
        {
            var list = Values.ToList();
            if (!list.Contains(value))
            {
                list.Add(value);
                Values = list.ToArray();
            }
            else { throw new StyleException("Component has already a '" + value.Name + "' value!");  }
        }

        /// <summary>
        /// Returns the first value with that name, or null when none matches.
        /// </summary>
        public StyleValue Get(string name)
        {
            return Values.Where(v => v.Name == name).FirstOrDefault();
        }

        public override bool Equals(object obj)
        {
            var o = obj as StyleComponent;
            if(o != null)
            {
                return o.Type == Type;
            }
            else { return base.Equals(obj); }
        }

        public override int GetHashCode()
        {
            return Type == null ? 0 : Type.GetHashCode();
        }

        public override string ToString()
        {
            // Produces JSON-like text of the type and the values' own ToString output.
            return "{ \"Type\":\"" + Type + "\",\n\"Values\":[\n" + string.Join(",\n", Values.Select(s => s.ToString()).ToArray()) + "\n] }";
        }
    }
}
