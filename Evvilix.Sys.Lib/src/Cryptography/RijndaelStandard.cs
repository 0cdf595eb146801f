/*
 * Encrypts and decrypts strings and byte arrays with a RijndaelManaged instance whose key and IV
 * are fixed at construction, from a key size, a passphrase or explicit bytes. The string methods
 * encode text as UTF-8 and pass it to the byte-array Encrypt and Decrypt, which run the whole
 * input through a write-mode CryptoStream over a MemoryStream. The stream getters expose the same
 * transforms to callers that stream data themselves. The public conversion methods return null on
 * failure instead of throwing. Each instance owns its algorithm object and should be disposed.
 */
using System;
using System.CodeDom;
using System.ComponentModel.Design;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Security.Permissions;
using System.Security;
using System.Security.Cryptography;
using System.Runtime.Serialization.Formatters.Soap;
using Evvilix.Sys.Lib.Utils;

namespace Evvilix.Sys.Lib.Cryptography
{
    public class RijndaelStandard : IDisposable
    {
        private readonly RijndaelManaged _crypto;
        /// <summary>
        /// Set after the first Dispose call, so later calls skip releasing _crypto again.
        /// </summary>
        private bool _disposed;

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// disposing is false only when called from the finalizer, and then the managed _crypto is
        /// left untouched.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    Utilities.DisposeObject(_crypto);
                }
            }

            _disposed = true;
        }

        ~RijndaelStandard()
        {
            Dispose(false);
        }

        /// <summary>
        /// With the keySize-only constructor no key is assigned, so the algorithm generates one;
        /// read Key and IV and keep them to decrypt later.
        /// </summary>
        public byte[] Key
        {
            get { return _crypto.Key; }
        }

        public byte[] IV
        {
            get { return _crypto.IV; }
        }

        /// <summary>
        /// Each access builds a new transform from the current Key and IV, so every caller gets its
        /// own.
        /// </summary>
        internal ICryptoTransform Decryptor
        {
            get { return _crypto.CreateDecryptor(Key, IV); }
        }

        internal ICryptoTransform Encryptor
        {
            get { return _crypto.CreateEncryptor(Key, IV); }
        }

        public RijndaelStandard(int keySize)
        {
            _crypto = new RijndaelManaged { KeySize = keySize };
        }

        public RijndaelStandard(string secretPhrase, int keySize)
        {
            _crypto = new RijndaelManaged();
            if (secretPhrase == null)
                secretPhrase = "";

            // PBKDF2 with a fixed salt and 10 iterations, so the same phrase always produces the
            // same key and IV.
            var pdb = new Rfc2898DeriveBytes(secretPhrase, new byte[] { 0x53, 0x41, 0x4C, 0x54, 0x2D, 0x50, 0x4C, 0x41, 0x43, 0x45, 0x48, 0x4F, 0x4C }, 10);
            // keySize is in bits, so 256 gives 32 key bytes; the IV takes the next 16 bytes of the
            // same derived sequence, so these two calls must stay in this order.
            _crypto.Key = pdb.GetBytes(keySize / 8);
            _crypto.IV = pdb.GetBytes(16);
        }

        public RijndaelStandard(byte[] keyBytes, byte[] initVectorBytes)
        {
            // The setters throw if either array has a length Rijndael does not accept.
            _crypto = new RijndaelManaged { Key = keyBytes, IV = initVectorBytes };
        }

        public string Encrypt(string message)
        {
            try {
                if (message == null)
                    message = "";
                var bytes = UTF8Encoding.UTF8.GetBytes(message);
                // If the byte-array Encrypt returns null, ToBase64String throws, and the catch
                // turns that into a null result.
                string r = System.Convert.ToBase64String(this.Encrypt(bytes));
                // Wipes the plaintext copy once the ciphertext exists.
                Array.Clear(bytes, 0, bytes.Length);
                return r;
            }
            catch
            {
                return null;
            }
        }

        public byte[] EncryptToArray(string message)
        {
            try
            {
                if (message == null)
                    message = "";
                var bytes = UTF8Encoding.UTF8.GetBytes(message);
                byte[] r = this.Encrypt(bytes);
                Array.Clear(bytes, 0, bytes.Length);
                return r;
            }
            catch
            {
                return null;
            }
        }

        public byte[] Encrypt(byte[] bytesToEncrypt)
        {
            if (bytesToEncrypt != null)
            {
                using (var ms = new MemoryStream())
                {
                    try
                    {
                        using (CryptoStream cs = GetEncryptionStream(ms))
                        {
                            cs.Write(bytesToEncrypt, 0, bytesToEncrypt.Length);
                            // Writes the padded last block; with the default PKCS7 padding and
                            // 16-byte blocks, a 5-byte input becomes 16 bytes and a 16-byte input
                            // becomes 32.
                            cs.FlushFinalBlock();
                        }
                        return ms.ToArray();
                    }
                    catch
                    {
                        return null;
                    }
                }
            }
            return null;
        }

        public CryptoStream GetEncryptionStream(Stream destination)
        {
            // Disposing the returned stream also closes destination, so the caller must read the
            // data out first.
            return new CryptoStream(destination, Encryptor, CryptoStreamMode.Write);

        }

        public string Decrypt(object encrypted)
        {
            if (encrypted != null)
            {
                try
                {
                    byte[] decryptedBytes = null;

                    // A string is taken as Base64 text, and a byte array is used as is; any other
                    // type yields null.
                    var str = encrypted as string;
                    if (str != null)
                        decryptedBytes = this.Decrypt(System.Convert.FromBase64String(str));
                    else
                    {
                        var bytes = encrypted as byte[];
                        if (bytes != null)
                            decryptedBytes = this.Decrypt(bytes);
                    }

                    if (decryptedBytes != null)
                        return UTF8Encoding.UTF8.GetString(decryptedBytes);
                }
                catch
                {
                    return null;
                }
            }
            return null;
        }

        public byte[] Decrypt(byte[] bytesToDecrypt)
        {
            if (bytesToDecrypt != null)
            {
                using (var ms = new MemoryStream())
                {
                    try
                    {
                        // A wrong key or damaged data makes the padding check fail at
                        // FlushFinalBlock, and the catch returns null.
                        using (var cs = new CryptoStream(ms, _crypto.CreateDecryptor(Key, IV), CryptoStreamMode.Write))
                        {
                            cs.Write(bytesToDecrypt, 0, bytesToDecrypt.Length);
                            cs.FlushFinalBlock();
                        }
                        return ms.ToArray();
                    }
                    catch
                    {
                        return null;
                    }
                }
            }

            return null;
        }

        public CryptoStream GetDecryptionStream(Stream source)
        {
            // Read mode: reading from the returned stream yields plaintext pulled from source.
            return new CryptoStream(source, Decryptor, CryptoStreamMode.Read);
        }

    }
}
