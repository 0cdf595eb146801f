using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Evvilix.Fusion.Lib;
using Evvilix.Stubs.Smtp;
using Evvilix.Sys.Lib.Messaging;
using Xunit;
using static Tests.Shared.FusionServer;

namespace eShop.Tests
{
    /// <summary>
    /// The SQL Server stand-in with the Business ERP's seed, and the Fusion server (043) running from
    /// this output folder in a fresh working folder, where MEF finds the eShop (034) and Business (044)
    /// adapters; mail goes to the SMTP stand-in. One eShop is created through eShop.System/CreateEshop
    /// the way the setup wizard asks for it. The adapter's License folder gets a file that is no
    /// licence, so the creation's copy step runs and every licence check refuses.
    /// </summary>
    public sealed class ShopFixture : IDisposable
    {
        public const string SqlServer = "127.0.0.1,1433", SaPassword = "Evvilix.sa.1", AdminPassword = "Admin.pw.1";
        private readonly FusionServer m_server;

        public ShopFixture()
        {
            string bin = AppDomain.CurrentDomain.BaseDirectory, repo = Repo();
            Run("bash '" + Path.Combine(repo, "stubs", "SqlServer", "start.sh") + "'");
            Run("mariadb --protocol=socket -uroot -e 'USE F0001' 2>/dev/null || bash '" + Path.Combine(repo, "stubs", "BusinessErp", "seed.sh") + "'");

            string work = Path.Combine(Path.GetTempPath(), "eshop-tests-" + Guid.NewGuid().ToString("N").Substring(0, 8));
            Copy(bin, work, "Config", "business.adapter/Config", "eShop.adapter/Config");
            NoLicence(work);
            Smtp = new SmtpStub(0, Path.Combine(work, "Mails"));
            // A port outside the list other clients try, so no other test's client reaches this server.
            Port = FreePort(0);
            m_server = new FusionServer(work, Port, Smtp.Port, bin);

            Client = new FusionClient("localhost");
            typeof(FusionClient).GetProperty("DestinationFusionServer").SetValue(Client, Transport.Connect("localhost", Port, ConnectionEncryption.None, ConnectionFormatter.Binary));
            Assert.True(Client.Connect(), Output);
            Admin();

            ClientName = "Shop" + Guid.NewGuid().ToString("N").Substring(0, 6);
            Created = Client.SendRequestMessage(Body(
                "erp", "Business", "name", ClientName, "url", "http://localhost:8080/", "fullname", "Test Shop",
                "email", "admin@shop.example", "storeemail", "shop@shop.example", "storename", "Test Shop", "adminpassword", AdminPassword,
                "dbconnectionserver", SqlServer, "dbconnectionlogin", "sa", "dbconnectionpassword", SaPassword, "dbconnectionname", "F0001",
                "zpiderdbpassword", SaPassword), "eShop.System", "CreateEshop", 300000);
            Assert.NotNull(Created);
            UserId = "eShop." + ClientName;
            UserPassword = Created.Body["password"] as string;
            Home = Path.Combine(work, "Users", UserId + ".user", "eShop");
        }

        public string WorkDir => m_server.WorkDir;
        public int Port { get; }
        public SmtpStub Smtp { get; }
        public FusionClient Client { get; }
        public string ClientName { get; }
        public string UserId { get; }
        public string UserPassword { get; set; }
        public string Home { get; }
        public IMessage Created { get; }
        public string Output => m_server.Output;

        public void Admin() => Assert.True(Client.Logon("Administrator", ""), Client.Errors.LatestErrorString);

        /// <summary>Logs on as the shop's Fusion user, as the web shop does.</summary>
        public void Shop() => Assert.True(Client.Logon(UserId, UserPassword), Client.Errors.LatestErrorString);

        public IMessage Send(string service, string method, params object[] pairs) =>
            Client.SendRequestMessage(Body(pairs), service, method, 60000);

        /// <summary>The shop's database, as the adapter's Connect opens it.</summary>
        public Evvilix.Sys.Lib.Data.Database Db() => new Evvilix.Sys.Lib.Data.Database(Evvilix.Sys.Lib.Data.DbModel.Model.LoadConfiguration(
            Path.Combine(Home, "Config", "eShop.database.model.config")), SqlServer, ClientName, "z" + ClientName, "sa", SaPassword, Evvilix.Sys.Lib.Data.DbModel.DatabaseProvider.MSSQL);

        /// <summary>The subject and body (base64 decoded) of a mail to the address holding the text, waited for up to 15 s.</summary>
        public string Mail(string to, string text)
        {
            for (var end = DateTime.Now.AddSeconds(15); DateTime.Now < end; Thread.Sleep(200))
                foreach (string mail in Directory.GetFiles(Smtp.Folder, "*.eml").Select(File.ReadAllText).Where(m => m.Contains("X-Envelope-To: " + to)))
                {
                    string body = mail.Substring(mail.IndexOf("\r\n\r\n") + 4);
                    if (mail.Contains("Content-Transfer-Encoding: base64")) body = Encoding.UTF8.GetString(Convert.FromBase64String(body));
                    string subject = mail.Split('\n').First(l => l.StartsWith("Subject: ")).Trim();
                    if ((subject + body).Contains(text)) return subject + "\n" + body;
                }
            return null;
        }

        public void Dispose()
        {
            Client.Disconnect();
            m_server.Dispose();
            Smtp.Dispose();
            // The shop's database and login go with the test run.
            Process.Start("mariadb", "--protocol=socket -uroot -e \"DROP DATABASE IF EXISTS " + ClientName + "; DROP USER IF EXISTS 'z" + ClientName + "'@'%'\"").WaitForExit();
        }
    }
}
