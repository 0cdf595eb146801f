using System;
using System.Security.Cryptography;
using System.Text;

namespace Evvilix.Sys.Lib.Cryptography
{
    /// <summary>
    /// Generates random passwords of letters and digits from a cryptographic random source.
    /// Callers also use it for login ids, so only letters and digits are used.
    /// </summary>
    public static class RandomPassword
    {
        private const int DefaultLength = 8;
        private const string Characters = "abcdefghijkmnopqrstuvwxyzABCDEFGHJKLMNPQRSTUVWXYZ23456789";

        public static string Generate()
        {
            return Generate(DefaultLength);
        }

        public static string Generate(int length)
        {
            return Generate(length, length);
        }

        /// <summary>
        /// A password of a random length from minLength to maxLength, both included.
        /// </summary>
        public static string Generate(int minLength, int maxLength)
        {
            using (var rng = new RNGCryptoServiceProvider())
            {
                int length = minLength + Next(rng, Math.Max(maxLength - minLength, 0) + 1);
                var sb = new StringBuilder(length);
                for (int i = 0; i < length; i++)
                {
                    sb.Append(Characters[Next(rng, Characters.Length)]);
                }
                return sb.ToString();
            }
        }

        private static int Next(RandomNumberGenerator rng, int exclusiveMax)
        {
            var buffer = new byte[4];
            rng.GetBytes(buffer);
            return (int)(BitConverter.ToUInt32(buffer, 0) % (uint)exclusiveMax);
        }
    }
}
