// Stand-in for CodeStage Anti-Cheat Toolkit: ObscuredString, a string kept as a plain value (no obfuscation).
using System;
using UnityEngine;

namespace CodeStage.AntiCheat.ObscuredTypes
{
    [Serializable]
    public sealed class ObscuredString : IEquatable<ObscuredString>
    {
        [SerializeField]
        private string value;

        private ObscuredString(string value)
        {
            this.value = value;
        }

        public static implicit operator ObscuredString(string value)
        {
            return value == null ? null : new ObscuredString(value);
        }

        public static implicit operator string(ObscuredString value)
        {
            return (object)value == null ? null : value.value;
        }

        /// <summary>
        /// With no == operator here, two ObscuredString objects compared with == are compared by
        /// reference, unlike the toolkit's type, which compares the text.
        /// </summary>
        public bool Equals(ObscuredString other)
        {
            return (object)other != null && string.Equals(value, other.value);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as ObscuredString);
        }

        public override int GetHashCode()
        {
            return value == null ? 0 : value.GetHashCode();
        }

        public override string ToString()
        {
            return value;
        }
    }
}
