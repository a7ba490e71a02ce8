/*
 * Hands string and file encryption to one ICryptor, chosen in the constructor from the Cryptors
 * enum, where AES is the only member. String calls fall back to the Password property when their
 * own password is null or empty, while file calls use theirs as given. The register and initialize
 * hooks do nothing, and Dispose drops the cryptor, so calls after it throw.
 */
using System;
using Alvario.Modules.AdvancedEncryption.Cryptors;

namespace Alvario.Modules.AdvancedEncryption
{
    /// <summary>
    /// Encrypts and decrypts strings and files with the chosen cryptor. String calls without a
    /// password use the default password.
    /// </summary>
    public class AdvancedEncryptionModule : IAdvancedEncryptionModule
    {
        public enum Cryptors
        {
            AES
        }

        private ICryptor cryptor;

        public AdvancedEncryptionModule(string password, Cryptors cryptor)
        {
            Password = password;
            this.cryptor = CreateCryptor(cryptor);
        }

        public string Password { get; set; }

        public string EncryptString(string text, string password = "", bool compressText = false)
        {
            // Password is read at each call, so changing it affects later string calls that pass
            // no password of their own.
            return cryptor.EncryptString(text, string.IsNullOrEmpty(password) ? Password : password, compressText);
        }

        public string DecryptString(string text, string password = "", bool decompressText = false)
        {
            return cryptor.DecryptString(text, string.IsNullOrEmpty(password) ? Password : password, decompressText);
        }

        public byte[] EncryptFile(string filePath, string password)
        {
            return cryptor.EncryptFile(filePath, password);
        }

        public byte[] DecryptFile(string filePath, string password)
        {
            return cryptor.DecryptFile(filePath, password);
        }

        private static ICryptor CreateCryptor(Cryptors cryptor)
        {
            switch (cryptor)
            {
                case Cryptors.AES:
                    return new AESCryptor();
                default:
                    // Reached only by a value cast to Cryptors outside its members.
                    throw new ArgumentException("Unknown cryptor! " + cryptor);
            }
        }

        public void OnRegister()
        { }

        public void OnGameInitialized()
        { }

        public void Dispose()
        {
            cryptor = null;
        }
    }
}
