using System;
using System.Collections.Generic;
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

        private string Script(string argument)
        {
            var start = new ProcessStartInfo("bash", "'" + Path.Combine(m_repo, "start-shop.sh") + "' " + argument)
            {
                UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true,
            };
            start.EnvironmentVariables["SHOP_DIR"] = m_work;
            start.EnvironmentVariables["SHOP_PORT"] = Port.ToString();
            start.EnvironmentVariables["SMTP_PORT"] = SmtpPort.ToString();
            start.EnvironmentVariables["SHOP_ADDRESS"] = "0.0.0.0";
            start.EnvironmentVariables["SHOP_NAME"] = ShopName;
            start.EnvironmentVariables["SHOP_ADMIN_PASSWORD"] = AdminPassword;
            using (var process = Process.Start(start))
            {
                string text = process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd();
                process.WaitForExit();
                return text;
            }
        }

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
                    admin.Post("main.aspx", "userid=administrator&pwd=" + WebUtility.UrlEncode(LogonHash("administrator", AdminPassword)));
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

        /// <summary>The password's hash that the logon form posts (scripts/shahash.js, Crypto.GetShaHash).</summary>
        public static string LogonHash(string loginId, string password)
        {
            using (var sha = SHA1.Create())
                return Convert.ToBase64String(sha.ComputeHash(Encoding.Unicode.GetBytes(loginId.ToLowerInvariant() + password)));
        }

        public void Dispose()
        {
            Script("stop");
            try { Directory.Delete(m_work, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
        }
    }

    public sealed class Browser
    {
        private readonly string m_root;
        private readonly CookieContainer m_cookies = new CookieContainer();

        public Browser(string root) => m_root = root;

        public Response Get(string path) => Send(path, null, null);

        public Response Post(string path, string form) => Send(path, "application/x-www-form-urlencoded", Encoding.UTF8.GetBytes(form));

        /// <summary>A page method call as ASP.NET AJAX makes it.</summary>
        public Response PostJson(string path, string json) => Send(path, "application/json; charset=utf-8", Encoding.UTF8.GetBytes(json));

        /// <summary>A form with one file field, as a browser posts an upload.</summary>
        public Response PostFile(string path, string field, string fileName, byte[] content)
        {
            string boundary = "----WebTests" + Guid.NewGuid().ToString("N");
            var data = new List<byte>(Encoding.UTF8.GetBytes("--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + field +
                "\"; filename=\"" + fileName + "\"\r\nContent-Type: application/octet-stream\r\n\r\n"));
            data.AddRange(content);
            data.AddRange(Encoding.UTF8.GetBytes("\r\n--" + boundary + "--\r\n"));
            return Send(path, "multipart/form-data; boundary=" + boundary, data.ToArray());
        }

        public string Cookie(string name) => m_cookies.GetCookies(new Uri(m_root))[name]?.Value;

        private Response Send(string path, string contentType, byte[] data)
        {
            var request = (HttpWebRequest)WebRequest.Create(m_root + path);
            request.AllowAutoRedirect = false;
            request.CookieContainer = m_cookies;
            request.Timeout = 180000;
            if (data != null)
            {
                request.Method = "POST";
                request.ContentType = contentType;
                using (var stream = request.GetRequestStream()) stream.Write(data, 0, data.Length);
            }
            HttpWebResponse response;
            try { response = (HttpWebResponse)request.GetResponse(); }
            catch (WebException e) when (e.Response != null) { response = (HttpWebResponse)e.Response; }
            using (response)
            using (var stream = response.GetResponseStream())
            using (var bytes = new MemoryStream())
            {
                stream.CopyTo(bytes);
                return new Response((int)response.StatusCode, response.Headers, bytes.ToArray());
            }
        }
    }

    public sealed class Response
    {
        private readonly WebHeaderCollection m_headers;

        public Response(int status, WebHeaderCollection headers, byte[] bytes)
        {
            Status = status;
            m_headers = headers;
            Bytes = bytes;
        }

        public int Status { get; }

        public byte[] Bytes { get; }

        public string Body => Encoding.UTF8.GetString(Bytes);

        public string Location => Header("Location");

        public string Header(string name) => m_headers[name];
    }

    [CollectionDefinition("shop")]
    public class ShopCollection : ICollectionFixture<ShopSiteFixture> { }
}
