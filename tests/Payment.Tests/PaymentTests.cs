using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text.RegularExpressions;
using Galbemex.Payment;
using Galbemex.Payment.Base;
using Galbemex.Payment.Exceptions;
using Galbemex.Payment.Transactions;
using Stubs.Netaxept;
using Stubs.PostenFollowup;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Payment.Tests
{
    /// <summary>
    /// Brings the shipped (plain) configs into this machine's DPAPI-protected form with the
    /// library's own Import, and starts both gateway stand-ins on the ports the configs name.
    /// </summary>
    public sealed class PaymentFixture
    {
        public readonly PostenServer Posten = new PostenServer();
        public readonly NetaxeptServer Netaxept = new NetaxeptServer();
        public readonly string Bin = AppDomain.CurrentDomain.BaseDirectory;

        public PaymentFixture()
        {
            // Walks up from the bin folder to the one holding Evvilix.slnx, whose project folders
            // hold the shipped configs.
            string root = Bin;
            while (!File.Exists(Path.Combine(root, "Evvilix.slnx"))) root = Path.GetDirectoryName(root);
            Galbemex.Payment.Base.Config.GetConfig().Import(Path.Combine(root, "Galbemex.Payment", "Config", "Base.config"));
            Galbemex.Payment.Posten.Config.GetConfig().Import(Path.Combine(root, "Galbemex.Payment.Posten", "Config", "Posten.config"));
            Galbemex.Payment.Bbs.Config.GetConfig().Import(Path.Combine(root, "Galbemex.Payment.Bbs", "Config", "Bbs.config"));
            // Merchant "1001" with "posten-secret" matches the DemoPosten section. The bad-MAC
            // test signs replies with this secret, and the config tests find it in exported files.
            Posten.AddMerchant("1001", "posten-secret");
            Posten.Start(18461);
            Netaxept.AddMerchant("2002", "bbs-token");
            Netaxept.Start(18462, Bin);
            ServicePointManager.ServerCertificateValidationCallback = (s, cert, chain, errors) =>
                cert.GetCertHashString() == Netaxept.Certificate.GetCertHashString();
        }
    }

    public class PaymentTests : IClassFixture<PaymentFixture>
    {
        readonly PaymentFixture fixture;

        public PaymentTests(PaymentFixture fixture)
        {
            this.fixture = fixture;
        }

        /// <summary>
        /// Asserts the connect, so a wrong client name or password fails the test here rather than
        /// at the first command.
        /// </summary>
        static Followup Connect(string client, string password)
        {
            var followup = new Followup();
            Assert.True(followup.Connect(client, password));
            return followup;
        }

        [Fact]
        public void Posten_Sale_confirms_once_and_Refund_credits_what_was_captured()
        {
            // The authorized amount is in hundredths: 10000 is the 100 captured below. The refund
            // of 40 leaves 60 of the captured 100, so a further 70 is refused. The EUR sale raises
            // ConfigException, a different type from the gateway refusals.
            fixture.Posten.AddAuthorized("1001", "P100", "C1", 10000, "NOK", "CARD");
            var followup = Connect("DemoPosten", "posten-client");
            string tid = "P100";
            followup.Sale(100m, "NOK", "CARTID=C1", ref tid);
            Assert.Equal("P100", tid);
            followup.Sale(100m, "NOK", "CARTID=C1", ref tid); // already paid: stops after the query
            followup.Refund(40m, "NOK", "CARTID=C1", ref tid);
            Assert.Throws<ResponseException>(() => followup.Refund(70m, "NOK", "CARTID=C1", ref tid));
            Assert.Throws<ConfigException>(() => followup.Sale(1m, "EUR", "CARTID=C1", ref tid));
            followup.Disconnect();
        }

        [Fact]
        public void Posten_SplitAuth_and_VoidAuthorize_follow_the_transaction_state()
        {
            // P200's payment type takes several partial captures: 20 + 30 uses the whole 50
            // authorized, so 1 more is refused, and so is voiding what is fully captured. P300
            // (CARD) is voided first, and after that it can't be captured.
            fixture.Posten.AddAuthorized("1001", "P200", "C2", 5000, "NOK", "KORTSSDK");
            fixture.Posten.AddAuthorized("1001", "P300", "C3", 5000, "NOK", "CARD");
            var followup = Connect("DemoPosten", "posten-client");
            string tid = "P200";
            followup.Sale(20m, "NOK", "CARTID=C2", ref tid);
            followup.Sale(30m, "NOK", "CARTID=C2", ref tid);
            Assert.Throws<ResponseException>(() => followup.Sale(1m, "NOK", "CARTID=C2", ref tid));
            Assert.Throws<ResponseException>(() => followup.VoidAuthorize(50m, "NOK", "CARTID=C2", ref tid));
            tid = "P300";
            followup.VoidAuthorize(50m, "NOK", "CARTID=C3", ref tid);
            Assert.Throws<ResponseException>(() => followup.Sale(50m, "NOK", "CARTID=C3", ref tid));
            followup.Disconnect();
        }

        [Fact]
        public void Posten_Ping_answers_and_missing_commands_are_not_implemented()
        {
            var followup = Connect("DemoPosten", "posten-client");
            Assert.False(string.IsNullOrEmpty(followup.Ping()));
            string tid = "x";
            // Commands the Posten followup doesn't carry raise CommandException with "not
            // implemented" in the message, before any transaction id is needed.
            var e = Assert.Throws<CommandException>(() => followup.Authorize("4925000000000004", "123", "1229", 1m, "NOK", true, true, "CARTID=1", ref tid));
            Assert.Contains("not implemented", e.Message);
            Assert.Throws<CommandException>(() => followup.VoidSale(1m, "NOK", "CARTID=1", ref tid));
            followup.Disconnect();
        }

        [Fact]
        public void Posten_reply_is_refused_on_bad_MAC_or_status()
        {
            var followup = Connect("DemoPosten", "posten-client");
            Client client = Utilities.GetClient("DemoPosten");
            client.TestMode = true;
            client.Disconnected = true;
            var section = Galbemex.Payment.Posten.Config.GetConfig().GetSection("DemoPosten");
            // Builds a reply whose MAC is the lowercase MD5 of merchant id, version, customer ref,
            // transaction id, status, status code and secret, in that order. Changing the secret
            // or the status gives the three cases below.
            Func<string, string, string> reply = (status, secret) =>
                "Merchant_id=1001&Version=3&Customer_refno=C7&Transaction_id=T7&Status=" + status + "&Status_code=0&MAC=" +
                Utilities.ComputeMd5CheckSum("1001", "3", "C7", "T7", status, "0", secret).ToLowerInvariant();
            try
            {
                string tid = "T7";
                // The correct secret with status "A" passes and keeps tid as T7. The same reply
                // signed with another secret fails the MAC check, and status "E" is refused even
                // with a valid MAC.
                section.Debug.Value = reply("A", "posten-secret");
                followup.VoidAuthorize(1m, "NOK", "CARTID=C7", ref tid);
                Assert.Equal("T7", tid);
                section.Debug.Value = reply("A", "another-secret");
                Assert.Throws<ResponseException>(() => followup.VoidAuthorize(1m, "NOK", "CARTID=C7", ref tid));
                section.Debug.Value = reply("E", "posten-secret");
                Assert.Throws<ResponseException>(() => followup.VoidAuthorize(1m, "NOK", "CARTID=C7", ref tid));
            }
            finally
            {
                followup.Disconnect();
                // Rereads both configs, so later tests see neither the canned reply nor the
                // test-mode client.
                Galbemex.Payment.Posten.Config.GetConfig().GetConfig(true);
                Galbemex.Payment.Base.Config.GetConfig().GetConfig(true);
            }
        }

        [Fact]
        public void Bbs_Sale_captures_and_Void_annuls_through_Netaxept()
        {
            fixture.Netaxept.AddAuthorized("2002", "B100", 20000, "NOK");
            fixture.Netaxept.AddAuthorized("2002", "B200", 5000, "NOK");
            fixture.Netaxept.AddAuthorized("2002", "B300", 10000, "NOK");
            fixture.Netaxept.AddAuthorized("2002", "B400", 1000, "NOK");
            var followup = Connect("DemoBbs", "bbs-client");
            string tid = "B100";
            // 20000 is 200.00. The repeated 200 sale is taken as already settled, while B300's
            // second 60 would bring the total to 120 of the 100 authorized and is refused. Voiding
            // a captured sale, capturing a voided authorization and Ping all fail.
            followup.Sale(200m, "NOK", "KID=123", ref tid);
            followup.Sale(200m, "NOK", "KID=123", ref tid); // already settled: answered locally
            Assert.Throws<ExecuteException>(() => followup.VoidSale(200m, "NOK", "KID=123", ref tid));
            tid = "B200";
            followup.VoidAuthorize(50m, "NOK", "CARTID=9", ref tid);
            Assert.Throws<ExecuteException>(() => followup.Sale(50m, "NOK", "CARTID=9", ref tid));
            tid = "B300";
            followup.Sale(60m, "NOK", "CARTID=10", ref tid);
            Assert.Throws<ExecuteException>(() => followup.Sale(60m, "NOK", "CARTID=10", ref tid));
            Assert.Throws<CommandException>(() => followup.Ping());
            // A changed followup URL is used by the next command, not the first one's endpoint.
            Galbemex.Payment.Bbs.Config.GetConfig().GetSection("DemoBbs").FollowupUrl.Value = "https://127.0.0.1:1/Netaxept.svc";
            tid = "B400";
            try { Assert.Throws<ExecuteException>(() => followup.Sale(10m, "NOK", "CARTID=11", ref tid)); }
            finally { Galbemex.Payment.Bbs.Config.GetConfig().GetConfig(true); }
            followup.Disconnect();
        }

        [Fact]
        public void Connect_checks_client_password_and_roles()
        {
            var followup = new Followup();
            // A password of another client fails the connect and leaves the Followup unconnected,
            // so Ping throws. A good connect writes a trace file in bin/Trace. Connecting twice,
            // or disconnecting twice, throws ExecuteException.
            Assert.False(followup.Connect("DemoPosten", "bbs-client"));
            Assert.Throws<ExecuteException>(() => followup.Ping());
            Assert.True(followup.Connect("DemoPosten", "posten-client"));
            Assert.NotEmpty(Directory.GetFiles(Path.Combine(fixture.Bin, "Trace"), "Trace.DemoPosten.*.txt"));
            Assert.Throws<ExecuteException>(() => followup.Connect("DemoPosten", "posten-client"));
            followup.Disconnect();
            Assert.Throws<ExecuteException>(() => followup.Disconnect());

            string[] roles;
            // The client name is matched without regard to case ("demoposten" finds DemoPosten). A
            // wrong password gives null for both the client and the roles.
            Assert.Equal("DemoPosten", Utilities.VerifyUser("demoposten", "posten-client", out roles).Name);
            Assert.Equal(new[] { "Followup", "Admin" }, roles);
            Assert.Null(Utilities.VerifyUser("DemoBbs", "posten-client", out roles));
            Assert.Null(roles);
        }

        [Fact]
        public void Merchant_is_chosen_by_currency_and_internal_ref_by_name()
        {
            var merchants = new MerchantCollection();
            merchants.Add(new Merchant { Id = "1", Currency = "NOK", Disabled = true });
            merchants.Add(new Merchant { Id = "2", Currency = "SEK,NOK" });
            merchants.Add(new Merchant { Id = "3", Currency = "NOK" });
            // Merchant 1 is disabled and skipped. " nok " is trimmed and matched in any case,
            // inside the list "SEK,NOK", so merchant 2 wins over 3 as the earlier match. No
            // merchant has EUR, which gives null.
            Assert.Equal("2", Utilities.GetMerchant(" nok ", merchants).Id);
            Assert.Null(Utilities.GetMerchant("EUR", merchants));

            var internalRef = new InternalRef("abc&KID=&CARTID=C9&def&cartid=dup");
            // KID is present but empty, so the CARTID fallback answers C9; the later "cartid=dup"
            // does not replace it. With no fallback name, the empty KID gives the unnamed "abc".
            // The unnamed "def" is reached as NAME1, and a reference of only blanks and separators
            // throws ParameterException.
            Assert.Equal("C9", internalRef.GetParameterOrDefault("KID", "CARTID"));
            Assert.Equal("abc", internalRef.GetParameterOrDefault("KID"));
            Assert.Equal("def", internalRef.GetParameter("NAME1"));
            Assert.Throws<ParameterException>(() => new InternalRef(" & "));
        }

        [Fact]
        public void Config_save_export_and_import_keep_secrets_encrypted_on_disk()
        {
            string dir = Path.Combine(fixture.Bin, "Config");
            var posten = Galbemex.Payment.Posten.Config.GetConfig();
            string export = Path.Combine(dir, "Posten.config.roundtrip");
            // Export writes the secret in plain text. Save writes Posten.config without it, while
            // the value in memory stays readable. Import of the export brings back version 3 and
            // the secret, stores them protected again, and leaves a Posten.config.save.* copy.
            posten.Export(export);
            Assert.Contains("posten-secret", File.ReadAllText(export));

            posten.GetSection("DemoPosten").ApiVersion.Value = "4";
            posten.Save();
            Assert.DoesNotContain("posten-secret", File.ReadAllText(Path.Combine(dir, "Posten.config")));
            Assert.Equal("posten-secret", posten.GetSection("DemoPosten").SecretWord.Value);
            posten.GetConfig(true);
            Assert.Equal("4", posten.GetSection("DemoPosten").ApiVersion.Value);

            posten.Import(export);
            posten.GetConfig(true);
            Assert.Equal("3", posten.GetSection("DemoPosten").ApiVersion.Value);
            Assert.Equal("posten-secret", posten.GetSection("DemoPosten").SecretWord.Value);
            Assert.DoesNotContain("posten-secret", File.ReadAllText(Path.Combine(dir, "Posten.config")));
            Assert.NotEmpty(Directory.GetFiles(dir, "Posten.config.save.*"));
        }

        [Fact]
        public void Save_after_import_writes_the_main_config_not_the_import_source()
        {
            var posten = Galbemex.Payment.Posten.Config.GetConfig();
            string source = Path.Combine(fixture.Bin, "Config", "Posten.config.source");
            File.Delete(source);
            // After Import, Save writes the main Posten.config: the source keeps its plain secret,
            // and version 5 is read back from the main file. The old version is saved back at the
            // end, because later tests share this config.
            posten.Export(source);
            posten.Import(source);
            string version = posten.GetSection("DemoPosten").ApiVersion.Value;
            posten.GetSection("DemoPosten").ApiVersion.Value = "5";
            posten.Save();
            Assert.Contains("posten-secret", File.ReadAllText(source));
            posten.GetConfig(true);
            Assert.Equal("5", posten.GetSection("DemoPosten").ApiVersion.Value);
            posten.GetSection("DemoPosten").ApiVersion.Value = version;
            posten.Save();
        }

        static string RunConsole(string input)
        {
            // Runs the console program in this process by calling its non-public static Main
            // through reflection. Each line of input answers one prompt. The finally block puts
            // the real console back even when Main throws, so later test output isn't swallowed.
            MethodInfo main = Assembly.Load("Payment.Console").GetType("Galbemex.Payment.Console.Program")
                                      .GetMethod("Main", BindingFlags.Static | BindingFlags.NonPublic);
            TextReader oldIn = Console.In;
            TextWriter oldOut = Console.Out;
            var output = new StringWriter();
            Console.SetIn(new StringReader(input));
            Console.SetOut(output);
            try { main.Invoke(null, new object[] { new string[0] }); }
            finally { Console.SetIn(oldIn); Console.SetOut(oldOut); }
            return output.ToString();
        }

        [Fact]
        public void Console_logs_in_encrypts_decrypts_exports_and_imports()
        {
            // After login, menu choices 1 to 4 encrypt, decrypt, export and import, and 0 ends.
            // The blob encrypted as DemoPosten is decrypted as DemoBbs and by Utilities.Decrypt.
            // The 14-digit stamp names the exported copy of each of the three configs, and
            // importing it by that stamp keeps DemoBbs verifiable.
            Assert.Contains("Client name or password not valid", RunConsole("DemoPosten\nwrong\n"));

            string lic = Path.Combine(fixture.Bin, "Payment.lic");
            string blob = Regex.Match(RunConsole("DemoPosten\nposten-client\n1\nsecret text\n#FILE\n" + lic + "\n0\n"), @"Encrypted data: (\S+)").Groups[1].Value;
            Assert.Equal("secret text", Utilities.Decrypt(blob));
            Assert.Contains("Decrypted data: secret text", RunConsole("DemoBbs\nbbs-client\n2\n" + blob + "\n#FILE\n" + lic + "\n0\n"));

            string stamp = Regex.Match(RunConsole("DemoPosten\nposten-client\n3\n0\n"), @"Date/Time: (\d{14})").Groups[1].Value;
            foreach (string name in new[] { "Base", "Bbs", "Posten" })
                Assert.True(File.Exists(Path.Combine(fixture.Bin, "Config", name + ".config." + stamp)));
            Assert.Contains("Config files imported", RunConsole("DemoPosten\nposten-client\n4\n" + stamp + "\n0\n"));
            string[] roles;
            Assert.NotNull(Utilities.VerifyUser("DemoBbs", "bbs-client", out roles));
        }
    }
}
