/*
 * Protects and unprotects secrets with Windows DPAPI in local-machine scope, either for values
 * passed as options or for whole config files named as arguments. In file mode each file is loaded
 * once and every recognised section is handled the same way: a plain-text marker attribute is
 * encrypted into the stored field and removed, or, when the file holds no markers, the stored
 * field is decrypted into a marker. Each section uses its own entropy (adapter name, user id,
 * license file text or the constant), and decryption works only with the same entropy on the same
 * machine. A file that had anything encrypted is saved without its ".decrypted" suffix; any other
 * file is saved with that suffix added.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;
using Evvilix.Sys.Lib;
using Evvilix.Sys.Lib.Cryptography;

namespace Tools
{
    class DpapiConfigTool
    {
        /// <summary>
        /// Entropy for the terminal payment fields, and for the payment sections when no license
        /// file replaces it.
        /// </summary>
        private const string entropyString = "PLACEHOLDER_ENTROPY";
        /// <summary>
        /// Attribute that holds a password in plain text; a non-empty value marks it for
        /// encryption.
        /// </summary>
        private const string decryptedPasswordFiled = "DecryptedPassword";
        private const string passwordField = "Password";

        /// <summary>
        /// Reverses EncryptPassword. The Base64 text is unprotected with the same UTF-8 entropy, so
        /// a different entropy or machine makes ProtectedData.Unprotect throw a
        /// CryptographicException, which reaches the caller's catch.
        /// </summary>
        static string DecryptPassword(string encrypted, string entrophy)
        {
            return Encoding.UTF8.GetString(
                ProtectedData.Unprotect(
                    Convert.FromBase64String(encrypted),
                    Encoding.UTF8.GetBytes(entrophy),
                    DataProtectionScope.LocalMachine)
                );
        }

        /// <summary>
        /// The scope argument is the entropy. For example, a SubConnection is protected with its
        /// Adapter value, so decrypting it needs that identical string.
        /// </summary>
        static string EncryptPassword(string password, string scope)
        {
            var data = Encoding.UTF8.GetBytes(password);
            var entr = Encoding.UTF8.GetBytes(scope);
            var bytes = ProtectedData.Protect(data, entr, DataProtectionScope.LocalMachine);

            return Convert.ToBase64String(bytes);
        }

        [STAThread]
        private static void Main(string[] args)
        {
            // File mode runs only when every argument names an existing file. With several files
            // the per-file prompts are skipped and a single Console.Read at the end keeps the
            // window open.
            if (args.Length > 0 && args.All(File.Exists))
            {
                foreach (var file in args)
                    ProcessFusionUsersConfig(file, args.Length > 1);
                if (args.Length > 1)
                    Console.Read();
                return;
            }

            // With no arguments the usage text is printed and the option loop below has nothing to
            // read.
            if (args.Length == 0)
            {
                var color = Console.ForegroundColor;
                Console.WriteLine();
                Console.ForegroundColor = ConsoleColor.Green;
                Console.WriteLine("NEW in v11.0");
                Console.ForegroundColor = ConsoleColor.White;
                Console.WriteLine("You can now just drop the files you need to encrypt and decrypt onto this exe and get the job done.");
                Console.WriteLine("Drag'n'drop is supported for FusionUsers.config, eShopConnection.config, Terminal.Configuration.xml");
                Console.WriteLine("and even the payment config files.");
                Console.WriteLine();
                Console.WriteLine("The old syntax is also supported if you prefer that.");
                Console.ForegroundColor = color;
                Console.WriteLine();
                Console.WriteLine("Syntax: protect [-p \"password\" \"entropy\"] | [-u \"protectedText\" \"entropy\"] | [-h \"username\" \"password\"] | [-z \"LoginId\" \"DesiredPassword\"]");
                Console.WriteLine("where:");
                Console.WriteLine(" -p is used to encrypt (protect) data using Windows DPAPI");
                Console.WriteLine(" -u is used to decrypt (unprotect) data using Windows DPAPI");
                Console.WriteLine(" -h is used to hash the user name and password for a fusion user");
                Console.WriteLine(" entropy - case sensitive; may be one of the following: eShop, Business, Global or the user name (eShop)");
                Console.WriteLine();
                Console.WriteLine("Eg: protect -p \"this is my password\" Business");
                Console.WriteLine();
                Console.WriteLine(" -z is used to create a hashed password for a skylark user");
                Console.WriteLine();
            }

            // Each option takes its next two arguments by pre-incrementing i, and options are
            // matched ignoring case. If an option lacks its two values, an
            // IndexOutOfRangeException ends the program, because nothing here catches it.
            for (int i = 0; i < args.Length; i++)
            {
                string arg = args[i];
                if (string.Compare(arg, "-p", true) == 0)
                {
                    string text = args[++i];
                    string entrophy = args[++i];

                    var data = Encoding.UTF8.GetBytes(text);
                    var ent = Encoding.UTF8.GetBytes(entrophy);
                    try
                    {
                        var bytes = ProtectedData.Protect(data, ent, DataProtectionScope.LocalMachine);

                        Console.WriteLine("Result:\n{0}", Convert.ToBase64String(bytes));
                        Console.WriteLine("----------------------------------------------------");
                        Console.WriteLine("The encrypted string is valid for this machine and operative system only!");
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex.Message);
                    }
                }
                else if (String.Compare(arg, "-u", true) == 0)
                {
                    String text = args[++i];
                    String entrophy = args[++i];

                    // Base64 parsing sits outside the try, so malformed text ends the program with
                    // a FormatException instead of a printed message.
                    Byte[] bytesToDecrypt = Convert.FromBase64String(text);
                    Byte[] entrophyBytes = Encoding.UTF8.GetBytes(entrophy);
                    Byte[] decryptedBytes;
                    try
                    {
                        decryptedBytes = ProtectedData.Unprotect(bytesToDecrypt, entrophyBytes, DataProtectionScope.LocalMachine);

                        Console.WriteLine("Result:\n{0}", Encoding.UTF8.GetString(decryptedBytes));
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex.Message);
                    }
                }
                else if (String.Compare(arg, "-h", true) == 0)
                {
                    String username = args[++i];
                    String password = args[++i];

                    // The hash input is the password followed by the user name, the same order
                    // used for the [HASH] line printed while encrypting a FusionConnectionConfig.
                    Console.WriteLine("Result:\n{0}", Crypto.GeneratePasswordHash(password + username));
                }
                else if (String.Compare(arg, "-z", true) == 0)
                {

                    String username = args[++i];
                    String password = args[++i];

                    // The lower-cased login id plus the password is hashed, then rehashed three
                    // times with a fresh GUID appended each time, so two runs with the same input
                    // give different results.
                    String hash = GetShaHash(username.ToLowerInvariant() + password);
                    String evvilixKey = Guid.NewGuid().ToString();
                    for (int j = 0; j < 3; j++)
                    {
                        hash = GetShaHash(hash + evvilixKey);
                    }

                    const int iterations = 3;
                    // The format "000" turns the constant 3 into "003", so the output is the
                    // Base64 hash, then the GUID text, then "003". The suffix comes from the
                    // constant, not from the loop, so both must change together for it to match
                    // the rounds actually run.
                    Console.WriteLine("Result:\n{0}", string.Format("{0}{1}{2}", hash, evvilixKey, iterations.ToString(new string(Enumerable.Range(1, 3).SelectMany(x => "0").ToArray()))));

                }
            }
        }

        /// <summary>
        /// SHA-1 over the UTF-16 bytes of the input, Base64-encoded; the 20-byte digest always
        /// yields 28 characters.
        /// </summary>
        private static string GetShaHash(string input)
        {
            return Convert.ToBase64String(System.Security.Cryptography.SHA1.Create().ComputeHash(Encoding.Unicode.GetBytes(input)));
        }

        /// <summary>
        /// Runs one encrypt-or-decrypt pass over a single file. When skipQuestions is true, the
        /// open-in-Notepad prompt and the key wait after an error are skipped.
        /// </summary>
        static void ProcessFusionUsersConfig(string filename, bool skipQuestions)
        {
            try
            {
                Console.WriteLine(@"
    Skylark Tools
                                                                            
    https://skylark.example
    post@skylark.example

");
                Console.WriteLine("Processing " + Path.GetFileName(filename));
                var fusionUsers = XDocument.Load(filename);
                var modified = false;
                var login = true;
                // The pass is in encrypt mode if any attribute named DecryptedPassword or
                // Decrypted has a non-empty value, or if any attribute named "decrypted" exists
                // with any value. Mixing markers and stored values therefore never triggers a
                // partial decryption.
                var encrypting = fusionUsers.Root.DescendantsAndSelf().Attributes().Any(a => (a.Name == decryptedPasswordFiled || a.Name == "Decrypted") && a.Value != "" || a.Name == "decrypted");
                // SubConnection
                foreach (var subCon in fusionUsers.Root.Descendants("SubConnection"))
                {
                    // The Adapter value is the entropy, so renaming the adapter after encryption
                    // leaves the stored password unreadable.
                    var scheme = subCon.Attribute("Adapter")?.Value;

                    if (!string.IsNullOrEmpty(subCon.Attribute(decryptedPasswordFiled)?.Value))
                    {
                        string encrypted = EncryptPassword(subCon.Attribute(decryptedPasswordFiled)?.Value, scheme);
                        subCon.SetAttributeValue(passwordField, encrypted);
                        subCon.Attribute(decryptedPasswordFiled)?.Remove();
                        modified = true;
                    }
                    else if (!encrypting)
                    {
                        // Reached only in decrypt mode, so every SubConnection needs a Password
                        // here: a missing one makes DecryptPassword throw, and the file is then
                        // not saved.
                        var password = DecryptPassword(subCon.Attribute(passwordField)?.Value, scheme);
                        subCon.SetAttributeValue(decryptedPasswordFiled, password);
                        subCon.Attribute(passwordField)?.Remove();
                    }
                }

                foreach (var user in fusionUsers.Root.DescendantsAndSelf("FusionConnectionConfig"))
                {

                    if (user.Name.LocalName == "FusionConnectionConfig")
                    {
                        // Any FusionConnectionConfig marks the file as a connection config, which
                        // turns off the Homepath check before saving.
                        login = false;
                        var userId = user.Attribute("User")?.Value;
                        if (!string.IsNullOrEmpty(user.Attribute(decryptedPasswordFiled)?.Value))
                        {
                            string password = user.Attribute(decryptedPasswordFiled)?.Value;
                            // The User attribute is the entropy for this password.
                            string encrypted = EncryptPassword(password, userId);
                            user.SetAttributeValue(passwordField, encrypted);
                            user.Attribute(decryptedPasswordFiled)?.Remove();
                            modified = true;
                            Console.WriteLine();
                            Console.WriteLine("[HASH] " + userId + " = " + Crypto.GeneratePasswordHash(password + userId));
                            Console.WriteLine();
                        }
                        else if (!encrypting)
                        {
                            var password = DecryptPassword(user.Attribute(passwordField)?.Value, userId);
                            user.SetAttributeValue(decryptedPasswordFiled, password);
                            user.Attribute(passwordField)?.Remove();
                        }
                    }
                }

                // The license file's whole text, including any trailing newline, replaces the
                // constant. That file must stay byte-for-byte the same between encrypting and
                // decrypting.
                var entrophy = entropyString;

                // The license file is looked up in the bin folder beside the config's parent
                // folder. The three payment sections below are processed only when it exists.
                var licFile = Path.Combine(Path.GetDirectoryName(filename), @"..\bin\payment.lic");
                if (File.Exists(licFile))
                {
                    entrophy = File.ReadAllText(licFile);
                    // Each section keeps its secret in a different attribute: "value" on password
                    // elements, "id" on merchant entries, and "password" on client entries. In
                    // every section "decrypted" holds the plain text.
                    foreach (var password in fusionUsers.Root.Descendants("password"))
                    {
                        if (password.Attribute("decrypted") != null)
                        {
                            password.SetAttributeValue("value", EncryptPassword(password.Attribute("decrypted").Value, entrophy));
                            password.Attribute("decrypted").Remove();
                            modified = true;
                        }
                        else if (!encrypting && password.Attribute("value") != null)
                        {
                            password.SetAttributeValue("decrypted", DecryptPassword(password.Attribute("value").Value, entrophy));
                            password.Attribute("value").Remove();
                        }
                    }

                    foreach (var id in fusionUsers.Root.Descendants("merchants"))
                    {
                        foreach (var password in id.Descendants("add"))
                        {
                            if (password.Attribute("decrypted") != null)
                            {
                                password.SetAttributeValue("id", EncryptPassword(password.Attribute("decrypted").Value, entrophy));
                                password.Attribute("decrypted").Remove();
                                modified = true;
                            }
                            else if (!encrypting && password.Attribute("id") != null)
                            {
                                password.SetAttributeValue("decrypted", DecryptPassword(password.Attribute("id").Value, entrophy));
                                password.Attribute("id").Remove();
                            }
                        }
                    }

                    foreach (var id in fusionUsers.Root.Descendants("clients"))
                    {
                        foreach (var password in id.Descendants("add"))
                        {
                            if (password.Attribute("decrypted") != null)
                            {
                                password.SetAttributeValue("password", EncryptPassword(password.Attribute("decrypted").Value, entrophy));
                                password.Attribute("decrypted").Remove();
                                modified = true;
                            }
                            else if (!encrypting && password.Attribute("password") != null)
                            {
                                password.SetAttributeValue("decrypted", DecryptPassword(password.Attribute("password").Value, entrophy));
                                password.Attribute("password").Remove();
                            }
                        }
                    }
                }

                // Terminal payment methods always use the constant entropy, whether or not a
                // license file exists.
                var ns = XNamespace.Get("http://galbemex/payment/1.0/TerminalConfig.xsd");

                foreach (var password in fusionUsers.Root.Descendants(ns.GetName("TerminalPaymentMethod")))
                {
                    // Only an encryption returns true, so a decrypt-only pass never counts as
                    // modified.
                    if (EncryptDecryptField(password, ns, "MerchantId", entropyString, !encrypting))
                        modified = true;

                    if (EncryptDecryptField(password, ns, "MerchantSecret", entropyString, !encrypting))
                        modified = true;
                };

                if (modified)
                {
                    // The login flag is still true only when no FusionConnectionConfig was found.
                    // A missing Homepath folder is reported but does not stop the save.
                    if (login)
                    {
                        foreach (var user in fusionUsers.Root.Descendants("User"))
                        {
                            var path = user.Attribute("Homepath")?.Value;
                            if (!string.IsNullOrEmpty(path))
                            {
                                if (!Directory.Exists(path))
                                {
                                    var oldColor = Console.ForegroundColor;
                                    Console.ForegroundColor = ConsoleColor.Red;
                                    Console.Error.WriteLine();
                                    Console.Error.WriteLine("[WARNING] Homepath for " + user.Attribute("UserId")?.Value + " is missing. Did you forget to copy the files?");
                                    Console.Error.WriteLine(path ?? "");
                                    Console.Error.WriteLine();
                                    Console.ForegroundColor = oldColor;
                                }
                            }
                        }
                    }


                    {
                        // Every ".decrypted" in the path is removed; for example
                        // "Terminal.xml.decrypted" becomes "Terminal.xml". An existing file with
                        // that name is first renamed to "Terminal.xml.<ticks>.bak", and a file
                        // opened without the suffix is itself moved aside before the new content
                        // is written.
                        var newFilename = filename.Replace(".decrypted", "");

                        if (File.Exists(newFilename))
                            File.Move(newFilename, $"{newFilename}.{DateTime.Now.Ticks}.bak");

                        fusionUsers.Save(newFilename);
                        Console.WriteLine("Encrypted to \"" + newFilename + "\"");
                        Console.WriteLine();

                        if (!skipQuestions)
                        {
                            Console.WriteLine("Press 'O' to open or any other key to continue...");
                            if (Console.ReadKey().Key == ConsoleKey.O)
                                System.Diagnostics.Process.Start("notepad.exe", newFilename);
                        }
                    }
                }
                else
                {
                    // This branch also covers an encrypt-mode file where nothing matched, and
                    // XDocument.Save overwrites any earlier ".decrypted" copy.
                    var newFilename = filename + ".decrypted";
                    fusionUsers.Save(newFilename);
                    Console.WriteLine("Decrypted to \"" + newFilename + "\"");
                    if (!skipQuestions)
                    {
                        Console.WriteLine("Press 'O' to open or any other key to continue...");
                        if (Console.ReadKey().Key == ConsoleKey.O)
                            System.Diagnostics.Process.Start("notepad.exe", newFilename);
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions from load or decryption are reported in red on standard error. A
                // failure raised before the save leaves the file on disk untouched.
                var oldColor = Console.ForegroundColor;
                Console.ForegroundColor = ConsoleColor.Red;
                Console.Error.WriteLine(ex);
                Console.ForegroundColor = oldColor;
                if (!skipQuestions)
                    Console.ReadKey();
            }
        }

        /// <summary>
        /// Works on the element's text rather than an attribute. A non-empty Decrypted attribute is
        /// encrypted into the text and removed, returning true; when decrypting, non-empty text
        /// moves into Decrypted and the text is emptied, returning false. A missing element changes
        /// nothing and returns false.
        /// </summary>
        private static bool EncryptDecryptField(XElement password, XNamespace ns, string fieldName, string entrophy, bool decrypt)
        {
            var id = password.Element(ns.GetName(fieldName));
            if (!string.IsNullOrEmpty(id?.Attribute("Decrypted")?.Value))
            {
                id.SetValue(EncryptPassword(id?.Attribute("Decrypted")?.Value, entrophy));
                id.Attribute("Decrypted")?.Remove();
                return true;
            }

            if (decrypt && !string.IsNullOrEmpty(id?.Value))
            {
                id.SetAttributeValue("Decrypted", DecryptPassword(id.Value, entrophy));
                id.SetValue("");
                return false;
            }

            return false;
        }
    }
}
