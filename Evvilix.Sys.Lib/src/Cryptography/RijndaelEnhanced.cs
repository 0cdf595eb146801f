/*
 * Encrypts and decrypts bytes and UTF-8 text with Rijndael in CBC mode with PKCS7 padding. The
 * constructor derives the key and IV once from the pass phrase, salt value, digest name and
 * iteration count. Encryption puts a length byte and a random salt before the data and transforms
 * the whole buffer, and decryption strips that prefix again. The string methods wrap the byte
 * methods with UTF-8 and base64. Both sides need the same constructor arguments, including the
 * salt bounds, or decryption returns null.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Evvilix.Sys.Lib.Cryptography
{
    /// <summary>
    /// Rijndael (AES block size) encryption with a key and IV derived from a pass phrase, the salt
    /// value, the digest algorithm and the iteration count. Each encryption puts a random salt of
    /// minSaltLength..maxSaltLength bytes before the data (its length in the first byte), so the same
    /// data encrypts differently each time. Arguments given as -1 take the defaults.
    /// </summary>
    public class RijndaelEnhanced : IDisposable
    {
        private const int DefaultMinSaltLength = 4;
        private const int DefaultMaxSaltLength = 8;
        private const int DefaultKeySize = 256;

        private readonly RijndaelManaged _crypto;
        private readonly int _minSaltLength;
        private readonly int _maxSaltLength;
        private bool _disposed;

        public RijndaelEnhanced(string passPhrase, int minSaltLength, int maxSaltLength, int keySize,
            DigestAlgorithm hashAlgorithm, string saltValue, int passwordIterations)
        {
            // Lengths are capped at 255 because the salt length is stored in a single byte: -1
            // gives 4, and 300 gives 255.
            _minSaltLength = minSaltLength < 0 ? DefaultMinSaltLength : Math.Min(minSaltLength, 255);
            _maxSaltLength = maxSaltLength < 0 ? DefaultMaxSaltLength : Math.Min(maxSaltLength, 255);
            // Raising max to min keeps the Random.Next range in EncryptToBytes valid.
            if (_maxSaltLength < _minSaltLength)
                _maxSaltLength = _minSaltLength;
            if (keySize < 0)
                keySize = DefaultKeySize;

            var salt = Encoding.UTF8.GetBytes(saltValue ?? string.Empty);
            // Math.Max gives at least one iteration even for zero or negative counts.
            using (var pdb = new PasswordDeriveBytes(passPhrase ?? string.Empty, salt, hashAlgorithm.ToString(), Math.Max(passwordIterations, 1)))
            {
                _crypto = new RijndaelManaged { Mode = CipherMode.CBC, Padding = PaddingMode.PKCS7, KeySize = keySize };
                // The order matters: the IV is the next BlockSize/8 bytes (16 for a 128-bit block)
                // taken after the key from the same derivation.
                _crypto.Key = pdb.GetBytes(keySize / 8);
                _crypto.IV = pdb.GetBytes(_crypto.BlockSize / 8);
            }
        }

        public byte[] EncryptToBytes(byte[] data)
        {
            if (data == null)
                return null;

            var random = new Random();
            // Next excludes its upper bound, hence the +1. With the defaults the salt is 4 to 8
            // bytes long.
            var salt = new byte[random.Next(_minSaltLength, _maxSaltLength + 1)];
            using (var rng = new RNGCryptoServiceProvider())
                rng.GetNonZeroBytes(salt);

            // Layout example: 3 data bytes with a 5-byte salt make 9 bytes, [5][five salt
            // bytes][three data bytes].
            var plain = new byte[1 + salt.Length + data.Length];
            plain[0] = (byte)salt.Length;
            Array.Copy(salt, 0, plain, 1, salt.Length);
            Array.Copy(data, 0, plain, 1 + salt.Length, data.Length);

            using (var encryptor = _crypto.CreateEncryptor())
                return encryptor.TransformFinalBlock(plain, 0, plain.Length);
        }

        public byte[] EncryptToBytes(string text)
        {
            return text == null ? null : EncryptToBytes(Encoding.UTF8.GetBytes(text));
        }

        public string Encrypt(string text)
        {
            var bytes = EncryptToBytes(text);
            return bytes == null ? null : System.Convert.ToBase64String(bytes);
        }

        /// <summary>
        /// Decrypts data made by EncryptToBytes with the same arguments; null when it can't.
        /// </summary>
        public byte[] DecryptToBytes(byte[] data)
        {
            if (data == null)
                return null;
            try
            {
                byte[] plain;
                using (var decryptor = _crypto.CreateDecryptor())
                    plain = decryptor.TransformFinalBlock(data, 0, data.Length);
                // A wrong key usually fails the padding check and throws, which the catch below
                // turns into null. A length byte outside the configured range, or larger than the
                // buffer allows, is rejected here.
                if (plain.Length < 1 || plain[0] < _minSaltLength || plain[0] > _maxSaltLength || plain.Length < 1 + plain[0])
                    return null;
                // Example: 9 plain bytes with plain[0] = 5 give 3 result bytes, copied from index
                // 6.
                var result = new byte[plain.Length - 1 - plain[0]];
                Array.Copy(plain, 1 + plain[0], result, 0, result.Length);
                return result;
            }
            catch (CryptographicException)
            {
                return null;
            }
        }

        /// <summary>
        /// Decrypts base64 text made by Encrypt.
        /// </summary>
        public string Decrypt(string base64Text)
        {
            if (base64Text == null)
                return null;
            // Invalid base64 makes FromBase64String throw FormatException, which is not caught
            // here.
            var bytes = DecryptToBytes(System.Convert.FromBase64String(base64Text));
            return bytes == null ? null : Encoding.UTF8.GetString(bytes);
        }

        public void Dispose()
        {
            // The flag makes a second Dispose call do nothing.
            if (!_disposed)
            {
                _crypto.Dispose();
                _disposed = true;
            }
        }
    }
}
