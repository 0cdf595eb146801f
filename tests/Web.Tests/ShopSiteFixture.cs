using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using Xunit;

namespace Web.Tests
{
    /// <summary>
    /// The whole shop as its README starts it (start-shop.sh: SQL Server stand-in, SMTP stand-in, the Fusion server
    /// with the eShop and Business adapters, a shop created through eShop.System/CreateEshop, xsp4 on the web root),
    /// in a fresh working folder, on its own web and SMTP ports. xsp4 listens on every address of this machine (or network
    /// namespace), so that a request from another address than loopback can be tried.
    /// </summary>
    public sealed class ShopSiteFixture : IDisposable
    {
        public const int Port = 18481, SmtpPort = 2526;
        public const string AdminPassword = "Admin.pw.1", ShopName = "WebTests";
        private readonly string m_repo, m_work;
        private Browser m_admin;

        public ShopSiteFixture()
        {
            m_repo = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(m_repo, "Evvilix.slnx"))) m_repo = Path.GetDirectoryName(m_repo.TrimEnd('/'));
            m_work = Path.Combine(Path.GetTempPath(), "web-tests-" + Guid.NewGuid().ToString("N").Substring(0, 8));
            string output = Script("");
            Assert.True(output.Contains("The shop runs"), output);
        }

        public string WebRoot => Path.Combine(m_work, "web");

        public string Mails => Path.Combine(m_work, "mails");

        private string Script(string argument) => Shop.Script(m_repo, argument, ("SHOP_DIR", m_work), ("SHOP_PORT", Port.ToString()),
            ("SMTP_PORT", SmtpPort.ToString()), ("SHOP_ADDRESS", "0.0.0.0"), ("SHOP_NAME", ShopName), ("SHOP_ADMIN_PASSWORD", AdminPassword));

        /// <summary>A browser session: its own cookies, redirects not followed.</summary>
        public Browser NewBrowser(string address = "127.0.0.1") => new Browser("http://" + address + ":" + Port + "/");

        /// <summary>
        /// The administrator's session, which browses the front (other logons meet the licence check). On first use the
        /// administrator imports the ERP's product groups into the shop and commits them, as the admin does.
        /// </summary>
        public Browser Admin()
        {
            lock (this)
            {
                if (m_admin == null)
                {
                    var admin = NewBrowser();
                    admin.Get("login.aspx");
                    admin.Post("main.aspx", "userid=administrator&pwd=" + WebUtility.UrlEncode(Shop.LogonHash("administrator", AdminPassword)));
                    admin.Get("admin/admin.aspx?load=ProductGroups&scaction=import");
                    admin.Get("admin/CommitConfig.aspx?action=commit");
                    m_admin = admin;
                }
                return m_admin;
            }
        }

        /// <summary>Runs a command (ip, mariadb) and gives its output; the test fails when the command does.</summary>
        public static string Run(string program, string arguments, bool check = true)
        {
            var start = new ProcessStartInfo(program, arguments) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
            using (var process = Process.Start(start))
            {
                string text = process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd();
                process.WaitForExit();
                Assert.True(!check || process.ExitCode == 0, program + " " + arguments + ": " + text);
                return text;
            }
        }

        public void Dispose()
        {
            Script("stop");
            try { Directory.Delete(m_work, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
        }
    }

    [CollectionDefinition("shop")]
    public class ShopCollection : ICollectionFixture<ShopSiteFixture> { }
}
