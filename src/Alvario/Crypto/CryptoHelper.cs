using System.Security.Cryptography;
using System.Text;

namespace Alvario.Crypto
{
    /// <summary>
    /// Hash and random helpers of the payment server protocol.
    /// </summary>
    public static class CryptoHelper
    {
        private const string RandomCharacters = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";

        /// <summary>
        /// MD5 of the UTF-8 bytes of the input as lower-case hex (as the server side computes it)
        /// </summary>
        public static string CreateMD5(string input)
        {
            using (var md5 = MD5.Create())
            {
                var data = md5.ComputeHash(Encoding.UTF8.GetBytes(input));
                var builder = new StringBuilder();
                for (int i = 0; i < data.Length; i++)
                {
                    builder.Append(data[i].ToString("x2"));
                }
                return builder.ToString();
            }
        }

        /// <summary>
        /// A random string of letters and digits of the given length.
        /// </summary>
        public static string GetRandomString(int length)
        {
            var builder = new StringBuilder(length);
            for (int i = 0; i < length; i++)
            {
                builder.Append(RandomCharacters[RandomNumberGenerator.GetInt32(RandomCharacters.Length)]);
            }
            return builder.ToString();
        }
    }
}
