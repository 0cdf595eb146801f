/*
 * Provides shared helpers for the payment layer: the application directory, one trace file per
 * client, hex checksums, two kinds of string encryption, client and merchant lookup, and the plain
 * name=value strings used for HTTP GET requests and their responses. Machine-level encryption uses
 * Windows data protection with entropy read once from a file beside the assembly. Password-based
 * encryption derives a Rijndael key and IV from the password. Client lookups and user checks read
 * the clients held by the Config singleton.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Security;
using System.Security.Cryptography;
using System.Text;
using Galbemex.Payment.Exceptions;

namespace Galbemex.Payment.Base
{
    public static class Utilities
    {
        private static string m_entropy;

        /// <summary>
        /// Reads the file on first use and caches its whole text, including any trailing newline,
        /// for the life of the process. Data protected with one file content cannot be unprotected
        /// after the file changes.
        /// </summary>
        private static string Entropy
        {
            get
            {
                if (null == m_entropy)
                {
                    using (var reader = new System.IO.StreamReader(Path.Combine(GetApplicationPath(), "Payment.lic")))
                    {
                        m_entropy = reader.ReadToEnd();
                    }
                }
                return m_entropy;
            }
        }

        /// <summary>
        /// Returns early if a text listener with this client's name already exists, compared
        /// ignoring case, so a client gets only one trace file per process. The file name carries a
        /// timestamp to the second, for example Trace.shop.20240101120000.txt.
        /// </summary>
        public static void StartTracing(string client)
        {
            var listeners = Trace.Listeners.GetEnumerator();

            while (listeners.MoveNext())
            {
                if (listeners.Current is TextWriterTraceListener && ((TextWriterTraceListener)listeners.Current).Name.Equals(client, StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }
            }

            string directory = Path.Combine(GetApplicationPath(), PaymentConfig.GetConfig().GetAppSetting("LoggingDirectory"));

            if (!Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }

            var writer = new TextWriterTraceListener(new StreamWriter(Path.Combine(directory, String.Format("Trace.{0}.{1}.txt", client, DateTime.Now.ToString("yyyyMMddHHmmss")))))
                             {
                                 Name = client
                             };

            Trace.Listeners.Add(writer);
            Trace.WriteLine(String.Format("{0}\r\nTracing started for client '{1}'", DateTime.Now, client));
            // AutoFlush is global, so it applies to every trace listener, not only the new one.
            Trace.AutoFlush = true;
        }

        /// <summary>
        /// Uses the assembly's CodeBase rather than Location, which gives the directory the
        /// assembly was loaded from and not a shadow-copy folder.
        /// </summary>
        public static string GetApplicationPath()
        {
            return Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().CodeBase).LocalPath);
        }

        /// <summary>
        /// The string is hashed as UTF-8, and the result is 40 uppercase hex characters.
        /// </summary>
        public static string ComputeSHA1CheckSum(string value)
        {
            using (var sha1 = new SHA1CryptoServiceProvider())
            {
                byte[] inbytes = Encoding.UTF8.GetBytes(value);
                return BytesToHexString(sha1.ComputeHash(inbytes));
            }
        }

        public static string ComputeMd5CheckSum(params object[] values)
        {
            return ComputeMd5CheckSum(values.AsEnumerable());
        }

        /// <summary>
        /// Values are joined with no separator, so ("ab","c") and ("a","bc") hash the same; a null
        /// value adds nothing. The result is 32 uppercase hex characters.
        /// </summary>
        public static string ComputeMd5CheckSum(IEnumerable<object> values)
        {
            var content = new StringBuilder();

            foreach (object value in values)
            {
                content.Append(value);
            }

            using (var md5 = new MD5CryptoServiceProvider())
            {
                var inbytes = Encoding.UTF8.GetBytes(content.ToString());
                return BytesToHexString(md5.ComputeHash(inbytes));
            }
        }

        /// <summary>
        /// Each byte becomes two uppercase hex digits, for example 10 becomes "0A".
        /// </summary>
        private static string BytesToHexString(IEnumerable<byte> bytes)
        {
            var checksum = new StringBuilder(64);

            foreach (byte salt in bytes)
            {
                checksum.Append(String.Format("{0:X2}", salt));
            }

            return checksum.ToString();
        }

        public static string Encrypt(string data)
        {
            return Encrypt(data, Entropy);
        }

        /// <summary>
        /// A null input gives null. Otherwise the UTF-8 bytes are protected in machine scope and
        /// returned as Base64. Any failure is rethrown as a SecurityException with the original as
        /// its inner exception.
        /// </summary>
        public static string Encrypt(string data, string entropy)
        {
            if (null == data)
            {
                return null;
            }

            try
            {
                return Convert.ToBase64String(ProtectedData.Protect(
                                                                Encoding.UTF8.GetBytes(data), Encoding.UTF8.GetBytes(entropy), DataProtectionScope.LocalMachine));
            }
            catch (Exception ex)
            {
                throw new SecurityException("Unable to encrypt data in LocalMachine scope.", ex);
            }
        }

        public static string Decrypt(string data)
        {
            return Decrypt(data, Entropy);
        }

        /// <summary>
        /// Tries machine scope first and then user scope. Bad Base64, wrong entropy or failure in
        /// both scopes all give null, which callers cannot tell apart from a null input.
        /// </summary>
        public static string Decrypt(string data, string entropy)
        {
            if (null == data)
            {
                return null;
            }

            try
            {
                byte[] bytes = ProtectedData.Unprotect(Convert.FromBase64String(data),
                                                       Encoding.UTF8.GetBytes(entropy), DataProtectionScope.LocalMachine);

                return Encoding.UTF8.GetString(bytes);
            }
            catch
            {
                // Data might have been encrypted in the CurrentUser scope. Try this.
            }

            try
            {
                byte[] bytes = ProtectedData.Unprotect(Convert.FromBase64String(data), Encoding.UTF8.GetBytes(entropy),
                                                       DataProtectionScope.CurrentUser);
                return Encoding.UTF8.GetString(bytes);
            }
            catch
            {
            }

            return null;
        }

        /// <summary>
        /// Succeeds only for an existing, enabled client whose password matches exactly,
        /// case-sensitive, as the Client currently holds it. On success, roles stays null when Role
        /// is empty; otherwise a Role of "admin, ops" gives ["admin","ops"]. Unknown, disabled or
        /// wrong-password users give null.
        /// </summary>
        public static Client VerifyUser(string user, string password, out string[] roles)
        {
            roles = null;
            Config.GetConfig().GetConfig(true);
            Client client = GetClient(user);

            if (null != client && !client.Disabled && password.Equals(client.Password))
            {
                if (!string.IsNullOrEmpty(client.Role))
                {
                    var temp = client.Role.Split(',');
                    roles = new string[temp.Length];
                    
                    for (int i = 0; i < roles.Length; i++)
                    {
                        roles[i] = temp[i].Trim();
                    }
                }

                return client;
            }

            return null;
        }

        /// <summary>
        /// Returns the first client whose name matches ignoring case, or null if none does.
        /// </summary>
        public static Client GetClient(string name)
        {
            return Config.GetConfig().GetSection().Clients.Cast<Client>().FirstOrDefault(client => client.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
        }

        public static int GetEnabledClients()
        {
            // Counts clients that are not disabled.
            return Config.GetConfig().GetSection().Clients.Cast<Client>().Count(client => !client.Disabled);
        }

        /// <summary>
        /// The request currency is trimmed, and disabled merchants are skipped. Each merchant's
        /// currency is tried first as a whole and then as comma-separated parts, and the parts are
        /// not trimmed: "EUR, USD" matches "EUR" but not "USD". The first match in collection order
        /// wins.
        /// </summary>
        public static Merchant GetMerchant(string currency, MerchantCollection merchants)
        {
            currency = currency.Trim();

            foreach (Merchant merchant in merchants)
            {
                if (!merchant.Disabled)
                {
                    string cur = merchant.Currency.Trim();

                    if (cur.Equals(currency, StringComparison.OrdinalIgnoreCase))
                    {
                        return merchant;
                    }

                    if (cur.Split(',').Any(cur2 => cur2.Equals(currency, StringComparison.OrdinalIgnoreCase)))
                    {
                        return merchant;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// A '?' is always appended, even when there are no parameters. Any failure, including the
        /// WebException thrown for an error status, becomes an ExecuteException naming the uri.
        /// </summary>
        public static string ExecuteGet(string uri, IEnumerable<Parameter> parameters)
        {
            try
            {
                string encodedParams = GetEncodedParameters(parameters);

                var request = WebRequest.Create(uri + '?' + encodedParams);
                request.Method = "GET";

                using (var stream = request.GetResponse().GetResponseStream())
                {
                    using (var reader = new System.IO.StreamReader(stream))
                    {
                        return reader.ReadToEnd();
                    }
                }
            }
            catch (Exception ex)
            {
                throw new ExecuteException(String.Format("Executing HTTP GET request '{0}' failed", uri), ex);
            }
        }

        /// <summary>
        /// Parameters with a null value are left out, and an empty value writes the name alone.
        /// Names and values are appended without URL encoding. For example, (a,"1"), (b,""),
        /// (c,null) gives "a=1&amp;b".
        /// </summary>
        public static string GetEncodedParameters(IEnumerable<Parameter> parameters)
        {
            var builder = new StringBuilder();

            if (null != parameters)
            {
                foreach (
                    Parameter parameter in parameters.Where(parameter => null != parameter.Value))
                {
                    if (0 != builder.Length)
                    {
                        builder.Append("&");
                    }

                    builder.Append(parameter.Name);

                    if (!parameter.Value.Equals(string.Empty))
                    {
                        builder.Append("=");
                        builder.Append(parameter.Value);
                    }
                }
            }

            return builder.ToString();
        }

        /// <summary>
        /// Each item is split at its first '=', so "k=a=b" gives value "a=b". An item without '='
        /// fails on the second element and is dropped by the catch. Names repeated with a different
        /// case share one Parameter that keeps its first position and takes the later value:
        /// "A=1&amp;x&amp;a=2" gives a single A=2.
        /// </summary>
        public static List<Parameter> GetDecodedParameters(string response)
        {
            var result = new List<Parameter>();

            if (!string.IsNullOrEmpty(response))
            {
                string[] items = response.Split('&');

                if (items.Length > 0)
                {
                    foreach (string item in items)
                    {
                        try
                        {
                            var tempItem = item.Split(new[] {'='}, 2);

                            string name = tempItem[0].Trim();
                            string value = tempItem[1].Trim();

                            if (!string.IsNullOrEmpty(name))
                            {
                                Parameter temp = result.Find(item2 => string.Equals(item2.Name, name, StringComparison.OrdinalIgnoreCase));

                                if (null == temp)
                                {
                                    temp = new Parameter(name);
                                    result.Add(temp);
                                }

                                temp.Value = value;
                            }
                        }

// Ignore problems caused by garbage in the response.
                        catch
                        {
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Only the simple name before the first comma is used, so version and culture are ignored,
        /// and name.dll is looked for beside the executing assembly. A null return leaves the load
        /// to fail as usual.
        /// </summary>
        public static Assembly AssemblyResolve(object sender, ResolveEventArgs args)
        {
            Assembly assembly = null;
            Uri uri = new Uri(Assembly.GetExecutingAssembly().CodeBase);
            var execDir = Path.GetDirectoryName(uri.LocalPath);
            if (execDir == null)
            {
                execDir = AppDomain.CurrentDomain.BaseDirectory;
            }
            string partName = args.Name.Split(',').First().Trim();
            var assPath = Path.Combine(execDir, partName + ".dll");

            if (File.Exists(assPath))
            {
                assembly = Assembly.LoadFile(assPath);
            }

            return assembly;
        }

        /// <summary>
        /// A null input is encrypted as an empty string, and the text is encoded as UTF-16. The
        /// salt is the password length in ASCII digits, so any 8-character password uses salt "8".
        /// The key (32 bytes) and then the IV (16 bytes) are read in turn from one derivation
        /// stream, and DecryptWithPassword must read them in the same order.
        /// </summary>
        public static string EncryptWithPassword(string inputText, string password)
        {
            if (null == inputText)
            {
                inputText = string.Empty;
            }

            var rijndaelCipher = new RijndaelManaged();
            var plainText = Encoding.Unicode.GetBytes(inputText);
            var salt = Encoding.ASCII.GetBytes(password.Length.ToString());
            var secretKey = new PasswordDeriveBytes(password, salt);

            using (var encryptor = rijndaelCipher.CreateEncryptor(secretKey.GetBytes(32), secretKey.GetBytes(16)))
            {
                using (var memoryStream = new MemoryStream())
                {
                    using (
                        var cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write))
                    {
                        cryptoStream.Write(plainText, 0, plainText.Length);
                        cryptoStream.FlushFinalBlock();
                    }

                    return Convert.ToBase64String(memoryStream.ToArray());
                }
            }
        }

        /// <summary>
        /// Rebuilds the key and IV the same way as EncryptWithPassword. The buffer is as long as
        /// the ciphertext, which is never shorter than the padded plaintext. Bad Base64, a wrong
        /// password or a padding error all give null.
        /// </summary>
        public static string DecryptWithPassword(string inputText, string password)
        {
            try
            {
                var rijndaelCipher = new RijndaelManaged();
                var encryptedData = Convert.FromBase64String(inputText);
                var salt = Encoding.ASCII.GetBytes(password.Length.ToString());
                var secretKey = new PasswordDeriveBytes(password, salt);

                using (var decryptor = rijndaelCipher.CreateDecryptor(secretKey.GetBytes(32), secretKey.GetBytes(16)))
                {
                    using (var memoryStream = new MemoryStream(encryptedData))
                    {
                        using (
                            var cryptoStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read))
                        {
                            var plainText = new byte[encryptedData.Length];
                            var decryptedCount = cryptoStream.Read(plainText, 0, plainText.Length);

                            return Encoding.Unicode.GetString(plainText, 0, decryptedCount);
                        }
                    }
                }
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// A null list, no match ignoring case, or a matching parameter whose Value is null all
        /// give null.
        /// </summary>
        public static string GetParameterValue(string name, List<Parameter> parameters)
        {
            Parameter temp = null;

            if (null != parameters)
            {
                temp = parameters.Find(item => string.Equals(item.Name, name, StringComparison.OrdinalIgnoreCase));
            }

            if (null == temp)
            {
                return null;
            }

            return temp.Value;
        }
    }
}
