/*
 * Indexes its GameObject's direct children by name in Awake, and groups those whose names end in
 * an underscore and digits under the name without that suffix; SetStatueActive toggles the child
 * named "statue" through that index.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

namespace PelnoLor.Hospital
{
    public sealed class Environment : MonoBehaviour
    {
        //  Data

        private readonly Dictionary<string, GameObject> objects = new Dictionary<string, GameObject>();
        /// <summary>
        /// Each list holds its members in child order.
        /// </summary>
        private readonly Dictionary<string, List<GameObject>> groups = new Dictionary<string, List<GameObject>>();

        //	Unity 

        private void Awake()
        {
            // The trailing anchor means only a final suffix counts, so "lamp_1_b" joins no group.
            Regex matchIndex = new Regex("_\\d+$");
            string groupName = string.Empty;
            Transform child;

            for ( int index = 0; index < transform.childCount; index++ )
            {
                child = transform.GetChild(index);

                // Dictionary.Add throws on a duplicate key, so two children with the same name
                // stop the indexing.
                objects.Add(child.name, child.gameObject);

                if ( matchIndex.IsMatch(child.name) )
                {
                    // For example "tree_12" becomes "tree", sharing a group with "tree_3".
                    groupName = matchIndex.Replace(child.name, string.Empty);

                    if ( !groups.ContainsKey(groupName) )
                        groups.Add(groupName, new List<GameObject>());

                    groups[groupName].Add(child.gameObject);
                }
            }
        }

        //	General

        public void SetStatueActive(bool active)
        {
            // Throws KeyNotFoundException if no child is named "statue".
            objects["statue"].SetActive( active );
        }
    }
}
