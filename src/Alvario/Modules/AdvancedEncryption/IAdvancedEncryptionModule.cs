/*
 * Encrypts and decrypts text and files with a password and can compress text, as a module with the
 * shared register, game-initialized and dispose lifecycle. String calls return text, while file
 * calls read from a path and return bytes. Only the string calls may leave out the password.
 */
using Alvario.Modules.Core;

namespace Alvario.Modules.AdvancedEncryption
{
    /// <summary>
    /// Decrypting reverses encrypting, so pass the same password and a matching compression flag
    /// that the encrypt call used. Setting Password changes the fallback for every later string
    /// call that leaves one out.
    /// </summary>
    public interface IAdvancedEncryptionModule : IModule
    {
        /// <summary>
        /// Password is optional in the methods. If you do not pass a password for each
        /// method, the methods will use the default password (saved in the property)
        /// instead.
        /// </summary>
        string Password { get; set; }

        /// <summary>
        /// Encrypts the passed string. Parameters contain bool which specifies
        /// whether file string should be compressed (if it is possible).
        /// </summary>
        /// <param name="text">Text.</param>
        /// <param name="password">Password.</param>
        /// <param name="compressText">If set to <c>true</c> compress text.</param>
        string EncryptString(string text, string password = "", bool compressText = false);

        /// <summary>
        /// Decrypts the passed string. Parameters contain bool which specifies
        /// whether file string is compressed (if it is possible).
        /// </summary>
        /// <param name="text">Text.</param>
        /// <param name="password">Password.</param>
        /// <param name="decompressText">If set to <c>true</c> decompress text.</param>
        string DecryptString(string text, string password = "", bool decompressText = false);

        /// <summary>
        /// Encrypts the file in path "filePath". The returned byte array contains
        /// the encrypted file string. The encryption is done with the given password.
        /// </summary>
        byte[] EncryptFile(string filePath, string password);

        /// <summary>
        /// Decrypts the file in path "filePath". The returned byte array will contain
        /// the decrypted file string. 
        /// </summary>
        byte[] DecryptFile(string filePath, string password);
    }
}
