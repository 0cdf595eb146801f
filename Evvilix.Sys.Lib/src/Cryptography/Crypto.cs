/*
 * Hashes passwords, computes salted digests and builds signed, encrypted payloads. New password
 * hashes are BCrypt, optionally over a SHA-1 of the lowercased username plus the password.
 * VerifyHash picks a method from the stored value: plain equality for chain customers, BCrypt when
 * it starts with '$', and otherwise the iterated-SHA-1 format built by GenerateHashForPassword.
 * ComputeHash stores its salt after the digest inside one Base64 string, and the DigestAlgorithm
 * overload of VerifyHash reads the salt back from there. EncryptAndSign frames the data with an
 * RSA SHA-1 signature and encrypts the frame with RijndaelEnhanced keyed by the public-key XML,
 * and DecryptAndVerifySign undoes both steps.
 */
using BCrypt.Net;
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Evvilix.Sys.Lib.Cryptography
{
    public static class Crypto
    {
        public const int PasswordHashIterations = 3;
        /// <summary>
        /// This is the width of the zero-padded iteration count at the end of an iterated-SHA-1
        /// hash; with 3, a count of 7 is written as "007".
        /// </summary>
        public const int PasswordHashIterationsMaxDigits = 3;

        public static string GeneratePasswordHash(string username, string password)
        {
            // Lowercasing makes the username's case irrelevant, and a null username adds nothing
            // to the text. Verification must repeat this pre-hash before calling VerifyHash.
            var hashPassword = GetShaHash(username?.ToLower() + password);
            return GeneratePasswordHash(hashPassword);
        }

        public static string GeneratePasswordHash(string password)
        {
            // A null password is hashed as the empty string.
            return BCrypt.Net.BCrypt.HashPassword(password ?? "");
        }

        public static bool IsBCryptHash(string hash)
        {
            if (string.IsNullOrEmpty(hash))
                return false;
            // BCrypt strings start with '$' and Base64 never contains '$', so the iterated-SHA-1
            // format (Base64 hash, GUID, digits) always falls to the other branch.
            return hash[0] == '$';
        }

        public static bool VerifyHash(string password, string hash, bool isChainCustomer = false)
        {
            if (password == null)
                return false;

            if (isChainCustomer)
            {
                // The stored value is compared verbatim with no hashing.
                return string.Equals(password, hash);
            }
            else if (IsBCryptHash(hash))
            {
                return BCrypt.Net.BCrypt.Verify(password, hash);
            }
            else
            {
                // isChainCustomer is always false on this path.
                return VerifySha1Hash(password, hash, isChainCustomer);
            }
        }

        public static bool VerifySha1Hash(string password, string storedPassword, bool isChainCustomer = false)
        {
            if (!string.IsNullOrEmpty(storedPassword))
            {
                var length = storedPassword.Length;
                // A GUID string is 36 characters, so only stored values longer than 39 are treated
                // as hash plus salt plus count. Shorter values are compared directly with the
                // password.
                if (length > Guid.Empty.ToString().Length + PasswordHashIterationsMaxDigits && !isChainCustomer)
                {
                    // In a 67-character value made of a 28-character SHA-1 Base64 hash, a
                    // 36-character salt and "003", the salt starts at index 28 and the count
                    // occupies the last 3 characters.
                    var salt = storedPassword.Substring(storedPassword.Length - Guid.Empty.ToString().Length - PasswordHashIterationsMaxDigits, Guid.Empty.ToString().Length);
                    // If the count cannot be parsed, iterations stays 0, and the password is then
                    // rebuilt without any hashing.
                    int.TryParse(storedPassword.Substring(storedPassword.Length - PasswordHashIterationsMaxDigits), out var iterations);
                    // The whole stored string is rebuilt from the same salt and count, so the
                    // comparison below checks hash, salt and count together.
                    password = GenerateHashForPassword(password, iterations, salt, PasswordHashIterationsMaxDigits);
                }
            }

            return string.Equals(password, storedPassword);
        }

        public static string GenerateHashForPassword(string password, int iterations, string salt = null, int iterationsMaxDigits = 1)
        {
            // With no salt given, a new GUID is used, so fresh hashes differ even for the same
            // password.
            if (string.IsNullOrEmpty(salt))
            {
                salt = Guid.NewGuid().ToString();
            }
            var hash = password;
            for (int i = 0; i < iterations; i++)
            {
                // Each round hashes the previous result with the salt appended; zero iterations
                // leave the password unchanged.
                hash = GetShaHash(hash + salt);
            }
            // The format is one zero per digit: 3 gives "000" and 7 becomes "007". A count wider
            // than the format, such as 1234, prints all its digits, which moves the salt away from
            // where VerifySha1Hash looks for it.
            return $"{hash}{salt}{iterations.ToString(new string(Enumerable.Range(1, iterationsMaxDigits).SelectMany(x => "0").ToArray()))}";
        }

        /// <summary>
        /// Hash de la contraseña
        /// </summary>
        public static string GetShaHash(string inputText)
        {
            try
            {
                using (var sha1 = SHA1.Create())
                {
                    // The input is hashed as UTF-16 bytes; any exception, such as from null input,
                    // makes the method return null.
                    var data = sha1.ComputeHash(Encoding.Unicode.GetBytes(inputText));
                    return System.Convert.ToBase64String(data);
                }
            }
            catch
            {
                return null;
            }
        }

        public static string GetMd5Hash(string input)
        {
            try
            {
                using (var md5Hash = MD5.Create())
                {
                    // The 16-byte digest is written as 32 lowercase hex characters.
                    var data = md5Hash.ComputeHash(Encoding.Unicode.GetBytes(input));
                    var sBuilder = new StringBuilder();
                    for (var i = 0; i < data.Length; i++)
                        sBuilder.Append(data[i].ToString("x2"));
                    return sBuilder.ToString();
                }
            }
            catch
            {
                return null;
            }
        }

        public static string ComputeHash(string plainText, DigestAlgorithm hashAlgorithm)
        {
            // A null salt makes ComputeHash generate a random one, so repeated calls give
            // different strings; check them with VerifyHash, not by string equality.
            return ComputeHash(plainText, hashAlgorithm, null);
        }

        public static string ComputeHash(string plainText, DigestAlgorithm hashAlgorithm, byte[] saltBytes)
        {
            if (plainText == null)
                return null;

            try
            {
                // If salt is not specified, generate it on the fly.
                if (saltBytes == null)
                {
                    int minSaltSize = 4;
                    int maxSaltSize = 8;
                    Random random = new Random();
                    // The upper bound of Next is exclusive, so the salt is 4 to 7 bytes long.
                    int saltSize = random.Next(minSaltSize, maxSaltSize);

                    saltBytes = new byte[saltSize];

                    var rng = new RNGCryptoServiceProvider();
                    rng.GetNonZeroBytes(saltBytes);
                }

                // Convert plain text into a byte array.
                var plainTextBytes = System.Text.Encoding.UTF8.GetBytes(plainText);

                // The UTF-8 text is followed by the salt bytes. The result returned later is the
                // digest followed by the same salt, for example 32 + 4..7 bytes for SHA256.
                byte[] plainTextWithSaltBytes =
                  new byte[plainTextBytes.Length + saltBytes.Length];

                for (int i = 0; i < plainTextBytes.Length; i++)
                    plainTextWithSaltBytes[i] = plainTextBytes[i];

                for (int i = 0; i < saltBytes.Length; i++)
                    plainTextWithSaltBytes[plainTextBytes.Length + i] = saltBytes[i];

                HashAlgorithm hash;
                switch (hashAlgorithm)
                {
                    case DigestAlgorithm.SHA1:
                        hash = new SHA1Managed();
                        break;
                    case DigestAlgorithm.SHA256:
                        hash = new SHA256Managed();
                        break;
                    case DigestAlgorithm.SHA384:
                        hash = new SHA384Managed();
                        break;
                    case DigestAlgorithm.SHA512:
                        hash = new SHA512Managed();
                        break;
                    // Any other enum value uses MD5, and VerifyHash's 128-bit default must stay in
                    // step with this choice.
                    default:
                        hash = new MD5CryptoServiceProvider();
                        break;
                }

                // Compute hash value of our plain text with appended salt.
                var hashBytes = hash.ComputeHash(plainTextWithSaltBytes);

                // Clear byte arrays that were used by hash 
                Array.Clear(plainTextBytes, 0, plainTextBytes.Length);
                Array.Clear(plainTextWithSaltBytes, 0, plainTextWithSaltBytes.Length);

                // Create array which will hold hash and original salt bytes.
                byte[] hashWithSaltBytes = new byte[hashBytes.Length +
                                                    saltBytes.Length];

                // Copy hash bytes into resulting array.
                for (int i = 0; i < hashBytes.Length; i++)
                    hashWithSaltBytes[i] = hashBytes[i];

                // Append salt bytes to the result.
                for (int i = 0; i < saltBytes.Length; i++)
                    hashWithSaltBytes[hashBytes.Length + i] = saltBytes[i];

                // Convert result into a base64-encoded string.
                string hashValue = System.Convert.ToBase64String(hashWithSaltBytes);

                hash.Dispose();
                // Return the result.
                return hashValue;
            }
            catch
            {
                return null;
            }
        }

        public static bool VerifyHash(string plainText, DigestAlgorithm hashAlgorithm, string hashValue)
        {
            // A null stored hash matches only a null plain text.
            if (hashValue == null)
            {
                return (plainText == null);
            }

            try
            {
                byte[] hashWithSaltBytes = System.Convert.FromBase64String(hashValue);

                // Size of hash is based on the specified algorithm.
                var bits = hashAlgorithm == DigestAlgorithm.SHA1 ? 160 : hashAlgorithm == DigestAlgorithm.SHA256 ? 256 : hashAlgorithm == DigestAlgorithm.SHA384 ? 384 : hashAlgorithm == DigestAlgorithm.SHA512 ? 512 : 128;
                int hashSizeInBits = bits;

                // Convert size of hash from bits to bytes.
                var hashSizeInBytes = hashSizeInBits / 8;

                // Make sure that the specified hash value is long enough.
                if (hashWithSaltBytes.Length < hashSizeInBytes) 
                    return false;

                // Allocate array to hold original salt bytes retrieved from hash.
                byte[] saltBytes = new byte[hashWithSaltBytes.Length - hashSizeInBytes];
                // The salt is every byte after the digest. Hashing again with it must reproduce
                // the exact Base64 string, and malformed Base64 ends in the catch and returns
                // false.
                for (int i = 0; i < saltBytes.Length; i++)
                    saltBytes[i] = hashWithSaltBytes[hashSizeInBytes + i];

                var expectedHashString = ComputeHash(plainText, hashAlgorithm, saltBytes);

                return (hashValue == expectedHashString);
            }
            catch
            {
                return false;
            }
        }

        public static void GenerateSignatureKeyPair(int keySize, out string xmlPrivateKey, out string xmlPublicKey)
        {
            // The XML with true includes the private parameters; with false it carries only the
            // public modulus and exponent.
            using (var rSA = new RSACryptoServiceProvider(keySize))
            {
                // Generate public and private key pair.
                xmlPrivateKey = rSA.ToXmlString(true);
                xmlPublicKey = rSA.ToXmlString(false);
            }
        }

        public static byte[] EncryptAndSign(byte[] data, string xmlPrivateKey)
        {
            if (data == null)
            {
                throw new ArgumentException("The data cannot be null.", "data");
            }
            if (xmlPrivateKey == null)
            {
                throw new ArgumentException("Private key cannot be null", "xmlPrivateKey");
            }

            // Its final format would be
            // 1 byte of version
            // 2 bytes indicating the length of the signature
            // 4 bytes indicating the length of data
            // Signature
            // Data

            using (var rSA = new RSACryptoServiceProvider())
            {
                try
                {
                    rSA.FromXmlString(xmlPrivateKey);
                }
                catch (Exception ex)
                {
                    throw new SignatureException("Invalid private key.", ex);
                }

                // Sign data
                byte[] signature;
                try
                {
                    signature = rSA.SignData(data, new SHA1Managed());
                }
                catch (Exception ex)
                {
                    throw new SignatureException("Unable to sign.", ex);
                }

                // Encrypt data
                var verfiableData = new byte[data.Length + signature.Length + 11];
                // The header uses 7 bytes, so the last 4 of the 11 extra bytes stay zero; the
                // reader finds its way by the stored lengths and ignores them.
                int idx = 0;
                verfiableData[idx++] = 0x1; // Version 1
                // The signature length is big-endian: a 128-byte signature is written as 0x00,
                // 0x80.
                verfiableData[idx++] = (byte)(signature.Length >> 8);
                verfiableData[idx++] = (byte)(signature.Length & 0xff);
                Array.Copy(signature, 0, verfiableData, idx, signature.Length);
                idx += signature.Length;
                // The data length is written big-endian across four bytes.
                verfiableData[idx++] = (byte)(data.Length >> 24);
                verfiableData[idx++] = (byte)((data.Length >> 16) & 0xff);
                verfiableData[idx++] = (byte)((data.Length >> 8) & 0xff);
                verfiableData[idx++] = (byte)(data.Length & 0xff);
                Array.Copy(data, 0, verfiableData, idx, data.Length);

                byte[] encryptedData;
                // The passphrase is the public-key XML that the receiver also holds. This argument
                // list must stay identical to the one in DecryptAndVerifySign, or decryption
                // fails.
                using (var rijndael = new RijndaelEnhanced(rSA.ToXmlString(false), -1, -1, -1, DigestAlgorithm.SHA256, null, 3))
                {
                    encryptedData = rijndael.EncryptToBytes(verfiableData);
                }

                // RijndaelEnhanced reports failure by returning null, and that is turned into an
                // exception here.
                if (encryptedData == null)
                {
                    throw new SignatureException("Unable to encrypt the signed content.");
                }

                return encryptedData;
            }
        }

        public static byte[] DecryptAndVerifySign(byte[] data, string xmlPublicKey)
        {
            if (data == null)
            {
                throw new ArgumentException("The data cannot be null", "data");
            }
            if (xmlPublicKey == null)
            {
                throw new ArgumentException("Public key cannot be null", "xmlPublicKey");
            }

            // Decrypt the gift xml using the rijndael with the given public key
            var decrypt = new RijndaelEnhanced(xmlPublicKey, -1, -1, -1, DigestAlgorithm.SHA256, null, 3);
            var decryptedData = decrypt.DecryptToBytes(data);
            decrypt.Dispose();

            if (decryptedData == null || decryptedData.Length < 1)
            {
                throw new SignatureException("Unable to decrypt the data. Invalid data.");
            }

            // Only version 1 is read; any other first byte falls through to the unknown-version
            // exception.
            if (decryptedData[0] == 0x01)
            {
                // New version

                int idx = 1;
                // First byte is version
                int len = decryptedData[idx++] << 8 | decryptedData[idx++];

                // Copy the signature
                var signature = new byte[len];
                Array.Copy(decryptedData, idx, signature, 0, len);

                idx += signature.Length;
                // Copy the length of data
                var dataLength = decryptedData[idx++] << 24 | decryptedData[idx++] << 16 | decryptedData[idx++] << 8 |
                              decryptedData[idx++];

                // Copy the Data
                var verifiableData = new byte[dataLength];
                // Lengths larger than the buffer make Array.Copy throw an ArgumentException, which
                // is not wrapped in SignatureException.
                Array.Copy(decryptedData, idx, verifiableData, 0, dataLength);

                using (var rSA = new RSACryptoServiceProvider())
                {
                    try
                    {
                        rSA.FromXmlString(xmlPublicKey);
                    }
                    catch (Exception ex)
                    {
                        throw new SignatureException("Invalid public key", ex);
                    }

                    try
                    {
                        // A valid signature returns the data and a mismatch returns null, so
                        // callers must check for null.
                        if (rSA.VerifyData(verifiableData, new SHA1Managed(), signature))
                        {
                            return verifiableData;
                        }
                        return null;
                    }
                    catch (Exception ex)
                    {
                        throw new SignatureException("Unable to validate the signature", ex);
                    }
                }
            }

            // Unknown version
            throw new SignatureException("Unknown algorithm version.");
        }
    }
}
