/*
 * One named style setting whose value is kept as text; equality compares names only, which is how
 * StyleComponent.Add detects duplicates.
 */
using System;

namespace Alvario.Modules.Styles
{
    [Serializable]
    internal class StyleValue
    {
        [UnityEngine.SerializeField]
        public string Name;
        [UnityEngine.SerializeField]
        public string Value;

        public StyleValue(string name, object value)
        {
            Name = name;
            // The value is turned into text once, here, in its type's ToString form.
            Value = value.ToString();
        }

        public override bool Equals(object obj)
        {
            var o = obj as StyleValue;
            if (o != null)
            {
                return o.Name == Name;
            }
            else { return base.Equals(obj); }
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override string ToString()
        {
            // The value is written without quotes, whatever its text.
            return "{ \"" + Name + "\":" + Value + " }";
        }
    }
}
