using System;
using System.IO;
using System.Security.Cryptography;
using Alvario.Modules.AdvancedEncryption.Utils;

namespace Alvario.Modules.AdvancedEncryption.Cryptors
{
    public class AESCryptor : ICryptor
    {
        /// <summary>
        ///     Encrypts a array containing plain byte data.
        /// </summary>
        /// <param name="bytesToBeEncrypted">The array that contains the plain data to encrypt.</param>
        /// <param name="passwordBytes">Password to encrypt with.</param>
        public byte[] Encrypt(byte[] bytesToBeEncrypted, byte[] passwordBytes)
        {
            var encryptedBytes = new byte[0];

            var saltBytes = new byte[]
                {0x0, 0x0, 0x0, 0x0, 0x0, 0x0, 0x0, 0x0}; // salt len must be greater/equal 8.

            using (var ms = new MemoryStream())
            {
                using (var AES = new RijndaelManaged())
                {
                    AES.KeySize = 256;
                    AES.BlockSize = 128;

                    var key = new Rfc2898DeriveBytes(passwordBytes, saltBytes, 1000);
                    AES.Key = key.GetBytes(AES.KeySize / 8);
                    AES.IV = key.GetBytes(AES.BlockSize / 8);

                    AES.Mode = CipherMode.CBC;

                    using (var cs = new CryptoStream(ms, AES.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        cs.Write(bytesToBeEncrypted, 0, bytesToBeEncrypted.Length);
                        cs.Close();
                    }
                    encryptedBytes = ms.ToArray();
                }
            }

            return encryptedBytes;
        }

        /// <summary>
        ///     Decrypts a array containing encrypted byte data.
        /// </summary>
        /// <param name="bytesToBeDecrypted">The array that contains the encrypted data to decrypt.</param>
        /// <param name="passwordBytes">Password to decrypt with.</param>
        /// <returns>An array of decrypted bytes.</returns>
        public byte[] Decrypt(byte[] bytesToBeDecrypted, byte[] passwordBytes)
        {
            var decryptedBytes = new byte[0];
            var saltBytes = new byte[] {0x0, 0x0, 0x0, 0x0, 0x0, 0x0, 0x0, 0x0};

            using (var ms = new MemoryStream())
            {
                using (var AES = new RijndaelManaged())
                {
                    AES.KeySize = 256;
                    AES.BlockSize = 128;

                    var key = new Rfc2898DeriveBytes(passwordBytes, saltBytes, 1000);
                    AES.Key = key.GetBytes(AES.KeySize / 8);
                    AES.IV = key.GetBytes(AES.BlockSize / 8);

                    AES.Mode = CipherMode.CBC;

                    using (var cs = new CryptoStream(ms, AES.CreateDecryptor(), CryptoStreamMode.Write))
                    {
                        cs.Write(bytesToBeDecrypted, 0, bytesToBeDecrypted.Length);
                        cs.Close();
                    }
                    decryptedBytes = ms.ToArray();
                }
            }

            return decryptedBytes;
        }

        /// <summary>
        ///     performs encryption of a string
        /// </summary>
        /// <param name="text">string data to be encrypted</param>
        /// <param name="password">password to be used in encryption</param>
        /// <param name="compressText">Whether to compress, use it only with big volume data strings.</param>
        public string EncryptString(string text, string password, bool compressText)
        {
            var passwordBytes = System.Text.Encoding.UTF8.GetBytes(password);
            passwordBytes = SHA256.Create().ComputeHash(passwordBytes);

            var bytesToBeEncrypted = System.Text.Encoding.UTF8.GetBytes(text);
            if (compressText) bytesToBeEncrypted = Compressor.Compress(bytesToBeEncrypted);

            var salt = GetRandomBytes();
            var bytesToBeEncryptedWithSalt = new byte[salt.Length + bytesToBeEncrypted.Length];
            for (var i = 0; i < salt.Length; i++) bytesToBeEncryptedWithSalt[i] = salt[i];
            for (var i = 0; i < bytesToBeEncrypted.Length; i++)
                bytesToBeEncryptedWithSalt[i + salt.Length] = bytesToBeEncrypted[i];

            var encryptedBytes = Encrypt(bytesToBeEncryptedWithSalt, passwordBytes);

            var result = Convert.ToBase64String(encryptedBytes);

            return result;
        }

        /// <summary>
        ///     performs decryption for a encrypted string
        /// </summary>
        /// <param name="text">string data to be decrypted</param>
        /// <param name="password">password used in encryption</param>
        /// <param name="decompressText">Whether to decompress, use it only with big volume data strings.</param>
        public string DecryptString(string text, string password, bool decompressText)
        {
            var passwordBytes = System.Text.Encoding.UTF8.GetBytes(password);
            passwordBytes = SHA256.Create().ComputeHash(passwordBytes);
            var bytesToBeDecrypted = Convert.FromBase64String(text);

            var bytesDecrypted = Decrypt(bytesToBeDecrypted, passwordBytes);

            var saltLength = GetSaltLength();
            var dataBytes = new byte[bytesDecrypted.Length - saltLength];
            for (var i = 0; i < dataBytes.Length; i++) dataBytes[i] = bytesDecrypted[i + saltLength];
            if (decompressText) dataBytes = Compressor.Decompress(dataBytes);
            var result = System.Text.Encoding.UTF8.GetString(dataBytes);
            return result;
        }

        public byte[] EncryptFile(string filePath, string password)
        {
            var bytesToBeEncrypted = File.ReadAllBytes(filePath);
            var passwordBytes = System.Text.Encoding.UTF8.GetBytes(password);

            // Hash the password with SHA256
            passwordBytes = SHA256.Create().ComputeHash(passwordBytes);
            var bytesEncrypted = Encrypt(bytesToBeEncrypted, passwordBytes);

            return bytesEncrypted;
        }

        public byte[] DecryptFile(string filePath, string password)
        {
            var bytesToBeDecrypted = File.ReadAllBytes(filePath);
            var passwordBytes = System.Text.Encoding.UTF8.GetBytes(password);
            passwordBytes = SHA256.Create().ComputeHash(passwordBytes);
            var bytesDecrypted = Decrypt(bytesToBeDecrypted, passwordBytes);

            return bytesDecrypted;
        }

        private static byte[] GetRandomBytes()
        {
            var asciiChars = new byte[GetSaltLength()];
            var rng = RandomNumberGenerator.Create();
            rng.GetBytes(asciiChars);
            return asciiChars;
        }

        private static int GetSaltLength()
        {
            //Salt byte size, 64bits
            return 8;
        }
    }
}
