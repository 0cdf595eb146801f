/*
 * Builds and runs a whole shop for the plug-in tests: the PluginShop collection fixture walks up
 * to the repository root, starts the Klarna, Clerk, CreditSafe and Netaxept stubs and makes the
 * shop's runtime trust the Netaxept stub's certificate. It then starts the shop with a build,
 * installs the plug-ins through the admin pages, seeds web users by SQL, writes module settings
 * and templates through the Fusion server, and restarts the shop without a build so the plug-ins
 * take part. Tests reach the shop through Admin, Front, Sql and Mails, and Dispose stops the shop
 * and then the stubs.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Evvilix.eShop.Lib.Configuration;
using Evvilix.Fusion.Lib;
using Evvilix.Stubs.Clerk;
using Evvilix.Stubs.CreditSafe;
using Evvilix.Stubs.Klarna;
using Evvilix.Sys.Lib.Messaging;
using Evvilix.Sys.Lib.Xml;
using Stubs.Netaxept;
using Xunit;

namespace Plugins1.Tests
{
    /// <summary>
    /// The whole shop as start-shop.sh starts it, on ports of its own, with the plug-ins 008-019 installed from the
    /// admin's plug-in page and their stand-ins (Klarna, Clerk, Netaxept) in this process. Their settings are module
    /// properties of the shop's configuration, saved through the Fusion server as the admin saves them.
    /// No licence exists: a customer's logon meets the licence check. The jobs behind it are entered by web users in
    /// the group Administrators, which the check lets through: the customer "kunde2" and the guest (LoginMode 1).
    /// </summary>
    public sealed class PluginShop : IDisposable
    {
        /// <summary>
        /// Fixed ports that the stubs listen on and that Script and Configure hand to the shop.
        /// </summary>
        public const int Port = 18533, SmtpPort = 2533, KlarnaPort = 18534, CreditSafePort = 18535, ClerkPort = 18537, NetaxeptPort = 18462;
        public const string AdminPassword = "Admin.pw.1", Name = "Plugins1Tests";
        readonly string repo, work;

        public PluginShop()
        {
            repo = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(repo, "Evvilix.slnx"))) repo = Path.GetDirectoryName(repo.TrimEnd('/'));
            Browser.Site = $"http://127.0.0.1:{Port}/";
            // A fresh temporary directory per run, named with the first 8 hex characters of a new
            // Guid, holds the shop's files and its mails.
            work = Path.Combine(Path.GetTempPath(), "plugins1-shop-" + Guid.NewGuid().ToString("N").Substring(0, 8));
            Klarna = new KlarnaStub(KlarnaPort, "kuser", "kpass");
            Clerk = new ClerkStub(ClerkPort, "pubkey", "SKR200", "HAM100", "NOSUCH");
            CreditSafe = new CreditSafeStub(CreditSafePort, "csuser", "cspass", Path.Combine(repo, "stubs", "CreditSafe", "companies.json"));
            Netaxept.AddMerchant("12002835", "Netaxept-token");
            string certificates = Path.Combine(repo, "stubs", "Netaxept", "bin", "Debug");
            Netaxept.Start(NetaxeptPort, certificates);
            // The shop's Mono trusts the stand-in's own certificate (as Galbemex/run-site.sh does).
            Process.Start("cert-sync", $"--quiet --user '{certificates}/netaxept-standin.pem'").WaitForExit();
            try
            {
                Start(true);
                var admin = Admin();
                // A successful install answers with a 302 redirect; any other status fails the
                // fixture.
                foreach (var plugin in new[] { "Plugin-AgentLogin", "Plugin-Api-JwtAuthentication", "Plugin-Clerk", "Plugin-CreditSafe",
                    "Plugin-GoogleTagManager", "NetsReponsePage", "Plugin-Payment-KlarnaCheckout" })
                    Assert.Equal(302, admin.Post($"z-admin/Plugins/{plugin}/install", "").Status);
                // Passwords are stored as Shop.LogonHash of login and password, the same hash
                // Front posts. The statement seeds kunde1 as a customer, lockedadmin as a locked
                // administrator and kunde2 as an administrator with an address.
                Sql("UPDATE WebUser SET UserGroups = 'Administrators' WHERE LoginId = 'guest';" +
                    "INSERT INTO WebUser (WebUserNo, ParentWebUserNo, Name, LoginId, Password, UserGroups, Address, IsDisabledYesNo, IsLockedYesNo, ActorNo, CustomerNo, ImportProfile, LockForErp) VALUES " +
                    $"(10, 0, 'Byggmakker Nord AS', 'kunde1', '{Shop.LogonHash("kunde1", "Kunde.pw.1")}', 'Customers', NULL, 0, 0, 1001, 10001, 0, NULL)," +
                    $"(11, 0, 'Locked', 'lockedadmin', '{Shop.LogonHash("lockedadmin", "Locked.pw.1")}', 'Administrators', NULL, 0, 0, NULL, NULL, 0, 1)," +
                    $"(12, 0, 'Svensk Bygg AB', 'kunde2', '{Shop.LogonHash("kunde2", "Kunde.pw.2")}', 'Administrators', " +
                    "'<WebUserAddress Name=\"Svensk Bygg AB\" Address1=\"Kungsgatan 3\" ZipCode=\"11156\" Place=\"Stockholm\" Email=\"info@svenskbygg.se\" />', 0, 0, 1004, 10004, 0, NULL)");
                // Opening of an agent-login include, reused four times in the ZAGENT template with
                // different CustomerNo, ActorNo and Permanent attributes.
                string agent = "<z:include control=\"~/Plugins/Plugin.AgentLogin/hash_login.ascx\" ";
                // Points the plug-ins at the stubs' ports with the credentials the stubs were
                // built with.
                Configure(
                    ("CLERK", "CLERK_PUBLIC_KEY", "pubkey"), ("CLERK", "API_URL", $"http://127.0.0.1:{ClerkPort}/v2/"),
                    ("KLARNA", "Username", "kuser"), ("KLARNA", "Password", "kpass"), ("KLARNA", "ErpCustomerNo", "10001"),
                    ("GOOGLE_TAG_MANAGER", "GA_ID", "GTM-P1"),
                    ("CREDITSAFE", "username", "csuser"), ("CREDITSAFE", "password", "cspass"), ("CREDITSAFE", "creditEvalField", "PositionDescription"),
                    ("CREDITSAFE", "api_url", $"http://127.0.0.1:{CreditSafePort}/v1/"),
                    ("CREDITSAFE", "register_url", $"http://127.0.0.1:{CreditSafePort}/enhetsregisteret/api/underenheter/"),
                    ("newuser", "webattribute", "CompanyNumber"),
                    ("ZAGENT", "template", $"<div id=\"agent\">{agent}CustomerNo=\"10004\" /> {agent}CustomerNo=\"10004\" Permanent=\"true\" /> " +
                        $"{agent}ActorNo=\"1004\" Permanent=\"true\" /> {agent}CustomerNo=\"10001\" Permanent=\"true\" /></div>"),
                    ("ZCLERK", "template", "<div id=\"clerk\"><z:foreach alias=$z:plugin[clerk.popular];><span class=\"rec\">$z:value[popular.Number];</span></z:foreach></div>"));
                // The installed plug-ins take part from the next start on.
                Script("stop");
                // Restarts without SHOP_BUILD, reusing the build made by the first start.
                Start(false);
            }
            catch
            {
                // A fixture whose constructor throws is never disposed by xUnit, so the shop and
                // the stubs are stopped here before the error is rethrown.
                Dispose();
                throw;
            }
        }

        public KlarnaStub Klarna { get; }
        public ClerkStub Clerk { get; }
        public CreditSafeStub CreditSafe { get; }
        public NetaxeptServer Netaxept { get; } = new NetaxeptServer();
        public string Work => work;

        void Start(bool build)
        {
            // The start script's output is the assertion message, so a failed start shows why.
            string output = Script("", build);
            Assert.True(output.Contains("The shop runs"), output);
        }

        /// <summary>
        /// Every call passes the same environment; only SHOP_BUILD changes, to 1 when build is set.
        /// An empty argument starts the shop and "stop" stops it.
        /// </summary>
        string Script(string argument, bool build = false) => Shop.Script(repo, argument, ("SHOP_DIR", work), ("SHOP_PORT", Port.ToString()),
            ("SMTP_PORT", SmtpPort.ToString()), ("SHOP_NAME", Name), ("SHOP_ADMIN_PASSWORD", AdminPassword), ("SHOP_BUILD", build ? "1" : "0"),
            ("KLARNA_BASE_URL", $"http://127.0.0.1:{KlarnaPort}/"), ("MONO_MANAGED_WATCHER", "disabled"));

        /// <summary>Runs SQL on the shop's database (MariaDB behind the SQL Server stand-in) and returns what it prints.</summary>
        public string Sql(string sql)
        {
            // -N leaves out column names, so a query's printed result is just its values.
            var start = new ProcessStartInfo("mariadb", "--protocol=socket -uroot -N " + Name)
            {
                UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true,
            };
            using (var process = Process.Start(start))
            {
                process.StandardInput.Write(sql);
                // Closing stdin lets the client reach end of input and exit.
                process.StandardInput.Close();
                // Output is read to the end before WaitForExit, so a full pipe cannot block the
                // client.
                string text = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return text.Trim();
            }
        }

        /// <summary>
        /// Sets module properties, the general settings LoginMode 1 (guests), makes templates (property "template":
        /// the template's text, saved in the Templates file area under the module's lower-case name) and adds web
        /// attributes (property "webattribute": its name).
        /// </summary>
        void Configure(params (string Module, string Property, string Value)[] settings)
        {
            var connection = new ConfigFile<FusionConnectionConfig>(Path.Combine(work, "web", "Config", "eShopConnection.config")).LoadConfiguration();
            var client = new FusionClient("localhost");
            Assert.True(client.Connect() && client.Logon(connection.User, connection.PlainTextPassword), client.Errors.LatestErrorString);
            // Loads the shop's configuration through the Fusion server; all settings are then
            // changed on this one object and saved once at the end.
            var config = (eShopConfiguration)client.SendRequestMessage(new MessageBody { ["working"] = false }, "eShop.Configuration", "GetConfiguration", 100000).Body["config"];
            config.GeneralConfiguration.LoginMode = 1;
            foreach (var (name, property, value) in settings)
            {
                // A module named in the settings but missing from the configuration is added
                // empty.
                if (!(config.Modules[name] is Module module))
                    config.Modules.Add(module = new Module(name, ""));
                // The template text is uploaded as <module>.htx to the Templates area and then
                // bound to the module as an HTX implementation of that name.
                if (property == "template")
                {
                    var attachments = new MessageAttachments();
                    var file = new StreamAttachment(name.ToLower() + ".htx", new MemoryStream(Encoding.UTF8.GetBytes(value)), true);
                    file["name"] = name.ToLower();
                    file["doctype"] = "text";
                    attachments.AddAttachment(file);
                    var body = new MessageBody { ["repository"] = config.GeneralConfiguration.Repository, ["filearea"] = "Templates" };
                    Assert.Equal(0, client.SendRequestMessage(body, "Fusion.Files", "PutFiles", 60000, attachments).Head.ErrorCode);
                    module.Implementations.Add(new ModuleImplementation { Type = ImplementationType.HTX, FileName = name.ToLower(), Description = "" });
                }
                else if (property == "webattribute")
                    module.WebAttributes.Add(new WebAttribute(value));
                else
                {
                    // Removing before adding replaces an existing value, so a property given twice
                    // keeps the last value.
                    if (module.Props.ContainsKey(property)) module.Props.RemoveKey(property);
                    module.Props.Add(new Property(property, value) { DataType = "string", StringValue = value });
                }
            }
            // Sends the whole changed configuration back; a non-zero error code fails the fixture.
            var saved = client.SendRequestMessage(new MessageBody { ["working"] = false, ["config"] = config }, "eShop.Configuration", "SaveConfiguration", 100000);
            Assert.Equal(0, saved.Head.ErrorCode);
            client.Disconnect();
        }

        public Browser Admin() => Shop.Admin(AdminPassword);

        /// <summary>A browser session logged on through the front's logon form (the password's hash, as scripts/shahash.js posts it).</summary>
        public Browser Front(string loginId, string password, string expectedLocation)
        {
            var browser = new Browser();
            browser.Get("login.aspx");
            // Posts the hash as the logon form does and checks that the redirect ends at the
            // expected page.
            var logon = browser.Post("main.aspx", "userid=" + loginId + "&pwd=" + WebUtility.UrlEncode(Shop.LogonHash(loginId, password)));
            Assert.EndsWith(expectedLocation, logon.Location);
            return browser;
        }

        /// <summary>The mails the SMTP stand-in received.</summary>
        public string[] Mails() => Directory.Exists(Path.Combine(work, "mails")) ? Directory.GetFiles(Path.Combine(work, "mails"), "*.eml").Select(File.ReadAllText).ToArray() : new string[0];

        public void Dispose()
        {
            // The shop is stopped first, then the stubs it was using.
            Script("stop");
            Klarna.Dispose();
            Clerk.Dispose();
            CreditSafe.Dispose();
            Netaxept.Stop();
        }
    }

    /// <summary>
    /// Test classes marked with the "plugin shop" collection share one PluginShop, built once and
    /// disposed after the last of them.
    /// </summary>
    [CollectionDefinition("plugin shop")]
    public class PluginShopCollection : ICollectionFixture<PluginShop> { }
}
