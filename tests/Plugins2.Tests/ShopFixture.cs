using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Evvilix.Stubs.AxiaFrakt;
using Evvilix.Stubs.Matinfo;
using Xunit;

namespace Plugins2.Tests
{
    /// <summary>
    /// The whole shop as start-shop.sh starts it, with the plug-ins 010, 013, 015, 016, 018, 020, 021 and 029 (013's
    /// IUrlProvider) in its Plugins/ folder, on ports of its own, and the stand-ins of the freight service, the product-data
    /// service and an outside picture server. The administrator installs the plug-ins from the admin's plug-in page (the
    /// shop is then started again to load them) and points their settings at the stand-ins with the admin's module
    /// property editor.
    /// </summary>
    public sealed class ShopFixture : IDisposable
    {
        public const int Port = 18483, SmtpPort = 2528, AxiaPort = 18484, MatinfoPort = 18485, PicturePort = 18486;
        public const string AdminPassword = "Admin.pw.1", Name = "Plugins2Tests";
        public static readonly string[] Plugins = { "AxiaFrakt", "GoogleMerchantFeed", "ImageUpload", "Matinfo", "OciPunchOut", "Plankjop", "ProductInfoEditor", "UrlRewrite" };
        readonly string repo;
        readonly AxiaFraktStub axia;

        public ShopFixture()
        {
            repo = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(repo, "Evvilix.slnx"))) repo = Path.GetDirectoryName(repo.TrimEnd('/'));
            Work = Path.Combine(Path.GetTempPath(), "plugins2-shop-" + Guid.NewGuid().ToString("N").Substring(0, 8));
            string bin = AppDomain.CurrentDomain.BaseDirectory;
            axia = new AxiaFraktStub(AxiaPort, Path.Combine(bin, "consignments.xml"));
            Matinfo = new MatinfoStub(MatinfoPort, "mat-key", Path.Combine(bin, "products.json"));
            Directory.CreateDirectory(Pictures);
            new Thread(() => Evvilix.Stubs.ImageSource.ImageSourceStub.Main(new[] { PicturePort.ToString(), Pictures })) { IsBackground = true }.Start();
            try
            {
                // start-shop.sh copies the plug-ins of one glob; the others are put into the web root's Plugins/ beforehand.
                Run("mkdir", $"-p '{WebRoot}/Plugins'");
                foreach (var plugin in Plugins)
                    Run("bash", $"-c \"cp -r '{repo}'/0*/bin/Plugins/Plugin.{plugin} '{WebRoot}/Plugins/'\"");
                Start(true);
                var admin = Admin();
                foreach (var plugin in Plugins)
                    Assert.Equal(302, admin.Post($"z-admin/Plugins/Plugin-{plugin}/install", "").Status);
                Script("stop");
                Start(false);
                admin = Admin();
                Property(admin, "AXIAFRAKT", "ServiceUrl", $"http://127.0.0.1:{AxiaPort}/wsaxiafrakt/AxiafraktPublic.asmx");
                Property(admin, "AXIAFRAKT", "ApiKey", "axia-test-key");
                Property(admin, "MATINFO", "api_url", $"http://127.0.0.1:{MatinfoPort}/v2/");
                Property(admin, "MATINFO", "api_key", "mat-key");
                Commit(admin);
            }
            catch
            {
                Dispose();
                throw;
            }
        }

        public string Work { get; }

        public string WebRoot => Path.Combine(Work, "web");

        /// <summary>The folder the outside picture server (at http://localhost:PicturePort/) serves.</summary>
        public string Pictures => Path.Combine(Work, "pictures");

        public MatinfoStub Matinfo { get; }

        void Start(bool build)
        {
            string output = Script("", build);
            Assert.True(output.Contains("The shop runs"), output);
        }

        string Script(string argument, bool build = false)
        {
            var start = new ProcessStartInfo("bash", $"'{repo}/start-shop.sh' {argument}")
            {
                UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true,
            };
            start.EnvironmentVariables["SHOP_DIR"] = Work;
            start.EnvironmentVariables["SHOP_PORT"] = Port.ToString();
            start.EnvironmentVariables["SMTP_PORT"] = SmtpPort.ToString();
            start.EnvironmentVariables["SHOP_NAME"] = Name;
            start.EnvironmentVariables["SHOP_ADMIN_PASSWORD"] = AdminPassword;
            start.EnvironmentVariables["SHOP_PLUGINS"] = "Plugin.UrlRewrite";
            start.EnvironmentVariables["SHOP_BUILD"] = build ? "1" : "0";
            using (var process = Process.Start(start))
            {
                string text = process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd();
                process.WaitForExit();
                return text;
            }
        }

        public static void Run(string file, string arguments)
        {
            using (var process = Process.Start(new ProcessStartInfo(file, arguments) { UseShellExecute = false }))
                process.WaitForExit();
        }

        /// <summary>A browser session logged on as the administrator (the licence check lets only it through).</summary>
        public Browser Admin()
        {
            var browser = new Browser();
            Assert.Equal(302, browser.Post("z-admin/Login", "Username=administrator&Password=" + AdminPassword).Status);
            return browser;
        }

        /// <summary>Sets a module property as the admin's module tree does (page details, tree, property form).</summary>
        public void Property(Browser admin, string module, string property, string value)
        {
            string form = Regex.Match(PropertyPage(admin, module, property), "<form method=post action='([^']*)'").Groups[1].Value;
            Assert.Contains($"value='{value}'", admin.Post(WebUtility.HtmlDecode(form).TrimStart('/'), "action=save&valuetochange=" + WebUtility.UrlEncode(value)).Body);
        }

        /// <summary>A module property's value as the admin's property form shows it.</summary>
        public string PropertyValue(Browser admin, string module, string property) =>
            Regex.Match(PropertyPage(admin, module, property), "name='valuetochange' value='([^']*)'").Groups[1].Value;

        static string PropertyPage(Browser admin, string module, string property)
        {
            admin.Get("admin/admin.aspx?page_action=load&page_actiondata=PageDetails&module=" + module);
            string item = Regex.Match(admin.Get("admin/TreeControlAspx.aspx").Body, $"'{property}',\"JavaScript:parent.navigateDetails\\('([^']*)'").Groups[1].Value;
            return admin.Get(item.TrimStart('/')).Body;
        }

        /// <summary>Uploads a template file (its name begins with "z") into the Templates file area and makes it the template of the module of that name (a page).</summary>
        public void Template(Browser admin, string name, string content)
        {
            var upload = admin.Send($"admin/FileUpload.aspx?filearea=Templates&filename={name}&updatefilename=false", Browser.File("UploadFile", name + ".htx", Encoding.UTF8.GetBytes(content)));
            Assert.Contains("uploadcode=0", upload.Body);
            Assert.Contains("\"success\":true", admin.Post("z-admin/Templates/UpdateTemplateForModule", $"template={name}&module={name}&design=ZeroCool").Body);
            Commit(admin);
        }

        public void Commit(Browser admin) => Assert.Equal(200, admin.Get("admin/CommitConfig.aspx?action=commit").Status);

        public void Dispose()
        {
            Script("stop");
            axia?.Dispose();
            Matinfo?.Dispose();
            Run("mariadb", $"--protocol=socket -uroot -e \"DROP DATABASE IF EXISTS `{Name}`; DROP USER IF EXISTS 'z{Name}'@'%'\"");
            try { Directory.Delete(Work, true); } catch (IOException) { }
        }
    }

    /// <summary>A browser session: its own cookies, redirects not followed.</summary>
    public sealed class Browser
    {
        readonly CookieContainer cookies = new CookieContainer();

        public (int Status, string Location, string Body, WebHeaderCollection Headers, byte[] Data) Get(string path) => Send(path, (null, null));

        public (int Status, string Location, string Body, WebHeaderCollection Headers, byte[] Data) Post(string path, string form) =>
            Send(path, ("application/x-www-form-urlencoded", Encoding.UTF8.GetBytes(form)));

        /// <summary>A multipart/form-data body with one file and the given fields.</summary>
        public static (string, byte[]) File(string field, string fileName, byte[] data, params (string Name, string Value)[] fields)
        {
            const string boundary = "----plugins2";
            var body = new MemoryStream();
            void Write(string text) { var bytes = Encoding.UTF8.GetBytes(text); body.Write(bytes, 0, bytes.Length); }
            foreach (var (name, value) in fields)
                Write($"--{boundary}\r\nContent-Disposition: form-data; name=\"{name}\"\r\n\r\n{value}\r\n");
            Write($"--{boundary}\r\nContent-Disposition: form-data; name=\"{field}\"; filename=\"{fileName}\"\r\nContent-Type: application/octet-stream\r\n\r\n");
            body.Write(data, 0, data.Length);
            Write($"\r\n--{boundary}--\r\n");
            return ("multipart/form-data; boundary=" + boundary, body.ToArray());
        }

        public (int Status, string Location, string Body, WebHeaderCollection Headers, byte[] Data) Send(string path, (string Type, byte[] Data) content)
        {
            var request = (HttpWebRequest)WebRequest.Create($"http://127.0.0.1:{ShopFixture.Port}/{path}");
            request.AllowAutoRedirect = false;
            request.CookieContainer = cookies;
            request.Timeout = 180000;
            if (content.Data != null)
            {
                request.Method = "POST";
                request.ContentType = content.Type;
                using (var stream = request.GetRequestStream()) stream.Write(content.Data, 0, content.Data.Length);
            }
            HttpWebResponse response;
            try { response = (HttpWebResponse)request.GetResponse(); }
            catch (WebException e) when (e.Response != null) { response = (HttpWebResponse)e.Response; }
            using (response)
            using (var data = new MemoryStream())
            {
                response.GetResponseStream().CopyTo(data);
                return ((int)response.StatusCode, response.Headers["Location"], Encoding.UTF8.GetString(data.ToArray()), response.Headers, data.ToArray());
            }
        }
    }

    [CollectionDefinition("plugins2 shop")]
    public class ShopCollection : ICollectionFixture<ShopFixture> { }
}
