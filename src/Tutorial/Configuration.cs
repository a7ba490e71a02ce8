/*
 * Builds a tutorial configuration from JSON and validates it immediately. The constructor
 * overwrites the serialized name and steps using JsonUtility, then Check throws if any step
 * reports itself invalid.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Tutorial
{
    [System.Serializable]
    public class Configuration
    {
        /// <summary>
        /// Private, so code outside Configuration can catch it only as System.Exception.
        /// </summary>
        private class ConfigurationException : System.Exception
        {
            public ConfigurationException(string message) : base(message)
            {
            }
        }

        [SerializeField]
        private string name;

        public string Name
        {
            get
            {
                return name;
            }
        }

        [SerializeField]
        private Step[] steps;

        public Step[] Steps
        {
            get
            {
                return steps;
            }
        }

        internal Configuration(string json)
        {
            JsonUtility.FromJsonOverwrite(json, this);
            Check();
        }

        private void Check()
        {
            List<Step> invalids = new List<Step>();
            foreach (Step step in steps)
            {
                if (!step.IsValid)
                {
                    invalids.Add(step);
                }
            }

            if (invalids.Count > 0)
            {
                // Lists all invalid steps together: invalid steps A and B in tutorial T give the
                // lines "Tutorial = T, Id = A" and "Tutorial = T, Id = B".
                throw new ConfigurationException("Found invalid steps! See output message for further information:\n" + string.Join("\n", invalids.Select(s => "Tutorial = " + Name + ", Id = " + s.Name).ToArray()));
            }
        }
    }

}
