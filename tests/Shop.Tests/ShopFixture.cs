using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web.Hosting;
using Evvilix.eShop.Lib.Configuration;
using Evvilix.Fusion.Lib;
using Evvilix.Stubs.Smtp;
using Evvilix.Sys.Lib.Messaging;
using Evvilix.Sys.Lib.Xml;
using Xunit;

// One shop at a time: the Business and the Global shop's application domains do not run side by side.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Shop.Tests
{
    /// <summary>
    /// The shop as start-shop.sh assembles it, on ports of its own: the SQL Server stand-in with the Business ERP's
    /// seed, the SMTP stand-in, the Fusion server (043) with the eShop (034) and Business (044) adapters in a fresh
    /// folder, a shop made through eShop.System/CreateEshop, and a web root (040's Site/, bin/ = this output folder)
    /// in which an ASP.NET application domain runs the shop's libraries (<see cref="ShopHost"/>).
    /// The adapter's License folder gets a file that is no licence: every licence check refuses.
    /// </summary>
    public class ShopFixture : IDisposable
    {
        public const string AdminPassword = "Admin.pw.1", Sa = "Evvilix.sa.1";
        private readonly FusionServer m_server;
        private readonly string m_work, m_lastActor, m_globalDb;

        public ShopFixture() : this(false) { }

        /// <summary>
        /// With global, the shop is made with the Global ERP: the Global adapter (045) and the Global server stand-in
        /// (stubs/GlobalServer) in the Fusion server's folder, the company "Demo AS" on a database of its own seeded
        /// from stubs/GlobalErp (other test assemblies reseed GlobalDemo).
        /// </summary>
        protected ShopFixture(bool global)
        {
            string bin = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/'), repo = FusionServer.Repo();
            FusionServer.Run("bash '" + repo + "/stubs/SqlServer/start.sh' >/dev/null");
            ClientName = (global ? "GlobT" : "ShopT") + Guid.NewGuid().ToString("N").Substring(0, 6);
            if (global)
            {
                m_globalDb = ClientName + "Erp";
                FusionServer.Run("sed 's/GlobalDemo/" + m_globalDb + "/g' '" + repo + "/stubs/GlobalErp/seed.sql' | mariadb --protocol=socket -uroot --default-character-set=utf8mb4");
                Directory.CreateDirectory("/tmp/globaldemo-docs"); // the document the seed links to H-100
                File.WriteAllText("/tmp/globaldemo-docs/ds-h-100.pdf", "pdf");
            }
            else
            {
                FusionServer.Run("mariadb --protocol=socket -uroot -e 'USE F0001' 2>/dev/null || bash '" + repo + "/stubs/BusinessErp/seed.sh'");
                m_lastActor = Sql("SELECT MAX(ActNo) FROM F0001.Actor");
                Directory.CreateDirectory("/tmp/business-erp-docs"); // the document the seed links to HAM100
                File.WriteAllText("/tmp/business-erp-docs/ham100.pdf", "%PDF");
            }

            m_work = Path.Combine(Path.GetTempPath(), "shop-tests-" + Guid.NewGuid().ToString("N").Substring(0, 8));
            string fusion = Path.Combine(m_work, "fusion");
            Directory.CreateDirectory(fusion);
            foreach (string part in global ? new[] { "Evvilix.Fusion.Service", "Evvilix.eShop.Adapter", "Evvilix.Integration.Global.Adapter", "stubs/GlobalServer" }
                : new[] { "Evvilix.Fusion.Service", "Evvilix.eShop.Adapter", "Evvilix.Integration.Business.Adapter" })
                FusionServer.Run("cp -rn '" + repo + "/" + part + "/bin/Debug/.' '" + fusion + "/'");
            File.WriteAllText(Path.Combine(fusion, "eShop.adapter", "License", "evvilix.zlic"), "no licence");
            if (global)
                FusionServer.Run("sed -i 's/\"GlobalDemo\"/\"" + m_globalDb + "\"/' '" + fusion + "/Global_Srv.config'");

            Smtp = new SmtpStub(0, Path.Combine(m_work, "mails"));
            Port = FusionServer.FreePort(0);
            m_server = new FusionServer(fusion, Port, Smtp.Port, ready: "(S)tats");

            IMessage created;
            // This process's client, and the shop's in the web domain, try the server's port first (one fixture at a time here).
            lock (typeof(ShopFixture))
            {
                FusionClient.FusionPorts[0] = Port;
                var client = new FusionClient("localhost");
                Assert.True(client.Connect() && client.Logon("Administrator", ""), Output);
                var body = new MessageBody();
                foreach (var (name, value) in new[] { ("erp", global ? "Global" : "Business"), ("name", ClientName), ("url", "http://localhost/"), ("fullname", "Test Shop"),
                    ("email", "admin@shop.example"), ("storeemail", "shop@shop.example"), ("storename", "Test Shop"), ("adminpassword", AdminPassword),
                    ("dbconnectionserver", "127.0.0.1,1433"), ("dbconnectionlogin", "sa"), ("dbconnectionpassword", Sa), ("dbconnectionname", global ? m_globalDb : "F0001"),
                    ("zpiderdbserver", "127.0.0.1,1433"), ("zpiderdblogin", "sa"), ("zpiderdbpassword", Sa) })
                    body[name] = value;
                if (global)
                    foreach (var (name, value) in new[] { ("globalserver", "localhost"), ("globalcompany", "Demo AS"), ("globallogin", "sa"), ("globalpassword", Sa), ("globaldbowner", "dbo") })
                        body[name] = value;
                created = client.SendRequestMessage(body, "eShop.System", "CreateEshop", 360000);
                Assert.True(created?.Body?["installsuccess"] as string == "true", created?.Head.ErrorMessage + Output);
                client.Disconnect();
            }

            WebRoot = Path.Combine(m_work, "web");
            FusionServer.Run("cp -r '" + repo + "/Evvilix.eShop.Web.eShop/Site/.' '" + WebRoot + "/' && ln -s '" + bin + "' '" + WebRoot + "/bin'");
            new ConfigFile<FusionConnectionConfig>(Path.Combine(WebRoot, "Config", "eShopConnection.config")).SaveConfiguration(
                new FusionConnectionConfig { FusionServer = "localhost", User = (string)created.Body["userid"], PlainTextPassword = (string)created.Body["password"] });
            Host = (ShopHost)ApplicationHost.CreateApplicationHost(typeof(ShopHost), "/", WebRoot);
            // The web user of an ERP customer: Business customer 10001 (actor 1001), Global customer 10001 (actor 1000010001, as
            // the eShop adapter's import numbers a Global customer's actor).
            if (global)
                Host.Start(Port, AdminPassword, "http://localhost/", "nordic", "Nordic Tools AS", 10001, 1000010001, "post@nordictools.no");
            else
                Host.Start(Port, AdminPassword, "http://localhost/", "byggnord", "Byggmakker Nord AS", 10001, 1001, "post@byggnord.no");
        }

        public int Port { get; }
        public string ClientName { get; }
        public string WebRoot { get; }
        public SmtpStub Smtp { get; }
        public ShopHost Host { get; }
        public string Output => m_server.Output;

        /// <summary>Runs a job (a lambda without captured variables) in the shop's application domain; returns ShopHost.Result.</summary>
        public string Run(CrossAppDomainDelegate job) => Host.Run(job);

        /// <summary>The mail to an address that holds the text (base64 parts decoded), waited for up to 20 s.</summary>
        public string Mail(string to, string text)
        {
            for (var end = DateTime.Now.AddSeconds(20); DateTime.Now < end; Thread.Sleep(200))
            {
                string mail = Directory.GetFiles(Smtp.Folder, "*.eml").Select(File.ReadAllText).Where(m => m.Contains("X-Envelope-To: " + to))
                    .Select(m => m + string.Concat(Regex.Matches(m, "(?m)^([A-Za-z0-9+/=]{40,}\\r?\\n)+").Cast<Match>()
                        .Select(b => Encoding.UTF8.GetString(Convert.FromBase64String(b.Value.Replace("\\r", "").Replace("\\n", ""))))))
                    .FirstOrDefault(m => m.Contains(text));
                if (mail != null) return mail;
            }
            return null;
        }

        /// <summary>Runs SQL on MariaDB as its root; returns the first column of the output.</summary>
        internal static string Sql(string sql)
        {
            using (var process = Process.Start(new ProcessStartInfo("mariadb", "--protocol=socket -uroot -N -e \"" + sql + "\"") { UseShellExecute = false, RedirectStandardOutput = true }))
            {
                string output = process.StandardOutput.ReadToEnd().Trim();
                process.WaitForExit();
                return output;
            }
        }

        public void Dispose()
        {
            try
            {
                AppDomain.Unload(Host.Domain);
            }
            finally
            {
                m_server.Dispose();
                Smtp.Dispose();
                FusionServer.Run("rm -rf '" + m_work + "'");
                // The shop's database and login go, and so do the ERP customers and contacts its users made.
                Sql("DROP DATABASE IF EXISTS " + ClientName + "; DROP USER IF EXISTS 'z" + ClientName + "'@'%'; " +
                    (m_globalDb != null ? "DROP DATABASE IF EXISTS " + m_globalDb : "DELETE FROM F0001.Actor WHERE ActNo > " + m_lastActor));
            }
        }
    }

    /// <summary>The shop made with the Global ERP.</summary>
    public sealed class GlobalShopFixture : ShopFixture
    {
        public GlobalShopFixture() : base(true) { }
    }

    [CollectionDefinition("shop")]
    public class ShopCollection : ICollectionFixture<ShopFixture> { }

    [CollectionDefinition("globalshop")]
    public class GlobalShopCollection : ICollectionFixture<GlobalShopFixture> { }
}
