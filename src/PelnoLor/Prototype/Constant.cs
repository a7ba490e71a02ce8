/*
 * Pairs a string key with a float value as one entry of the constants table. The constructor sets
 * both, and they are exposed only through getters.
 */
using System;
using UnityEngine;

namespace PelnoLor.Prototype
{
    /// <summary>
    /// A named value of the constants table.
    /// </summary>
    [Serializable]
    public class Constant
    {
        [SerializeField] private string key;
        [SerializeField] private float value;

        public Constant(string key, float value)
        {
            this.key = key;
            this.value = value;
        }

        public string Key
        {
            get { return key; }
        }

        public float Value
        {
            get { return value; }
        }
    }
}
