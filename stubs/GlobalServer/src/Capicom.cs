// A stand-in for Microsoft CAPICOM's CAPICOM.EncryptedData (a Windows COM library that can't be had here),
// which 047's RubCrypt asks for when a Global password is encrypted the "CAPICOM" way. It encrypts Content
// with a key derived from the secret (Algorithm.Name 2 = DES, 3 = triple DES, else AES) and gives base64 of
// IV + cipher text; this is the stand-in's own format, not CAPICOM's.
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;

namespace Global_Srv
{
    [ComVisible(true)]
    [ProgId("CAPICOM.EncryptedData")]
    public class EncryptedData
    {
        private string m_secret;

        public EncryptionAlgorithm Algorithm { get; } = new EncryptionAlgorithm();

        public string Content { get; set; }

        public void SetSecret(string secret, int secretType)
        {
            m_secret = secret;
        }

        public string Encrypt(int encodingType)
        {
            using (var algorithm = Create())
            {
                algorithm.GenerateIV();
                byte[] plain = Encoding.UTF8.GetBytes(Content ?? string.Empty);
                byte[] cipher = algorithm.CreateEncryptor().TransformFinalBlock(plain, 0, plain.Length);
                var all = new byte[algorithm.IV.Length + cipher.Length];
                algorithm.IV.CopyTo(all, 0);
                cipher.CopyTo(all, algorithm.IV.Length);
                return System.Convert.ToBase64String(all);
            }
        }

        public void Decrypt(string encryptedText)
        {
            using (var algorithm = Create())
            {
                byte[] all = System.Convert.FromBase64String(encryptedText);
                int ivLength = algorithm.BlockSize / 8;
                algorithm.IV = new ArraySegment<byte>(all, 0, ivLength).ToArray();
                Content = Encoding.UTF8.GetString(algorithm.CreateDecryptor().TransformFinalBlock(all, ivLength, all.Length - ivLength));
            }
        }

        private SymmetricAlgorithm Create()
        {
            if (m_secret == null)
                throw new InvalidOperationException("No secret set");
            SymmetricAlgorithm algorithm = Algorithm.Name == 2 ? DES.Create() : Algorithm.Name == 3 ? (SymmetricAlgorithm)TripleDES.Create() : Aes.Create();
            using (var sha = SHA256.Create())
                algorithm.Key = new ArraySegment<byte>(sha.ComputeHash(Encoding.Unicode.GetBytes(m_secret)), 0, algorithm.KeySize / 8).ToArray();
            return algorithm;
        }
    }

    public class EncryptionAlgorithm
    {
        public int Name { get; set; }
    }
}
