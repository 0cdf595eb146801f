/*
 * Encrypts and decrypts strings in two independent ways, always returning Base64 text from
 * Encrypt. The salt-based pair puts the salt in front of the plain text and runs the result
 * through one shared DES service whose key and IV both come from a single fixed string built when
 * the type initializes. Its Decrypt removes as many leading characters as the salt has. The
 * generic pair derives key and IV from a password and salt with PBKDF2 for any SymmetricAlgorithm
 * type, so both sides must use the same password, salt and T.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Evvilix.Sys.Lib.Cryptography
{
    /// <summary>
    /// Utility class for encoding and decoding strings using the algorithm DES.
    /// </summary>
    public static class CredentialEncryption
    {
        /// <summary>
        /// The hex text's ASCII bytes become both the DES key and the IV, and DES accepts only
        /// 8-byte keys and IVs, so this string must stay 8 characters long.
        /// </summary>
        private static readonly string m_myString = System.Convert.ToString(0x481632ea, 16);
        /// <summary>
        /// Static fields initialize in textual order, so m_myString must stay declared above this
        /// line; otherwise it is still null here and the constructor's check makes the type
        /// initializer fail.
        /// </summary>
        private static readonly DESEncryptionService m_encryptor = new DESEncryptionService(m_myString, m_myString);

        /// <summary>
        /// One instance serves every call; each Encrypt or Decrypt asks it for a fresh transform,
        /// so no cipher state carries over between calls.
        /// </summary>
        private class DESEncryptionService
        {
            private const string ALGORITHM_NAME = "DES";
            private readonly DESCryptoServiceProvider m_DESAlgorithmObject;

            public DESEncryptionService(string key, string iv)
            {
                if (string.IsNullOrEmpty(key))
                    throw new ArgumentException("The cryptographic key cannot be null or empty");

                if (string.IsNullOrEmpty(iv))
                    throw new ArgumentException("The initialization vector cannot be null or empty");

                // CryptoConfig returns whatever implementation is registered for the name, and the
                // cast throws InvalidCastException if that is not DESCryptoServiceProvider.
                m_DESAlgorithmObject = (DESCryptoServiceProvider)CryptoConfig.CreateFromName(ALGORITHM_NAME);

                m_DESAlgorithmObject.Key = Encoding.ASCII.GetBytes(key);
                m_DESAlgorithmObject.IV = Encoding.ASCII.GetBytes(iv);
            }

            public string Decrypt(string strEncryptedText)
            {
                // Input that is not valid Base64 throws FormatException before any decryption
                // starts.
                byte[] buffer = System.Convert.FromBase64String(strEncryptedText);
                using (var ms = new MemoryStream(buffer))
                {
                    using (var cs = new CryptoStream(ms, m_DESAlgorithmObject.CreateDecryptor(), CryptoStreamMode.Read))
                    {
                        using (var reader = new StreamReader(cs, Encoding.UTF8))
                        {
                            // Only the first line is returned. This drops the newline that
                            // Encrypt's WriteLine appended, but it also cuts off any text after a
                            // line break inside the original value.
                            var strPlainText = reader.ReadLine();
                            return strPlainText;
                        }
                    }
                }
            }

            public string Encrypt(string plainText)
            {
                using (var ms = new MemoryStream())
                {
                    using (var cs = new CryptoStream(ms, m_DESAlgorithmObject.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        using (var sw = new StreamWriter(cs, Encoding.UTF8))
                        {
                            // Disposing the writer and then the CryptoStream flushes the text and
                            // writes the final padded block.
                            sw.WriteLine(plainText);
                        }
                    }

                    // ToArray is read only after the inner using blocks close, because before that
                    // the last block is missing; a MemoryStream still allows ToArray after it is
                    // closed.
                    var outBuffer = ms.ToArray();
                    return System.Convert.ToBase64String(outBuffer);
                }
            }
        }

        public static string Encrypt(string plainText, string salt)
        {
            if (string.IsNullOrEmpty(salt))
                throw new ArgumentException("The cryptographic key cannot be null or empty");

            // With salt "ab" and text "xyz" the encrypted value is "abxyz"; a null text encrypts
            // just "ab".
            plainText = (plainText == null ? salt : salt + plainText);

            return m_encryptor.Encrypt(plainText);
        }

        public static string Decrypt(string encryptedText, string salt)
        {
            if (string.IsNullOrEmpty(salt))
                throw new ArgumentException("The cryptographic key cannot be null or empty");

            var unencryptedString = m_encryptor.Decrypt(encryptedText);
            // The prefix is removed by length only and is never compared with the salt. Decrypting
            // "abxyz" with any two-character salt gives "xyz", and a decrypted string shorter than
            // the salt throws ArgumentOutOfRangeException.
            var processedString = unencryptedString.Substring(salt.Length);
            return processedString;
        }

        public static string Encrypt<T>(string value, string password, string salt) where T : SymmetricAlgorithm, new()
        {
            // The salt is encoded as UTF-16. Rfc2898DeriveBytes needs at least 8 salt bytes, so
            // the salt needs at least 4 characters.
            DeriveBytes rgb = new Rfc2898DeriveBytes(password, Encoding.Unicode.GetBytes(salt), 100);

            SymmetricAlgorithm algorithm = new T();

            // Sizes are in bits, and shifting right by 3 converts them to bytes: a 256-bit key
            // takes 32 bytes and a 128-bit block takes 16. Key and IV come one after the other
            // from the same derived stream, so Decrypt<T> must read them in this same order.
            byte[] rgbKey = rgb.GetBytes(algorithm.KeySize >> 3);
            byte[] rgbIV = rgb.GetBytes(algorithm.BlockSize >> 3);

            ICryptoTransform transform = algorithm.CreateEncryptor(rgbKey, rgbIV);

            using (MemoryStream buffer = new MemoryStream())
            {
                using (CryptoStream stream = new CryptoStream(buffer, transform, CryptoStreamMode.Write))
                {
                    using (StreamWriter writer = new StreamWriter(stream, Encoding.Unicode))
                    {
                        // Write adds no newline, which matches the ReadToEnd and UTF-16 decoding
                        // in Decrypt<T>.
                        writer.Write(value);
                    }
                }

                return System.Convert.ToBase64String(buffer.ToArray());
            }
        }

        public static string Decrypt<T>(string text, string password, string salt) where T : SymmetricAlgorithm, new()
        {
            DeriveBytes rgb = new Rfc2898DeriveBytes(password, Encoding.Unicode.GetBytes(salt), 100);

            SymmetricAlgorithm algorithm = new T();

            byte[] rgbKey = rgb.GetBytes(algorithm.KeySize >> 3);
            byte[] rgbIV = rgb.GetBytes(algorithm.BlockSize >> 3);

            ICryptoTransform transform = algorithm.CreateDecryptor(rgbKey, rgbIV);

            using (MemoryStream buffer = new MemoryStream(System.Convert.FromBase64String(text)))
            {
                using (CryptoStream stream = new CryptoStream(buffer, transform, CryptoStreamMode.Read))
                {
                    using (StreamReader reader = new StreamReader(stream, Encoding.Unicode))
                    {
                        return reader.ReadToEnd();
                    }
                }
            }
        }
    } 
}
