using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Text.RegularExpressions;
using Xunit;

namespace Plugins3.Tests
{
    /// <summary>
    /// The whole shop as start-shop.sh starts it, with the plug-ins 022-031 in its Plugins/ folder, on ports of its own,
    /// with the WordPress REST API and Klarna stand-ins (stubs/WordPress, stubs/Klarna), and 019's Klarna checkout beside
    /// (a page that places an order past no licence check). The administrator installs the plug-ins from the admin's
    /// plug-in page and sets their settings (module properties) in the old admin's module tree. Of the three plug-ins
    /// that each add a route named "search" (023, 029, 030) one is installed at a time (<see cref="Use"/>).
    /// </summary>
    public sealed class PluginShop : IDisposable
    {
        public const int Port = 18497, SmtpPort = 2527, WordPressPort = 18498, KlarnaPort = 18499;
        public const string AdminPassword = "Admin.pw.1", Name = "Plugins3Tests";
        readonly string repo, work;
        readonly Process wordPress, klarna;
        string routePlugin = "Search";

        public PluginShop()
        {
            repo = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(repo, "Evvilix.slnx"))) repo = Path.GetDirectoryName(repo.TrimEnd('/'));
            work = Path.Combine(Path.GetTempPath(), "plugins3-shop-" + Guid.NewGuid().ToString("N").Substring(0, 8));
            Write("web/Config/Redirect/urls.config", "# moved pages", "/old/page:http://example.test/new");
            Write("web/Config/Redirect/groups.config", "/old/screws:20");
            Write("web/Config/Redirect/products.config", "/old/hammer:HAM100");
            Write("wp/pages/about-us.html", "<h1>About us</h1>", "<p>We sell tools. Index ready: $z:plugin[search.ready];</p>");
            Write("wp/pages/frontpage.html", "<h1>Welcome</h1>", "<p>Front text</p>");
            Write("wp/drafts/about-us.html", "<h1>About us (draft)</h1>", "<p>Draft text</p>");
            wordPress = Process.Start(new ProcessStartInfo("mono", $"'{repo}/stubs/WordPress/bin/Debug/WordPressStub.exe' {WordPressPort} '{work}/wp' user:key")
            { UseShellExecute = false, RedirectStandardOutput = true });
            wordPress.StandardOutput.ReadLine();
            klarna = Process.Start(new ProcessStartInfo("mono", $"'{repo}/stubs/Klarna/bin/Debug/KlarnaStub.exe' {KlarnaPort} kuser kpass")
            { UseShellExecute = false, RedirectStandardOutput = true });
            klarna.StandardOutput.ReadLine();
            string checkout = Path.Combine(work, "web/Plugins/Plugin.Payment.KlarnaCheckout");
            Directory.CreateDirectory(checkout);
            foreach (var file in Directory.GetFiles(Path.Combine(repo, "019_PluginPaymentKlarnaCheckout/bin/Plugins/Plugin.Payment.KlarnaCheckout")))
                File.Copy(file, Path.Combine(checkout, Path.GetFileName(file)));

            try
            {
                Start(true);
                var admin = Admin();
                foreach (var plugin in new[] { "Redirect", "Search", "Sleeknote", "Spellchecker", "SqlQuery", "Trustpilot", "UnitSupport", "WordPress", "Payment-KlarnaCheckout" })
                    Assert.Equal(302, admin.Post($"z-admin/Plugins/Plugin-{plugin}/install", "").Status);
                Script("stop");
                Start(false);
                admin = Admin();
                Property(admin, "SLEEKNOTE", "ID", "4711");
                Property(admin, "TRUSTPILOT", "IntegrationKey", "tp-key-1");
                Property(admin, "WORDPRESS", "api_url", $"http://127.0.0.1:{WordPressPort}/wp-json/");
                Property(admin, "WORDPRESS", "api_user", "user");
                Property(admin, "WORDPRESS", "api_key", "key");
                Property(admin, "WORDPRESS", "frontpage", "frontpage");
                Property(admin, "KLARNA", "Username", "kuser");
                Property(admin, "KLARNA", "Password", "kpass");
                Property(admin, "KLARNA", "ErpCustomerNo", "10001");
                Assert.Equal(200, admin.Get("admin/CommitConfig.aspx?action=commit").Status);
            }
            catch
            {
                Dispose();
                throw;
            }
        }

        public string WebRoot => Path.Combine(work, "web");

        public void Write(string file, params string[] lines)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(work, file)));
            File.WriteAllLines(Path.Combine(work, file), lines);
        }

        /// <summary>Installs the given one of the plug-ins that add the route "search" (Search, UrlRewrite, UrlRewriteClassic) instead of the one installed, and restarts the shop.</summary>
        public void Use(string plugin)
        {
            if (plugin == routePlugin) return;
            var admin = Admin();
            Assert.Equal(302, admin.Post($"z-admin/Plugins/Plugin-{routePlugin}/uninstall", "").Status);
            Assert.Equal(302, admin.Post($"z-admin/Plugins/Plugin-{plugin}/install", "").Status);
            routePlugin = plugin;
            Script("stop");
            Start(false);
        }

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
            start.EnvironmentVariables["SHOP_DIR"] = work;
            start.EnvironmentVariables["SHOP_PORT"] = Port.ToString();
            start.EnvironmentVariables["SMTP_PORT"] = SmtpPort.ToString();
            start.EnvironmentVariables["SHOP_NAME"] = Name;
            start.EnvironmentVariables["SHOP_ADMIN_PASSWORD"] = AdminPassword;
            start.EnvironmentVariables["SHOP_PLUGINS"] = "Plugin.[RSTUW]*";
            start.EnvironmentVariables["SHOP_BUILD"] = build ? "1" : "0";
            start.EnvironmentVariables["KLARNA_BASE_URL"] = $"http://127.0.0.1:{KlarnaPort}/";
            using (var process = Process.Start(start))
            {
                string text = process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd();
                process.WaitForExit();
                return text;
            }
        }

        /// <summary>Sets a module property through the admin's module tree and property form (as Plugins2.Tests' fixture does).</summary>
        static void Property(Browser admin, string module, string property, string value)
        {
            admin.Get("admin/admin.aspx?page_action=load&page_actiondata=PageDetails&module=" + module);
            string item = Regex.Match(admin.Get("admin/TreeControlAspx.aspx").Body, $"'{property}',\"JavaScript:parent.navigateDetails\\('([^']*)'").Groups[1].Value;
            string form = Regex.Match(admin.Get(item.TrimStart('/')).Body, "<form method=post action='([^']*)'").Groups[1].Value;
            Assert.Contains($"value='{value}'", admin.Post(WebUtility.HtmlDecode(form).TrimStart('/'), "action=save&valuetochange=" + WebUtility.UrlEncode(value)).Body);
        }

        /// <summary>A browser session logged on as the administrator (the shop's own logon; the licence check lets only it through).</summary>
        public Browser Admin()
        {
            var browser = new Browser();
            Assert.Equal(302, browser.Post("z-admin/Login", "Username=administrator&Password=" + AdminPassword).Status);
            return browser;
        }

        /// <summary>Saves a template (its name must begin with "z") through the admin and makes it the template of the module.</summary>
        public void Template(Browser admin, string module, string template, string content)
        {
            Assert.Contains("\"success\":true", admin.Post("z-admin/Templates/SaveTemplate",
                Newtonsoft.Json.JsonConvert.SerializeObject(new { filename = template + ".htx", content }), "application/json").Body);
            Assert.Contains("\"success\":true", admin.Post("z-admin/Templates/UpdateTemplateForModule", $"template={template}&module={module}&design=ZeroCool").Body);
        }

        /// <summary>Waits until the Search plug-in's background index build is done ($z:plugin[search.status]).</summary>
        public void WaitForIndex(Browser admin)
        {
            Template(admin, "zstatus", "zstatus", "<p id=\"status\">$z:plugin[search.ready];|$z:plugin[search.status];</p>");
            for (int i = 0; i < 120 && !admin.Get("main.aspx?page=zstatus").Body.Contains("T|READY"); i++) Thread.Sleep(1000);
            Assert.Contains("<p id=\"status\">T|READY</p>", admin.Get("main.aspx?page=zstatus").Body);
        }

        public void Dispose()
        {
            Script("stop");
            foreach (var stub in new[] { wordPress, klarna })
                try { stub.Kill(); } catch (InvalidOperationException) { }
        }
    }

    /// <summary>A browser session: its own cookies, redirects not followed.</summary>
    public sealed class Browser
    {
        readonly CookieContainer cookies = new CookieContainer();

        public (int Status, string Location, string Body) Get(string path) => Send(path, null);

        public (int Status, string Location, string Body) Post(string path, string form, string type = "application/x-www-form-urlencoded") => Send(path, form, type);

        (int, string, string) Send(string path, string form, string type = null)
        {
            var request = (HttpWebRequest)WebRequest.Create($"http://127.0.0.1:{PluginShop.Port}/{path}");
            request.AllowAutoRedirect = false;
            request.CookieContainer = cookies;
            request.Timeout = 180000;
            if (form != null)
            {
                request.Method = "POST";
                request.ContentType = type;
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

    [CollectionDefinition("plugin shop")]
    public class PluginShopCollection : ICollectionFixture<PluginShop> { }
}
