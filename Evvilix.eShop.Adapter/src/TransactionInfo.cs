/*
 * Stores a small record, a counter and a last-update time, as XML encrypted with the user id as
 * the passphrase. Saving writes the same ciphertext to the given path and to a copy in the temp
 * folder, named by the hex MD5 of the user id. Loading falls back to that copy when the primary
 * file is missing, and returns a fresh record when neither file exists. Decryption is tried first
 * with the user id, then with the file path; if both yield null, a LicenseException is thrown.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using Evvilix.eShop.Lib;
using Evvilix.Sys.Lib.Cryptography;
using Evvilix.Sys.Lib.Licensing;
using System.ComponentModel.Composition;
using Evvilix.Fusion.Lib;
using System.IO.Compression;

namespace Evvilix.eShop.Adapter
{
    /// <summary>
    /// 銷售紀錄
    /// </summary>
    [Serializable]
    public class TransactionInfo
    {
        [XmlAttribute("Current")]
        public int Current{ get; set; }

        [XmlAttribute("LastUpdate")]
        public DateTime LastUpdate { get; set; }

        /// <summary>
        /// 讀取transactionInfo
        /// </summary>
        public static TransactionInfo LoadTransactionInfo(string filePath, string userId)
        {
            byte[] buffer = null;
            try
            {
                buffer = File.ReadAllBytes(filePath);
            }
            catch (FileNotFoundException)
            {
                try
                {
                    // The temp-folder name is built the same way as the copy written on save, so a
                    // deleted primary file can still be recovered.
                    buffer = File.ReadAllBytes(Path.Combine(Path.GetTempPath(), GetMd5Hash(userId)));
                }
                catch (FileNotFoundException)
                {
                    // A missing record is not an error: Current is 0 and LastUpdate is
                    // DateTime.MinValue.
                    return new TransactionInfo();
                }
            }
            byte[] bytes = null;
            using (RijndaelEnhanced rijndael = new RijndaelEnhanced(userId, 8, 24, 192, DigestAlgorithm.SHA1, null, 3))
            {
                // 解密資料
                bytes = rijndael.DecryptToBytes(buffer);
            }
            if (bytes == null)
            {
                // Records keyed by the file path still load, but saving always re-encrypts them
                // under the user id.
                using (RijndaelEnhanced rijndael = new RijndaelEnhanced(filePath, 8, 24, 192, DigestAlgorithm.SHA1, null, 3))
                {
                    // 解密資料
                    bytes = rijndael.DecryptToBytes(buffer);
                }
            }
            if (bytes != null)
            {
                using (MemoryStream memStream = new MemoryStream(bytes))
                {
                    XmlSerializer xmlSerializer = new XmlSerializer(typeof(TransactionInfo));
                    return (TransactionInfo)xmlSerializer.Deserialize(memStream);
                }
            }
            else
            {
                throw new LicenseException("Invalid transaction information.");
            }
        }

        /// <summary>
        /// 儲存 transactionInfo
        /// </summary>
        public void SaveTransactionInfo(string filePath, string userId)
        {
            using (MemoryStream memStream = new MemoryStream())
            {
                XmlSerializer xmlSerializer = new XmlSerializer(GetType());
                // An empty namespace set stops the serializer from adding xsi/xsd namespace
                // declarations to the root element.
                XmlQualifiedName[] qualifiedNames = new XmlQualifiedName[] { XmlQualifiedName.Empty };
                XmlSerializerNamespaces namespaces = new XmlSerializerNamespaces(qualifiedNames);
                // The save time is set before serializing so that it is part of the encrypted
                // record; it is local time, not UTC.
                LastUpdate = DateTime.Now;
                xmlSerializer.Serialize(memStream, this, namespaces);

                byte[] bytes = memStream.ToArray();
                using (RijndaelEnhanced rijndael = new RijndaelEnhanced(userId, 8, 24, 192, DigestAlgorithm.SHA1, null, 3))
                {
                    byte[] buffer = rijndael.EncryptToBytes(bytes);
                    File.WriteAllBytes(filePath, buffer);
                    File.WriteAllBytes(Path.Combine(Path.GetTempPath(), GetMd5Hash(userId)), buffer);
                }
            }
        }

        private static string GetMd5Hash(string input)
        {
            MD5 md5 = MD5.Create();
            // Encoding.Default follows the system code page, so a user id with non-ASCII
            // characters may hash to a different temp file name on another machine.
            byte[] inputBytes = Encoding.Default.GetBytes(input);
            byte[] hash = md5.ComputeHash(inputBytes);
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < hash.Length; i++)
            {
                // "x2" gives two lowercase hex digits per byte, so the 16-byte hash becomes a
                // 32-character name.
                sb.Append(hash[i].ToString("x2"));
            }
            return sb.ToString();
        }
    }
}
