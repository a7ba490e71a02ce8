/*
 * Declares a typed key-value store that can be cleared, saved and loaded, with encryption and key
 * hashing switched on by passing in the matching modules.
 */
using UnityEngine;

using Alvario.Modules.Core;
using Alvario.Modules.AdvancedEncryption;
using Alvario.Modules.ChecksumChecker;

namespace Alvario.Modules.SaveLoad
{
    public interface ISaveLoadModule : IModule
    {
        bool UsesEncryption { get; }
        bool UsesKeyHashing { get; }
        void UseEncryption(IAdvancedEncryptionModule encryption);
        void UseKeyHashing(IChecksumCheckerModule checker);

        // Accessors
        void Set<T>(string key, T value);

        T Get<T>(string key);
        T Get<T>(string key, T fallback);

        void Clear();
        void Save();
        void Load(string from);
    }
}
