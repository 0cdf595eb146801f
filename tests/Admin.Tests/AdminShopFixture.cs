using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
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
            string output = Run("bash", "'" + Path.Combine(m_repo, "start-shop.sh") + "'");
            Assert.True(output.Contains("The shop runs"), output);
            // The payment terminal's configuration that the admin's terminal page edits (006 ships it for a site's App_Data).
            File.Copy(Path.Combine(m_repo, "006_GalbemexPaymentTerminal", "Config", "TerminalConfiguration.xml"),
                      Path.Combine(m_work, "web", "App_Data", "TerminalConfiguration.xml"), true);
        }

        private string Run(string program, string arguments)
        {
            var start = new ProcessStartInfo(program, arguments) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
            start.EnvironmentVariables["SHOP_DIR"] = m_work;
            start.EnvironmentVariables["SHOP_PORT"] = Port.ToString();
            start.EnvironmentVariables["SMTP_PORT"] = SmtpPort.ToString();
            start.EnvironmentVariables["SHOP_NAME"] = m_name;
            start.EnvironmentVariables["SHOP_ADMIN_PASSWORD"] = AdminPassword;
            start.EnvironmentVariables["SHOP_PLUGINS"] = "Plugin.Sleeknote";
            using (var process = Process.Start(start))
            {
                string text = process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd();
                process.WaitForExit();
                return text;
            }
        }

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
            var logon = browser.Post("main.aspx", "userid=administrator&pwd=" + Uri.EscapeDataString(LogonHash("administrator", AdminPassword)));
            Assert.Matches("admin/(admin|warning)\\.aspx$", logon.Location);
            return browser;
        }

        /// <summary>The password's hash that the logon form posts (scripts/shahash.js, Crypto.GetShaHash).</summary>
        public static string LogonHash(string loginId, string password)
        {
            using (var sha = SHA1.Create())
                return Convert.ToBase64String(sha.ComputeHash(Encoding.Unicode.GetBytes(loginId.ToLowerInvariant() + password)));
        }

        public void Dispose()
        {
            Run("bash", "'" + Path.Combine(m_repo, "start-shop.sh") + "' stop");
            Run("mariadb", "--protocol=socket -uroot -e \"DROP DATABASE IF EXISTS `" + m_name + "`; DROP USER IF EXISTS '" + m_name + "'@'%';\"");
            try { Directory.Delete(m_work, true); } catch (IOException) { }
        }
    }

    public sealed class Browser
    {
        private readonly HttpClient m_client;

        public Browser(string root)
        {
            m_client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false, CookieContainer = new CookieContainer() })
            {
                BaseAddress = new Uri(root), Timeout = TimeSpan.FromMinutes(3),
            };
        }

        public (int Status, string Location, string Body) Get(string path) => Send(new HttpRequestMessage(HttpMethod.Get, path));

        public (int Status, string Location, string Body) Post(string path, string form) =>
            Send(new HttpRequestMessage(HttpMethod.Post, path) { Content = new StringContent(form ?? "", Encoding.UTF8, "application/x-www-form-urlencoded") });

        public (int Status, string Location, string Body) Upload(string path, string field, string fileName, byte[] content)
        {
            var form = new MultipartFormDataContent { { new ByteArrayContent(content), field, fileName } };
            return Send(new HttpRequestMessage(HttpMethod.Post, path) { Content = form });
        }

        private (int, string, string) Send(HttpRequestMessage request)
        {
            using (var response = m_client.SendAsync(request).Result)
                return ((int)response.StatusCode, response.Headers.Location?.ToString() ?? "", response.Content.ReadAsStringAsync().Result);
        }
    }

    [CollectionDefinition("admin shop")]
    public class AdminShopCollection : ICollectionFixture<AdminShopFixture>
    {
    }
}
