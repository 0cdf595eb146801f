using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Admin.Tests
{
    /// <summary>
    /// The whole shop as the README starts it (start-shop.sh), in a fresh working folder with a shop of its own and
    /// the Sleeknote plug-in, on web port 18497 and SMTP port 2527. The shop's database and SQL login are dropped
    /// afterwards.
    /// </summary>
    public sealed class AdminShopFixture : IDisposable
    {
        public const int Port = 18497, SmtpPort = 2527;
        public const string AdminPassword = "Admin.pw.2";
        private readonly string m_repo, m_work, m_name;

        public AdminShopFixture()
        {
            m_repo = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(m_repo, "Evvilix.slnx"))) m_repo = Path.GetDirectoryName(m_repo.TrimEnd('/'));
            string id = Guid.NewGuid().ToString("N").Substring(0, 6);
            m_work = Path.Combine(Path.GetTempPath(), "admin-tests-" + id);
            m_name = "AdminT" + id;
            string output = Script("");
            Assert.True(output.Contains("The shop runs"), output);
            // The payment terminal's configuration that the admin's terminal page edits (006 ships it for a site's App_Data).
            File.Copy(Path.Combine(m_repo, "Galbemex.Payment.Terminal", "Config", "TerminalConfiguration.xml"),
                      Path.Combine(m_work, "web", "App_Data", "TerminalConfiguration.xml"), true);
        }

        private string Script(string argument) => Shop.Script(m_repo, argument, ("SHOP_DIR", m_work), ("SHOP_PORT", Port.ToString()),
            ("SMTP_PORT", SmtpPort.ToString()), ("SHOP_NAME", m_name), ("SHOP_ADMIN_PASSWORD", AdminPassword), ("SHOP_PLUGINS", "Plugin.Sleeknote"));

        /// <summary>The shop's name, also its database's.</summary>
        public string Name => m_name;

        /// <summary>The shop's web root.</summary>
        public string WebRoot => Path.Combine(m_work, "web");

        /// <summary>A browser: its own cookies, redirects not followed.</summary>
        public Browser NewBrowser() => new Browser("http://127.0.0.1:" + Port + "/");

        /// <summary>
        /// A browser whose administrator has logged on through the shop's logon form: the shop sends administrators
        /// to admin/admin.aspx, or to admin/warning.aspx while another admin session's changes wait for a commit.
        /// </summary>
        public Browser Administrator()
        {
            var browser = NewBrowser();
            browser.Get("login.aspx");
            var logon = browser.Post("main.aspx", "userid=administrator&pwd=" + Uri.EscapeDataString(Shop.LogonHash("administrator", AdminPassword)));
            Assert.Matches("admin/(admin|warning)\\.aspx$", logon.Location);
            return browser;
        }

        public void Dispose()
        {
            Script("stop");
            Process.Start(new ProcessStartInfo("mariadb", "--protocol=socket -uroot -e \"DROP DATABASE IF EXISTS `" + m_name + "`; DROP USER IF EXISTS '" + m_name + "'@'%';\"") { UseShellExecute = false }).WaitForExit();
            try { Directory.Delete(m_work, true); } catch (IOException) { }
        }
    }

    [CollectionDefinition("admin shop")]
    public class AdminShopCollection : ICollectionFixture<AdminShopFixture>
    {
    }
}
