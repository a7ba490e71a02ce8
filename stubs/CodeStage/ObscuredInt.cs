// Stand-in for CodeStage Anti-Cheat Toolkit: ObscuredInt, an int kept as a plain value (no obfuscation).
using System;
using UnityEngine;

namespace CodeStage.AntiCheat.ObscuredTypes
{
    [Serializable]
    public struct ObscuredInt : IEquatable<ObscuredInt>
    {
        /// <summary>
        /// The number is serialized as is, where the toolkit serializes an encrypted value and its
        /// key.
        /// </summary>
        [SerializeField]
        private int value;

        private ObscuredInt(int value)
        {
            this.value = value;
        }

        public static implicit operator ObscuredInt(int value)
        {
            return new ObscuredInt(value);
        }

        public static implicit operator int(ObscuredInt value)
        {
            return value.value;
        }

        public static ObscuredInt operator ++(ObscuredInt input)
        {
            return new ObscuredInt(input.value + 1);
        }

        public static bool operator ==(ObscuredInt a, ObscuredInt b)
        {
            return a.value == b.value;
        }

        public static bool operator !=(ObscuredInt a, ObscuredInt b)
        {
            return a.value != b.value;
        }

        public bool Equals(ObscuredInt other)
        {
            return value == other.value;
        }

        public override bool Equals(object obj)
        {
            return obj is ObscuredInt && Equals((ObscuredInt)obj);
        }

        public override int GetHashCode()
        {
            return value.GetHashCode();
        }

        public override string ToString()
        {
            return value.ToString();
        }
    }
}
