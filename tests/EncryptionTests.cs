/*
 * Exercises AdvancedEncryptionModule with the AES cryptor: string round trips with the module's
 * default password and with an explicit one, compression, a wrong password, and a file round trip.
 * Create builds a new module for each test, so the tests share no module state.
 */
using System.IO;
using System.Security.Cryptography;
using Alvario.Modules.AdvancedEncryption;
using Xunit;

namespace Game.Tests
{
    public class EncryptionTests
    {
        private const string Text = "Hospital level 3; 1200 coins";

        private static AdvancedEncryptionModule Create()
        {
            return new AdvancedEncryptionModule("secret", AdvancedEncryptionModule.Cryptors.AES);
        }

        [Fact]
        public void EncryptsAndDecryptsAStringWithTheDefaultPassword()
        {
            var module = Create();
            string encrypted = module.EncryptString(Text);

            Assert.DoesNotContain("coins", encrypted);
            // Encrypting the same text twice must give different output, yet each result still
            // decrypts to the original.
            Assert.NotEqual(encrypted, module.EncryptString(Text));
            Assert.Equal(Text, module.DecryptString(encrypted));
            Assert.Equal(Text, module.DecryptString(encrypted, "secret"));
        }

        [Fact]
        public void EncryptsAndDecryptsACompressedString()
        {
            var module = Create();
            string text = string.Concat(System.Linq.Enumerable.Repeat(Text, 50));
            // The last argument turns on compression. Fifty repeats of the text compress enough
            // that the encrypted result is shorter than the plain text.
            string encrypted = module.EncryptString(text, "other", true);

            Assert.True(encrypted.Length < text.Length);
            Assert.Equal(text, module.DecryptString(encrypted, "other", true));
        }

        [Fact]
        public void AWrongPasswordDoesNotDecrypt()
        {
            var module = Create();
            string encrypted = module.EncryptString(Text);
            string decrypted;
            // A wrong password may throw CryptographicException or return other text; either way
            // the result must not be the original, and a throw counts as null.
            try { decrypted = module.DecryptString(encrypted, "wrong"); }
            catch (CryptographicException) { decrypted = null; }

            Assert.NotEqual(Text, decrypted);
        }

        [Fact]
        public void EncryptsAndDecryptsAFile()
        {
            var module = Create();
            string plain = Path.GetTempFileName(), encrypted = Path.GetTempFileName();
            File.WriteAllText(plain, Text);

            // EncryptFile returns the encrypted bytes; they are written to a second temp file,
            // which DecryptFile then reads back.
            File.WriteAllBytes(encrypted, module.EncryptFile(plain, "secret"));

            Assert.Equal(Text, System.Text.Encoding.UTF8.GetString(module.DecryptFile(encrypted, "secret")));
            File.Delete(plain);
            File.Delete(encrypted);
        }
    }
}
