/*
 * Encrypts and decrypts strings through the CAPICOM EncryptedData COM component using DES.
 * Encryption puts the caller's key in front of the plaintext, and decryption checks and strips
 * that prefix. Both methods configure the same algorithm and password, and both release the
 * component in a finally block.
 */
namespace Evvilix.Sys.Lib.Cryptography
{
    using System;
    using System.Runtime.Serialization;
    using System.Runtime.Serialization.Formatters.Soap;
    using Evvilix.Sys.Lib.Utils;

    public static class RubCrypt
    {
        private const int CAPICOM_ENCODE_BASE64 = 0;
        private const int CAPICOM_ENCRYPTION_ALGORITHM_DES = 2;
        private const int CAPICOM_SECRET_PASSWORD = 0;

		public static string Encrypt(string plaintext, string key)
		{
			if (string.IsNullOrEmpty(key))
			{
				throw new ArgumentException("The cryptographic key cannot be null or empty");
			}
			dynamic obj2 = Evvilix.Sys.Lib.Utils.Utilities.CreateServerComponent("CAPICOM.EncryptedData");
			try
			{
				obj2.Algorithm.Name = 2;
				// The password is this fixed integer written in hexadecimal, so every call shares
				// it. The caller's key works only as a checked prefix.
				string str = Convert.ToString(0x4817d2aa, 0x10);
				obj2.SetSecret(str, 0);
				// For example, key "ab" and plaintext "xy" give the content "abxy", which
				// Encrypt(0) then returns Base64-encoded.
				obj2.Content = key + plaintext;
				return (string)obj2.Encrypt(0);
			}
			finally
			{
				Utilities.DisposeObject(obj2);
			}
		}

		public static string Decrypt(string encryptedText, string key)
		{
			if (string.IsNullOrEmpty(key))
			{
				throw new ArgumentException("The cryptographic key cannot be null or empty.");
			}
			dynamic obj2 = Evvilix.Sys.Lib.Utils.Utilities.CreateServerComponent("CAPICOM.EncryptedData");
			try
			{
				obj2.Algorithm.Name = 2;
				string str = Convert.ToString(0x4817d2aa, 0x10);
				obj2.SetSecret(str, 0);
				obj2.Decrypt(encryptedText);
				object content = obj2.Content;
				// If the decrypted content is shorter than the key, Substring throws
				// ArgumentOutOfRangeException before the key comparison runs.
				string password = ((string)content).Substring(0, key.Length);
				if (key == password)
				{
					// For content "abxy" and key "ab", the remaining length is 2, so the method
					// returns "xy".
					int index = ((string)content).Length - key.Length;
					return ((string)content).Substring(key.Length, index);
				}
				throw new Exception("The cryptographic key is invalid.");
			}
			finally
			{
				Utilities.DisposeObject(obj2);
			}
		}
    }

    [Serializable]
    public class SignatureException : Exception
    {
        public SignatureException()
        {
        }

        protected SignatureException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        public SignatureException(string message) : base(message)
        {
        }

        public SignatureException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
