/*
 * Runs the protect tool in process by calling its non-public static Main through reflection, with
 * console input and output redirected, and checks what it prints or writes to disk. The facts
 * cover protect and unprotect with an entropy string, two hash modes checked against
 * Crypto.VerifyHash, and file mode on a users file and a connection file.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Evvilix.Sys.Lib.Cryptography;
using Xunit;

namespace SysLib.Tests
{
    /// <summary>
    /// 048 (protect.exe) through its own Main.
    /// </summary>
    public class ToolsTests
    {
        static string Protect(params string[] args)
        {
            // Main is found as NonPublic and Static. Its string[] argument is wrapped in an
            // object[] for Invoke.
            var main = Assembly.Load("protect").GetType("Tools.DpapiConfigTool").GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static);
            var output = new StringWriter();
            // The console streams are global, so they are saved here and restored in finally, even
            // when Main throws.
            var (oldOut, oldError, oldIn) = (Console.Out, Console.Error, Console.In);
            Console.SetOut(output);
            Console.SetError(output);
            // An empty reader makes any prompt read end of input at once instead of waiting for a
            // user.
            Console.SetIn(new StringReader(""));
            try
            {
                main.Invoke(null, new object[] { args });
            }
            finally
            {
                Console.SetOut(oldOut);
                Console.SetError(oldError);
                Console.SetIn(oldIn);
            }
            return output.ToString();
        }

        /// <summary>
        /// Takes the second line of output, which holds the result; Trim removes a trailing
        /// carriage return. Output with fewer than two lines throws.
        /// </summary>
        static string Result(string output) => output.Split('\n')[1].Trim();

        [Fact]
        public void ProtectAndUnprotectRoundTripWithTheSameEntropyOnly()
        {
            var protectedText = Result(Protect("-p", "pass word", "Business"));
            Assert.Equal("pass word", Result(Protect("-u", protectedText, "Business")));
            // Unprotecting with a different entropy string must not return the clear text.
            Assert.DoesNotContain("pass word", Protect("-u", protectedText, "Global"));
        }

        [Fact]
        public void HashesVerifyAsFusionAndShopUsers()
        {
            // -h admin secret gives a hash of "secret"+"admin": the second argument comes first.
            Assert.True(Crypto.VerifyHash("secret" + "admin", Result(Protect("-h", "admin", "secret"))));
            var shopHash = Result(Protect("-z", "Admin", "secret"));
            // -z lowercases the login, so "Admin" is hashed as the SHA of "admin"+"secret".
            Assert.True(Crypto.VerifyHash(Crypto.GetShaHash("admin" + "secret"), shopHash));
        }

        [Fact]
        public void FileModeEncryptsDecryptedPasswordsAndBack()
        {
            // A new folder for each run keeps backup and output files from earlier runs out of the
            // counts below.
            var folder = Path.Combine(Path.GetTempPath(), "protect-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            var users = Path.Combine(folder, "FusionUsers.config");
            var connection = Path.Combine(folder, "eShopConnection.config");
            File.WriteAllText(users, "<UserAdmin><User UserId=\"shop\"><Connections><Connection Adapter=\"eShop\"><SubConnections>" +
                                     "<SubConnection Adapter=\"Business\" DecryptedPassword=\"erp-pw\" /></SubConnections></Connection></Connections></User></UserAdmin>");
            File.WriteAllText(connection, "<FusionConnectionConfig FusionServer=\"localhost\" User=\"shop\" DecryptedPassword=\"web-pw\" />");

            // Two files at once: no questions asked.
            var output = Protect(users, connection);
            Assert.Contains("Encrypted to", output);
            var sub = XDocument.Load(users).Descendants("SubConnection").Single();
            Assert.Null(sub.Attribute("DecryptedPassword"));
            // The connection password was protected with the file's User attribute "shop" as
            // entropy.
            Assert.Equal("web-pw", Result(Protect("-u", XDocument.Load(connection).Root.Attribute("Password").Value, "shop")));
            // The first run leaves one .bak backup per file, two in all.
            Assert.Equal(2, Directory.GetFiles(folder, "*.bak").Length);

            // Run on files that are already encrypted, the tool writes .decrypted copies with the
            // clear passwords restored.
            Protect(users, connection);
            Assert.Equal("erp-pw", XDocument.Load(users + ".decrypted").Descendants("SubConnection").Single().Attribute("DecryptedPassword").Value);
            Assert.Equal("web-pw", XDocument.Load(connection + ".decrypted").Root.Attribute("DecryptedPassword").Value);

            // One new clear-text entry beside an encrypted one: both are saved encrypted.
            var doc = XDocument.Load(users);
            doc.Descendants("SubConnections").Single().Add(new XElement("SubConnection", new XAttribute("Adapter", "Global"), new XAttribute("DecryptedPassword", "global-pw")));
            doc.Save(users);
            Protect(users, connection);
            Assert.All(XDocument.Load(users).Descendants("SubConnection"), s => Assert.Null(s.Attribute("DecryptedPassword")));
        }
    }
}
