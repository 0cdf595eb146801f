/*
 * Runs an admin console that first checks a login and then loops over a numeric task menu until an
 * exit choice. The tasks either encrypt or decrypt a string with a salt through Utilities, or
 * export and import the Base, Bbs and Posten config sections. Export and Import build the same
 * file names: the configuration directory, the section file name, and a yyyyMMddHHmmss stamp as an
 * extra extension. The stamp that Export prints is therefore what Import must be given. Any
 * exception from a task ends the session, prints its message and waits for Enter.
 */
using System;
using System.IO;
using Galbemex.Payment.Base;

namespace Galbemex.Payment.Console {
    class Program {
        /// <summary>
        /// These task codes are printed by ChooseTask and matched in Main, and EXIT also serves as
        /// the fallback for input that cannot be parsed.
        /// </summary>
        const int EXIT = 0;
        const int ENCRYPT = 1;
        const int DECRYPT = 2;
        const int EXPORT = 3;
        const int IMPORT = 4;

        static void Main(string[] args) {
            try {
                if (Login()) {
                    for (;;) {
                        int task = ChooseTask();
                        switch (task) {
                            case ENCRYPT:
                                Encrypt();
                                break;
                            case DECRYPT:
                                Decrypt();
                                break;
                            case EXPORT:
                                Export();
                                break;
                            case IMPORT:
                                Import();
                                break;
                            // Any number other than 1 to 4 returns from Main, including EXIT and
                            // input that cannot be parsed, and control still reaches the closing
                            // key prompt.
                            default:
                                return;
                        }
                    }
                }
                else {
                    System.Console.WriteLine();
                    System.Console.WriteLine("Client name or password not valid");
                }
            }
            catch (Exception e) {
                System.Console.WriteLine();
                System.Console.WriteLine(e.Message);
            }
            System.Console.Write("Press any key to continue...");
            System.Console.ReadLine();
        }

        static bool Login() {
            System.Console.WriteLine("LOGIN");
            System.Console.Write("Client name: ");
            string clientName = System.Console.ReadLine();
            System.Console.Write("Client password: ");
            string clientPassword = System.Console.ReadLine();
            string[] roles;
            // VerifyUser fills roles, but nothing here reads it.
            Client client = Utilities.VerifyUser(clientName, clientPassword, out roles);
            if (client == null) {
                // When VerifyUser returns null, login still succeeds only if GetEnabledClients
                // reports zero and the SHA-1 checksums of both name and password equal this one
                // fixed value.
                if (Utilities.GetEnabledClients() == 0 && Utilities.ComputeSHA1CheckSum(clientName).Equals("D0F8A8D57972616333AE639469273FA315EE86B4") && Utilities.ComputeSHA1CheckSum(clientPassword).Equals("D0F8A8D57972616333AE639469273FA315EE86B4")) {
                    return true;
                }
                return false;
            }
            return true;
        }

        static int ChooseTask() {
            System.Console.WriteLine();
            System.Console.WriteLine("TASKS");
            System.Console.WriteLine("{0}: Exit application", EXIT);
            System.Console.WriteLine("{0}: DPAPI encryption", ENCRYPT);
            System.Console.WriteLine("{0}: DPAPI decryption", DECRYPT);
            System.Console.WriteLine("{0}: Export config files", EXPORT);
            System.Console.WriteLine("{0}: Import config files", IMPORT);
            System.Console.WriteLine();
            System.Console.Write("Choose task: ");
            try {
                // Convert.ToInt32 returns 0 (EXIT) for null, which happens when input ends, and
                // throws on non-numeric text, which the catch also maps to EXIT.
                return Convert.ToInt32(System.Console.ReadLine());
            }
            catch {
                return EXIT;
            }
        }

        static void Encrypt() {
            System.Console.Write("Data to encrypt: ");
            string text = System.Console.ReadLine();
            System.Console.Write("Salt: ");
            string salt = System.Console.ReadLine();
            // Typing "#FILE" as the salt asks for a path, and the file's whole text becomes the
            // salt, including any trailing newline.
            if (salt.Equals("#FILE")) {
                System.Console.Write("Read file: ");
                salt = System.Console.ReadLine();
                using (StreamReader reader = new StreamReader(salt)) {
                    salt = reader.ReadToEnd();
                }
            }
            string base64 = Utilities.Encrypt(text, salt);
            System.Console.WriteLine("Encrypted data: {0}", base64);
        }

        static void Decrypt() {
            System.Console.Write("Data to decrypt: ");
            string text = System.Console.ReadLine();
            System.Console.Write("Salt: ");
            string salt = System.Console.ReadLine();
            // Salt handling here is the same as in Encrypt, including the "#FILE" route.
            if (salt.Equals("#FILE")) {
                System.Console.Write("Read file: ");
                salt = System.Console.ReadLine();
                using (StreamReader reader = new StreamReader(salt)) {
                    salt = reader.ReadToEnd();
                }
            }
            string decryptedText = Utilities.Decrypt(text, salt);
            System.Console.WriteLine("Decrypted data: {0}", decryptedText);
        }

        static void Export() {
            System.Console.WriteLine();
            System.Console.WriteLine("EXPORT");
            // The stamp has fourteen digits from year down to second, so Base.config becomes
            // Base.config.<stamp> next to the other two files.
            string dateTime = DateTime.Now.ToString("yyyyMMddHHmmss");
            // The ConfigurationDirectory setting is joined to the application path, and
            // Path.Combine keeps just the setting if it is an absolute path.
            string directory = Path.Combine(Utilities.GetApplicationPath(), PaymentConfig.GetConfig().GetAppSetting("ConfigurationDirectory"));
            Base.Config.GetConfig().Export(string.Format("{0}.{1}", Path.Combine(directory, "Base.config"), dateTime));
            Bbs.Config.GetConfig().Export(string.Format("{0}.{1}", Path.Combine(directory, "Bbs.config"), dateTime));
            Posten.Config.GetConfig().Export(string.Format("{0}.{1}", Path.Combine(directory, "Posten.config"), dateTime));
            System.Console.WriteLine("Config files exported to config directory");
            System.Console.WriteLine("NB: Keep these files private (sensitive data not encrypted)");
            System.Console.WriteLine("Date/Time: {0}", dateTime.ToString());
            System.Console.WriteLine("The Date/Time should be specified when importing these files");
        }

        static void Import() {
            System.Console.WriteLine();
            System.Console.WriteLine("IMPORT");
            System.Console.Write("Date/Time: ");
            string dateTime = System.Console.ReadLine();
            string directory = Path.Combine(Utilities.GetApplicationPath(), PaymentConfig.GetConfig().GetAppSetting("ConfigurationDirectory"));
            // The typed stamp is used as given, so it must match the one Export printed, because
            // the same stamp is applied to all three file names.
            Base.Config.GetConfig().Import(string.Format("{0}.{1}", Path.Combine(directory, "Base.config"), dateTime));
            Bbs.Config.GetConfig().Import(string.Format("{0}.{1}", Path.Combine(directory, "Bbs.config"), dateTime));
            Posten.Config.GetConfig().Import(string.Format("{0}.{1}", Path.Combine(directory, "Posten.config"), dateTime));
            System.Console.WriteLine("Config files imported from config directory");
            System.Console.WriteLine("Previous configuration saved in config directory");
            System.Console.WriteLine("NB: Keep these files private (sensitive data not encrypted)");
        }
    }
}
