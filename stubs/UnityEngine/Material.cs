// Stand-in for the Unity engine: Material, a named set of shader properties. A material has the float properties
// that were set on it (or on the material it was copied from); nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Material : Object
    {
        private readonly Dictionary<string, float> floats = new Dictionary<string, float>();

        private Material()
        {
        }

        public bool HasProperty(string propertyName)
        {
            return floats.ContainsKey(propertyName);
        }

        public float GetFloat(string propertyName)
        {
            float value;
            return floats.TryGetValue(propertyName, out value) ? value : 0f;
        }

        public void SetFloat(string propertyName, float value)
        {
            floats[propertyName] = value;
        }
    }
}
