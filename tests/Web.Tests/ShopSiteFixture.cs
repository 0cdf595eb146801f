using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using Xunit;

namespace Web.Tests
{
    /// <summary>
    /// The whole shop as its README starts it (start-shop.sh: SQL Server stand-in, SMTP stand-in, the Fusion server
    /// with the eShop and Business adapters, a shop created through eShop.System/CreateEshop, xsp4 on the web root),
    /// in a fresh working folder, on its own web and SMTP ports.
    /// </summary>
    public sealed class ShopSiteFixture : IDisposable
    {
        public const int Port = 18481, SmtpPort = 2526;
        public const string AdminPassword = "Admin.pw.1";
        private readonly string m_repo, m_work;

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

        private string Script(string argument)
        {
            var start = new ProcessStartInfo("bash", "'" + Path.Combine(m_repo, "start-shop.sh") + "' " + argument)
            {
                UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true,
            };
            start.EnvironmentVariables["SHOP_DIR"] = m_work;
            start.EnvironmentVariables["SHOP_PORT"] = Port.ToString();
            start.EnvironmentVariables["SMTP_PORT"] = SmtpPort.ToString();
            start.EnvironmentVariables["SHOP_NAME"] = "WebTests";
            start.EnvironmentVariables["SHOP_ADMIN_PASSWORD"] = AdminPassword;
            using (var process = Process.Start(start))
            {
                string text = process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd();
                process.WaitForExit();
                return text;
            }
        }

        /// <summary>A browser session: its own cookies, redirects not followed.</summary>
        public Browser NewBrowser() => new Browser("http://127.0.0.1:" + Port + "/");

        /// <summary>The password's hash that the logon form posts (scripts/shahash.js, Crypto.GetShaHash).</summary>
        public static string LogonHash(string loginId, string password)
        {
            using (var sha = SHA1.Create())
                return Convert.ToBase64String(sha.ComputeHash(Encoding.Unicode.GetBytes(loginId.ToLowerInvariant() + password)));
        }

        public void Dispose() => Script("stop");
    }

    public sealed class Browser
    {
        private readonly string m_root;
        private readonly CookieContainer m_cookies = new CookieContainer();

        public Browser(string root) => m_root = root;

        public (int Status, string Location, string Body) Get(string path) => Send(path, null);

        public (int Status, string Location, string Body) Post(string path, string form) => Send(path, form);

        private (int, string, string) Send(string path, string form)
        {
            var request = (HttpWebRequest)WebRequest.Create(m_root + path);
            request.AllowAutoRedirect = false;
            request.CookieContainer = m_cookies;
            request.Timeout = 180000;
            if (form != null)
            {
                request.Method = "POST";
                request.ContentType = "application/x-www-form-urlencoded";
                byte[] data = Encoding.UTF8.GetBytes(form);
                using (var stream = request.GetRequestStream()) stream.Write(data, 0, data.Length);
            }
            HttpWebResponse response;
            try { response = (HttpWebResponse)request.GetResponse(); }
            catch (WebException e) when (e.Response != null) { response = (HttpWebResponse)e.Response; }
            using (response)
            using (var reader = new StreamReader(response.GetResponseStream()))
                return ((int)response.StatusCode, response.Headers["Location"], reader.ReadToEnd());
        }
    }

    [CollectionDefinition("shop")]
    public class ShopCollection : ICollectionFixture<ShopSiteFixture> { }
}
